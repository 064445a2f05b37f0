/*
 * A weighted rope that the player shortens by pulling the right stick down in timed strokes. Each
 * stroke can pull only for `cycleDuration` seconds, and the stick must leave the down position to
 * start a new one. Every distance change passes through SetCurrentDistance. That method clamps the
 * distance to [minDistance, maxDistance], rescales `growingRope` and places `weight` below its
 * origin. When contact ends, the rope is lengthened by one Fall step.
 */
using UnityEngine;

namespace brivatia 
{
    public class ProtoWeightedRope : BaseInteractible
    { 
        [Header("Values")]
        [SerializeField]
        private float pullingSpeed = 1f;

        [SerializeField]
        private float fallingSpeed = 1f;

        [SerializeField]
        private float cycleDuration = 0.7f;

        [SerializeField]
        private float minDistance = 0.1f;

        [SerializeField]
        private float maxDistance = 20f;

        [SerializeField]
        private AnimationCurve cycleCurve;

        [Header("Weighted Rope")]
        [SerializeField]
        private Transform growingRope;

        [SerializeField]
        private Transform weight;

        private float currentDistance;
        private Vector3 currentRopeScale = Vector3.one;

        //Weigth
        private Vector3 currentWeightPosition;
        private float currentCycle;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);

            currentWeightPosition = weight.localPosition;
            // `currentDistance` starts at 0, so the early return in SetCurrentDistance does not
            // skip this first layout at full length.
            SetCurrentDistance(maxDistance);
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            //Reading
            float horizontalInput = 0f, verticalInput = 0f;

            if (GetRightStick(out horizontalInput, out verticalInput))
            {
                //if we have negative acceleration 
                if (-verticalInput > 0.1f)
                {
                    currentCycle += deltaTime;

                    // Once the stroke time passes cycleDuration, holding down does nothing until
                    // the else branch resets the cycle.
                    if (currentCycle < cycleDuration)
                    {
                        // The curve is sampled at the stroke fraction; e.g. 0.35 s into a 0.7 s
                        // cycle samples 0.5.
                        float mult = cycleCurve.Evaluate(currentCycle / cycleDuration);
                        SetCurrentDistance(currentDistance - deltaTime * pullingSpeed * mult);
                        johnDummy.LerpPose(startPoseID: 0, endPoseID: 1, 1f - mult);
                    }
                }
                else
                {
                    // Any stick position that is not pulled down starts a fresh stroke.
                    currentCycle = 0f;
                    johnDummy.SetPose(0);
                }
            }
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);

            currentCycle = 0f;
            johnDummy.SetPose(0);
            // Lengthens by a single frame's worth, fallingSpeed*deltaTime, per call.
            Fall(Time.deltaTime);
        }

        private void SetCurrentDistance(float newDistance)
        {
            //Weird shaped conditional because we can't stop the rope when it's entering the ground
            newDistance = Mathf.Clamp(newDistance, minDistance, maxDistance);
            // An unchanged clamped value skips the transform writes.
            if (currentDistance == newDistance) return;
            currentDistance = newDistance;

            //Scaling rope 
            currentRopeScale.y = (currentDistance + 1f) / 2f;
            growingRope.localScale = currentRopeScale;

            //Moving end weight
            currentWeightPosition.y = -currentDistance;
            weight.transform.localPosition = currentWeightPosition;
        }

        private void Fall(float deltaTime)
        {
            SetCurrentDistance(currentDistance + deltaTime * fallingSpeed);
        }
    }
}
