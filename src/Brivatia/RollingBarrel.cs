/*
 * A barrel the player pushes with the left stick along its rolling direction while grabbing. The
 * roll direction, `moveVector`, is worked out away from the player on every grab update and reused
 * by OnEndUpdate. OnEndUpdate casts a ray ahead to break walls, a ray down to find the slope and
 * snap the barrel to the ground, and then applies `currentSpeed`. Stick pushes move `barrelPivot`
 * directly, while `currentSpeed` changes only through slopes, walls and deceleration.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    public class RollingBarrel : BaseInteractible
    {
        [SerializeField]
        private float speed = 1f;

        [SerializeField]
        private float slopeInfluence = 1f;

        [SerializeField]
        private float deceleration = 1f;

        [SerializeField]
        private Transform barrelPivot;

        [SerializeField]
        private LayerMask groundLayer;

        [SerializeField]
        private LayerMask wallLayer;

        private Vector3 moveVector;

        private float currentSpeed;
        private float slopeStrength;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            float horizontalInput = 0f, verticalInput = 0f;
            bool pressingJstick = GetLeftStick(out horizontalInput, out verticalInput);
            // Called before the stick check so that moveVector is refreshed for OnEndUpdate even
            // without input.
            float mult = GetInputValue(horizontalInput, verticalInput, johnTransform.position);

            if (pressingJstick) //Currently moving left to right or right to left
            { 
                barrelPivot.position += (moveVector * speed * deltaTime) * mult;
                // Transform.Rotate takes degrees; e.g. speed 1, deltaTime 0.02 and mult 1 give
                // about 1.26 degrees.
                barrelPivot.Rotate(Vector3.up, Mathf.PI * 20f * speed * deltaTime * mult, Space.Self);
                // The pushing pose swings between poses 1 and 2 over time while the stick is held.
                johnDummy.LerpPose(startPoseID: 1, endPoseID: 2, MathUtils.CheapSin(Time.time * 3f) * .5f + .5f);
            }
            else johnDummy.SetPose(0);

            UpdateVisuals(johnTransform);
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            RaycastHit hit = new RaycastHit();
            // The ray origin sits 1.25 units along the barrel's up axis from the pivot.
            var centerPoint = barrelPivot.position + barrelPivot.up * 1.25f;

            //Collision
            if (currentSpeed > 0 && Physics.Raycast(centerPoint, moveVector, out hit, 1f, wallLayer))
            {
                TryCollide(hit);
            }
            else if (currentSpeed < 0 && Physics.Raycast(centerPoint, -moveVector, out hit, 1f, wallLayer))
            {
                TryCollide(hit);
            }

            //Slopes
            EvaluateSlope(hit, centerPoint);

            if (slopeStrength != 0)
            {
                // slopeStrength is at most 0; e.g. a ground normal y of 0.866 gives -0.134, which
                // the sign flip in EvaluateSlope can invert.
                currentSpeed -= Time.deltaTime * slopeStrength * slopeInfluence;
            }
            else
            {
                currentSpeed = Mathf.MoveTowards(currentSpeed, 0f, deceleration * deltaTime);
            }

            // No deltaTime factor here, so currentSpeed is a displacement per call.
            transform.position += moveVector * currentSpeed;
        }

        private void TryCollide(RaycastHit hit)
        {
            var breakableWall = hit.transform.GetComponent<BreakableWall>();

            // Speed drops only when the wall reports that it broke.
            if (breakableWall && breakableWall.TryBreaking(currentSpeed)) currentSpeed -= breakableWall.speedReduction;
        }

        private void EvaluateSlope(RaycastHit hit, Vector3 centerPoint)
        {
            if (Physics.Raycast(centerPoint, Vector3.down, out hit, 5f, groundLayer))
            {
                // 0 on flat ground, more negative as the ground gets steeper.
                slopeStrength = hit.normal.y - 1;

                // The sign flips when the ground hit is less than 1 unit below the centre.
                if (hit.point.y + 1f > centerPoint.y)
                    slopeStrength *= -1;

                // Keeps the centre 1 unit above the ground hit, which snaps the barrel onto the
                // surface.
                transform.position = hit.point + Vector3.up - barrelPivot.up * 1.25f;
            }
            else slopeStrength = 0;
        }

        private void UpdateVisuals(Transform johnTransform)
        {
            if (johnDummy)
            {
                johnDummy.transform.position = johnTransform.position;
                johnDummy.transform.rotation = johnTransform.rotation;
            }
        }

        private float GetInputValue(float horizontalInput, float verticalInput, Vector3 playerPos)
        {
            // The horizontal direction across the barrel's axis; e.g. barrel up (1,0,0) gives
            // (0,0,-1). It is flipped to point away from the player.
            moveVector = Vector3.Cross(Vector3.up, barrelPivot.up);

            if (Vector3.Dot(moveVector, playerPos - barrelPivot.position) > 0)
                moveVector *= -1;

            // Projects the stick onto that direction, with vertical input feeding z, so pushing
            // away from the player is positive.
            return moveVector.x * horizontalInput + moveVector.z * verticalInput + moveVector.y * verticalInput;
        }
    }
}
