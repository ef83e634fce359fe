namespace Velleza {
	/// <summary>
	/// An integer rectangle by value (pixmap dirty regions).
	/// </summary>
	public struct RectI {
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}
}
