// Stand-in for Firebase Auth: the signed-in user and the accounts the sign-in stand-ins issued, kept in the phone's data folder.
using System.IO;

namespace Firebase.Auth
{
    public class AuthCredential : Java.Lang.Object
    {
        internal string Provider { get; }
        internal string Token { get; }
        internal AuthCredential(string provider, string token) { Provider = provider; Token = token; }
    }

    public static class FacebookAuthProvider { public static AuthCredential GetCredential(string accessToken) => new AuthCredential("facebook.com", accessToken); }

    public static class GoogleAuthProvider { public static AuthCredential GetCredential(string idToken, string accessToken) => new AuthCredential("google.com", idToken); }

    public class FirebaseUser : Java.Lang.Object
    {
        public string DisplayName { get; }
        internal FirebaseUser(string displayName) { DisplayName = displayName; }
    }

    public class FirebaseAuth : Java.Lang.Object
    {
        public static FirebaseAuth Instance { get; } = new FirebaseAuth();
        static string UserFile => Path.Combine(Android.Phone.Host.DataFolder, "firebase", "user");

        public FirebaseUser CurrentUser => File.Exists(UserFile) ? new FirebaseUser(File.ReadAllLines(UserFile)[0]) : null;

        public Android.Gms.Tasks.Task SignInWithCredential(AuthCredential credential) => new Android.Gms.Tasks.Task(() =>
        {
            var name = Accounts.Verify(credential.Token) ?? throw new Java.Lang.Exception("The supplied auth credential is malformed or has expired.");
            Directory.CreateDirectory(Path.GetDirectoryName(UserFile));
            File.WriteAllLines(UserFile, new[] { name, credential.Provider });
            return CurrentUser;
        });
    }
}
