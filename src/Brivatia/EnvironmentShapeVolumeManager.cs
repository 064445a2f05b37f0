/*
 * Specializes the shape volume manager base for environment volumes in the same way as the baked
 * GI manager: static lists, a singleton slot, _GLOBAL_Environment_SV_ array names, and
 * registration of scene EnvironmentShapeVolume objects on enable. It also packs three
 * EnvironmentEffectProperties assets into three global Vector4 arrays, alongside a noise texture
 * and its scale. These are uploaded in Start, and again when OnInstanceReplace receives another
 * manager of this type.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class EnvironmentShapeVolumeManager : ShapeVolumeManager
    {
        public static EnvironmentShapeVolumeManager instance;
        public static string[] channelNames = new string[3];
        public EnvironmentEffectProperties firstChannelProperties;
        public EnvironmentEffectProperties secondChannelProperties;
        public EnvironmentEffectProperties thirdChannelProperties;

        /// <summary>
        /// Each array has four slots, but only indices 0 to 2 are written, so slot 3 keeps its
        /// default zero vector in all three arrays.
        /// </summary>
        Vector4[] environmentEffectData = new Vector4[4];
        Vector4[] environmentEffectColors = new Vector4[4];
        Vector4[] environmentEffectOptions = new Vector4[4];
        public Texture2D noiseTexture;
        public float noiseTextureScale;

        protected override ShapeVolumeManager SVInstance
        {
            get { return instance; }
            set { instance = (EnvironmentShapeVolumeManager)value; }
        }

        [HideInInspector] public static List<ShapeVolume> registeredEnvironmentVolumes = new List<ShapeVolume>();
        [HideInInspector] public static List<ShapeVolume> visibleEnvironmentVolumes = new List<ShapeVolume>();
        protected override List<ShapeVolume> RegisteredVolumes => registeredEnvironmentVolumes;
        protected override List<ShapeVolume> VisibleVolumes { get => visibleEnvironmentVolumes; set => visibleEnvironmentVolumes = value; }
        protected override string VolumeTypeArrayName => "_GLOBAL_Environment_SV_Types";
        protected override string VolumeDataArrayName => "_GLOBAL_Environment_SV_Data";
        protected override string VolumeValueArrayName => "_GLOBAL_Environment_SV_Values";
        protected override string VolumeTransformArrayName => "_GLOBAL_Environment_SV_Transforms";

        [ContextMenu("DEBUG")]
        public void DebugManager()
        {
            foreach (ShapeVolume sv in RegisteredVolumes) { Debug.Log(sv.name); }
        }


        void Start()
        {
            ApplyEnvironmentEffectProperties();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Passing false skips inactive objects, so volumes on disabled objects are not
            // registered.
            var sceneBakedGIShapeVolumes = FindObjectsOfType<EnvironmentShapeVolume>(false);
            foreach (var sv in sceneBakedGIShapeVolumes) { RegisterVolume(sv); }
        }

        /// <summary>
        /// Only the three channel references are taken from the incoming manager before
        /// re-uploading; noiseTexture and noiseTextureScale keep this object's values. A
        /// newInstance that is not an EnvironmentShapeVolumeManager changes nothing.
        /// </summary>
        protected override void OnInstanceReplace(ShapeVolumeManager newInstance)
        {
            var newEnvironmentShapeVolumeManager = newInstance as EnvironmentShapeVolumeManager;
            if (newEnvironmentShapeVolumeManager != null)
            {
                firstChannelProperties = newEnvironmentShapeVolumeManager.firstChannelProperties;
                secondChannelProperties = newEnvironmentShapeVolumeManager.secondChannelProperties;
                thirdChannelProperties = newEnvironmentShapeVolumeManager.thirdChannelProperties;
                ApplyEnvironmentEffectProperties();
            }
        }

        /// <summary>
        /// Fills the per-channel slots first so the three array uploads see current values. The
        /// noise texture and scale are uploaded straight from this component's fields.
        /// </summary>
        public void ApplyEnvironmentEffectProperties()
        {
            GetProperties(firstChannelProperties, 0);
            GetProperties(secondChannelProperties, 1);
            GetProperties(thirdChannelProperties, 2);
            Shader.SetGlobalVectorArray("_GLOBAL_EnvironmentEffectData", environmentEffectData);
            Shader.SetGlobalVectorArray("_GLOBAL_EnvironmentEffectColors", environmentEffectColors);
            Shader.SetGlobalVectorArray("_GLOBAL_EnvironmentEffectOptions", environmentEffectOptions);
            Shader.SetGlobalTexture("_GLOBAL_EnvironmentEffectNoiseTexture", noiseTexture);
            Shader.SetGlobalFloat("_GLOBAL_EnvironmentEffectNoiseTextureScale", noiseTextureScale);
        }

        /// <summary>
        /// For each channel, the data vector holds smoothness, normal strength, noise strength and
        /// noise falloff. The options vector holds the multiply-albedo, invert-masks and noise-mask
        /// flags as 1 or 0, followed by mask falloff.
        /// </summary>
        public void GetProperties(EnvironmentEffectProperties properties, int index)
        {
            if (properties != null)
            {
                environmentEffectData[index] = new Vector4(properties.smoothness, properties.normalStrength, properties.noiseTextureStrength, properties.noiseTextureFalloff);
                environmentEffectColors[index] = properties.color;
                environmentEffectOptions[index] = new Vector4(properties.multiplyAlbedoColor ? 1 : 0, properties.invertShapeMasks ? 1 : 0, properties.multiplyWithNoiseMask ? 1 : 0, properties.maskFalloff);
            }
            else
            {
                // A missing asset becomes neutral defaults: zero data, a white color, and only the
                // multiply-albedo flag set.
                environmentEffectData[index] = Vector4.zero;
                environmentEffectColors[index] = Color.white;
                environmentEffectOptions[index] = new Vector4(1, 0, 0, 0);
            }
        }
    }
}
