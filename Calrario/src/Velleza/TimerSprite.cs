using System;

namespace Velleza {
	/// <summary>
	/// Counts down to zero and shows the time left as H:MM:SS in its first Label child.
	/// </summary>
	public class TimerSprite : UISprite {
		long _end;

		/// <summary>Seconds from now.</summary>
		public int CountDown {
			set { _end = Platform.RealTime + value * 1000L; }
		}

		public override void UpdateBehaviours(float time, bool isParentVisible) {
			base.UpdateBehaviours(time, isParentVisible);
			var label = GetChild<Label>();
			if (label == null) return;
			var left = Math.Max(0, (_end - Platform.RealTime + 999) / 1000);
			var text = $"{left / 3600}:{left / 60 % 60:00}:{left % 60:00}";
			if (label.Text != text) label.Text = text;
		}
	}
}
