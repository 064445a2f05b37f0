/*
 * A gate that opens through the base grab logic until its swing passes three quarters, then hands
 * the gate and hinge rigidbodies to physics.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableGate : OpenableBase
    {
        [SerializeField] private float openAngle = 60;

        [SerializeField] private Transform hinge;
        [SerializeField] private Rigidbody hingeRigidbody;

        [SerializeField] private Rigidbody gateRigidbody;

        private float openEnoughThreshold = 0.75f;
        private bool opened;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            // Grabbing has no effect once openness has reached 1.
            if (openness >= 1)
                return;
            base.OnGrabUpdate(deltaTime, johnTransform);
        }

        protected override void AnimateOpenable()
        {
            hinge.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * -openAngle;
        }

        protected override void AnimateJohnDummy()
        {
            // Because loading starts at 0, a heaviness of 0 skips this branch and its division.
            if (loading < heaviness)
            {
                johnDummy.LerpPose(0, 1, animCurve.Evaluate(loading / heaviness));
            }
            else
            {
                johnDummy.LerpPose(1, 2, openness);
            }

            // The opened flag makes the switch to non-kinematic happen only once.
            if (openness > openEnoughThreshold && !opened)
            {
                gateRigidbody.isKinematic = false;
                hingeRigidbody.isKinematic = false;
                opened = true;
            }
        }
    }
}
