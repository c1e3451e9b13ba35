using System;

namespace velleza
{
	public static class Mathf
	{
		public const float PI = MathF.PI;
		private const float DEG = PI / 180f;

		public static float Abs(float v) { return Math.Abs(v); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static long Max(long a, long b) { return Math.Max(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
		public static float SinDeg(float deg) { return MathF.Sin(deg * DEG); }
		public static float CosDeg(float deg) { return MathF.Cos(deg * DEG); }
		public static float Atan2Deg(float y, float x) { return MathF.Atan2(y, x) / DEG; }
	}
}
