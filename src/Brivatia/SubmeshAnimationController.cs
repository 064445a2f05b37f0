/*
 * Deforms a skinned mesh's shared mesh on the GPU. On enable it copies the mesh positions and UV
 * sets 1 and 2 into compute buffers, binds them to a copy of the SubmeshAnimation kernel, and
 * dispatches it once. Each Update then sets time, collapse, rotation and both thresholds,
 * dispatches the kernel, and writes the returned positions into the mesh. On disable it resets the
 * parameters, writes the mesh once more, and disposes the buffers.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    [RequireComponent(typeof(SkinnedMeshRenderer))]
    public class SubmeshAnimationController : MonoBehaviour
    {
        [Range(-2, 2)] public float collapse = 0;
        [Range(-1, 1)] public float rotation = 0;
        [Range(0, 1)] public float debugFill = 0f;

        [HideInInspector] public float topDownThreshold = 1f;
        [HideInInspector] public float bottomUpThreshold = 1f;

        public ComputeShader submeshAnimationCS;
        public Texture2D noiseTexture;

        private Mesh mesh;
        private int vertexCount;
        private ComputeBuffer newPositionBuffer;
        private ComputeBuffer positionBuffer;
        private ComputeBuffer uv1Buffer;
        private ComputeBuffer uv2Buffer;
        private int kernelID;
        private int threadGroupSize;
        private Vector3[] positionArray;
        private float timer;
        private bool initialized = false;

        private void OnEnable()
        {
            // sharedMesh is edited in place, so every renderer using this mesh asset sees the
            // changes.
            mesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
            vertexCount = mesh.vertexCount;

            // Without a compute shader nothing is set up and initialized stays false, so Update
            // does nothing.
            if (submeshAnimationCS == null) { return; }
            // Works on a copy so the parameters set here do not affect other users of the asset.
            submeshAnimationCS = Instantiate(submeshAnimationCS);

            kernelID = submeshAnimationCS.FindKernel("SubmeshAnimation");

            SetupBuffers();
            SetupData();
            TransferData();
            InitializeData();
        }


        private void OnDisable()
        {
            if (submeshAnimationCS == null) { return; }
            // ResetData dispatches and reads back, so it has to run before the buffers are
            // disposed.
            ResetData();
            DisposeBuffers();
        }

        private void InitializeData()
        {
            // Both thresholds start at -0.5 for the first dispatch.
            submeshAnimationCS.SetFloat("_BottomUpThreshold", -0.5f);
            submeshAnimationCS.SetFloat("_TopDownThreshold", -0.5f);
            submeshAnimationCS.SetTexture(kernelID, "_NoiseTexture", noiseTexture);
            UpdateMesh();
        }

        private void ResetData()
        {
            submeshAnimationCS.SetFloat("_Collapse", 0);
            submeshAnimationCS.SetFloat("_Rotation", 0);
            // The thresholds are set to 2, with collapse and rotation at zero, for the final
            // dispatch before the buffers go.
            submeshAnimationCS.SetFloat("_BottomUpThreshold", 2);
            submeshAnimationCS.SetFloat("_TopDownThreshold", 2);
            UpdateMesh();
        }

        void Update()
        {
            if (initialized)
            {
                timer += Time.deltaTime;
                AnimateSubmeshes();
            }
        }

        private void SetupBuffers()
        {
            // Positions take 12 bytes per vertex and UVs take 8, with one element per vertex.
            newPositionBuffer = new ComputeBuffer(vertexCount, sizeof(float) * 3);
            positionBuffer = new ComputeBuffer(vertexCount, sizeof(float) * 3);
            uv1Buffer = new ComputeBuffer(vertexCount, sizeof(float) * 2);
            uv2Buffer = new ComputeBuffer(vertexCount, sizeof(float) * 2);
        }

        private void DisposeBuffers()
        {
            DisposeBuffer(newPositionBuffer);
            DisposeBuffer(positionBuffer);
            DisposeBuffer(uv1Buffer);
            DisposeBuffer(uv2Buffer);
        }

        private void DisposeBuffer(ComputeBuffer buffer)
        {
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
        }

        private void SetupData()
        {
            using (var meshDataArray = Mesh.AcquireReadOnlyMeshData(mesh))
            {
                var meshData = meshDataArray[0];

                // These native arrays only stage the data; it is copied into the buffers before
                // the using blocks dispose them.
                using (var meshPositions = new Unity.Collections.NativeArray<Vector3>(vertexCount, Unity.Collections.Allocator.Persistent, Unity.Collections.NativeArrayOptions.ClearMemory))
                {
                    using (var meshUVs1 = new Unity.Collections.NativeArray<Vector2>(vertexCount, Unity.Collections.Allocator.Persistent, Unity.Collections.NativeArrayOptions.ClearMemory))
                    {
                        using (var meshUVs2 = new Unity.Collections.NativeArray<Vector2>(vertexCount, Unity.Collections.Allocator.Persistent, Unity.Collections.NativeArrayOptions.ClearMemory))
                        {
                            meshData.GetVertices(meshPositions);
                            // Reads the second and third UV channels, indices 1 and 2.
                            meshData.GetUVs(1, meshUVs1);
                            meshData.GetUVs(2, meshUVs2);

                            positionBuffer.SetData(meshPositions);
                            uv1Buffer.SetData(meshUVs1);
                            uv2Buffer.SetData(meshUVs2);
                            positionArray = new Vector3[vertexCount];
                        }
                    }
                }

            }
        }

        private void TransferData()
        {
            submeshAnimationCS.GetKernelThreadGroupSizes(kernelID, out uint threadGroupX, out _, out _);
            // Rounds up to cover every vertex; 1000 vertices with a group size of 64 give 16
            // groups.
            threadGroupSize = Mathf.CeilToInt(vertexCount / (float)threadGroupX);

            submeshAnimationCS.SetBuffer(kernelID, "_NewPositionBuffer", newPositionBuffer);
            submeshAnimationCS.SetBuffer(kernelID, "_PositionBuffer", positionBuffer);
            submeshAnimationCS.SetBuffer(kernelID, "_UV1Buffer", uv1Buffer);
            submeshAnimationCS.SetBuffer(kernelID, "_UV2Buffer", uv2Buffer);
            submeshAnimationCS.SetInt("_VertexCount", vertexCount);
            initialized = true;
        }

        private void AnimateSubmeshes()
        {
            // When both thresholds and debugFill are at or below zero, no dispatch happens and the
            // mesh keeps its last vertices.
            if (bottomUpThreshold <= 0 && topDownThreshold <= 0 && debugFill <= 0) { return; }

            // timer advances in Update only while initialized.
            submeshAnimationCS.SetFloat("_Time", timer);
            submeshAnimationCS.SetFloat("_Collapse", collapse);
            submeshAnimationCS.SetFloat("_Rotation", rotation);
            // debugFill is added to both thresholds.
            submeshAnimationCS.SetFloat("_BottomUpThreshold", bottomUpThreshold + debugFill);
            submeshAnimationCS.SetFloat("_TopDownThreshold", topDownThreshold + debugFill);

            UpdateMesh();
        }

        private void UpdateMesh()
        {
            submeshAnimationCS.Dispatch(kernelID, threadGroupSize, 1, 1);
            // GetData waits for the dispatch to finish, then the positions are written back into
            // the mesh on the CPU.
            newPositionBuffer.GetData(positionArray);
            mesh.SetVertices(positionArray);
        }
    }
}
