/*
 * A gate whose first dummy animation starts a fixed three-step sequence that moves a rope hoop and
 * then frees the gate and hinge rigidbodies, regardless of further input. The hinge angle still
 * follows openness through the base grab logic.
 */
using System.Collections;
using UnityEngine;

namespace brivatia
{
    public class OpenableGateWithRopeLoop : OpenableBase
    {
        [SerializeField] private float openAngle = 60;

        [SerializeField] private Transform hinge;
        [SerializeField] private Transform hoop;
        [SerializeField] private Transform[] hoopPositions;
        [SerializeField] private Rigidbody hingeRigidbody;

        [SerializeField] private Rigidbody gateRigidbody;

        private bool startedCoroutine;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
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
            if (!startedCoroutine)
            {
                // startedCoroutine is never reset, so the sequence runs at most once per instance.
                StartCoroutine(CycleThroughPoses(0));
                startedCoroutine = true;
            }
        }

        /// <summary>
        /// Each step eases the dummy from pose start to start + 1, and the hoop between the
        /// matching hoopPositions, over one second, then starts the next step. Steps 0 to 1, 1 to 2
        /// and 2 to 3 take about three seconds, so hoopPositions needs at least four entries.
        /// </summary>
        private IEnumerator CycleThroughPoses(int start)
        {
            int end = start + 1;
            float timer = 1f;
            float elapsedTime = 0;

            while (elapsedTime < timer)
            {
                johnDummy.LerpPose(start, end, animCurve.Evaluate(elapsedTime / timer));
                hoop.eulerAngles = Vector3.Lerp(hoopPositions[start].eulerAngles, hoopPositions[end].eulerAngles, elapsedTime / timer);

                elapsedTime += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            if (end < 3)
            {
                StartCoroutine(CycleThroughPoses(end));
            }
            else
            {
                hingeRigidbody.isKinematic = false;
                gateRigidbody.isKinematic = false;
            }
        }
    }
}
