namespace Velleza {
	/// <summary>
	/// Two floats by value; also the UV and 2D position part of the vertex layouts.
	/// </summary>
	public struct Vec2 {
		public float X;
		public float Y;

		public Vec2(float x, float y) {
			X = x;
			Y = y;
		}

		public static bool operator ==(Vec2 a, Vec2 b) {
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vec2 a, Vec2 b) {
			return !(a == b);
		}

		public override bool Equals(object o) {
			return o is Vec2 v && v == this;
		}

		public override int GetHashCode() {
			return X.GetHashCode() * 31 + Y.GetHashCode();
		}
	}
}
