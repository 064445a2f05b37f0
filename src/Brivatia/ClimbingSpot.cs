/*
 * Lets the player climb between two points. Grab updates turn the right stick's vertical axis into
 * progress from 0 at startPoint to 1 at endPoint, which drives both the dummy pose and the
 * player's position.
 */
using UnityEngine;

namespace brivatia {
    public class ClimbingSpot : BaseInteractible
    {
        [SerializeField] float climbSpeed = 1f;
        [SerializeField] float fallSpeed = 2f;
        [SerializeField, Range(0f, 1f)] float balancePoint = 0.7f;

        [SerializeField] Transform startPoint = default;
        [SerializeField] Transform endPoint = default;
        
        float climbedValue;

        bool climbing;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (!climbing)
            {
                float startSqrDist = (johnTransform.position - startPoint.position).sqrMagnitude;
                float endSqrDist = (johnTransform.position - endPoint.position).sqrMagnitude;

                // A climb starts only when the player is nearer the start than the end and faces
                // toward the end; once climbing, these checks are skipped.
                if (startSqrDist > endSqrDist ||
                    Vector3.Dot(johnTransform.forward, endPoint.position - startPoint.position) < 0)
                {
                    return;
                }
            }
            
            GetRightStick(out float nop, out float ver);

            climbing = true;
            
            climbedValue += deltaTime * climbSpeed * ver;
            
            AnimateDummy();
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);

            climbing = false;

            // After contact ends, the climber slides toward whichever end is on its side of the
            // balance point. With balancePoint 0.7, a value of 0.5 moves toward 0 and 0.8 moves
            // toward 1, by fallSpeed times the frame time per call.
            if (climbedValue < balancePoint)
            {
                climbedValue -= Time.deltaTime * fallSpeed;
            }
            else
            {
                climbedValue += Time.deltaTime * fallSpeed;
            }
            AnimateDummy();
        }

        protected override void LockPlayer(Transform johnTransform)
        {
            johnTransform.position = Vector3.Lerp(startPoint.position, endPoint.position, climbedValue);
            if (!climbing)
            {
                DetachPlayer();
            }
        }
        
        void AnimateDummy()
        {
            climbedValue = Mathf.Clamp01(climbedValue);
            johnDummy.LerpPose(0, 1, climbedValue);
        }

    }
}
