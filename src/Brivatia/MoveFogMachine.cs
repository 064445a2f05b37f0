/*
 * Drags this object from fartherTransform toward closerTransform as the parent CrankWheel turns.
 * Once the wheel passes 0.9 openness, holding the secondary charge action sends it back. Each
 * Update sets a target, and UpdatePosition eases toward it, moves the tether end of the line and
 * stores the openness for the next comparison.
 */
using UnityEngine;

namespace brivatia {
    public class MoveFogMachine : MonoBehaviour {
        public Transform fartherTransform;
        public Transform closerTransform;
        public Transform tether;
        public Transform coil;
        public LineRenderer line;

        public float pullAmount = 1;
        public float speed = 100;

        private CrankWheel wheel;
        private Transform targetTransform;

        private Vector3 targetPos;

        private float distanceBetweenTransforms;
        private float previousOpenness;

        private bool hasReachedCloserTransform = false;

        void Start() {
            wheel = GetComponentInParent<CrankWheel>();

            distanceBetweenTransforms = Vector3.Distance(fartherTransform.position, closerTransform.position);

            targetPos = fartherTransform.position;
            line.SetPosition(1, coil.position);
        }

        void Update() {
            var inputController = AppManagerSomerville.singleton.inputControllerManager.currentInputController;

            bool contextPressed = inputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, InputControllerSomerville.eTrigger.OnHeld);

            if(!hasReachedCloserTransform) {
                // Only an increase since last frame pulls, so cranking back does nothing; each
                // pull aims pullAmount units nearer closerTransform from the current position.
                if(wheel.GetOpenness() > previousOpenness) {
                    Pull(pullAmount);
                }

                if(wheel.GetOpenness() >= 0.9f) {
                    hasReachedCloserTransform = true;
                }
            }
            else {
                if(contextPressed) {
                    Push();
                }
            }

            UpdatePosition();
        }

        void Pull(float amount) {
            targetPos = Vector3.MoveTowards(transform.position, closerTransform.position, amount);
        }

        void Push() {
            targetPos = fartherTransform.position;
        }

        void UpdatePosition() {
            // With speed 100 and a 0.016 s frame the factor is 1.6, which Lerp clamps to 1, so the
            // object reaches the target in one frame.
            transform.position = Vector3.Lerp(transform.position, targetPos, speed * Time.deltaTime);

            line.SetPosition(0, tether.position);

            previousOpenness = wheel.GetOpenness();
        }

        /// <summary>
        /// Returns to the pulling phase with the wheel and the remembered openness both at 0.
        /// </summary>
        void ResetHasReachedCloserTransform() {
            hasReachedCloserTransform = false;
            wheel.SetOpenness(0);
            previousOpenness = 0;
        }
    }
}
