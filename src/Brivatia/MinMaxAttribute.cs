using System;
using UnityEngine;


namespace brivatia
{
    /// <summary>
    /// custom class attribute to use to annotate a Min Max Float Vector2
    /// usage: [MinMax(0f, 0.05f)] public Vector2 shakeStrengthRange = new Vector2(0f, 0.05f);
    /// NB: field must be a Vector2 type.
    /// 
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
    public class MinMaxAttribute : PropertyAttribute
    {
        /// <summary>
        /// Lower bound of the allowed range; nothing here checks that min is not above max.
        /// </summary>
        public float min;
        public float max;

        /// <summary>
        /// Both bounds are fixed at compile time because attribute arguments must be constants.
        /// </summary>
        public MinMaxAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
