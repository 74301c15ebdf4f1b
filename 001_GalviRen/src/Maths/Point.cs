/*
 * Mutable 2D point with double coordinates, set at construction or later.
 */
namespace GalviRen.Maths
{
	public class Point
	{
		public double x { get; set; }  
		public double y { get; set; }

		public Point (double x, double y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
