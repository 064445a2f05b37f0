/*
 * A trap door that flips up to openAngle about its local Z axis. Once started, it keeps opening at
 * speed on every frame that input does not move it, including after contact ends. On reaching full
 * openness, the dummy step ends the contact and disables the component.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableTrapDoor : OpenableBase
    {
        [SerializeField] private float openAngle = 180;

        [SerializeField] private Transform doorHinge;

        private bool grabbing;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (openness >= 1)
                return;
            base.OnGrabUpdate(deltaTime, johnTransform);
            OnEndUpdate(johnTransform);
        }

        protected override void AnimateOpenable()
        {
            doorHinge.localEulerAngles = Vector3.forward * animCurve.Evaluate(openness) * openAngle;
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
                    // This calls the override, which also runs OnEndUpdate once more before the
                    // component is disabled.
                    OnEndContact(true);
                    this.enabled = false;
                }
            }
        }
        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            OnEndUpdate(AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform);
        }

        private void OnEndUpdate(Transform johnTransform)
        {
            // grabbing is true only if AnimateOpenable ran since the last call, so frames driven
            // by input are left to the base logic.
            if (openness > 0 && !grabbing)
            {
                openness += speed * Time.deltaTime;
                openness = Mathf.Clamp01(openness);
                AnimateOpenable();
            }
            grabbing = false;
        }
    }
}
