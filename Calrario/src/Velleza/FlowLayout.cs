using System;

namespace Velleza {
	/// <summary>
	/// Lays its children out in rows, left to right inside the padding, starting a new row where
	/// the next child would pass Width (no limit while Width is 0). Background is left out of the
	/// rows and sized to the whole.
	/// </summary>
	public class FlowLayout : Group2D {
		public Sprite2D Background;

		float _contentWidth;
		float _contentHeight;

		public override float GetNaturalWidth() {
			return Width > 0 ? Width : _contentWidth;
		}

		public override float GetNaturalHeight() {
			return Height > 0 ? Height : _contentHeight;
		}

		public override void RebuildContent() {
			float x = _paddingLeft, y = _paddingTop, rowHeight = 0, right = 0;
			float limit = Width > 0 ? Width - _paddingRight : float.MaxValue;
			for (var child = FirstChild; child != null; child = child.Next) {
				if (child == Background) continue;
				child.InvalidateContentIfRequired();
				float width = child.GetNaturalWidth();
				if (x > _paddingLeft && x + width > limit) {
					x = _paddingLeft;
					y += rowHeight;
					rowHeight = 0;
				}
				child.Left = x;
				child.Top = y;
				x += width;
				rowHeight = Math.Max(rowHeight, child.GetNaturalHeight());
				right = Math.Max(right, x);
			}
			_contentWidth = right + _paddingRight;
			_contentHeight = y + rowHeight + _paddingBottom;
			if (Background is UISprite background) {
				background.Width = GetNaturalWidth();
				background.Height = GetNaturalHeight();
			}
		}
	}
}
