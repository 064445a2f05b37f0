/*
 * Scatters instanceCount copies of a mesh over the ground in a ring around the world origin and
 * draws them every frame with a single indirect instanced draw. Start fills a per-instance matrix
 * buffer and the indirect argument buffer, then binds them in a property block together with this
 * object's local-to-world matrix. Update issues the draw and calls Start again once OnDisable has
 * released the buffers. Nothing is built or drawn while the mesh or the material is missing.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace brivatia
{
    public class GPUAnimSpawnManager : MonoBehaviour
    {
        public GameObject spawnPrefab;
        public int instanceCount;
        public float min;
        public float max;

        [SerializeField] private Mesh instancedMesh;
        [SerializeField] private Material instancedMaterial;
        private uint[] args = new uint[5];
        private ComputeBuffer transformBuffer, argsBuffer;
        private Bounds currentBounds;
        private MaterialPropertyBlock materialRuntimeProperties;

        void Start()
        {
            if (instancedMesh == null || instancedMaterial == null)
            {
                return;
            }

            List<float4x4> matrices = new List<float4x4>();
            currentBounds = new Bounds();

            // Stride of 64 bytes, one float4x4 of sixteen 4-byte floats per instance.
            transformBuffer = new ComputeBuffer(instanceCount, 4 * 4 * 4);
            // Five uints in the layout DrawMeshInstancedIndirect reads: index count, instance
            // count, start index, base vertex and start instance (left at 0).
            argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
            materialRuntimeProperties = new MaterialPropertyBlock();

            for (int i = 0; i < instanceCount; i++)
            {
                float3 position = GetRandomInDonut(min, max);
                // The bounds start as a zero-size box at the origin, so they always include the
                // origin as well as every world position.
                currentBounds.Encapsulate(position);
                // Matrices are stored in this object's local space. The shader gets
                // _LocalToWorldMatrix to map them back to world space.
                float3 localPos = transform.InverseTransformPoint(position);
                // Each instance faces the world origin. Because y comes from the ground hit, that
                // facing can tilt.
                matrices.Add(float4x4.TRS(localPos,
                    quaternion.LookRotation(-Vector3.Normalize(position), Vector3.up), new Vector3(1, 1, 1)));
            }

            args[0] = instancedMesh.GetIndexCount(0);
            args[1] = (uint)instanceCount;
            args[2] = instancedMesh.GetIndexStart(0);
            args[3] = instancedMesh.GetBaseVertex(0);
            argsBuffer.SetData(args);
            transformBuffer.SetData(matrices);

            materialRuntimeProperties.SetBuffer("_TransformBuffer", transformBuffer);
            // The matrix is captured once, so moving this object afterwards has no effect until
            // Start runs again.
            materialRuntimeProperties.SetMatrix("_LocalToWorldMatrix", transform.localToWorldMatrix);
        }

        private void Update()
        {
            if (instancedMesh == null || instancedMaterial == null)
            {
                return;
            }

            if (argsBuffer == null)
            {
                // Once OnDisable has nulled the buffers, re-enabling rebuilds them with fresh
                // random positions.
                Start();
            }

            Graphics.DrawMeshInstancedIndirect(instancedMesh, 0, instancedMaterial, currentBounds, argsBuffer, 0,
                materialRuntimeProperties,
                UnityEngine.Rendering.ShadowCastingMode.Off, true, 0, null,
                UnityEngine.Rendering.LightProbeUsage.BlendProbes);
        }

        void OnDisable()
        {
            if (transformBuffer != null)
            {
                transformBuffer.Release();
                transformBuffer = null;
            }

            if (argsBuffer != null)
            {
                argsBuffer.Release();
                argsBuffer = null;
            }

            materialRuntimeProperties = null;
        }

        /// <summary>
        /// Picks a random heading about world Y and a distance between min and max from the origin,
        /// then snaps the height to the ground with a downward raycast. For example, min 10 and max
        /// 20 give a point 10 to 20 units out horizontally.
        /// </summary>
        public static Vector3 GetRandomInDonut(float min, float max)
        {
            Vector3 randomDir = Quaternion.AngleAxis(UnityEngine.Random.Range(1f, 360f), Vector3.up) * Vector3.forward;
            Ray ray = new Ray(Vector3.zero, randomDir);
            Vector3 centrePos = ray.GetPoint(UnityEngine.Random.Range(min, max));
            // The ray starts at y = 100 and reaches 200 units down to y = -100. Without a hit the
            // point stays at y = 100.
            centrePos.y = 100;
            Ray rayDown = new Ray(centrePos, Vector3.down);
            RaycastHit hit;
            if (Physics.Raycast(rayDown, out hit, 200))
            {
                centrePos.y = hit.point.y;
            }

            return centrePos;
        }
    }
}
