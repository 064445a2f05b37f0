/*
 * Generates an ocean mask on the GPU every frame and feeds it back to the CPU. A copy of a compute
 * shader writes into a square random-write render texture, dispatched indirectly from a small args
 * buffer. An async GPU readback then copies the result into a Texture2D, which becomes the
 * emission texture of the renderer's shared material and the shape texture of a child particle
 * system. Update requests a new readback only after the previous one is done, so at most one is
 * pending.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace brivatia
{
    public class OceanParticleSpawner : MonoBehaviour
    {
        public enum Resolution
        {
            _64,
            _128,
            _256,
            _512,
        }

        public Resolution resolution;
        [SerializeField, HideInInspector] ComputeShader oceanMaskCS;
        ComputeShader oceanMaskCSInstance;
        RenderTexture oceanMaskRT;
        public Texture2D oceanMask;
        public float timeOffset;

        int threadGroups;
        bool initialized = false;

        AsyncGPUReadbackRequest renderTextureRequest;
        Unity.Collections.NativeArray<Color> oceanMaskColors;

        ComputeBuffer indirectArgsBuffer;

        MeshRenderer meshRenderer;
        ParticleSystem particleSystem;
        ParticleSystem.ShapeModule shapeModule;

        int[] args;

        private void OnEnable()
        {
            // Each enum step doubles the size: _64 gives 64, and _256 gives 64 << 2 = 256.
            int getResolution = 64 << (int)resolution;
            oceanMaskRT = new RenderTexture(getResolution, getResolution, 0, GraphicsFormat.R8G8B8A8_UNorm);
            oceanMaskRT.enableRandomWrite = true;
            oceanMaskRT.Create();

            oceanMaskCSInstance = Instantiate(oceanMaskCS);
            oceanMaskCSInstance.GetKernelThreadGroupSizes(0, out uint threadGroupX, out _, out _);
            // Rounds up so the whole texture is covered; a 256 texture with an X group size of 8
            // gives 32.
            threadGroups = Mathf.CeilToInt(getResolution / (float)threadGroupX);

            oceanMask = new Texture2D(getResolution, getResolution, TextureFormat.ARGB32, false);
            meshRenderer = GetComponent<MeshRenderer>();

            oceanMaskCSInstance.SetTexture(0, "_OceanMask", oceanMaskRT);
            oceanMaskCSInstance.SetInt("_Height", getResolution);

            indirectArgsBuffer = new ComputeBuffer(1, 3 * sizeof(int), ComputeBufferType.IndirectArguments);

            // The X-based group count is used for both dimensions, with a single group in Z.
            args = new int[] { threadGroups, threadGroups, 1 };
            indirectArgsBuffer.SetData(args);

            renderTextureRequest = AsyncGPUReadback.Request(oceanMaskRT, 0, GraphicsFormat.R8G8B8A8_SRGB, OnRenderTextureAsyncReadbackRequestCompleted);
            initialized = true;

            particleSystem = GetComponentInChildren<ParticleSystem>();
            if (particleSystem != null)
            {
                shapeModule = particleSystem.shape;
            }
        }

        private void OnDisable()
        {
            Destroy(oceanMaskCSInstance);
            // Waits for any pending readback before the render texture it reads is released.
            renderTextureRequest.WaitForCompletion();
            oceanMaskRT.Release();
            Destroy(oceanMaskRT);
            Destroy(oceanMask);
            if (oceanMaskColors.IsCreated)
            {
                oceanMaskColors.Dispose();
            }
            DisposeBuffer();
        }

        private void Update()
        {
            if (initialized)
            {
                // Shifts only the y component of the global _Time vector, by timeOffset.
                oceanMaskCSInstance.SetVector("_Time", Shader.GetGlobalVector("_Time") + new Vector4(0, timeOffset, 0, 0));
                // _Bounds packs the object position into xyz and the renderer bounds' x extent
                // into w.
                oceanMaskCSInstance.SetVector("_Bounds", new Unity.Mathematics.float4(transform.position, meshRenderer.bounds.extents.x));

                oceanMaskCSInstance.DispatchIndirect(0, indirectArgsBuffer);

                if (renderTextureRequest.done)
                {
                    renderTextureRequest = AsyncGPUReadback.Request(oceanMaskRT, 0, GraphicsFormat.R8G8B8A8_SRGB, OnRenderTextureAsyncReadbackRequestCompleted);
                }
            }
        }

        void OnRenderTextureAsyncReadbackRequestCompleted(AsyncGPUReadbackRequest request)
        {
            // A failed readback is dropped, and the mask keeps its previous pixels.
            if (!request.hasError)
            {
                var requestColors = request.GetData<Color>();
                oceanMask.SetPixelData(requestColors, 0, 0);
                oceanMask.Apply();

                var ss = meshRenderer.sharedMaterial;
                ss?.SetTexture("STANDARDSURFACE_EMISSIONTEXTURE", oceanMask);
                shapeModule.texture = oceanMask;
            }
        }

        void DisposeBuffer()
        {
            if (indirectArgsBuffer != null)
            {
                indirectArgsBuffer.Dispose();
                indirectArgsBuffer.Release();
                indirectArgsBuffer = null;
            }
        }
    }
}
