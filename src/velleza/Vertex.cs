/*
 * Vertex structs for 2D, 3D and position-plus-UV geometry, laid out with byte packing.
 */
using System.Runtime.InteropServices;

namespace velleza
{
    /// <summary>
    /// Sequential layout with Pack = 1 keeps the fields in declared order with no padding between
    /// them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vertex2D
    {
        public const int Byte = 24;
        public Vec3 Pos;
        public Color Color;
        public Vec2 UV;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vertex3D
    {
        public const int Byte = 20;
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
