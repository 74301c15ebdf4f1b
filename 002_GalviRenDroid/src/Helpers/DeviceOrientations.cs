/*
 * Lists device orientations; Undefined comes first, so it is the enum's default value.
 */
namespace GalviRen.Droid.Helpers
{
    public enum DeviceOrientations
    {
        Undefined, LandscapeLeft, LandscapeRight, Portrait, PortraitUpsideDown
    }
}
