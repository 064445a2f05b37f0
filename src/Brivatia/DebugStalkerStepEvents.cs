/*
 * Debug aid: at Start it subscribes to the foot-down and foot-up events of each StalkerLeg2 under
 * this object, and emits one particle at the foot position per event, green when a foot lands and
 * red when it lifts.
 */
using UnityEngine;

namespace Brivatia {
    public class DebugStalkerStepEvents : MonoBehaviour {
        public ParticleSystem particles;

        private void Start() {
            // Only legs present at Start are hooked up.
            var legs = GetComponentsInChildren<StalkerLeg2>();
            foreach (var leg in legs) {
                leg.footDownEvent += DownListener;
                leg.footUpEvent += UpListener;
            }
        }

        private void DownListener(StalkerFootInfo footInfo) {
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = footInfo.position;
            emitParams.startColor = Color.green;
            particles.Emit(emitParams, 1);
        }

        private void UpListener(StalkerFootInfo footInfo) {
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = footInfo.position;
            emitParams.startColor = Color.red;
            particles.Emit(emitParams, 1);
        }
    }
}
