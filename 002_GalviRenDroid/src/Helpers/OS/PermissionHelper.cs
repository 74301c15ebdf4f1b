using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Android.Support.V4.Content;
using Uri = Android.Net.Uri;

namespace GalviRen.Droid.Helpers.OS
{
    public static class PermissionHelper
    {
        public static bool HasCameraPermission(Activity activity)
        {
            return ContextCompat.CheckSelfPermission(activity, Manifest.Permission.Camera) == Permission.Granted;
        }

        /// <summary>
        /// Opens the app's page of the system settings, where the user can grant the permissions.
        /// </summary>
        public static void LaunchPermissionSettings(Activity activity)
        {
            var intent = new Intent(Settings.ActionApplicationDetailsSettings);
            intent.SetData(Uri.FromParts("package", activity.PackageName, null));
            activity.StartActivity(intent);
        }
    }
}
