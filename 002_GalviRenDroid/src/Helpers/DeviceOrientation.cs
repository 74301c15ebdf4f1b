/*
 * Maps the current rotation of the default display to a device orientation value, reading it fresh
 * through the application context's window manager on each call.
 */
using Android.App;
using Android.Content;
using Android.Views;

namespace GalviRen.Droid.Helpers
{
    public static class DeviceOrientation
    {
        /// <summary>
        /// The orientation of the device from the rotation of its display.
        /// </summary>
        public static DeviceOrientations GetOrientation()
        {
            var windowManager = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            switch (windowManager.DefaultDisplay.Rotation)
            {
                case SurfaceOrientation.Rotation0:
                    return DeviceOrientations.Portrait;
                // A 90 degree display rotation is reported as LandscapeLeft and 270 as
                // LandscapeRight.
                case SurfaceOrientation.Rotation90:
                    return DeviceOrientations.LandscapeLeft;
                case SurfaceOrientation.Rotation180:
                    return DeviceOrientations.PortraitUpsideDown;
                case SurfaceOrientation.Rotation270:
                    return DeviceOrientations.LandscapeRight;
                // Any rotation value other than the four quarter turns yields Undefined.
                default:
                    return DeviceOrientations.Undefined;
            }
        }
    }
}
