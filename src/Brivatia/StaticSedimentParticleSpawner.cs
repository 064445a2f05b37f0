/*
 * Builds an emission mask for a particle system's mesh shape from the renderer's dissolve
 * settings. OnEnable allocates a float render texture, a private copy of the compute shader and an
 * indirect-dispatch buffer. It then reads the dissolve threshold and invert values, dispatches
 * kernel 0 and starts an asynchronous GPU readback. The readback callback copies the result into
 * an R8 Texture2D and assigns it as the shape texture. Update dispatches again when the threshold
 * changes and the previous readback has finished, and OnDisable waits for any pending readback
 * before releasing resources.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(MeshRenderer))]
    public class StaticSedimentParticleSpawner : MonoBehaviour
    {
        public enum Resolution
        {
            _16, _32, _64
        }

        public Resolution resolution;
        public ParticleSystem particleSystem;
        [Range(0, 3)]
        public int flowUVChannel;

        /// <summary>
        /// Starts at 1 and is replaced in OnEnable by the renderer's _AppearingDissolve value.
        /// </summary>
        private float threshold = 1f; // could be reset in the property block!
        // ! No way to know until fully baked or play mode!
        [SerializeField, HideInInspector]
        ComputeShader vfxMaskCS;
        ComputeShader vfxMaskCSInstance;
        RenderTexture vfxMaskRT;
        Texture2D vfxMask;

        MeshRenderer meshRenderer;
        MaterialPropertyBlock materialPropertyBlock;

        int threadGroups;
        bool initialized;
        ParticleSystem.ShapeModule shapeModule;

        UnityEngine.Rendering.AsyncGPUReadbackRequest renderTextureRequest;
        Unity.Collections.NativeArray<Color> vfxMaskColorsNativeArray;
        Color[] vfxMaskColors;

        ComputeBuffer indirectArgsBuffer;
        float invertedValue;
        int[] args;

        void OnEnable()
        {
            // 16 << resolution gives 16, 32 or 64 texels per side.
            int textureSize = 16 << (int)resolution;
            vfxMaskRT = new RenderTexture(textureSize, textureSize, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SFloat);
            // Random write access must be enabled before Create so the compute kernel can write
            // into the texture.
            vfxMaskRT.enableRandomWrite = true;
            vfxMaskRT.Create();

            // Each spawner works on its own copy of the compute shader, so its SetTexture and
            // SetFloat calls do not touch other spawners that share the asset.
            vfxMaskCSInstance = Instantiate(vfxMaskCS);

            vfxMaskCSInstance.GetKernelThreadGroupSizes(0, out uint xGroupSize, out uint yGroupSize, out uint zGroupSize);
            vfxMask = new Texture2D(textureSize, textureSize, TextureFormat.R8, false);

            // Only the x group size is used, for both axes. For example, a 64-texel texture with
            // 8-thread groups gives 8 groups, and 64 with 16-thread groups gives 4. Rounding up
            // covers sizes that are not a multiple of the group size.
            threadGroups = Mathf.CeilToInt(textureSize / (float)xGroupSize);

            vfxMaskCSInstance.SetTexture(0, "_VFXMask", vfxMaskRT);
            vfxMaskCSInstance.SetInt("_Height", textureSize);

            vfxMaskColors = new Color[textureSize * textureSize];

            indirectArgsBuffer = new ComputeBuffer(1, 4 * sizeof(uint), ComputeBufferType.IndirectArguments);
            // The x and y group counts are both threadGroups, with z set to 1.
            args = new int[] { threadGroups, threadGroups, 1, 0 };
            indirectArgsBuffer.SetData(args);
            
            // Handle threshold here
            meshRenderer = GetComponent<MeshRenderer>();
            materialPropertyBlock = new MaterialPropertyBlock();
            // Returning here leaves initialized false, so Update never dispatches again.
            if (meshRenderer == null || particleSystem == null)
            {
                // no mesh renderer or particle system, just return
                return;
            }
          
            // Values in a per-renderer property block take precedence over the shared material's
            // values.
            if (meshRenderer.HasPropertyBlock())
            {
                meshRenderer.GetPropertyBlock(materialPropertyBlock);
                threshold = materialPropertyBlock.GetFloat("_AppearingDissolve");
                invertedValue = materialPropertyBlock.GetFloat("_InvertAppearingDissolve");
            }
            else
            {
                threshold = meshRenderer.sharedMaterial.GetFloat("_AppearingDissolve");
                invertedValue = meshRenderer.sharedMaterial.GetFloat("_InvertAppearingDissolve");
            }
            // Both values must be set before the dispatch reads them.
            vfxMaskCSInstance.SetFloat("_Threshold", threshold);
            vfxMaskCSInstance.SetFloat("_Inverted", invertedValue);

            shapeModule = particleSystem.shape;
            shapeModule.textureUVChannel = flowUVChannel;
            // The shape module is a handle into the particle system, so these assignments apply to
            // the particle system directly.
            shapeModule.meshRenderer = meshRenderer;

            vfxMaskCSInstance.DispatchIndirect(0, indirectArgsBuffer);

            // The readback completes in a later frame and then calls the callback. The requested
            // format matches the render texture's format.
            renderTextureRequest = UnityEngine.Rendering.AsyncGPUReadback.Request(vfxMaskRT, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SFloat, (asyncRequest) => {
                // Called when the Rendertexture has been CPU readback, push this to shape module
                OnRenderTextureAsyncReadbackRequestCompleted(asyncRequest);

            });

            initialized = true;
        }

        void OnDisable()
        {
            // Waiting for the pending readback before Release keeps it from reading a texture that
            // has already been freed.
            Destroy(vfxMaskCSInstance);
            renderTextureRequest.WaitForCompletion();
            vfxMaskRT.Release();
            Destroy(vfxMaskRT);
            Destroy(vfxMask);
            if (vfxMaskColorsNativeArray.IsCreated)
            {
                vfxMaskColorsNativeArray = default;
            }
            if (indirectArgsBuffer != null)
            {
                indirectArgsBuffer.Dispose();
                indirectArgsBuffer.Release();
                indirectArgsBuffer = null;
            }
        }

        void Update()
        {
            float currentThreshold;
            // Nothing signals when the dissolve property changes, so it is polled every frame.
            // Only the threshold is refreshed here; _Inverted keeps the value read in OnEnable.
            if (meshRenderer.HasPropertyBlock())
            {
                meshRenderer.GetPropertyBlock(materialPropertyBlock);
                currentThreshold = materialPropertyBlock.GetFloat("_AppearingDissolve");
            }
            else
            {
                currentThreshold = meshRenderer.sharedMaterial.GetFloat("_AppearingDissolve");
            }

            // check dissolve threshold
            if (initialized && threshold != currentThreshold && renderTextureRequest.done)
            {
                threshold = currentThreshold;

                vfxMaskCSInstance.SetFloat("_Threshold", threshold);
                vfxMaskCSInstance.DispatchIndirect(0, indirectArgsBuffer);
                renderTextureRequest = UnityEngine.Rendering.AsyncGPUReadback.Request(vfxMaskRT, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SFloat, (asyncRequest) => {
                    // Called when the Rendertexture has been CPU readback, push this to shape module
                    OnRenderTextureAsyncReadbackRequestCompleted(asyncRequest);

                });
            }
        }

        void OnRenderTextureAsyncReadbackRequestCompleted(UnityEngine.Rendering.AsyncGPUReadbackRequest request)
        {
            // texture readback complete
            if (!request.hasError)
            {
                vfxMaskColorsNativeArray = request.GetData<Color>();
                // SetPixels needs a Color array, so the readback data is copied into the
                // preallocated array of textureSize squared entries. The R8 texture keeps only the
                // red channel, at 8-bit precision.
                vfxMaskColorsNativeArray.CopyTo(vfxMaskColors);
                vfxMask.SetPixels(vfxMaskColors);
                // Apply uploads the pixels to the GPU so the shape module can sample them.
                vfxMask.Apply();

                // push this texture to the shapeModule
                if (particleSystem != null)
                {
                    shapeModule.texture = vfxMask;
                }
            }
        }
    }
}
