using Unity.Mathematics;
using Unity.Collections;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Extension helpers for float4x4 transforms, assuming column-major TRS matrices without shear.
    /// </summary>
    public static class MatrixHelper
    {
        // Decomposes a float4x4 matrix into translation, rotation, and scale components
        public static float3 GetTranslation(this float4x4 transform)
        {
            return new float3(transform.c3.x, transform.c3.y, transform.c3.z);
        }

        /// <summary>
        /// Uses the Z and Y columns as forward and up; forward is normalized before LookRotation,
        /// so scale does not leak into the rotation.
        /// </summary>
        public static quaternion GetRotation(this float4x4 transform)
        {
            // Extract the upper-left 3x3 part and convert it back to a quaternion
            return quaternion.LookRotation(math.normalize(transform.c2.xyz), transform.c1.xyz);
        }

        /// <summary>
        /// For TRS matrices c0..c2 have w of zero, so the length is the axis scale; a negative
        /// scale comes back positive.
        /// </summary>
        public static float3 GetLossyScale(this float4x4 transform)
        {
            // Calculate the scale by getting the length of the column vectors
            return new float3(
                math.length(transform.c0),
                math.length(transform.c1),
                math.length(transform.c2)
            );
        }

        // Decompose the matrix into separate translation, rotation, and scale components
        public static void Decompose(this float4x4 transform, out float3 translate, out quaternion rotation, out float3 scale)
        {
            translate = transform.GetTranslation();
            rotation = transform.GetRotation();
            scale = transform.GetLossyScale();
        }

        // Apply translation to a matrix
        public static float4x4 Translate(this float4x4 transform, float3 translation)
        {
            // Multiplying on the right applies the offset in local space, before the existing
            // rotation and scale.
            return math.mul(transform, float4x4.Translate(translation));
        }

        // Apply rotation to a matrix
        public static float4x4 Rotate(this float4x4 transform, quaternion rotation)
        {
            return math.mul(transform, new float4x4(rotation, new float3(0, 0, 0)));
        }

        // Apply scaling to a matrix
        public static float4x4 Scale(this float4x4 transform, float3 scale)
        {
            return math.mul(transform, float4x4.Scale(scale));
        }

        // Set the translation of the matrix, keeping rotation and scale intact
        public static float4x4 SetTranslation(this float4x4 transform, float3 translation)
        {
            // Round trips through Decompose, so any shear or mirroring in the input is lost.
            Decompose(transform, out _, out var rotation, out var scale);
            return float4x4.TRS(translation, rotation, scale);
        }

        // Set the rotation of the matrix, keeping translation and scale intact
        public static float4x4 SetRotation(this float4x4 transform, quaternion rotation)
        {
            Decompose(transform, out var translate, out _, out var scale);
            return float4x4.TRS(translate, rotation, scale);
        }

        // Set the scale of the matrix, keeping translation and rotation intact
        public static float4x4 SetScale(this float4x4 transform, float3 scale)
        {
            Decompose(transform, out var translate, out var rotation, out _);
            return float4x4.TRS(translate, rotation, scale);
        }
    }
}
