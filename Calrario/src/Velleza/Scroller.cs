/*
 * Scrollable container that moves a 2D camera over its children in response to drags, flings,
 * snapping and scroll requests made in code. RebuildContent measures the children into a scroll
 * range kept in topLeft and bottomRight, and drops pending motion when that range changes. Pointer
 * down starts a drag that UpdateBehaviours feeds through HandleDrag each frame. Pointer up turns
 * the tracked velocity into a snapped and clamped TargetPos, which later frames ease
 * CameraPosition toward. DrawChildren applies the camera while children draw, and OnChange plus an
 * optional sticky child follow the camera position.
 */
using System;
using Velleza;

namespace Velleza {
	public class Scroller : Group2D {
		Vec2 CameraOffset;
		Vec2 CameraPosition;
		Point2D DragPos, LastTouchPos; float DragTime;
		Point2D TargetPos;
		Point2D Velocity;
		Point2D LateTargetPos;
		public float Elastic {get; set;}
		public float ItemSnapX;
		public float ItemSnapY;

		bool OnScrolledTriggered;
		public Action<Sprite2D> OnScrolled;
		public Action<Sprite2D> OnPageScrolled;
		public Action<Sprite2D> OnChange;
		public Action<Sprite2D> OnCancel;
		public Action<Sprite2D> OnDragStarted;
		public float ScaleFactor;

		internal float ChangeX;
		internal float ChangeY;

		public Sprite2D _Sticky;
		public Sprite2D Sticky {
			get { return _Sticky; }
			set {
				_Sticky = value;

				// Resetting ChangeX and ChangeY to -1 makes the next update treat the position as
				// changed and reposition the new sticky child.
				ChangeX = ChangeY = -1;
			}
		}

		string _StickyName = null;
		public string StickyName {
			get { return _StickyName;  }
			set { _StickyName = value; UpdateStickyName(); }
		}

		private void UpdateStickyName() {
			if (_StickyName != null) {
				Sticky = GetChildByNameRecursive(_StickyName);
			} else {
				Sticky = null;
			}
		}

		/// <summary>
		/// float.MaxValue does not match a real offset, so the first DrawChildren builds the
		/// camera.
		/// </summary>
		Vec2 PreviousCameraOffset = new Vec2(float.MaxValue, 0);
		Vec2 PreviousCameraPosition = new Vec2(float.MaxValue, 0);
		Camera Camera = new Camera();

		public int PrevValue;

		Point2D topLeft = new Point2D();
		Point2D bottomRight = new Point2D();

		public UISprite.DirectionEnum Direction = UISprite.DirectionEnum.Both;

		public Scroller() {
			OnPointerDown += _onPointerDown;
			OnPointerUp   += _onPointerUp;
			Interactive = InteractiveChildren = true;
		}

