/*
 * Generates pseudo-random numbers from one shared seed, taken once from System.Random and advanced
 * by a linear congruential step on each NextInt call. Every helper draws through NextFloat, which
 * scales the 15-bit result 0 to 32767 onto [0, 1].
 */
using System;

namespace velleza.util
{
    public static class Random
    {
        private static int _seed = new System.Random().Next();

        public static bool Bool()
        {
            return NextFloat() < 0.5f;
        }

        public static int Int(int from, int to)
        {
            // Truncation returns to only when NextFloat is exactly 1, so String picks its last
            // character only when NextInt returns 32767.
            return (int)(from + (to - from) * NextFloat());
        }

        public static float Float(float from, float to)
        {
            return from + (to - from) * NextFloat();
        }

        public static string String(int length, string charactersToUse = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789")
        {
            string value = "";
            for (int i = 0; i < length; i++)
            {
                value += charactersToUse[Int(0, charactersToUse.Length - 1)];
            }
            return value;
        }

        public static int NextInt()
        {
            _seed = 214013 * _seed + 2531011;
            return (_seed >> 16) & 0x7FFF;
        }

        public static float NextFloat()
        {
            return NextInt() / 32767f;
        }
    }
}
