using System;
using UnityEngine;
/// <summary>
/// Simple Class to fake out the light so test entities and prefabs can be seen without lighting
/// </summary>
namespace brivatia
{
    /// <summary>
    /// Forces flat ambient light while playing, so objects can be seen without scene lighting. The
    /// settings are put back when the component is disabled.
    /// </summary>
    public class DebugLightingHelper : MonoBehaviour
    {
        [Range(0, 1)]
        public float ambientLightIntensity = 0.5f;
        public Color ambientLightColour = Color.white;


        UnityEngine.Rendering.AmbientMode originalMode;
        Color originalAmbientLight;

        // Start is called before the first frame update
        void Start()
        {
            // The originals are captured in Start, before Update first overrides them. Restore
            // depends on this order.
            originalMode = RenderSettings.ambientMode;
            originalAmbientLight = RenderSettings.ambientLight;
        }

        private void OnDisable()
        {
            // If the component is disabled before Start has run, Restore writes back the default
            // values of the fields instead of the captured ones.
            Restore();
        }

        // Update is called once per frame
        void Update()
        {
            if (!Application.isPlaying)
                return;

            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            // The colour is scaled by intensity, e.g. white at 0.5 gives mid grey.
            RenderSettings.ambientLight = ambientLightColour * ambientLightIntensity;
        }

        void Restore()
        {
            RenderSettings.ambientMode = originalMode;
            RenderSettings.ambientLight = originalAmbientLight;
        }
    }
}
