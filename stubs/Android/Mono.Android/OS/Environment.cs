// Stand-in for Android.OS.Environment: the external storage is the sdcard folder of the phone's data folder.
namespace Android.OS
{
    public static partial class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => Android.Content.Context.Folder("sdcard");
    }
}