		public override void RebuildContent() {
			float previousLeft = topLeft.x, previousTop = topLeft.y;
			float previousRight = bottomRight.x, previousBottom = bottomRight.y;

			Sprite2D item = FirstChild;
			topLeft.setTo(float.PositiveInfinity, float.PositiveInfinity);
			bottomRight.setTo(0, 0);
			for (; item != null; item = item.Next) {
				item.InvalidateContentIfRequired();
				topLeft.setTo(
					Mathf.Min(topLeft.x, item.Left),
					Mathf.Min(topLeft.y, item.Top)
				);
				bottomRight.setTo(
					Mathf.Max(bottomRight.x, item.Right),
					Mathf.Max(bottomRight.y, item.Bottom)
				);

			}

			// No elements included and bounds cannot be calculated
			if (float.IsPositiveInfinity(topLeft.x)) topLeft.x = 0;
			if (float.IsPositiveInfinity(topLeft.y)) topLeft.y = 0;

			// Calculate actual bounds
			var bbWidth = bottomRight.x - topLeft.x;
			// The child bounds are turned into a scroll range: bottomRight becomes content size
			// minus view size, plus padding. E.g. children spanning x 0 to 1500 in a 1000-wide
			// scroller give a range of 0 to 500; content that fits gives 0 to 0 and cannot scroll
			// on that axis.
			if (bbWidth > GetNaturalWidth()) {
				bottomRight.x = bbWidth - GetNaturalWidth();
			} else {
				topLeft.x = 0;
				bottomRight.x = 0;
			}
			var bbHeight = bottomRight.y - topLeft.y;
			if (bbHeight > GetNaturalHeight()) {
				bottomRight.y = bbHeight - GetNaturalHeight();
			} else {
				topLeft.y = 0;
				bottomRight.y = 0;
			}

			if (bottomRight.y > 0) {
				bottomRight.y += this._paddingBottom + this._paddingTop;
			}
			if (bottomRight.x > 0) {
				bottomRight.x += this._paddingRight + this._paddingLeft;
			}
			CameraOffset.X = -this._paddingLeft;
			CameraOffset.Y = -this._paddingTop;
			if (
				previousLeft != topLeft.x      || previousTop     != topLeft.y ||
				previousRight != bottomRight.x || previousBottom != bottomRight.y
			) {
				// A changed range drops any drag or animation in progress, since its target may
				// now lie outside the range.
				TargetPos = LastTouchPos = DragPos = null;
			}
			if (DragPos == null && TargetPos == null) {
				// A LateScrollX/Y request waits for this rebuild so it is clamped against the real
				// range, then is applied at once instead of animated.
				TargetPos = LateTargetPos ?? new Point2D(CameraPosition.X, CameraPosition.Y);
				ApplySnapping();
				ClampTarget();

				if (LateTargetPos != null) {
					CameraPosition.X = TargetPos.x;
					CameraPosition.Y = TargetPos.y;
					TargetPos = LateTargetPos = null;
				}

				OnScrolled?.Invoke(this);
			}
			ChangeX = ChangeY = -1;
			UpdateStickyName();

			setFlags(Sprite2DFlags.INVALIDATION_MASK);

			// Forces DrawChildren to rebuild the camera after a content change.
			PreviousCameraOffset = PreviousCameraPosition = new Vec2(float.MaxValue, float.MaxValue);
		}
		
		/// <summary>
		/// Records the pointer in stage-scaled coordinates and the time so HandleDrag can compute
		/// deltas and velocity; clearing TargetPos cancels a running animation.
		/// </summary>
		private void _onPointerDown(Sprite2D sprite) {
			DragPos = new Point2D(Stage2D.I.ScaledPointerX, Stage2D.I.ScaledPointerY);
			LastTouchPos = new Point2D(DragPos.x, DragPos.y);
			DragTime = Platform.GetTimer();
			TargetPos = null;
			Velocity = new Point2D();
			OnDragStarted?.Invoke(this);
			OnScrolledTriggered = false;
		}

		/// <summary>
		/// Rounds each axis that has a positive snap size to the nearest multiple; e.g. ItemSnapX
		/// 100 turns x 249 into 200 and x 250 into 300.
		/// </summary>
		void ApplySnapping() {
			// Apply itemSnapX/Y
			if (ItemSnapX > 0 || ItemSnapY > 0) {
				if (TargetPos == null) TargetPos = new Point2D(CameraPosition.X, CameraPosition.Y);
				if (ItemSnapX > 0) {
					int snapX = (int) (TargetPos.x / ItemSnapX);
					if (TargetPos.x % ItemSnapX >= ItemSnapX / 2) snapX++;
					TargetPos.x = snapX * ItemSnapX;
				}
				if (ItemSnapY > 0) {
					int snapY = (int) (TargetPos.y / ItemSnapY);
					if (TargetPos.y % ItemSnapY >= ItemSnapY / 2) snapY++;
					TargetPos.y = snapY * ItemSnapY;
				}
			}
		}

		/// <summary>
		/// Clamps into the range from RebuildContent; callers run this after snapping so a snapped
		/// value cannot leave the range.
		/// </summary>
		void ClampTarget() {
			if (TargetPos != null) {
				// Clamp
				TargetPos.x = Mathf.Min(Mathf.Max(TargetPos.x, topLeft.x), bottomRight.x);
				TargetPos.y = Mathf.Min(Mathf.Max(TargetPos.y, topLeft.y), bottomRight.y);
			}
		}

		/// <summary>
		/// A fling of at least 10 on either axis projects the target 0.8 of the velocity ahead,
		/// opposite to the finger because dragging moves the camera the other way; e.g. Velocity.x
		/// 500 from camera x 100 gives -300, then clamped to 0.
		/// </summary>
		void _onPointerUp(Sprite2D sprite) {
			if (	Mathf.Abs(Velocity.x) >= 10 ||
					Mathf.Abs(Velocity.y) >= 10
			) {
				TargetPos = new Point2D(
					CameraPosition.X - Velocity.x*0.8f,
					CameraPosition.Y - Velocity.y*0.8f
				);
			} else {
				TargetPos = new Point2D(CameraPosition.X, CameraPosition.Y);
			}
			DragPos = LastTouchPos = null;
			ApplySnapping();
			ClampTarget();
		}

