/*
 * HDRP custom post-process volume component that composites a water line, underwater tint,
 * distortion, fog, chromatic aberration and caustics over the camera image. It runs before HDRP's
 * own post-processing. Setup finds the hidden shader, builds a material and allocates two
 * quarter-size render targets. Render copies every volume parameter into the material on each call
 * and blits source to destination through shader pass 0. Cleanup releases the targets and destroys
 * the material.
 */
using System;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Serialization;

/// <summary>
/// VolumeComponentMenu makes the component addable to a Volume profile under this menu path.
/// </summary>
[Serializable, VolumeComponentMenu("Post-processing/Custom/UnderwaterTransitionMask")]
public class UnderwaterTransitionMask : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    /// <summary>
    /// Explicit on/off switch, separate from the volume's weight. IsActive reports false while it
    /// is unset.
    /// </summary>
    public BoolParameter isActive = new BoolParameter(false);
    public FloatParameter waterHeight = new FloatParameter(0.0f);
    public ClampedFloatParameter waterLineWidth = new ClampedFloatParameter(0.02f, 0.0f, 1.0f);
    public ClampedFloatParameter waterLineSmoothness = new ClampedFloatParameter(0.0f, 0.01f, 1.0f);
    public ColorParameter waterLineColor = new ColorParameter(Color.white);
    public ColorParameter underwaterTint = new ColorParameter(Color.white);
    public TextureParameter distortionTexture = new TextureParameter(null);
    public Vector2Parameter distortionTextureScaling = new Vector2Parameter(new Vector2(1, 1));
    public Vector2Parameter distortionTexturePanningSpeed = new Vector2Parameter(new Vector2(0, 0));
    public FloatParameter distortionAmount = new FloatParameter(0.0f);
    public FloatParameter fogDistance = new FloatParameter(100.0f);
    public ColorParameter fogColor = new ColorParameter(Color.white);
    public FloatParameter chromaticAberration = new FloatParameter(0.0f);
    public TextureParameter causticsTexture = new TextureParameter(null);
    public Vector2Parameter causticsTiling = new Vector2Parameter(new Vector2(1, 1));
    public Vector2Parameter causticsPanningSpeed = new Vector2Parameter(new Vector2(0, 0));
    public FloatParameter causticsIntensity = new FloatParameter(0.0f);

    Material m_Material;
    
    RTHandle tempRT1 = null;
    RTHandle tempRT2 = null;

    /// <summary>
    /// HDRP uses this to skip the effect. It is false when the shader was not found or the isActive
    /// toggle is off.
    /// </summary>
    public bool IsActive() => m_Material != null && isActive.value;
    public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.BeforePostProcess;

    public override void Setup()
    {
        // When the shader is missing, m_Material stays null, so IsActive is false and Render
        // returns early. The render targets are still allocated.
        var shader = Shader.Find("Hidden/UnderwaterTransitionMask");
        if(shader != null)
            m_Material = new Material(shader);

        // A scale of 0.25 sizes the target relative to the camera. For example, a 1920×1080 camera
        // gives 480×270. The format is 8-bit sRGB RGBA with bilinear filtering and clamped edges.
        tempRT1 = RTHandles.Alloc(Vector2.one * 0.25f, 
            1, DepthBits.None,
            GraphicsFormat.R8G8B8A8_SRGB, FilterMode.Bilinear, TextureWrapMode.Clamp,
            TextureDimension.Tex2D, false, false, true, false, 1, 0.0f, false,
            false, false, RenderTextureMemoryless.None,
            name: "temp RTBlurs1");

        tempRT2 = RTHandles.Alloc(Vector2.one * 0.25f, 1, 
            DepthBits.None, GraphicsFormat.R8G8B8A8_SRGB,
            FilterMode.Bilinear, TextureWrapMode.Clamp,
            TextureDimension.Tex2D, false, false, true, false, 1, 0.0f, false, false, false, RenderTextureMemoryless.None, "temp RTBlurs2");
    }

    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (m_Material == null)
            return;

        // Setting all the parameters for the shader
            
        m_Material.SetFloat("_WaterLineWidth", waterLineWidth.value);
        m_Material.SetFloat("_WaterLineSmoothness", waterLineSmoothness.value);
        m_Material.SetFloat("_WaterHeight", waterHeight.value);
        // Sends the camera's world-space forward vector and its near clip distance to the shader.
        m_Material.SetVector("_CameraForward", camera.camera.transform.forward);
        m_Material.SetFloat("_CameraNearClip", camera.camera.nearClipPlane);
        m_Material.SetColor("_WaterLineColor", waterLineColor.value);
        m_Material.SetColor("_UnderwaterTint", underwaterTint.value);
        m_Material.SetTexture("_DistortionTexture", distortionTexture.value);
        // Packs scaling into xy and panning speed into zw. For example, scaling (2, 2) with speed
        // (0.1, 0) becomes (2, 2, 0.1, 0).
        m_Material.SetVector("_DistortionTextureTileOffset", new Vector4(distortionTextureScaling.value.x, distortionTextureScaling.value.y, distortionTexturePanningSpeed.value.x, distortionTexturePanningSpeed.value.y));
        m_Material.SetFloat("_DistortionAmount", distortionAmount.value);
        m_Material.SetFloat("_FogDistance", fogDistance.value);
        m_Material.SetColor("_FogCol", fogColor.value);
        m_Material.SetFloat("_ChromaticAberration", chromaticAberration.value);
        m_Material.SetTexture("_CausticsTexture", causticsTexture.value);
        // Uses the same xy scaling, zw panning layout as the distortion vector.
        m_Material.SetVector("_CausticsTextureTileOffset", new Vector4(causticsTiling.value.x, causticsTiling.value.y, causticsPanningSpeed.value.x, causticsPanningSpeed.value.y));
        m_Material.SetFloat("_CausticsIntensity", causticsIntensity.value);
            
        // Finally we blit to the camera with the material

        HDUtils.BlitCameraTexture(cmd, source, destination, m_Material, 0);
    }

    public override void Cleanup()
    {
        // Both handles come from Setup, which must have run before Cleanup.
        tempRT1.Release();
        tempRT2.Release(); 
            
        // Frees the material created in Setup.
        CoreUtils.Destroy(m_Material);
    }
}
