/*
 * Track categories; Default has the explicit value 8.
 */
namespace GalviRen
{
    public enum TracksCategories
    {
        Default = 8
    }
}
