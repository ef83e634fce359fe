/*
 * Vertex structs laid out sequentially with no padding (Pack = 1), so their bytes follow field
 * order exactly wherever they are copied as raw vertex data.
 */
using System.Runtime.InteropServices;

namespace Velleza
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vertex2D
    {
        public Vec3 Pos;
        public Color Color;
        public Vec2 UV;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vertex3D
    {
        public Vec3 Pos;
        public Vec2 UV;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexP2T2
    {
        public Vec2 Pos;
        public Vec2 UV;
    }
}
