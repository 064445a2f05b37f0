/*
 * Keeps a mesh's vertex positions in a GPU buffer and pushes them down with a compute shader
 * whenever a footstep event lands inside the renderer's bounds. OnEnable copies the mesh vertices
 * into that buffer and binds it to a private copy of the compute shader and to the renderer's
 * property block. It then subscribes to the footstep event, and OnDisable releases the buffers and
 * unsubscribes. Each footstep starts a pair of coroutines: the outer one re-binds that footstep's
 * sphere, and the inner one dispatches the kernel once per frame for a tenth of a second.
 */
using System;
using System.Collections;
using Unity.Collections;
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public class DeformableSurface : MonoBehaviour
    {
        public float minHeight = 0;
        int vertexCount;
        Mesh mesh;
        [SerializeField, HideInInspector]
        ComputeShader deformationCS;
        Bounds meshRendererBounds;
        MaterialPropertyBlock materialPropertyBlock;
        ComputeShader deformationCSInstance;
        int threadGroups;
        ComputeBuffer vertexBuffer;
        ComputeBuffer indirectArgsBuffer;
        int[] args;
        bool initialized;

        private void OnEnable()
        {
            materialPropertyBlock = new MaterialPropertyBlock();
            // A per-component copy, so parameters set here do not change other surfaces that
            // reference the same shader asset.
            deformationCSInstance = Instantiate(deformationCS);

            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            mesh = GetComponent<MeshFilter>().sharedMesh;
            // With no mesh, initialized stays false and the event is never subscribed, so
            // DeformMesh ignores every footstep.
            if (mesh == null)
                return;

            // These world-space bounds are captured once, so moving the object later does not
            // update this filter, nor the _LocalToWorld matrix sent below.
            meshRendererBounds = meshRenderer.bounds;
            vertexCount = mesh.vertexCount;
            deformationCSInstance.GetKernelThreadGroupSizes(0, out uint threadGroupSizeX, out uint _, out uint _);
            // Rounds up so every vertex gets a thread; for example, 1000 vertices with 64-thread
            // groups give 16 groups.
            threadGroups = Mathf.CeilToInt(vertexCount / (float)threadGroupSizeX);

            indirectArgsBuffer = new ComputeBuffer(1, sizeof(int) * 4, ComputeBufferType.IndirectArguments);
            // The first three values are the group counts that DispatchIndirect reads.
            args = new int[] { threadGroups, 1, 1, 0 };
            indirectArgsBuffer.SetData(args);

            vertexBuffer = new ComputeBuffer(vertexCount, sizeof(float) * 3);
            // The read-only mesh snapshot and the temporary native array are both disposed by the
            // using blocks once the positions are on the GPU.
            using (Mesh.MeshDataArray meshDataArray = Mesh.AcquireReadOnlyMeshData(mesh)) {
                Mesh.MeshData data = meshDataArray[0];
                using (NativeArray<Vector3> vertices = new NativeArray<Vector3>(vertexCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory)) {
                    data.GetVertices(vertices);
                    vertexBuffer.SetData(vertices);
                }
            }

            deformationCSInstance.SetBuffer(0, "_VertexBuffer", vertexBuffer);
            deformationCSInstance.SetInt("_VertexCount", vertexCount);
            deformationCSInstance.SetMatrix("_LocalToWorld", transform.localToWorldMatrix);
            // Sent only here, so a change to minHeight takes effect only after the component is
            // re-enabled.
            deformationCSInstance.SetFloat("_MinHeight", minHeight);

            // Reads the existing block first so properties already set on the renderer are kept;
            // the material then reads the same buffer the kernel writes.
            meshRenderer.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetBuffer("_VertexBuffer", vertexBuffer);
            meshRenderer.SetPropertyBlock(materialPropertyBlock);

            initialized = true;

            EntityComponentSurfaceDeformer.onFootstepEvent += DeformMesh;
        }

        private void OnDisable()
        {
            // Destroy is only allowed in play mode, and this component also runs in edit mode
            // because of ExecuteAlways.
            if (Application.isPlaying) {
                Destroy(deformationCSInstance);
            }
            else {
                DestroyImmediate(deformationCSInstance);
            }
            if (vertexBuffer != null) {
                vertexBuffer.Dispose();
                vertexBuffer.Release();
                vertexBuffer = null;
            }
            if (indirectArgsBuffer != null) {
                indirectArgsBuffer.Dispose();
                indirectArgsBuffer.Release();
                indirectArgsBuffer = null;
            }

            materialPropertyBlock = null;

            EntityComponentSurfaceDeformer.onFootstepEvent -= DeformMesh;
        }

        public void DeformMesh(Vector3 position, float radius, float strength)
        {

            // Footsteps outside the captured bounds are ignored.
            if (!initialized || !meshRendererBounds.Contains(position))
                return;

            deformationCSInstance.SetVector("_DeformationSphere", new Unity.Mathematics.float4(position, radius));

            StartCoroutine(DeformAtSphere(new Unity.Mathematics.float4(position, radius), DeformMeshCoroutine(strength)));
        }

        /// <summary>
        /// Wraps another coroutine so the sphere is set on the shared shader copy right before each
        /// of its steps, since several footsteps can be in flight at once.
        /// </summary>
        private IEnumerator DeformAtSphere(Unity.Mathematics.float4 sphere, IEnumerator steps)
        {
            while (true) {
                // Each footstep re-applies its own sphere before every dispatch step.
                deformationCSInstance.SetVector("_DeformationSphere", sphere);
                // MoveNext runs the inner coroutine up to its next yield, and that is where its
                // dispatch happens.
                if (!steps.MoveNext())
                    yield break;
                yield return steps.Current;
            }
        }

        private IEnumerator DeformMeshCoroutine(float strength)
        {
            float t = 0;
            float duration = 0.1f;
            // Spreads the strength over the expected number of frames, using the delta time of the
            // starting frame: a strength of 1 at 0.02 s per frame gives 0.1 / 0.02 = 5 frames of
            // 0.2 each.
            float _strength = strength / (duration / Time.deltaTime);
            deformationCSInstance.SetFloat("_DeformationStrength", _strength);
            // Dispatches once per frame until the summed frame times reach 0.1 s.
            while (t < duration) {
                t += Time.deltaTime;
                deformationCSInstance.DispatchIndirect(0, indirectArgsBuffer);
                yield return null;
            }
        }
    }
}
