namespace Velleza {
	/// <summary>
	/// Bits of Sprite2D._flags kept by the tree itself. CommonFlags uses higher bits of the same field.
	/// </summary>
	public static class Sprite2DFlags {
		/// <summary>
		/// Two bits, both set while visible: an animation that shows its target and the mask pass
		/// set 257 at once.
		/// </summary>
		public const int VISIBLE = 0x101;
		public const int IN_STAGE = 0x2;
		/// <summary>
		/// The sprite's bounds changed, so its parent's layout is marked invalid once it is seen.
		/// </summary>
		public const int INVALIDATION_MASK = 0x10;
	}
}
