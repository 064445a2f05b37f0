using UnityEngine;

namespace brivatia
{
    public class MonkeyRope : BaseInteractible
    {
        [SerializeField]
        private Vector3 movement = new Vector3(7f, 0, 0f);

        [SerializeField]
        private float movingSpeed = 2f;

        [SerializeField]
        private float animateSpeed = 50f;

        private Vector3 startPos;
        private Vector3 moveDirection;
        private float moved;

        private bool grabbing;

        private float pullup;
        private bool canPullup;
        
        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);

            // Pull-up is only offered for purely horizontal x movement, because on y or z offsets
            // the vertical stick already drives the slide.
            canPullup = movement.y == 0f && movement.z == 0f;
            startPos = johnDummy.transform.localPosition;
            moveDirection = movement.normalized;
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (!grabbing)
            {
                moved = 0f;

                var parent = johnDummy.transform.parent;
                var johnLocal = parent != null ? parent.InverseTransformPoint(johnTransform.position) : johnTransform.position;
                // Only the first nonzero axis of `movement` is used for the projection; e.g.
                // movement (7,0,0), startPos.x 1 and player local x 4.5 give (4.5-1)/7 = 0.5.
                if (movement.x != 0f) moved += (johnLocal.x - startPos.x) / movement.x;
                else if (movement.y != 0f) moved += (johnLocal.y - startPos.y) / movement.y;
                else if (movement.z != 0f) moved += (johnLocal.z - startPos.z) / movement.z;

                moved = Mathf.Clamp01(moved);
                johnDummy.transform.localPosition = Vector3.Lerp(startPos, startPos + movement, moved);
                // The flag stays set until OnEndContact, so the projection happens once per grab.
                grabbing = true;
            }

            //Reading
            float horizontalInput = 0f, verticalInput = 0f;

            if (GetLeftStick(out horizontalInput, out verticalInput))
            {
                if (canPullup)
                {
                    if (verticalInput < -.5f)
                    {
                        pullup += deltaTime;
                        johnDummy.LerpPose(startPoseID: 0, endPoseID: 2, pullup);
                        // Returning here skips sliding, so the figure holds still while pulling
                        // up.
                        return;
                    }
                    else if (pullup > 0f) pullup -= deltaTime * 5;
                }

                // The vertical stick feeds both the y and z parts of the direction; e.g.
                // moveDirection (1,0,0) with horizontal 0.5 gives 0.5, and with movingSpeed 2 and
                // deltaTime 0.02 the fraction rises by 0.02.
                var axisInput = moveDirection.x * horizontalInput + moveDirection.z * verticalInput + moveDirection.y * verticalInput;
                moved += deltaTime * axisInput * movingSpeed;
                moved = Mathf.Clamp01(moved);

                johnDummy.transform.localPosition = Vector3.Lerp(startPos, startPos + movement, moved);

                //Setting dummy pose
                var pointerAnimSpeed = (MathUtils.CheapSin(moved * animateSpeed) + 1f) / 2f;
                // The pose phase is tied to the distance travelled, not to time, so the climbing
                // animation freezes when the figure stops. The clamp keeps the blend within 0..1
                // whatever CheapSin returns.
                var savedSpeed = Mathf.Clamp01(pointerAnimSpeed);

                johnDummy.LerpPose(startPoseID: 0, endPoseID: 1, savedSpeed);
            }
            else 
            {
                // Releasing the stick restores the rest pose only if a pull-up had built up.
                if (pullup > 0f)
                {
                    johnDummy.SetPose(0);
                    pullup = 0f;
                }
            }
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            grabbing = false;
        }
    }
}
