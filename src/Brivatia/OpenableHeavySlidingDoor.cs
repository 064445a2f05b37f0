/*
 * A door that slides from its spawn position along slidingMovement, scaled by the curved openness,
 * and ignores grabbing once fully open.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableHeavySlidingDoor : OpenableBase
    {
        [SerializeField] private Vector3 slidingMovement = Vector3.forward * 2;

        [SerializeField] private Transform doorHinge;
        private Vector3 startPos;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            // Captured on spawn; AnimateOpenable offsets every position from it.
            startPos = doorHinge.localPosition;
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (openness >= 1)
                return;
            base.OnGrabUpdate(deltaTime, johnTransform);
        }

        protected override void AnimateOpenable()
        {
            doorHinge.localPosition = startPos + slidingMovement * animCurve.Evaluate(openness);
        }

        protected override void AnimateJohnDummy()
        {
            // Example: heaviness 2 and loading 1 pose the dummy between poses 0 and 1 at the
            // curve's value for 0.5.
            if (loading < heaviness)
            {
                johnDummy.LerpPose(0, 1, animCurve.Evaluate(loading / heaviness));
            }
            else
            {
                johnDummy.LerpPose(1, 2, openness);
            }
        }
    }
}
