using System.Runtime.InteropServices;

namespace Velleza {
	/// <summary>
	/// One RGBA colour, a byte a channel in that order, as the vertex layout stores it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Color {
		public byte Red;
		public byte Green;
		public byte Blue;
		public byte Alpha;
	}
}
