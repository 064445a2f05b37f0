using System;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// What a kind of surface does to those touching it: the audio switch set for its sounds, the
    /// footstep and wading particles shown per kind of walker, and whether, and in which colours,
    /// it paints characters with mud.
    /// </summary>
    public class SurfaceMaterialAsset : ScriptableObject
    {
        [Serializable]
        public class FootstepParticleSystemGroup
        {
            public ParticleSystem walkingFootstepEffect;
            public ParticleSystem runningFootstepEffect;
        }

        [Serializable]
        public class WadingEffects
        {
            [Tooltip("Played around legs moving through the surface while wading in it")]
            public ParticleSystem legMovementEffect;
        }

        [Header("Audio")]
        public AK.Wwise.Switch AudioSurfaceMaterial;

        [Header("Footsteps")]
        [Tooltip("Used when the walker's own group has no effect for its speed")]
        public ParticleSystem defaultFootstepEffect;
        public FootstepParticleSystemGroup humanFootstepEffects = new FootstepParticleSystemGroup();
        public FootstepParticleSystemGroup dogFootstepEffects = new FootstepParticleSystemGroup();
        public FootstepParticleSystemGroup droneFootstepEffects = new FootstepParticleSystemGroup();
        public FootstepParticleSystemGroup stalkerFootstepEffects = new FootstepParticleSystemGroup();

        [Header("Wading")]
        public WadingEffects wadingEffects = new WadingEffects();

        [Header("Painting")]
        public bool canPaintCharacter;
        public Color mainMaskColor = Color.white;
        [Tooltip("Render materials that count as mud; the colour at the same index in mudColorsToPaint is painted when walking on them")]
        public Material[] mudMaterialsConnected = new Material[0];
        public Color[] mudColorsToPaint = new Color[0];
    }
}
