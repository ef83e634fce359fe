namespace Velleza {
	/// <summary>
	/// Content bits of Sprite2D._flags: BitmapInvalid asks for a rebuild before the next use,
	/// Dirty tells the renderer that the drawn content changed.
	/// </summary>
	public static class CommonFlags {
		public const int Dirty = 0x10000;
		public const int BitmapInvalid = 0x20000;
	}
}
