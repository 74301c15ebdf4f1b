using System;

namespace GalviRen.Maths
{
	/// <summary>
	/// Places items on a circle by angle, with 0 degrees on the positive x axis.
	/// </summary>
	public class Circle : IPath
	{
		private Point center;
		private double radius;

		public Circle (double r, double centerx, double centery)
		{
			this.radius = r;
			this.center = new Point (centerx, centery);
		}

		/// <summary>
		/// Example: radius 10, center (0,0), 90 degrees gives about (0,10); y grows with sine, so
		/// on screens it runs clockwise.
		/// </summary>
		public Point GetItemPosition(double degrees)
		{
			double angle = MathHelpers.GetAngleInRadians (degrees);
			double x = this.center.x + (this.radius * System.Math.Cos (angle));  //  Notice my x then my y....
			double y = this.center.y + (this.radius * System.Math.Sin (angle));  //   x = radius * cos(angle) then y = radius * sin(angle) 

			return new Point(x, y);
		}
	}
}
