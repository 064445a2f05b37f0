using UnityEngine;

namespace brivatia
{
    public class Roundabout : BaseInteractible
    {
        [SerializeField]
        private float speed = 2f;

        [SerializeField]
        private float maxSpeed = 500f;

        [SerializeField]
        private float diminishSpeed = 20f;

        [SerializeField]
        private float momentumDiminishSpeed = 2f;

        [SerializeField]
        private float momentumDelay = 0.5f;

        [SerializeField]
        private Transform pivot;

        [SerializeField]
        private float johnDummyRadius = 2f;

        [Tooltip("Different version of the Roundabout that doesn't need you to release the button")]
        [SerializeField]
        private bool needButtonRelease;

        private Vector2 inputDirection;
        private float bufferedForce;
        private float currentForce;
        private float momentum;
        private float momentumTime;
        private bool grabbing;
        private bool pushed;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (!grabbing)
            {
                // The player's local direction from the centre, normalized, so the grab height is
                // kept in the direction.
                var pos = transform.InverseTransformPoint(johnTransform.position).normalized;

                johnDummy.transform.position = transform.position + pos * johnDummyRadius;
                johnDummy.transform.LookAt(transform);

                // The tangent in the XZ plane; e.g. pos (1,0,0) gives (0,0,-1), stored as (0,-1).
                var cross = Vector3.Cross(Vector3.up, pos);
                inputDirection = new Vector2(cross.x, cross.z);
                grabbing = true;
            }

            //Reading
            float horizontalInput = 0f, verticalInput = 0f;

            if (GetRightStick(out horizontalInput, out verticalInput))
            {
                // Multiplying component-wise and then summing gives the dot product with the
                // tangent; e.g. stick (0,-1) gives 1.
                var input = new Vector2(horizontalInput, verticalInput) * inputDirection;
                var axisInput = input.x + input.y;

                //Getting abrupt change
                if (Time.time > momentumTime + momentumDelay)
                {
                    momentum = axisInput;
                    momentumTime = Time.time;
                }

                var shouldSoak = Mathf.Abs(axisInput - momentum) * Mathf.Sign(axisInput);
                bufferedForce = shouldSoak * speed;

                if (axisInput > 0f) johnDummy.LerpPose(startPoseID: 0, endPoseID: 2, axisInput);
                else johnDummy.LerpPose(startPoseID: 0, endPoseID: 1, -axisInput);

                // The threshold here is 0.1, so small wobbles add nothing; with needButtonRelease
                // the impulse waits for release.
                if (!needButtonRelease && !pushed && Mathf.Abs(bufferedForce) > 0.1f)
                {
                    currentForce += bufferedForce;
                    pushed = true;
                }
            }
            else
            {
                johnDummy.SetPose(0);
                momentumTime = 0;
                pushed = false;
            }
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            grabbing = false;

            // The last buffered impulse is applied only if the button was released on this very
            // frame.
            if (needButtonRelease && AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly))
                currentForce += bufferedForce;
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            //Diminish the force
            if (currentForce != 0)
            {
                // The size shrinks and the sign is kept; e.g. 100 with diminishSpeed 20 and
                // deltaTime 0.5 becomes 90.
                currentForce = Mathf.Max(Mathf.Abs(currentForce) - diminishSpeed * deltaTime, 0f) * Mathf.Sign(currentForce);
                currentForce = Mathf.Clamp(currentForce, -maxSpeed, maxSpeed);
            }

            //Spin
            pivot.localEulerAngles += Vector3.up * currentForce * deltaTime;
        }
    }
}
