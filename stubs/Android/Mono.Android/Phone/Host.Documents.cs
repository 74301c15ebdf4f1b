// Stand-in for the system's folder picker: the folder the user names, relative to the external storage, answers as a tree URI.
namespace Android.Phone
{
    public static partial class Host
    {
        static Android.Net.Uri AnswerUri(Android.Content.Intent request, string text) => Android.Net.Uri.Parse(request.Action == "android.intent.action.OPEN_DOCUMENT_TREE"
            ? "content://com.android.externalstorage.documents/tree/" + System.Uri.EscapeDataString("primary:" + text.Trim('/')) : text);
    }
}
