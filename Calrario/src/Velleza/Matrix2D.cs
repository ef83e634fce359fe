using System;

namespace Velleza {
	/// <summary>
	/// A 2D affine matrix: x' = a*x + c*y + tx, y' = b*x + d*y + ty.
	/// </summary>
	public class Matrix2D {
		public float a = 1, b, c, d = 1, tx, ty;

		public void identity() {
			a = d = 1;
			b = c = tx = ty = 0;
		}

		/// <summary>
		/// Sets scale, then rotation (radians), then translation; skew turns the y axis further by
		/// that many radians.
		/// </summary>
		public void compose(float x, float y, float scaleX, float scaleY, float rotation, float skew) {
			a = MathF.Cos(rotation) * scaleX;
			b = MathF.Sin(rotation) * scaleX;
			c = -MathF.Sin(rotation + skew) * scaleY;
			d = MathF.Cos(rotation + skew) * scaleY;
			tx = x;
			ty = y;
		}
	}
}
