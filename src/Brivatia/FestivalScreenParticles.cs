/*
 * Plays or stops a particle system from the charge state of a linked charge light, but only while
 * a reference light is lit. ChargeLight wins over the cosmetic one when both are set. With neither
 * set, the last charge read is kept.
 */
using UnityEngine;

namespace brivatia {
    public class FestivalScreenParticles : MonoBehaviour {
        public float powerThreshold = 0.5f;
        public ChargeLight drivenByLight;
        public ChargeLightCosmeticOnly drivenByLightCosmetic;

        public ParticleSystem particlesToAffect;
        private EntityComponentChargePower.Power currentCharge;

        public Light lightToCheckIntensity;

        void Update() {
            if(drivenByLight != null) {
                currentCharge = drivenByLight.currentCharge;
            }
            else if(drivenByLightCosmetic != null) {
                currentCharge = drivenByLightCosmetic.currentCharge;
            }

            // An unlit reference light stops the particles whatever the charge; charge values
            // other than None and Blue leave the particles as they are.
            if(lightToCheckIntensity.intensity > 0) {
                switch(currentCharge) {
                    case EntityComponentChargePower.Power.None:
                        particlesToAffect.Stop();
                        break;
                    case EntityComponentChargePower.Power.Blue:
                        particlesToAffect.Play();
                        break;
                    default:
                        break;
                }
            }
            else {
                particlesToAffect.Stop();
            }
        }
    }
}
