using System.IO;
using Android.Content;

namespace GalviRen.Droid.Helpers.OS
{
    public static partial class FileHelper
    {
        /// <summary>
        /// Path of name in the given folder of the app's files dir; the folder is made when missing.
        /// </summary>
        public static string ToFileInLibraryFolder(string name, Context context, string folder)
        {
            var directory = Path.Combine(context.FilesDir.AbsolutePath, folder);
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, name);
        }
    }
}
