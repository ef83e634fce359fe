using System;
using System.Collections.Generic;

namespace Velleza {
	/// <summary>
	/// Root of the display tree. It maps the design area onto the screen: scaled to fit whole,
	/// centred, so global coordinates are screen pixels. It turns Input's pointer events into
	/// OnPointerDown/OnPointerUp on the sprite under the pointer and its ancestors.
	/// </summary>
	public class Stage2D : Sprite2D {
		public static Stage2D I { get; private set; }

		public Point2D designSize { get; private set; }
		public float scaleFactor { get; private set; }
		public Camera Camera { get; private set; }
		public bool ClearBackground = true;
		/// <summary>While not 0, scenes draw nothing.</summary>
		public int HideSceneCount;

		readonly List<Action> _later = new List<Action>();
		Sprite2D _pressed;

		Stage2D(Point2D designSize) {
			this.designSize = designSize;
			Camera = new Camera { Is2D = true };
			setFlags(Sprite2DFlags.IN_STAGE);
			Input.addPointerListener(OnPointer);
		}

		public static void Setup(Point2D designSize) {
			I = new Stage2D(designSize);
			I.OnResize();
		}

		public void OnResize() {
			Resize(Device.screenWidth, Device.screenHeight);
		}

		/// <summary>
		/// Fits the design area into the screen whole and centres it; the camera covers the screen.
		/// </summary>
		internal void Resize(float screenWidth, float screenHeight) {
			scaleFactor = Math.Min(screenWidth / designSize.x, screenHeight / designSize.y);
			Scale = scaleFactor;
			X = (screenWidth - designSize.x * scaleFactor) / 2;
			Y = (screenHeight - designSize.y * scaleFactor) / 2;
			Camera.Size = new Vec2(screenWidth, screenHeight);
			Camera.Dirty = true;
			for (var child = FirstChild; child != null; child = child.Next) {
				child.MarkContentInvalid();
			}
		}

		/// <summary>Screen pixels.</summary>
		public float pointerX {
			get { return Input.pointerX; }
		}

		public float pointerY {
			get { return Input.pointerY; }
		}

		/// <summary>The pointer in design units.</summary>
		public float ScaledPointerX {
			get { return (Input.pointerX - X) / scaleFactor; }
		}

		public float ScaledPointerY {
			get { return (Input.pointerY - Y) / scaleFactor; }
		}

		/// <summary>
		/// Write-only trigger: plays the named animations everywhere on the stage; reads as "".
		/// </summary>
		public string Animation {
			get { return ""; }
			set { if (value != null) UISprite.PlayAnimation(this, value.Split(","), false); }
		}

		/// <summary>
		/// Runs the action at the start of the next Update.
		/// </summary>
		public void InvokeLater(Action action) {
			lock (_later) _later.Add(action);
		}

		/// <summary>
		/// One frame: deferred actions, behaviours, then content rebuilt where marked invalid.
		/// </summary>
		public void Update() {
			Action[] later;
			lock (_later) {
				later = _later.ToArray();
				_later.Clear();
			}
			foreach (var action in later) action();
			UpdateBehaviours(Platform.GetTimer(), true);
			Validate(this);
		}

		static void Validate(Sprite2D sprite) {
			if (!sprite.Visible) return;
			for (Sprite2D child = sprite.FirstChild, next; child != null; child = next) {
				next = child.Next;
				Validate(child);
			}
			sprite.InvalidateContentIfRequired();
		}

		public void Render() {
			_globalFrameVersion++;
			Graphics.SetCamera(Camera);
			RenderSprite(this, true);
		}

		/// <summary>
		/// Draws a visible sprite's branch; alone, it does not take its parent's alpha.
		/// </summary>
		public void RenderSprite(Sprite2D sprite, bool alone) {
			if (!sprite.Visible) return;
			var parentAlpha = alone || sprite.Parent == null ? 1 : sprite.Parent._worldAlpha;
			sprite._worldAlpha = parentAlpha * sprite.Alpha * (1 + sprite.AnimAlpha);
			sprite.DrawChildren();
		}

		void OnPointer(int action, float x, float y) {
			if (action == Input.PointerDown) {
				_pressed = HitTest(x, y);
				for (Sprite2D s = _pressed, next; s != null; s = next) {
					next = s.Parent;
					s.OnPointerDown?.Invoke(_pressed);
				}
			} else if (action == Input.PointerUp) {
				var pressed = _pressed;
				_pressed = null;
				for (Sprite2D s = pressed, next; s != null; s = next) {
					next = s.Parent;
					s.OnPointerUp?.Invoke(pressed);
				}
			}
		}
	}
}
