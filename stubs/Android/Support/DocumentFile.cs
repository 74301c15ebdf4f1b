// Stand-in for Android.Support.V4.Provider.DocumentFile: a folder of the external storage provider, from its tree URI.
using System.IO;
using Android.Content;
using Android.Provider;

namespace Android.Support.V4.Provider
{
    public partial class DocumentFile : Java.Lang.Object
    {
        readonly string path;
        DocumentFile(string path) { this.path = path; }

        public static DocumentFile FromTreeUri(Context context, Android.Net.Uri treeUri)
        {
            var id = DocumentsContract.GetTreeDocumentId(treeUri).Split(':');
            // Only primary-volume ids map to a folder here; Android resolves trees on any volume.
            return new DocumentFile(id[0] == "primary" ? Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, id.Length > 1 ? id[1] : "") : null);
        }

        public bool IsDirectory => path != null && Directory.Exists(path);
        public bool CanWrite() => IsDirectory && File.GetUnixFileMode(path).HasFlag(UnixFileMode.UserWrite);
    }
}