		private void HandleDrag() {
			float deltaX = Stage2D.I.ScaledPointerX - LastTouchPos.x;
			float deltaY = Stage2D.I.ScaledPointerY - LastTouchPos.y;

			// An axis with no scroll range, or one excluded by Direction, gets no movement.
			if (bottomRight.x == 0) {
				deltaX = 0;
			}
			if (bottomRight.y == 0) {
				deltaY = 0;
			}

			switch (Direction) {
				case UISprite.DirectionEnum.Horizontal:
					deltaY = 0;
					break;
				case UISprite.DirectionEnum.Vertical:
					deltaX = 0;
					break;
			}
			

			// Only a single-direction scroller is elastic: the camera may pass the range by up to
			// Elastic and the drag is damped the further out it is; e.g. Elastic 100 at X -40
			// gives multiply (100-40)/100*0.5 = 0.3. Inside the range multiply stays 1.
			if (Elastic > 0) {
				float multiply = 1.0f;
				switch (Direction) {
					case UISprite.DirectionEnum.Horizontal:
						CameraPosition.X = Mathf.Clamp(CameraPosition.X, -Elastic, bottomRight.x + Elastic);
					if (CameraPosition.X < 0) {
						multiply = (Math.Abs(Elastic - Math.Abs(CameraPosition.X)) / Elastic) * 0.5f;
					} else if (CameraPosition.X >= bottomRight.x) {
						multiply = (Math.Abs(Elastic - Math.Abs(CameraPosition.X - bottomRight.x)) / Elastic) * 0.5f;
					}
					deltaX *= multiply;
					break;
					case UISprite.DirectionEnum.Vertical:
						CameraPosition.Y = Mathf.Clamp(CameraPosition.Y, -Elastic, bottomRight.y + Elastic);
						if (CameraPosition.Y < 0) {
							multiply = (Math.Abs(Elastic - Math.Abs(CameraPosition.Y)) / Elastic) * 0.5f;
						} else if (CameraPosition.Y >= bottomRight.y) {
							multiply = (Math.Abs(Elastic - Math.Abs(CameraPosition.Y - bottomRight.y)) / Elastic) * 0.5f;
						}
						deltaY *= multiply;
						break;
				}



				
			}

			CameraPosition.X -= deltaX;
			CameraPosition.Y -= deltaY;



			// Velocity is 1000 times the delta per elapsed timer unit, with +1 preventing division
			// by zero, blended 80/20 with the previous value; e.g. delta 10 over 19 units gives
			// 500.
			float elapsed = Platform.GetTimer() - DragTime;
			DragTime = Platform.GetTimer();

			float velX = ((1000*deltaX) / (1+elapsed));
			float velY = ((1000*deltaY) / (1+elapsed));
			Velocity.setTo(0.8f*velX + 0.2f*Velocity.x, 0.8f*velY + 0.2f*Velocity.y);

			LastTouchPos.setTo(Stage2D.I.ScaledPointerX, Stage2D.I.ScaledPointerY);
		}

