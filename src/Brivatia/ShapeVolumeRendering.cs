/*
 * Adds an HDRP custom post-process that runs before the built-in post-processing. Setup creates a
 * material from each of two hidden shaders that is found and allocates two half-resolution colour
 * targets. Each frame, Render draws the camera image through each available material into its
 * target and publishes the target and its RTHandle scale as global shader values. It then copies
 * the camera image unchanged to the destination, and Cleanup releases the targets and destroys the
 * materials.
 */
using System;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace brivatia
{
    [Serializable, ExecuteAlways, VolumeComponentMenu("Post-processing/Custom/Shape Volume rendering")]
    public class ShapeVolumeRendering : CustomPostProcessVolumeComponent, IPostProcessComponent
    {
        Material bakedGISVMaterial;
        Material environmentSVMaterial;
        public RTHandle bakedGIshapeVolumesRT;
        public RTHandle environmentShapeVolumesRT;

        /// <summary>
        /// With neither shader found, IsActive is false and HDRP skips this pass.
        /// </summary>
        public bool IsActive() => bakedGISVMaterial != null || environmentSVMaterial != null;
        public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.BeforePostProcess;
        public override void Setup()
        {
            Shader bakedGISVShader = Shader.Find("Hidden/Shader/BakedGIShapeVolumeRendering");
            Shader environmentSVShader = Shader.Find("Hidden/Shader/EnvironmentShapeVolumeRendering");
            if (bakedGISVShader != null)
            {
                bakedGISVMaterial = new Material(bakedGISVShader);
            }
            if (environmentSVShader != null)
            {
                environmentSVMaterial = new Material(environmentSVShader);
            }

            // A scale of 0.5 makes the target follow the camera at half size on each axis, e.g.
            // 960 by 540 for a 1920 by 1080 camera.
            bakedGIshapeVolumesRT = RTHandles.Alloc(Vector2.one * 0.5f, colorFormat: GraphicsFormat.R8G8B8A8_SRGB, filterMode: FilterMode.Bilinear, wrapMode: TextureWrapMode.Clamp, name: "BakedGIShapeVolumesRT");
            environmentShapeVolumesRT = RTHandles.Alloc(Vector2.one * 0.5f, colorFormat: GraphicsFormat.R8G8B8A8_SRGB, filterMode: FilterMode.Bilinear, wrapMode: TextureWrapMode.Clamp, name: "EnvironmentShapeVolumesRT");
        }

        public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
        {
            // Without the baked GI material its side texture is skipped; the camera image is
            // still passed through below.
            if (bakedGISVMaterial != null)
            {
                // The material reads the camera colour through _InputTexture.
                bakedGISVMaterial.SetTexture("_InputTexture", source);
                HDUtils.BlitCameraTexture(cmd, source, bakedGIshapeVolumesRT, bakedGISVMaterial, 0);
                Shader.SetGlobalTexture("_GLOBAL_BakedGI_SVRT", bakedGIshapeVolumesRT);
                // Shaders sampling the global texture need this scale because an RTHandle can be
                // allocated larger than the area in use.
                Shader.SetGlobalVector("_GLOBAL_BakedGI_SVRT_Scale", bakedGIshapeVolumesRT.rtHandleProperties.rtHandleScale);
            }

            if (environmentSVMaterial != null)
            {
                environmentSVMaterial.SetTexture("_InputTexture", source);
                HDUtils.BlitCameraTexture(cmd, source, environmentShapeVolumesRT, environmentSVMaterial, 0);
                Shader.SetGlobalTexture("_GLOBAL_Environment_SVRT", environmentShapeVolumesRT);
                Shader.SetGlobalVector("_GLOBAL_Environment_SVRT_Scale", environmentShapeVolumesRT.rtHandleProperties.rtHandleScale);
            }

            HDUtils.BlitCameraTexture(cmd, source, destination);
        }

        /// <summary>
        /// Undoes everything Setup created: both targets are released and both materials destroyed.
        /// </summary>
        public override void Cleanup()
        {
            bakedGIshapeVolumesRT.Release();
            environmentShapeVolumesRT.Release();
            CoreUtils.Destroy(bakedGISVMaterial);
            CoreUtils.Destroy(environmentSVMaterial);
        }
    }
}
