// Stands in for the Unity.Mathematics package (Random): a seeded random-number struct. The scripts only name the type.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        public uint state;

        /// A seed of 0 is not allowed by the package; it is kept out here by forcing the state odd.
        public Random(uint seed)
        {
            state = seed | 1u;
        }
    }
}
