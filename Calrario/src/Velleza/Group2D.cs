namespace Velleza {
	/// <summary>
	/// Container sprite: inner padding, and an offset by which its children are shifted back
	/// (a Scroller's scroll position).
	/// </summary>
	public class Group2D : UISprite {
		public const int DEPTH_TOOLTIP = 1000;

		public float _paddingLeft;
		public float _paddingTop;
		public float _paddingRight;
		public float _paddingBottom;

		public virtual float GetChildOffsetX() {
			return 0;
		}

		public virtual float GetChildOffsetY() {
			return 0;
		}
	}
}
