using System;
using System.Globalization;

namespace velleza.tween
{
    public static class Ease
    {
        private static Map<string, Func<float, float>> _registry = new Map<string, Func<float, float>>();

        public static float quadIn(float t)
        {
            return t * t;
        }

        public static float quadOut(float t)
        {
            return t * (2 - t);
        }

        public static float quadInOut(float t)
        {
            return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
        }

        public static float backOut(float t)
        {
            const float s = 1.70158f;
            t -= 1;
            return t * t * ((s + 1) * t + s) + 1;
        }

        public static float sineOut(float t)
        {
            return MathF.Sin(t * MathF.PI / 2);
        }

        public static void Register(string name, Func<float, float> ease)
        {
            _registry[name] = ease;
        }

        public static Func<float, float> Get(string name)
        {
            if (name == null || !name.StartsWith("Cubic:"))
            {
                return _registry[name];
            }
            var v = Array.ConvertAll(name.Substring(6).Split(','), p => float.Parse(p.Trim().TrimEnd('f', 'F'), CultureInfo.InvariantCulture));
            return new CubicBezier(v[0], v[1], v[2], v[3]).ease;
        }
    }
}
