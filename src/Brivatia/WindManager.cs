/*
 * Holds the current wind direction and force that other components read, blending from the
 * previous values to a target over a change duration shaped by sCurve. Targets come either from
 * random mode, which picks a new left or right direction and a new force each time its interval
 * runs out, or from TriggerWind. Force is further scaled by depthCancelCurve, evaluated on how
 * closely the direction lies along the x axis.
 */
using UnityEngine;

namespace brivatia
{
    public class WindManager : MonoBehaviour
    {
        private Vector3 previousDirection = Vector3.zero;
        public Vector3 currentDirection = Vector3.right;
        private Vector3 targetDirection;

        private float previousForce;
        public float currentForce;
        private float targetForce;

        [HeaderAttribute("Random Mode")] public bool randomMode;

        [SerializeField] private float minInterval = 1;
        [SerializeField] private float maxInterval = 10;

        [SerializeField] private float minChangeDuration = 0.5f;

        [SerializeField] private float maxChangeDuration = 3f;

        [SerializeField] private float minForce = 0f;

        [SerializeField] private float maxForce = 5f;
        
        [HeaderAttribute("Animation Curves")]
        [SerializeField] private AnimationCurve sCurve;
        [SerializeField] private AnimationCurve depthCancelCurve;

        private float currentInterval;

        private float currentChangeDuration;
        private float elapsed;

        private void Update()
        {
            EvaluateWind();
        }

        private void EvaluateWind()
        {
            float dt = Time.deltaTime;
            
            // currentInterval starts at 0, so random mode picks a target on its first frame; the
            // frame that picks does no blending.
            if (randomMode && currentInterval <= 0)
            {
                currentChangeDuration = Random.Range(minChangeDuration, maxChangeDuration);

                // Re-rolls until the interval is at least the change duration, so each blend
                // finishes before the next pick.
                do
                {
                    currentInterval = Random.Range(minInterval, maxInterval);
                }
                while (currentInterval < currentChangeDuration);

                targetForce = Random.Range(minForce, maxForce);

                targetDirection = Random.value < 0.5f ? Vector3.right : Vector3.left;

                previousDirection = currentDirection;
                previousForce = currentForce;
                elapsed = 0;
            }
            else
            {
                currentInterval -= dt;
                elapsed += dt;
                
                // Progress through the change; 1 second into a 2-second change evaluates the curve
                // at 0.5.
                float l = sCurve.Evaluate(Mathf.Clamp01(elapsed / currentChangeDuration));
                
                // Uses the previous frame's direction, before this frame's Slerp.
                float depthCancel = depthCancelCurve.Evaluate(Mathf.Abs(Vector3.Dot(currentDirection, Vector3.right)));
                
                currentDirection = Vector3.Slerp(previousDirection, targetDirection, l);
                currentForce = Mathf.Lerp(previousForce, targetForce, l) * depthCancel;
            }

            transform.LookAt(transform.position + currentDirection);
        }

        /// <summary>
        /// Restarts the blend from the current values and leaves the random interval running.
        /// </summary>
        public void TriggerWind(Vector3 direction, float force, float changeDuration)
        {
            currentChangeDuration = changeDuration;

            targetForce = force;

            targetDirection = direction;
            
            previousDirection = currentDirection;
            previousForce = currentForce;
            elapsed = 0;
        }
    }
}
