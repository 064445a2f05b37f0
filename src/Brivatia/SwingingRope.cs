/*
 * A hanging rope the player climbs with the right stick's vertical axis and swings with the left
 * stick's horizontal axis. OnEndUpdate runs a damped pendulum that turns `ropePivot` about z. It
 * then lays out `boneCount` line points that bow with the swing speed, and aligns
 * `zoneBottomPivot` with the bottom segment. OnGrabUpdate and OnEndContact both call OnEndUpdate
 * themselves. SetCurrentSpeed lets other code impose a sine wobble.
 */
using UnityEngine;

namespace brivatia 
{
    public class SwingingRope : BaseInteractible
    { 
        [SerializeField]
        private float ropeLength = 8f;

        [SerializeField]
        private float movingSpeed = 2f;

        [SerializeField]
        private float animateSpeed = 50f;

        [Space]

        [SerializeField]
        [Tooltip("The force we give to the rope")]
        private float force = 1f;

        [SerializeField]
        [Tooltip("The force that pulls us back based on our angle, elasticity")]
        private float pullBackForce = 0.09f;

        [SerializeField]
        [Tooltip("The limit on velocity to prevent us from going in circles")]
        private float speedConservation = 0.992f;

        [SerializeField]
        private int boneCount = 18;

        [SerializeField]
        [Tooltip("How much the rope extends at the bottom")]
        private float loseDistance = 1f;

        [SerializeField]
        [Tooltip("Influence of the current speed on the bones' movement")]
        private float speedInfluence = 0.1f;

        [SerializeField]
        private float catchUpSpeed = 3f;

        [SerializeField]
        private Transform zoneBottomPivot;

        //Jump position and activation
        private Vector3 startPos;
        private Vector3 endPos;

        private float johnHeight;

        private bool grabbing;

        //Visuals
        [Header("Visuals")]
        [SerializeField]
        private Transform ropePivot;

        [SerializeField]
        private LineRenderer line;

        private float fullRopeLength;
        private float distanceBetweenBones;

        //Input handle
        private float currentSpeed;
        private float currentAngle;
        private float currentInput;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);

            startPos = johnDummy.transform.localPosition;
            // The climbable span runs ropeLength straight up from the figure's spawn position.
            endPos = startPos + Vector3.up * ropeLength;

            line.positionCount = boneCount;

            fullRopeLength = ropeLength + loseDistance;
            // e.g. (8 + 1) / 18 gives 0.5 units between bones.
            distanceBetweenBones = fullRopeLength / boneCount;
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (!grabbing)
            {
                johnHeight = 0f;

                // Starting height as a fraction of the rope; e.g. 4 units above start on an 8-unit
                // rope gives 0.5.
                johnHeight += (ropePivot.InverseTransformPoint(johnTransform.position).y - startPos.y) / ropeLength;

                johnHeight = Mathf.Clamp01(johnHeight);
                johnDummy.transform.localPosition = Vector3.Lerp(startPos, endPos, johnHeight);
                grabbing = true;
            }

            //Reading
            float horizontalInput = 0f, verticalInput = 0f;
            
            if (GetRightStick(out horizontalInput, out verticalInput))
            {
                johnHeight += deltaTime * verticalInput * movingSpeed;
                johnHeight = Mathf.Clamp01(johnHeight);

                johnDummy.transform.localPosition = Vector3.Lerp(startPos, endPos, johnHeight);

                // The climbing pose follows height, so it freezes when the player stops climbing.
                var pointerAnimSpeed = (MathUtils.CheapSin(johnHeight * animateSpeed) + 1f) / 2f;
                var savedSpeed = Mathf.Clamp01(pointerAnimSpeed);

                johnDummy.LerpPose(startPoseID: 0, endPoseID: 1, savedSpeed);
            }

            if (GetLeftStick(out horizontalInput, out verticalInput))
            {
                // Added each frame without deltaTime, so holding the stick keeps pumping speed.
                currentInput = horizontalInput * force;
                currentSpeed += currentInput;
            }

            OnEndUpdate(deltaTime);
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            grabbing = false;
            OnEndUpdate(Time.deltaTime);
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            //Speed and angle
            currentSpeed -= currentAngle * pullBackForce;
            currentSpeed *= speedConservation;
            currentAngle += currentSpeed * deltaTime;

            ropePivot.localEulerAngles = Vector3.forward * currentAngle;

            //Setting bones
            for (int i = 0; i < boneCount; i++)
            {
                var savedPos = Vector3.up;

                // Bone 0 is lowest; e.g. 18 bones at 0.5 span from -8.5 up to 0 at the pivot.
                savedPos.y = (i - (boneCount - 1)) * distanceBetweenBones;

                var boneDensity = (float)i / boneCount;

                if (grabbing)
                {
                    // Only bones below the player's height bend, and the bottom bends most; e.g.
                    // at height 0.5, bone 0 gets 0.5 and bone 9 onward get 0.
                    var savedDensity = Mathf.Clamp01(johnHeight - boneDensity);
                    savedPos.x = -currentSpeed * speedInfluence * savedDensity;
                }
                else savedPos.x = Mathf.Lerp(line.GetPosition(i).x, -currentSpeed * speedInfluence * (1f - boneDensity) * (1f - boneDensity), catchUpSpeed * deltaTime);

                // Bent bones are raised by x²/fullRopeLength; e.g. x 1.5 on a 9-unit rope lifts
                // 0.25.
                savedPos.y += (savedPos.x * savedPos.x) / fullRopeLength;

                line.SetPosition(i, savedPos);

                if(i == 0)
                    zoneBottomPivot.localPosition = savedPos;
            }

            // Points along the bottom segment, so boneCount needs at least two points.
            zoneBottomPivot.rotation = Quaternion.LookRotation(line.GetPosition(1) - line.GetPosition(0));
        }

        public void SetCurrentSpeed(float wobbleIntensity, float wobbleSpeed)
        {
            // Replaces the swing speed outright with a time-based sine.
            currentSpeed = MathUtils.CheapSin(Time.time * wobbleSpeed) * wobbleIntensity;
        }
    }
}
