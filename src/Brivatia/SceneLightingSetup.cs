/*
 * Keeps a copy of the scene's RenderSettings on a component so it can be captured and applied
 * again later. SetFromCurrentSceneLightSettings copies each listed setting from the scene into the
 * fields, and UpdateSceneLightSettings writes the same fields back. The field list, the capture
 * list and the apply list must therefore stay in step: a setting added to only one of them is lost
 * or reset on the round trip. WillSceneNeedSaving checks only the ambient mode.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    public class SceneLightingSetup : MonoBehaviour
    {
        [Header( "Do we want light baking by default?" )]
        public bool autoGenerateLighting;

        [Header( "Render Settings" )]
        public float haloStrength;
        public int defaultReflectionResolution;
        /// <summary>
        /// customReflection is used when this mode is Custom; otherwise the reflection comes from
        /// the skybox.
        /// </summary>
        public DefaultReflectionMode defaultReflectionMode;
        public int reflectionBounces;
        public float reflectionIntensity;
        public Cubemap customReflection;
        public Material skybox;
        public Color subtractiveShadowColor;
        public float flareStrength;
        /// <summary>
        /// Selects which ambient values count: ambientLight for Flat, the sky, equator and ground
        /// colours for Trilight, and the skybox for Skybox.
        /// </summary>
        public AmbientMode ambientMode;
        public Color ambientLight;
        public Color ambientGroundColor;
        public Color ambientEquatorColor;
        public Color ambientSkyColor;
        /// <summary>
        /// Density applies to the exponential fog modes, while the start and end distances apply to
        /// Linear.
        /// </summary>
        public float fogDensity;
        public Color fogColor;
        public FogMode fogMode;
        public float fogEndDistance;
        public float fogStartDistance;
        public bool fog;
        public float ambientIntensity;
        public float flareFadeSpeed;

        /// <summary>
        /// Returns false when the scene ambient mode already matches the stored one, and true
        /// otherwise.
        /// </summary>
        public bool WillSceneNeedSaving()
        {
            // A difference in any other stored setting, such as fog or skybox, still returns false
            // here.
            if ( RenderSettings.ambientMode == ambientMode )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the scene-wide settings without checking what was there, so on a fresh
        /// component it applies whatever the fields hold, including zero or null values.
        /// </summary>
        public void UpdateSceneLightSettings()
        {
            RenderSettings.haloStrength = haloStrength;
            RenderSettings.defaultReflectionResolution = defaultReflectionResolution;
            RenderSettings.defaultReflectionMode = defaultReflectionMode;
            RenderSettings.reflectionBounces = reflectionBounces;
            RenderSettings.reflectionIntensity = reflectionIntensity;
            RenderSettings.customReflection = customReflection;
            RenderSettings.skybox = skybox;
            RenderSettings.subtractiveShadowColor = subtractiveShadowColor;
            RenderSettings.flareStrength = flareStrength;
            RenderSettings.ambientMode = ambientMode;
            RenderSettings.ambientLight = ambientLight;
            RenderSettings.ambientGroundColor = ambientGroundColor;
            RenderSettings.ambientEquatorColor = ambientEquatorColor;
            RenderSettings.ambientSkyColor = ambientSkyColor;
            RenderSettings.fogDensity = fogDensity;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogEndDistance = fogEndDistance;
            RenderSettings.fogStartDistance = fogStartDistance;
            RenderSettings.fog = fog;
            RenderSettings.ambientIntensity = ambientIntensity;
            RenderSettings.flareFadeSpeed = flareFadeSpeed;
        }

        /// <summary>
        /// Reads each setting back in the same order as the apply list, so the two methods can be
        /// checked against each other line by line.
        /// </summary>
        public void SetFromCurrentSceneLightSettings()
        {
            haloStrength = RenderSettings.haloStrength;
            defaultReflectionResolution = RenderSettings.defaultReflectionResolution;
            defaultReflectionMode = RenderSettings.defaultReflectionMode;
            reflectionBounces = RenderSettings.reflectionBounces;
            reflectionIntensity = RenderSettings.reflectionIntensity;
            customReflection = RenderSettings.customReflection;
            skybox = RenderSettings.skybox;
            subtractiveShadowColor = RenderSettings.subtractiveShadowColor;
            flareStrength = RenderSettings.flareStrength;
            ambientMode = RenderSettings.ambientMode;
            ambientLight = RenderSettings.ambientLight;
            ambientGroundColor = RenderSettings.ambientGroundColor;
            ambientEquatorColor = RenderSettings.ambientEquatorColor;
            ambientSkyColor = RenderSettings.ambientSkyColor;
            fogDensity = RenderSettings.fogDensity;
            fogColor = RenderSettings.fogColor;
            fogMode = RenderSettings.fogMode;
            fogEndDistance = RenderSettings.fogEndDistance;
            fogStartDistance = RenderSettings.fogStartDistance;
            fog = RenderSettings.fog;
            ambientIntensity = RenderSettings.ambientIntensity;
            flareFadeSpeed = RenderSettings.flareFadeSpeed;
        }
    }
}
