/*
 * A lever that rotates about its local X axis and reports its openness to an optional receiver.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableLever : OpenableBase
    {
        [SerializeField] private float openAngle = 45;

        [SerializeField] private Transform leverHinge;

        [SerializeField] private BaseReceiver receiver;

        protected override void AnimateOpenable()
        {
            leverHinge.localEulerAngles = Vector3.right * animCurve.Evaluate(openness) * openAngle;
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
            // The base calls AnimateJohnDummy only when a dummy is set, so the receiver is updated
            // only then; it receives the clamped openness in the range 0 to 1.
            if(receiver)
            {
                receiver.SetValue(openness);
            }
        }
    }
}
