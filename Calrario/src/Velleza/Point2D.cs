namespace Velleza {
	/// <summary>
	/// A mutable 2D point; a class, so it can be null and is shared by reference.
	/// </summary>
	public class Point2D {
		public float x;
		public float y;

		public Point2D() {
		}

		public Point2D(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public void setTo(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public Point2D clone() {
			return new Point2D(x, y);
		}
	}
}
