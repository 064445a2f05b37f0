// Stands in for Cinemachine 2's utility extensions (Cinemachine.Utility.UnityQuaternionExtensions.Normalized) and
// for the namespace Cinemachine.PostFX, which src/ imports but uses nothing from (a namespace is only visible from
// another assembly when it holds a public type, so it gets one empty public static class).
using UnityEngine;

namespace Cinemachine.Utility
{
    public static class UnityQuaternionExtensions
    {
        /// <summary>The quaternion scaled to unit length (identity if it is zero).</summary>
        public static Quaternion Normalized(this Quaternion q)
        {
            float length = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (length < 1e-6f)
            {
                return Quaternion.identity;
            }
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }
    }
}

namespace Cinemachine.PostFX
{
    public static class ImportOnly
    {
    }
}
