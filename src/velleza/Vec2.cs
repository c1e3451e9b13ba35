using System.Runtime.InteropServices;

namespace velleza
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vec2
    {
        public float X;
        public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
