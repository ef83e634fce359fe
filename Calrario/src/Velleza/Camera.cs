namespace Velleza {
	/// <summary>
	/// A view for the renderer: X/Y in screen pixels, the point it looks at and the size it covers.
	/// A Layer3D takes one as its first child.
	/// </summary>
	public class Camera : Sprite2D {
		public Vec3 LookAt;
		public Vec2 Size;
		public bool Is2D;
		/// <summary>Set when the view changed, so the renderer recomputes it.</summary>
		public bool Dirty;

		/// <summary>
		/// The distance at which one unit is one pixel, for a 60 degree vertical field of view:
		/// half the height over tan(30).
		/// </summary>
		public float CurrentZFor2D {
			get { return Size.Y * 0.866f; }
		}
	}
}
