namespace Velleza.Util
{
    /// <summary>
    /// Uniform random numbers from one shared generator.
    /// </summary>
    public static class Random
    {
        static readonly System.Random _random = new System.Random();

        /// <summary>
        /// From min up to, but not including, max.
        /// </summary>
        public static float Float(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// From min up to, but not including, max.
        /// </summary>
        public static int Int(int min, int max)
        {
            return _random.Next(min, max);
        }
    }
}
