/*
 * A curtain that slides along slidingMovement as it opens and lets the player pass through once it
 * is high enough. At the start of each grab, the side of the curtain the player stands on sets
 * entering. That value then places and turns the dummy between a front position and a mirrored
 * back position. grabbing stays set from the first AnimateOpenable until contact ends.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableFallingCurtain : OpenableBase
    {
        [SerializeField] private Vector3 slidingMovement = Vector3.up * 2;
        [SerializeField] private float fallingSpeed = 2;
        [SerializeField] private float enteringSpeed = 5;

        [SerializeField] private Transform doorHinge;
        private Vector3 startPos;

        private bool grabbing;
        private float entering;

        private bool isOnFront;
        private Vector3 dummyFrontPos;
        private Vector3 dummyBackPos;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            startPos = doorHinge.localPosition;
            dummyFrontPos = dummyBackPos = johnDummy.transform.localPosition;
            // The back position mirrors the dummy's local z, so a dummy at z 0.4 gives a back z of
            // -0.4.
            dummyBackPos.z = -dummyBackPos.z;
        }
        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (!grabbing)
            {
                // The side is read only while grabbing is false, so it stays fixed for the rest of
                // the grab.
                isOnFront = Vector3.Dot(johnTransform.position - doorHinge.position, doorHinge.forward) > 0;
                entering = isOnFront ? 1 : 0;
            }
            base.OnGrabUpdate(deltaTime, johnTransform);
        }

        protected override void AnimateOpenable()
        {
            doorHinge.localPosition = startPos + slidingMovement * animCurve.Evaluate(openness);
            grabbing = true;
            // Above 0.8 openness the left stick moves entering; lower than that, it is forced back
            // to the side read at the start of the grab.
            if (openness <= 0.8f)
            {
                entering = isOnFront ? 1 : 0;
            }
            else
            {
                if (GetLeftStick(out float horizontalInput, out float verticalInput))
                {
                    entering += Time.deltaTime * horizontalInput * enteringSpeed;
                    entering = Mathf.Clamp01(entering);
                }
            }
        }

        protected override void AnimateJohnDummy()
        {
            base.AnimateJohnDummy();
            // This replaces the position set by the base pose: entering 0 gives dummyFrontPos and
            // yaw 90, entering 1 gives dummyBackPos and yaw -90, and 0.5 gives the midpoint with
            // yaw 0.
            johnDummy.transform.localPosition = Vector3.Lerp(dummyFrontPos, dummyBackPos, entering);
            johnDummy.transform.localEulerAngles = Vector3.Lerp(new Vector3(0, 90, 0), new Vector3(0, -90, 0), entering);
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            // Lowers openness at fallingSpeed only while grabbing is false.
            if (openness > 0 && !grabbing)
            {
                openness -= fallingSpeed * deltaTime;
                openness = Mathf.Clamp01(openness);
                AnimateOpenable();
            }
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            grabbing = false;
        }
    }
}
