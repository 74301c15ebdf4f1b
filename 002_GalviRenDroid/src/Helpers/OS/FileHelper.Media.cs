using System;
using System.IO;
using Android.Content;

namespace GalviRen.Droid.Helpers.OS
{
    public static partial class FileHelper
    {
        /// <summary>
        /// Path of name in the given folder of the app's external files dir; the folder is made
        /// when missing.
        /// </summary>
        public static string ToFileInExternalLibraryFolder(string name, Context context, string folder)
        {
            var directory = Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, folder);
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, name);
        }

        /// <summary>
        /// Copies a raw resource to path; mode is the file's permissions in octal digits (644).
        /// </summary>
        public static void CopyResourceTo(string path, Context context, int rawId, int mode)
        {
            using (var input = context.Resources.OpenRawResource(rawId))
            using (var output = new FileStream(path, FileMode.Create))
            {
                input.CopyTo(output);
            }
            Android.Systems.Os.Chmod(path, Convert.ToInt32(mode.ToString(), 8));
        }
    }
}
