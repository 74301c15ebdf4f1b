// Stand-in for the sign-in providers' records: each token issued, with its account's name, in the phone's data folder.
using System.IO;

static class Accounts
{
    static string Folder => Path.Combine(Android.Phone.Host.DataFolder, "accounts");

    internal static void Issue(string token, string name)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, token), name);
    }

    internal static string Verify(string token) => token != null && File.Exists(Path.Combine(Folder, token)) ? File.ReadAllText(Path.Combine(Folder, token)) : null;

    internal static string Answer(Android.Content.Intent data) => data?.GetStringExtra("result");
}
