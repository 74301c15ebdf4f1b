/*
 * Maps an angle in degrees to a Xamarin.Forms Point.
 */
using Xamarin.Forms;

namespace GalviRen.Maths
{
    public interface IPath
    {
        Point GetItemPosition(double degrees);
    }
}
