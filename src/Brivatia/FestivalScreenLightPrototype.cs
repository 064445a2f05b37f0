/*
 * Scales a light's brightness by the pushable camera's left or right multiplier, chosen by
 * lightPosition. Start looks for a ChargeLight, a cosmetic charge light and a plain Light on the
 * same object. Update changes only the first of these that exists, in that order.
 */
using UnityEngine;

namespace brivatia {
    public class FestivalScreenLightPrototype : MonoBehaviour {
        public enum eLightPosition {
            Left,
            Right
        }

        public FestivalPushableCameraPrototype PushableCamera;
        public eLightPosition lightPosition;

        private ChargeLight chargeLight;
        private ChargeLightCosmeticOnly chargeLightCosmetic;
        private Light light;
        private float lightBaseIntensity;

        private void Start() {
            chargeLight = GetComponent<ChargeLight>();
            chargeLightCosmetic = GetComponent<ChargeLightCosmeticOnly>();
            light = GetComponent<Light>();
            if (light != null) {
                // The plain Light keeps its starting intensity, so its multiplier is applied to a
                // fixed base.
                lightBaseIntensity = light.intensity;
            }
        }

        // Update is called once per frame
        void Update() {
            if(PushableCamera != null) {
                // Stays 1 if lightPosition holds neither enum value, which leaves the light at
                // full strength.
                float multiplier = 1.0f;

                switch(lightPosition) {
                    case eLightPosition.Left:
                        multiplier = PushableCamera.GetLeftLightMultiplier();
                        break;
                    case eLightPosition.Right:
                        multiplier = PushableCamera.GetRightLightMultiplier();
                        break;
                }

                if (chargeLight != null) {
                    chargeLight.chargeLight.intensity *= multiplier;
                }
                else if (chargeLightCosmetic != null) {
                    chargeLightCosmetic.chargeLight.intensity *= multiplier;
                }
                else if(light != null) {
                    light.intensity = lightBaseIntensity * multiplier;
                }
            }
        }
    }
}
