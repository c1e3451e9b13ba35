using System.Runtime.InteropServices;
using velleza.geom;

namespace velleza
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Quad
    {
        public Vec3 P1, P2, P3, P4;
        public Vec2 UV1, UV2, UV3, UV4;
        private float _x, _y, _width, _height;

        public void SetTexture(Texture2D texture)
        {
            UV1.X = texture.x1; UV1.Y = texture.y1;
            UV2.X = texture.x2; UV2.Y = texture.y2;
            UV3.X = texture.x3; UV3.Y = texture.y3;
            UV4.X = texture.x4; UV4.Y = texture.y4;
        }

        public void SetSize(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public void UpdateCache(Matrix2D m)
        {
            float x2 = _x + _width;
            float y2 = _y + _height;
            P1.X = _x * m.m00 + _y * m.m01 + m.m02; P1.Y = _x * m.m10 + _y * m.m11 + m.m12; P1.Z = 0f;
            P2.X = x2 * m.m00 + _y * m.m01 + m.m02; P2.Y = x2 * m.m10 + _y * m.m11 + m.m12; P2.Z = 0f;
            P3.X = x2 * m.m00 + y2 * m.m01 + m.m02; P3.Y = x2 * m.m10 + y2 * m.m11 + m.m12; P3.Z = 0f;
            P4.X = _x * m.m00 + y2 * m.m01 + m.m02; P4.Y = _x * m.m10 + y2 * m.m11 + m.m12; P4.Z = 0f;
        }
    }
}
