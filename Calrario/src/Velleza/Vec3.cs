namespace Velleza {
	/// <summary>
	/// Three floats by value: animation key values and vertex positions.
	/// </summary>
	public struct Vec3 {
		public float X;
		public float Y;
		public float Z;

		public Vec3(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		public static Vec3 operator +(Vec3 a, Vec3 b) {
			return new Vec3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vec3 operator -(Vec3 a, Vec3 b) {
			return new Vec3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vec3 operator *(Vec3 a, float f) {
			return new Vec3(a.X * f, a.Y * f, a.Z * f);
		}
	}
}
