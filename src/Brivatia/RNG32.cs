namespace Brivatia
{
    /// <summary>
    /// A small seeded random generator (32-bit linear congruential): the same seed always gives the
    /// same sequence, whatever UnityEngine.Random is doing.
    /// </summary>
    public struct RNG32
    {
        uint state;

        public RNG32(uint seed)
        {
            state = seed;
        }

        /// <summary>
        /// The next value in 0 up to but not including 1.
        /// </summary>
        public float GenFloat()
        {
            state = state * 1664525u + 1013904223u;
            return (state >> 8) * (1f / 16777216f);
        }

        /// <summary>
        /// The next value in min up to but not including max.
        /// </summary>
        public float GenFloat(float min, float max)
        {
            return min + (max - min) * GenFloat();
        }
    }
}
