using System;

namespace GalviRen.Maths
{
	/// <summary>
	/// Width and height act as half-axes: the x offset reaches plus or minus width.
	/// </summary>
	public class Ellipse : IPath
	{
		Point center;
		int width, height;

		public Ellipse(Point _center, int _width, int _height)
		{
			width = _width;
			height = _height;
			center = _center;
		}

		public Point GetItemPosition(double degrees)
		{
			double angle = MathHelpers.GetAngleInRadians (degrees);
			// Offsets are truncated toward zero to whole units, e.g. 10*cos(60) = 5.0 but 7.9
			// becomes 7.
			double x = this.center.x + (int)(this.width * System.Math.Cos (angle));  //  Notice my x then my y....
			double y = this.center.y + (int)(this.height * System.Math.Sin (angle));  //   x = radius * cos(angle) then y = radius * sin(angle) 

			return new Point (x, y);
		}
	}
}
