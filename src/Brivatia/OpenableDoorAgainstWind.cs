/*
 * A pair of doors that wind pushes open: after contact ends, each call to OnEndContact moves
 * openness back toward 1 and shoves the first rigidbody found in front of the doors.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableDoorAgainstWind : OpenableBase
    {
        [SerializeField] private Transform doorHingeLeft;

        [SerializeField] private Transform doorHingeRight;

        [SerializeField] private float openingSpeed = 4;
        [SerializeField] private float windStrength = 10;
        [SerializeField] private LayerMask windAffectedLayer;

        private bool grabbing;

        protected override void AnimateOpenable()
        {
            grabbing = true;
            doorHingeLeft.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * 90;
            doorHingeRight.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * -90;
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);

            float deltaTime = Time.deltaTime;
            if (openness < 1)
            {
                openness += openingSpeed * deltaTime;
                openness = Mathf.Clamp01(openness);
                AnimateOpenable();
            }

            // Casts a sphere of radius 1 from one unit above the pivot along forward for up to 100
            // units, testing only windAffectedLayer; only the first hit is pushed.
            if(Physics.SphereCast(transform.position + transform.up, 1, transform.forward, out RaycastHit hit, 100, windAffectedLayer))
            {
                Rigidbody rb = hit.transform.GetComponent<Rigidbody>();
                if(rb)
                {
                    // The impulse scales with frame time; windStrength 10 and a 0.02 s frame give
                    // 0.2.
                    rb.AddForce(transform.forward * windStrength * deltaTime, ForceMode.Impulse);
                }
            }
        }
    }
}
