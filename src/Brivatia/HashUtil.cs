namespace Brivatia
{
    /// <summary>
    /// Hash mixing for building a hash out of several values.
    /// </summary>
    public static class HashUtil
    {
        /// <summary>
        /// Mixes value into hash (one MurmurHash3 block step); the order of values matters.
        /// </summary>
        public static uint Crush32(uint value, uint hash)
        {
            value *= 0xcc9e2d51u;
            value = (value << 15) | (value >> 17);
            value *= 0x1b873593u;
            hash ^= value;
            hash = (hash << 13) | (hash >> 19);
            return hash * 5u + 0xe6546b64u;
        }
    }
}
