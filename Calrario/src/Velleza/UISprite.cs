using System;
using System.Collections.Generic;

namespace Velleza {
	/// <summary>
	/// Sprite with a size, a colour and content drawn into its Canvas by RebuildContent. Its
	/// Animation children play on it, by name, through the Animation and QueueAnimation triggers.
	/// </summary>
	public class UISprite : Sprite2D {
		public enum DirectionEnum { Horizontal, Vertical, Both }

		public Canvas Canvas;
		public bool PixelSnapping;

		internal float _Width;
		internal float _Height;
		float _MaxWidth;
		uint _Color = 0xffffffff;

		/// <summary>0 means the content's own size.</summary>
		public float Width {
			get { return _Width; }
			set {
				if (value != _Width) {
					_Width = value;
					MarkContentInvalid();
				}
			}
		}

		public float Height {
			get { return _Height; }
			set {
				if (value != _Height) {
					_Height = value;
					MarkContentInvalid();
				}
			}
		}

		public float MaxWidth {
			get { return _MaxWidth; }
			set {
				_MaxWidth = value;
				MarkContentInvalid();
			}
		}

		/// <summary>ARGB.</summary>
		public uint Color {
			get { return _Color; }
			set {
				_Color = value;
				MarkContentInvalid();
			}
		}

		public bool Hidden {
			get { return !Visible; }
		}

		public override float GetNaturalWidth() {
			return _Width;
		}

		public override float GetNaturalHeight() {
			return _Height;
		}

		public virtual void RebuildContent() {
		}

		public override void InvalidateContent() {
			float width = GetNaturalWidth(), height = GetNaturalHeight();
			RebuildContent();
			if (width != GetNaturalWidth() || height != GetNaturalHeight()) {
				setFlags(Sprite2DFlags.INVALIDATION_MASK);
			}
		}

		/// <summary>
		/// Adds the textures this branch draws with, so a texture collection keeps them.
		/// </summary>
		public virtual void MarkTextures(HashSet<Texture2D> set) {
			for (var child = FirstChild; child != null; child = child.Next) {
				MarkTextures(child, set);
			}
		}

		/// <summary>
		/// MarkTextures for every UISprite in the branch, whatever sprite heads it (the stage).
		/// </summary>
		public static void MarkTextures(Sprite2D sprite, HashSet<Texture2D> set) {
			if (sprite is UISprite ui) {
				ui.MarkTextures(set);
			} else {
				for (var child = sprite.FirstChild; child != null; child = child.Next) {
					MarkTextures(child, set);
				}
			}
		}

		public override void Dispose() {
			base.Dispose();
			Canvas = null;
		}

		/// <summary>
		/// Write-only trigger: a comma list of animation names to play now; reads as "".
		/// </summary>
		public string Animation {
			get { return ""; }
			set { if (value != null) PlayAnimation(value.Split(","), false); }
		}

		/// <summary>
		/// Like Animation, but each one waits for the animations already running on its sprite.
		/// </summary>
		public string QueueAnimation {
			get { return ""; }
			set { if (value != null) PlayAnimation(value.Split(","), true); }
		}

		/// <summary>
		/// Plays on this sprite each Animation child named in names, and asks the other children
		/// the same for themselves. Returns the longest duration started.
		/// </summary>
		public float PlayAnimation(string[] names, bool queue) {
			float delay = 0;
			for (var child = FirstChild; child != null; child = child.Next) {
				if (child is Velleza.Animation animation) {
					if (animation.Enabled && Array.IndexOf(names, animation.Name) >= 0) {
						animation.Play(this, null, 1f, queue);
						delay = Math.Max(delay, animation.Duration(this));
					}
				} else {
					delay = Math.Max(delay, PlayAnimation(child, names, queue));
				}
			}
			return delay;
		}

		/// <summary>
		/// PlayAnimation on the first UISprite of each branch under a plain sprite (the stage).
		/// </summary>
		internal static float PlayAnimation(Sprite2D sprite, string[] names, bool queue) {
			if (sprite is UISprite ui) return ui.PlayAnimation(names, queue);
			float delay = 0;
			for (var child = sprite.FirstChild; child != null; child = child.Next) {
				delay = Math.Max(delay, PlayAnimation(child, names, queue));
			}
			return delay;
		}
	}
}
