using UnityEngine;
using Unity.Mathematics;

namespace brivatia
{
    /// <summary>
    /// Per-instance data for a painted object: a world TRS matrix plus the normal and texcoord
    /// sampled at the paint point.
    /// </summary>
    [System.Serializable]
    public class InstancedObjectData
    {
        public float4x4 transform;
        public float3 normal;
        public float2 texcoord;
        public Transform parentTransform;

        /// <summary>
        /// The position is pushed into the surface by insetAmount along the normalized surface
        /// normal, so a zero surface normal gives NaN positions.
        /// </summary>
        public InstancedObjectData(float3 worldPosition, float3 normal, float3 surfaceNormal,
            float scale, float2 texcoord, bool alignToSurfaceNormal, float insetAmount, float yRotation, Transform parentTransform)
        {
            // Move the position along the normal by the specified amount
            worldPosition -= math.normalize(surfaceNormal) * insetAmount;
            this.normal = normal;
            this.texcoord = texcoord;

            // Create a rotation quaternion
            quaternion rotation = alignToSurfaceNormal
                                        ? Quaternion.FromToRotation(Vector3.up, math.normalize(surfaceNormal))
                                        : Quaternion.identity;

            // Apply additional rotation around the Y axis
            rotation = rotation * Quaternion.AngleAxis(yRotation, Vector3.up);

            // Create a TRS (Translation-Rotation-Scale) matrix from the position, rotation, and scale
            transform = float4x4.TRS(worldPosition, rotation, scale);

            this.parentTransform = parentTransform;
        }

    }
}
