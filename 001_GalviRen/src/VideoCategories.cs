/*
 * Numbered video categories; PoignessDePunch and MostRecent both have the value 3.
 */
namespace GalviRen
{
    public enum VideoCategories
    {
        PoignessDePunch = 3,
        CinqHChrono = 4,
        FreeStyle = 9,
        MostRecent = 3,
        History = 1,
        Stars = 2
    }
}
