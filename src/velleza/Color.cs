using System.Runtime.InteropServices;

namespace velleza
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Color
    {
        public byte Red;
        public byte Green;
        public byte Blue;
        public byte Alpha;

        public Color(byte r, byte g, byte b, byte a)
        {
            Red = r;
            Green = g;
            Blue = b;
            Alpha = a;
        }

        public void AssignAndPreMultiply(ref Color src, float alpha)
        {
            float a = src.Alpha / 255f * alpha;
            Red = (byte)(src.Red * a);
            Green = (byte)(src.Green * a);
            Blue = (byte)(src.Blue * a);
            Alpha = (byte)(src.Alpha * alpha);
        }
    }
}
