// Stands in for the High Definition Render Pipeline package (UnityEngine.Rendering.HighDefinition.HDAdditionalLightData,
// IntScalableSettingValue), as customised by the project (the js* toon-shading fields): the light's HDRP settings
// are kept and read back; nothing is lit.
using System;

namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalLightData : MonoBehaviour
    {
        private readonly IntScalableSettingValue m_ShadowResolution = new IntScalableSettingValue();

        public float intensity { get; set; } = 1f;
        public float lightDimmer { get; set; } = 1f;
        public float angularDiameter { get; set; } = 0.5f;
        public bool interactsWithSky { get; set; } = true;
        public float flareSize { get; set; } = 2f;
        public float flareFalloff { get; set; } = 4f;
        public Color flareTint { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Texture2D surfaceTexture { get; set; }
        public Color surfaceTint { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float distance { get; set; } = 1.5e11f;
        public bool affectsVolumetric { get; set; } = true;
        public float volumetricShadowDimmer { get; set; } = 1f;
        public float volumetricDimmer { get; set; } = 1f;
        public IntScalableSettingValue shadowResolution { get { return m_ShadowResolution; } }
        public float slopeBias { get; set; } = 0.5f;
        public float normalBias { get; set; } = 0.75f;
        public float shadowDimmer { get; set; } = 1f;
        public Color shadowTint { get; set; } = new Color(0f, 0f, 0f, 1f);
        public bool penumbraTint { get; set; }

        // The project's toon-shading settings.
        public int jsSpecularBands { get; set; } = 1;
        public int jsDiffuseBands { get; set; }
        public float jsDiffuseWiden { get; set; } = 1f;
        public float jsSpecLerpToStepped { get; set; } = 1f;
        public float jsSpecLobeFocus { get; set; } = 1f;
        public float jsSpecLobeBloom { get; set; } = 1f;
        public float jsSpecMultiplier { get; set; } = 1f;
        public float jsShadowCut { get; set; } = 1f;
        public int jsShadowCutWidth { get; set; } = 28;
    }

    /// <summary>An int setting that is either a quality level's value or an override.</summary>
    [Serializable]
    public class IntScalableSettingValue
    {
        private int m_Level;
        private bool m_UseOverride;
        private int m_Override;

        public void CopyTo(IntScalableSettingValue target)
        {
            if (target == null) return;
            target.m_Level = m_Level;
            target.m_UseOverride = m_UseOverride;
            target.m_Override = m_Override;
        }
    }
}
