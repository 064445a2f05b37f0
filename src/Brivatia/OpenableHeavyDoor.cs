/*
 * A heavy door that, once pushed past closed, keeps swinging open by itself at speed while the
 * dummy plays through its poses and the player is hidden and held in place. OnEndUpdate drives
 * this self-opening both after each grab frame and after contact ends. AnimateJohnDummy finishes
 * the interaction and disables the component when openness reaches 1.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableHeavyDoor : OpenableBase
    {
        [SerializeField] private float openAngle = -90;

        [SerializeField] private Transform doorHinge;

        private bool grabbing;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (openness >= 1)
                return;
            base.OnGrabUpdate(deltaTime, johnTransform);
            // AnimateOpenable sets grabbing only when stick input moved the door this frame, so
            // OnEndUpdate advances the door on frames without input.
            OnEndUpdate(johnTransform);
        }

        protected override void AnimateOpenable()
        {
            doorHinge.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * openAngle;
            grabbing = true;
        }

        protected override void AnimateJohnDummy()
        {
            if (openness <= 0)
            {
                johnDummy.LerpPose(0, 1, loading / heaviness);
            }
            else
            {
                johnDummy.LerpPose(1, 2, animCurve.Evaluate(openness));
                if (openness >= 1)
                {
                    // Calls the base OnEndContact directly, bypassing the override below, which
                    // would otherwise keep driving OnEndUpdate.
                    base.OnEndContact(true);
                    this.enabled = false;
                }
            }
        }

        protected override void OnEndContact(bool stillInZone)
        {
            if (openness < 1)
            {
                OnEndUpdate(AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform);
            }
            else
            {
                base.OnEndContact(stillInZone);
            }
        }

        private void OnEndUpdate(Transform johnTransform)
        {
            if (openness > 0 && !grabbing)
            {
                johnDummy.gameObject.SetActive(true);
                AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(true);
                LockPlayer(johnTransform);
                openness += speed * Time.deltaTime;
                openness = Mathf.Clamp01(openness);
                AnimateOpenable();
                AnimateJohnDummy();
            }
            grabbing = false;
        }
    }
}
