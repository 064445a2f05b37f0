/*
 * Two doors that swing in opposite directions about Y, up to openAngle; grabbing stops once
 * openness reaches 1.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableHeavyFromDoor : OpenableBase
    {
        [SerializeField] private float openAngle = 60;

        [SerializeField] private Transform doorHingeLeft;

        [SerializeField] private Transform doorHingeRight;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (openness >= 1)
                return;
            base.OnGrabUpdate(deltaTime, johnTransform);
        }

        protected override void AnimateOpenable()
        {
            doorHingeLeft.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * -openAngle;
            doorHingeRight.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * openAngle;
        }

        protected override void AnimateJohnDummy()
        {
            // The dummy's first pose pair follows the curved fraction of the heaviness wait, then
            // the second pair follows raw openness; a heaviness of 0 skips the first branch
            // because loading starts at 0.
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
