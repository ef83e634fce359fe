using System;

namespace Velleza {
	/// <summary>
	/// A horizontal slider: Ratio runs from 0 at the left to 1 at Width and follows the pointer
	/// while the bar is pressed. The first child is the thumb, placed at the ratio.
	/// </summary>
	public class ScrollBar : Group2D {
		float _ratio;
		bool _dragging;

		public ScrollBar() {
			OnPointerDown += sprite => _dragging = true;
			OnPointerUp += sprite => _dragging = false;
		}

		public float Ratio {
			get { return _ratio; }
			set {
				_ratio = Math.Clamp(value, 0, 1);
				if (FirstChild != null) FirstChild.X = _ratio * Width;
			}
		}

		public override void UpdateBehaviours(float time, bool isParentVisible) {
			base.UpdateBehaviours(time, isParentVisible);
			if (_dragging) Ratio = GlobalToLocal(Stage2D.I.pointerX, Stage2D.I.pointerY).x / Width;
		}
	}
}
