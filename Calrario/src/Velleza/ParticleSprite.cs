using System.Collections.Generic;

namespace Velleza {
	/// <summary>
	/// Particle effect sprite: its systems emit from their Position while Active. The renderer
	/// stand-in draws no particles.
	/// </summary>
	public class ParticleSprite : Sprite2D {
		public bool Active;
		public List<ParticleSystem> Systems = new List<ParticleSystem> { new ParticleSystem() };

		public class ParticleSystem {
			public ParticleVec2 Position = new ParticleVec2(0, 0);
		}

		public class ParticleVec2 {
			public float X;
			public float Y;

			public ParticleVec2(float x, float y) {
				X = x;
				Y = y;
			}
		}
	}
}
