using System;

namespace Velleza {
	/// <summary>
	/// Easing curves: progress 0..1 in, eased progress out (0 at 0, 1 at 1).
	/// </summary>
	public static class Ease {
		public static readonly Func<float, float> cubeOut = t => {
			t -= 1;
			return t * t * t + 1;
		};

		/// <summary>Overshoots by about 10% before settling.</summary>
		public static readonly Func<float, float> backOut = t => {
			t -= 1;
			return t * t * (2.70158f * t + 1.70158f) + 1;
		};

		/// <summary>Springs past 1 and swings back, with a 0.3 period.</summary>
		public static readonly Func<float, float> elasticOut = t =>
			MathF.Pow(2, -10 * t) * MathF.Sin((t - 0.075f) * 2 * MathF.PI / 0.3f) + 1;

		/// <summary>
		/// The CSS cubic-bezier curve through (0,0), (x1,y1), (x2,y2), (1,1): finds where the curve's
		/// x is the progress and returns its y there.
		/// </summary>
		public static Func<float, float> CubicBezier(float x1, float y1, float x2, float y2) {
			return t => {
				float low = 0, high = 1, s = t;
				for (int i = 0; i < 20; i++) {
					s = (low + high) / 2;
					if (Bezier(s, x1, x2) < t) low = s; else high = s;
				}
				return Bezier(s, y1, y2);
			};
		}

		static float Bezier(float s, float p1, float p2) {
			float u = 1 - s;
			return 3 * u * u * s * p1 + 3 * u * s * s * p2 + s * s * s;
		}
	}
}
