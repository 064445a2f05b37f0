/*
 * A trap door that rotates about its local Z axis as it opens and, once nearly fully open, lets
 * the player slide into it with the left stick. AnimateOpenable drives both the hinge and a second
 * progress value, entering, which AnimateJohnDummy and LockPlayer read to pose the dummy and move
 * the player. AnimateOpenable sets the grabbing flag and OnEndUpdate clears it, so the door swings
 * shut on any frame that passes without it being animated.
 */
using UnityEngine;

namespace brivatia
{
    public class HidingTrapDoor : OpenableBase
    {
        [SerializeField] private float openAngle = 45;
        [SerializeField] private float closingSpeed = 2;
        [SerializeField] private float enteringSpeed = 2;
        [SerializeField] private Vector3 enteringOffset = new Vector3(1, -1, 0);
        [SerializeField] private Transform doorHinge;

        private bool grabbing;
        private float entering;

        protected override void AnimateOpenable()
        {
            doorHinge.localEulerAngles = Vector3.forward * animCurve.Evaluate(openness) * openAngle;
            grabbing = true;

            if (openness <= 0.9f)
            {
                entering = 0;
            }
            else
            {
                if (GetLeftStick(out float horizontalInput, out float verticalInput))
                {
                    // With enteringSpeed 2 and the stick held fully right, entering goes from 0 to
                    // 1 in half a second; left input moves it back.
                    entering += Time.deltaTime * horizontalInput * enteringSpeed;
                    entering = Mathf.Clamp01(entering);
                }
            }
        }

        protected override void AnimateJohnDummy()
        {
            if (entering == 0)
            {
                johnDummy.LerpPose(0, 1, animCurve.Evaluate(openness));
            }
            else
            {
                johnDummy.LerpPose(1, 3, animCurve.Evaluate(entering));
            }
        }

        protected override void LockPlayer(Transform johnTransform)
        {
            johnTransform.position = Vector3.Lerp(johnDummy.transform.position, johnDummy.transform.position + enteringOffset, entering);
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            if (openness > 0 && !grabbing)
            {
                openness -= closingSpeed * deltaTime;
                openness = Mathf.Clamp01(openness);
                AnimateOpenable();
            }
            grabbing = false;
        }
    }
}
