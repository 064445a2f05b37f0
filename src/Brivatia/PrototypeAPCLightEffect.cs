/*
 * Drifts a light's colour by blending from one random target colour to the next. It copies that
 * colour onto an optional cone material with a fixed alpha.
 */
using UnityEngine;

namespace brivatia {
    public class PrototypeAPCLightEffect : MonoBehaviour {
        public Light apcLight;
        public MeshRenderer lightCone;
        public float speed = 40;

        [Header("Colour")]
        public float saturationMin = 0.1f;
        public float saturationMax = 0.25f;

        public float brightnessMin = 0.5f;
        public float brightnessMax = 0.5f;

        public float lightConeAlpha = 0.1f;

        private Color nextTargetColor;
        private Color previousTargetColor;

        private Color currentColor;

        private float currentBlend;

        void Start() {
            nextTargetColor = RandomColour();
            previousTargetColor = RandomColour();
        }

        // Update is called once per frame
        void Update() {
            currentColor = Color.Lerp(previousTargetColor, nextTargetColor, currentBlend);

            apcLight.color = currentColor;
            if(lightCone != null) {
                //set colour to light colour with alpha override
                var colour = currentColor;
                colour.a = lightConeAlpha;
                lightCone.material.SetColor("_Color", colour);
            }

            // With speed 40 the blend passes 1 in about 1/40 s; it then resets to 0, the old
            // target becomes the start colour and a new target is drawn.
            currentBlend += speed * Time.deltaTime;
            if(currentBlend > 1) {
                currentBlend = 0;

                previousTargetColor = nextTargetColor;
                nextTargetColor = RandomColour();
            }
        }

        Color RandomColour() {
            // Hue spans the full range, while saturation and brightness stay within the min and
            // max fields; equal brightness bounds fix the brightness.
            return Random.ColorHSV(0, 1, saturationMin, saturationMax, brightnessMin, brightnessMax);
        }
    }
}
