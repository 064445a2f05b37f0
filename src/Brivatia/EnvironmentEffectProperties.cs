/*
 * Asset holding one environment surface effect's settings. These cover colour tint and albedo
 * multiply, mask falloff, normal strength, smoothness, shape mask inversion and noise strength and
 * falloff.
 */
using UnityEngine;

namespace Brivatia
{
    [CreateAssetMenu(fileName = "Environment Effect Properties", menuName = "_Somerville/Environment Effect Properties")]
    public class EnvironmentEffectProperties : ScriptableObject
    {
        public Color color = Color.white;
        public bool multiplyAlbedoColor;
        [Range(0, 1)]
        public float maskFalloff;
        [Range(-2, 2)]
        public float normalStrength = 1f;
        [Range(0, 1)]
        public float smoothness;

        public bool invertShapeMasks;
        
        [Range(0, 1)]
        public float noiseTextureStrength = 1;

        [Range(0, 1)]
        public float noiseTextureFalloff = 1;
        public bool multiplyWithNoiseMask;

        /// <summary>
        /// Hidden from the default inspector but still serialized with the asset.
        /// </summary>
        [HideInInspector]
        public Texture2D albedoVariationTexture;
        [HideInInspector]
        public float albedoVariationTextureScale = 1;
    }
}
