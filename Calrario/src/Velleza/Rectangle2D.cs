namespace Velleza {
	/// <summary>
	/// A float rectangle: top-left corner and size.
	/// </summary>
	public class Rectangle2D {
		public float x;
		public float y;
		public float width;
		public float height;

		public Rectangle2D(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
}
