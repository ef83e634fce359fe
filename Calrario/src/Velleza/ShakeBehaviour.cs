using System;

namespace Velleza {
	/// <summary>
	/// Jolts the sprite by up to Amount on each axis every frame for Duration ms after Delay ms,
	/// then puts it back.
	/// </summary>
	public class ShakeBehaviour : Behaviour {
		public float Amount;
		public float Duration;
		public float Delay;

		public override bool Update(float time) {
			if (time < Delay) return true;
			bool shaking = time - Delay < Duration;
			Parent.AnimX = shaking ? (Random.Shared.NextSingle() * 2 - 1) * Amount : 0;
			Parent.AnimY = shaking ? (Random.Shared.NextSingle() * 2 - 1) * Amount : 0;
			return shaking;
		}
	}
}
