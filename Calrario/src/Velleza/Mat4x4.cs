using OpenTK;

namespace Velleza {
	/// <summary>
	/// A 4x4 transform in row-vector order (point * matrix), as OpenTK's Matrix4 it holds.
	/// </summary>
	public struct Mat4x4 {
		public Matrix4 M;

		public static Mat4x4 operator *(Mat4x4 a, Mat4x4 b) {
			return new Mat4x4 { M = a.M * b.M };
		}
	}
}
