using Android.Content;
using Android.Provider;

namespace GalviRen.Droid.Helpers.OS
{
    public static partial class FileHelper
    {
        /// <summary>
        /// File system path of a document of the external storage provider; "primary:Music" is the
        /// Music folder of the external storage. Other providers give null.
        /// </summary>
        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            if (DocumentsContract.IsDocumentUri(context, uri) && uri.Authority == "com.android.externalstorage.documents")
            {
                var split = DocumentsContract.GetDocumentId(uri).Split(':');
                if (split[0] == "primary")
                {
                    return Android.OS.Environment.ExternalStorageDirectory + "/" + (split.Length > 1 ? split[1] : "");
                }
            }
            return null;
        }
    }
}
