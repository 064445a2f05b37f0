/*
 * Two sliding doors that part from their spawn positions: the right one moves by
 * slidingMovementRight and the left by its negation, both scaled by the curved openness. Grabbing
 * stops once openness reaches 1. The dummy follows the heaviness wait linearly before it follows
 * the curved openness.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableMarketDoors : OpenableBase
    {
        [SerializeField] private Vector3 slidingMovementRight = Vector3.forward * 2;

        [SerializeField] private Transform doorHingeLeft;
        [SerializeField] private Transform doorHingeRight;
        private Vector3 startPosLeft;
        private Vector3 startPosRight;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            startPosLeft = doorHingeLeft.localPosition;
            startPosRight = doorHingeRight.localPosition;
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (openness >= 1)
                return;
            base.OnGrabUpdate(deltaTime, johnTransform);
        }

        protected override void AnimateOpenable()
        {
            // With the default (0, 0, 2) and a curved openness of 0.5, the left door moves 1 unit
            // along -z and the right door 1 unit along +z.
            doorHingeLeft.localPosition = startPosLeft - slidingMovementRight * animCurve.Evaluate(openness);
            doorHingeRight.localPosition = startPosRight + slidingMovementRight * animCurve.Evaluate(openness);
        }

        protected override void AnimateJohnDummy()
        {
            if (loading < heaviness)
            {
                johnDummy.LerpPose(0, 1, loading / heaviness);
            }
            else
            {
                johnDummy.LerpPose(1, 2, animCurve.Evaluate(openness));
            }
        }
    }
}
