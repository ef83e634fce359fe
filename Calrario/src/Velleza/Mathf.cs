/*
 * Thin static wrappers over System.Math and MathF, giving the engine one place for max, min,
 * clamp, absolute value, rounding to int and sine or cosine of an angle in degrees.
 */
using System;

namespace Velleza
{
    /// <summary>
    /// Float math for the engine, with int overloads where callers keep whole numbers; angles in
    /// degrees.
    /// </summary>
    public static class Mathf
    {
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static long Max(long a, long b) { return Math.Max(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }

        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }

        /// <summary>
        /// Min is applied last, so when min is above max the result is always max: Clamp(5, 10, 3)
        /// gives 3.
        /// </summary>
        public static int Clamp(int value, int min, int max) { return Math.Min(Math.Max(value, min), max); }
        public static float Clamp(float value, float min, float max) { return Math.Min(Math.Max(value, min), max); }

        public static float Abs(float value) { return Math.Abs(value); }

        /// <summary>
        /// MathF.Round rounds a half to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static int Round(float value) { return (int)MathF.Round(value); }

        public static float SinDeg(float degrees) { return MathF.Sin(degrees * MathF.PI / 180f); }
        public static float CosDeg(float degrees) { return MathF.Cos(degrees * MathF.PI / 180f); }
    }
}
