/*
 * A ladder that can be carried along the ground, tipped, and climbed once it stands against
 * something. While kinematic and grabbed, the left stick's vertical axis rotates it if the top has
 * room on that side; otherwise horizontal input slides it along world x. After release it keeps
 * falling toward the side it leans, and if it ends upright with clear space beyond its top, it
 * becomes climbable. A non-kinematic ladder turns kinematic again once it is nearly still and
 * resting on ground.
 */
using UnityEngine;

namespace brivatia
{
    public class LadderOnGround : BaseInteractible
    {
        [SerializeField] private Rigidbody rb;
        [SerializeField] private float moveSpeed = 1;
        [SerializeField] private float climbSpeed = 1;
        [SerializeField] private float liftSpeed = 20;
        [SerializeField] private float fallSpeed = 50;
        [SerializeField] private float animateSpeed = 30;
        [SerializeField] private Transform ladderTop;
        [SerializeField] private Transform ladderBottom;
        [SerializeField] private LayerMask collisionLayer;
        private Vector3 dummyOffset;
        private bool canBeClimbed;
        private float movedAmount;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            // Grab input is ignored while physics drives the body.
            if (!rb.isKinematic) return;
            float horizontalInput, verticalInput, leftHorizontalInput, leftVerticalInput;
            GetRightStick(out horizontalInput, out verticalInput);
            GetLeftStick(out leftHorizontalInput, out leftVerticalInput);
            if (canBeClimbed) {
                // The vertical axes of both sticks are summed and clamped to -1..1, so either
                // stick can climb. movedAmount 0 is the bottom and 1 is the top, reached in
                // 1/climbSpeed seconds at full input.
                movedAmount += deltaTime * Mathf.Clamp((verticalInput + leftVerticalInput), -1, 1) * climbSpeed;
                movedAmount = Mathf.Clamp01(movedAmount);
                AnimateJohnDummyClimbing();
                return;
            }

            // Tipping takes priority over sliding. For example, left stick down with nothing
            // behind the top rotates the ladder by -liftSpeed degrees per second about its local
            // up axis.
            if ((leftVerticalInput < 0 && CanFallBack()) || (leftVerticalInput > 0 && CanFallForward())) {
                transform.Rotate(Vector3.up, leftVerticalInput * liftSpeed * deltaTime, Space.Self);
            }
            else {
                float moveT = leftHorizontalInput * moveSpeed * deltaTime;
                transform.position += Vector3.right * moveT;
            }
            AnimateJohnDummyCarrying();
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            if (canBeClimbed) return;
            float dT = Time.deltaTime;
            if (ShouldFallBack()) {
                if (CanFallBack()) {
                    transform.Rotate(Vector3.up, -fallSpeed * dT, Space.Self);
                    return;
                }
            }
            else {
                if (CanFallForward()) {
                    transform.Rotate(Vector3.up, fallSpeed * dT, Space.Self);
                    return;
                }
                // The ray starts one unit above the top and runs one unit along its forward. A hit
                // there keeps the ladder unclimbable.
                Vector3 origin = ladderTop.position;
                origin.y++;
                if (!Physics.Raycast(origin, ladderTop.forward, 1, collisionLayer)) {
                    canBeClimbed = true;
                }
            }
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            base.OnEndUpdate(deltaTime);
            if (!rb.isKinematic) {
                if (rb.velocity.sqrMagnitude < 0.1f && !CanFallBack() && Physics.Raycast(ladderBottom.position, Vector3.down, 0.2f, collisionLayer)) {
                    rb.isKinematic = true;
                    dummyOffset = johnDummy.transform.position - transform.position;
                }
            }
        }

        private void AnimateJohnDummyCarrying()
        {
            johnDummy.transform.position = transform.position + dummyOffset;
            johnDummy.transform.rotation = Quaternion.identity;
            johnDummy.SetPose(0);
        }

        private void AnimateJohnDummyClimbing()
        {
            johnDummy.transform.localPosition = Vector3.Lerp(ladderBottom.localPosition, ladderTop.localPosition, movedAmount);
            johnDummy.transform.rotation = Quaternion.identity;
            // The sine of progress times animateSpeed is mapped from -1..1 to 0..1, so the pose
            // swings back and forth between 2 and 3 along the climb.
            float t = Mathf.Clamp01(((MathUtils.CheapSin(movedAmount * animateSpeed) + 1) / 2));
            johnDummy.LerpPose(2, 3, t);
        }

        /// <summary>
        /// Falling back is allowed only when a 0.2-unit ray from the top along its forward hits
        /// nothing in collisionLayer. CanFallForward does the same test against forward.
        /// </summary>
        private bool CanFallBack()
        {
            return !Physics.Raycast(ladderTop.position, ladderTop.forward, 0.2f, collisionLayer);
        }

        private bool CanFallForward()
        {
            return !Physics.Raycast(ladderTop.position, -ladderTop.forward, 0.2f, collisionLayer);
        }

        private bool ShouldFallBack()
        {
            return Vector3.Dot(ladderTop.forward, Vector3.up) < 0 && Vector3.Dot(ladderTop.right, Vector3.up) > 0;
        }
    }
}