		/// <summary>
		/// Each frame either follows the pointer or moves 10% of the remaining distance toward
		/// TargetPos, landing exactly once within 1 unit; e.g. 100 away moves 10.
		/// </summary>
		public override void UpdateBehaviours(float time, bool isParentVisible) {
			base.UpdateBehaviours(time, isParentVisible);
			if (DragPos != null) {
				HandleDrag();
			} else if (TargetPos != null) {
				float deltaX = TargetPos.x - CameraPosition.X;
				float deltaY = TargetPos.y - CameraPosition.Y;

				float absDeltaX = Mathf.Abs(deltaX);
				float absDeltaY = Mathf.Abs(deltaY);

				// Within 5 units on both axes the scroll callbacks fire once per approach;
				// OnCancel fires when the page index did not change, otherwise PrevValue is
				// updated.
				bool isNearTarget = (absDeltaX < 5) && (absDeltaY < 5);

				if (isNearTarget) {
					if (!OnScrolledTriggered) {
						OnScrolledTriggered = true;
						OnScrolled?.Invoke(this);
						OnPageScrolled?.Invoke(this);
						if (PrevValue == Value) {
							OnCancel?.Invoke(this);
						}else {
							PrevValue = Value;
						}
					}
				} else {
					OnScrolledTriggered = false;
				}

				if (absDeltaX < 1 && absDeltaY < 1) {
					CameraPosition.X = TargetPos.x;
					CameraPosition.Y = TargetPos.y;
					TargetPos = null;
				} else {
					CameraPosition.X += deltaX*0.1f;
					CameraPosition.Y += deltaY*0.1f;
				}
			}

			// A reset to -1 elsewhere forces this report on the next frame.
			if (ChangeX != CameraPosition.X || ChangeY != CameraPosition.Y) {
				ChangeX = CameraPosition.X;
				ChangeY = CameraPosition.Y;

				// Trigger OnChange
				OnChange?.Invoke(this);

				// Update sticky
				if (_Sticky != null && !_Sticky.IsDisposed && _Sticky.Parent != null) {
					// Calculate sticky coordinate in item coordinate (remove animX from the result)
					var stickyX = _Sticky.X - _Sticky.AnimX;
					var stickyY = _Sticky.Y - _Sticky.AnimY;

					// Calculate {top/bottom/left/right} in "item" coordinates
					var point = _Sticky.Parent.ToCoordinateSystem(this, stickyX, stickyY);
					var top = point.y - _Sticky.PivotY * _Sticky.GetNaturalHeight();
					var bottom = point.y + (1 - _Sticky.PivotY) * _Sticky.GetNaturalHeight();
					var left = point.x - _Sticky.PivotX * _Sticky.GetNaturalWidth();
					var right = point.x + (1 - _Sticky.PivotX) * _Sticky.GetNaturalWidth();

					// Calculate animX of the _Sticky so it becomes 0 relative to the item
					if (Direction == UISprite.DirectionEnum.Horizontal) {
						// The sticky child is shifted to stay inside the visible span from
						// CameraPosition to CameraPosition plus width and raised to depth 9999
						// while pinned; e.g. camera 300 and sticky left 250 gives AnimX 50.
						if (CameraPosition.X > left) {
							_Sticky.AnimX = (float)Math.Round(CameraPosition.X - left);
							_Sticky.Depth = 9999;
						} else  if (CameraPosition.X + GetNaturalWidth() < right) {
							_Sticky.AnimX = (float)Math.Round(CameraPosition.X + GetNaturalWidth() - right);
							_Sticky.Depth = 9999;
						} else {
							_Sticky.AnimX = 0;
						}
					} else if (Direction == UISprite.DirectionEnum.Vertical) {
						if (CameraPosition.Y > top) {
							_Sticky.AnimY = (float)Math.Round(CameraPosition.Y - top);
							_Sticky.Depth = 9999;

						} else if (CameraPosition.Y + GetNaturalHeight() < bottom) {
							_Sticky.AnimY = (float)Math.Round(CameraPosition.Y + GetNaturalHeight() - bottom);
							_Sticky.Depth = 9999; 
						} else {
							_Sticky.AnimY = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Children are drawn shifted by the camera position plus the padding offset set in
		/// RebuildContent.
		/// </summary>
		public override float GetChildOffsetX() {
			return CameraPosition.X + CameraOffset.X;
		}

		public override float GetChildOffsetY() {
			return CameraPosition.Y + CameraOffset.Y;
		}

		/// <summary>
		/// Jumps without animation: ScrollXAnimated snaps and clamps the target, which is then
		/// copied to the camera. Ignored during a drag.
		/// </summary>
		public float ScrollX {
			get { return CameraPosition.X; }
			set {
				if (DragPos == null) { //當滑鼠沒有在捲動畫面時
					ScrollXAnimated = value;
                    CameraPosition.X = TargetPos.x;
                    CameraPosition.Y = TargetPos.y;
                    TargetPos = null;
					OnScrolled?.Invoke(this);
					OnPageScrolled?.Invoke(this);
                }
            }
		}

		public float ScrollXAnimated {
			get { return CameraPosition.X; }
			set {
				TargetPos = new Point2D(value, CameraPosition.Y);
				DragPos = LastTouchPos = null;
				ApplySnapping();
				ClampTarget();
			}
		}

		public float ScrollY {
			get { return CameraPosition.Y; }
			set {
				if (DragPos == null) { //當滑鼠沒有在捲動畫面時
					ScrollYAnimated = value;
                    CameraPosition.X = TargetPos.x;
                    CameraPosition.Y = TargetPos.y;
                    TargetPos = null;
					OnScrolled?.Invoke(this);
					OnPageScrolled?.Invoke(this);
                }
            }
		}

		public float ScrollYAnimated {
			get { return CameraPosition.Y; }
			set {
				TargetPos = new Point2D(CameraPosition.X, value);
				DragPos = LastTouchPos = null;
				ApplySnapping();
				ClampTarget();
			}
		}

		/// <summary>
		/// Stored until the next RebuildContent, which applies it against the measured range.
		/// </summary>
		public float LateScrollX {
			set { LateTargetPos = new Point2D(value, CameraPosition.Y); }
		}

		public float LateScrollY {
			set { LateTargetPos = new Point2D(CameraPosition.X, value); }
		}

		/// <summary>
		/// Page index along the scroll direction, using Y only for Vertical; e.g. ScrollX 450 with
		/// ItemSnapX 150 gives 3.
		/// </summary>
		public int Value {
			get { return Mathf.Round(Direction == UISprite.DirectionEnum.Vertical ? ScrollY / ItemSnapY : ScrollX / ItemSnapX); }
			set {
				if (Direction == UISprite.DirectionEnum.Vertical) {
	                ScrollY = ItemSnapY * value;
				} else {
					ScrollX = ItemSnapX * value;
				}
			}
		}

		public int LateValue {
			get {
				return Value;
			}
			set {
                if (Direction == UISprite.DirectionEnum.Vertical) {
                    LateScrollY = ItemSnapY * value;
                } else {
                    LateScrollX = ItemSnapX * value;
                }
            }
		}

		/// <summary>
		/// The getter divides by the range width, at least 1; the setter clamps to 0..1 and maps
		/// the value onto the range from topLeft.
		/// </summary>
		public float RatioX {
			get { return ScrollX / Mathf.Max(Mathf.Abs(bottomRight.x - topLeft.x), 1); }
			set {
				value = Mathf.Clamp(value, 0, 1);
				ScrollX = value * Mathf.Abs(bottomRight.x - topLeft.x) + topLeft.x;
			}
		}

		public float RatioY {
			get { return ScrollY / Mathf.Max(Mathf.Abs(bottomRight.y - topLeft.y), 1); }
			set {
				value = Mathf.Clamp(value, 0, 1);
				ScrollY = value * Mathf.Abs(bottomRight.y - topLeft.y) + topLeft.y;
			}
		}

		/// <summary>
		/// Animated scroll on both axes, snapped and clamped like a fling; cancels a drag.
		/// </summary>
		public void ScrollTo(float x, float y) {
			TargetPos = new Point2D(x, y);
			DragPos = LastTouchPos = null;
			ApplySnapping();
			ClampTarget();
		}

		public override void MarkContentInvalid() {
			base.MarkContentInvalid();
		}

        /// <summary>
        /// The camera is rebuilt only when offset or position changed: position times scale factor
        /// (ScaleFactor, or the stage's when it is 0) plus the enclosing camera's position, so
        /// nested cameras add up. The previous camera is restored after drawing.
        /// </summary>
        public override void DrawChildren() {
			var prevCamera = Graphics.CurrentCamera;

            if (PreviousCameraOffset != CameraOffset || PreviousCameraPosition != CameraPosition) {
				var scaleFactor = (ScaleFactor == 0) ? Stage2D.I.scaleFactor : ScaleFactor;

				var posX = (CameraPosition.X + CameraOffset.X)*scaleFactor + prevCamera.X;
				var posY = (CameraPosition.Y + CameraOffset.Y)*scaleFactor + prevCamera.Y;
                Camera.Size = new Vec2(Device.WindowWidth, Device.WindowHeight);
                Camera.LookAt = new Vec3(posX, posY, 0);
                Camera.X = Camera.LookAt.X;
                Camera.Y = Camera.LookAt.Y;

				Camera.Is2D = true;
                Camera.Dirty = true;
                PreviousCameraOffset = CameraOffset;
                PreviousCameraPosition = CameraPosition;
            }

            Graphics.SetCamera(Camera);
            base.DrawChildren();
            Graphics.SetCamera(prevCamera);
        }
    }
}
