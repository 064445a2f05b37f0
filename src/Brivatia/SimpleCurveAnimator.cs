/*
 * Loops an AnimationCurve over period seconds and writes its value, times scale, as the target's
 * local position along axis or its local rotation about axis.
 */
using UnityEngine;

namespace brivatia
{
    public class SimpleCurveAnimator : MonoBehaviour
    {
        public bool randomiseStart = true;
        public bool animate = true;
        public float period = 4f;
        public float scale = 1f;
        public Transform optionalTarget;
        public eType type;

        public Vector3 axis = Vector3.up;
        public AnimationCurve curve;
        public float curvePeriod = 1f;

        public enum eType
        {
            Translation,
            Rotation
        }

        private float timer;

        private void Start()
        {
            // A random start phase keeps several copies from moving in step.
            timer = randomiseStart ? Random.value * period : 0f;
        }

        private void Update()
        {
            if ( animate )
            {
                timer += Time.deltaTime;
                // Time wraps into the 0–1 range and is multiplied by curvePeriod before sampling;
                // e.g., period 4, curvePeriod 2 and timer 3 sample the curve at 1.5.
                float anim = ( timer % period ) / period;

                Transform target = optionalTarget ? optionalTarget : this.transform;

                if ( type == eType.Translation )
                {
                    // Sets the position outright, so any other local offset on the target is
                    // replaced every frame.
                    target.localPosition = axis * ( scale * curve.Evaluate( anim * curvePeriod ) );
                }
                else
                {
                    target.localRotation = Quaternion.AngleAxis( scale * curve.Evaluate( anim * curvePeriod ), axis );
                }
            }
        }
    }
}
