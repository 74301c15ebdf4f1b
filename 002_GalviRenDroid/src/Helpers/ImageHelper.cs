/*
 * Writes bitmaps to files. It can store a given bitmap in a chosen format, or decode a drawable
 * resource and store it as PNG.
 */
using System.IO;
using Android.Content;
using Android.Graphics;

namespace GalviRen.Droid.Helpers
{
    public static class ImageHelper
    {
        public static void SaveBitmapToFile(string path, Bitmap bitmap, Bitmap.CompressFormat format, int quality)
        {
            // FileMode.Create overwrites any existing file, and the stream is closed once Compress
            // returns.
            using (var stream = new FileStream(path, FileMode.Create))
            {
                bitmap.Compress(format, quality, stream);
            }
        }

        public static void SaveDrawableToPngFile(Context context, int drawableId, string path)
        {
            var bitmap = BitmapFactory.DecodeResource(context.Resources, drawableId);
            SaveBitmapToFile(path, bitmap, Bitmap.CompressFormat.Png, 100);
        }
    }
}
