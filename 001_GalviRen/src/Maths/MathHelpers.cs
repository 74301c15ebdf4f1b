namespace GalviRen.Maths
{
	class MathHelpers
	{
		/// <summary>
		/// Example: 90 degrees gives PI/2, about 1.5708.
		/// </summary>
		public static double GetAngleInRadians(double degrees)
		{
			return (degrees * (System.Math.PI / 180.0));  //  Converts degrees to radian, nothing special...
		}
	}
}
