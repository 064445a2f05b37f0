/*
 * A car drives along its own forward axis. It stays asleep until the player is within
 * awakeOnDistanceFromPlayer, and it keeps driving after that. While the player is a target it
 * speeds up to _maxSpeed and, if headForPlayer is set, steers its yaw smoothly toward the player.
 * When the player's position falls inside collisionZone, the hit latches and the chosen death
 * style is triggered. The target is then dropped, so the wanted speed becomes zero and the car
 * brakes at _deceleration.
 */
using UnityEngine;

namespace brivatia
{
    //this one is just for the craic.
    
    public class KillerCar : MonoBehaviour
    {
        [Header("Head for player or just drive in straight line?")]
        public bool headForPlayer = false;

        public enum eHitByCarStyle
        {
            None, //This will cause a softlock...it's just for testing
            ImpactAnimation,
            Ragdoll,
            RagdollWithImpact,
        }

        [Header("Set the impact style here to test it out")]
        public eHitByCarStyle _style = eHitByCarStyle.ImpactAnimation;

        public float _maxSpeed = 8.0f;
        public float _acceleration = 8.0f;
        public float _deceleration = 100.0f;

        public float _turnPeriod = 1.0f;

        public float awakeOnDistanceFromPlayer = 10.0f;

        
        [Header("Ragdoll Impact Options")]
        public float _impactForce = 1000.0f;
        public float _impactRatioUp = 0.25f;

        public ZoneBase collisionZone = null;

        /// <summary>
        /// Set to true once and never cleared.
        /// </summary>
        bool isAwake = false;

        bool hasHitTarget = false;
        /// <summary>
        /// Holds the rate state between calls to SmoothDampAngle.
        /// </summary>
        float yawVelocity = 0.0f;
        float currentVelocity = 0.0f;

        void Update()
        {
            float elapsed = Time.deltaTime;
            OnUpdate(elapsed);
        }

        void OnUpdate(float elapsed)
        {
            Vector3 targetPosition = Vector3.zero;
            bool targetFound = false;
            float wantedSpeed = 0.0f;

            // Before the game and player are ready, targetPosition stays at the world origin. The
            // wake distance is then measured from the origin, and no target is chased.
            if (!hasHitTarget && AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                targetFound = true;
                targetPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            }

            if (!isAwake)
            {
                Vector3 delta = targetPosition - this.transform.position;
                // Squared lengths are compared, so no square root is needed: a distance of 10
                // becomes 100.
                if (delta.sqrMagnitude > awakeOnDistanceFromPlayer*awakeOnDistanceFromPlayer)
                {
                    return;
                }
                isAwake = true;
            }

            if (targetFound)
            {
                wantedSpeed = _maxSpeed;
                if (headForPlayer)
                {
                    Vector3 delta = targetPosition - this.transform.position;

                    // The yaw is measured about world up from world forward, in the range -180 to
                    // 180. For a player straight to the right, with delta (1,0,0), it is 90.
                    float wantedYaw = Vector3.SignedAngle(Vector3.forward, delta.normalized, Vector3.up);

                    float yaw = Mathf.SmoothDampAngle(this.transform.eulerAngles.y, wantedYaw, ref yawVelocity, _turnPeriod);
                    this.transform.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
                }
            }

            // The rising rate is used only when the car is below the wanted speed. With the
            // defaults, 0.1 s of speeding up allows a step of 0.8 toward 8, while braking allows a
            // step of 10.
            float acceleration = (wantedSpeed > currentVelocity) ? _acceleration : _deceleration;
            currentVelocity = Utils.ApproachPerFrame(currentVelocity, wantedSpeed, elapsed * acceleration);
            this.transform.position += this.transform.forward * currentVelocity * elapsed;

            if (!hasHitTarget)
            {
                DoHitCheck(targetPosition);
            }
        }

        void DoHitCheck(Vector3 targetPosition)
        {
            if (!collisionZone)
            {
                return;
            }

            // The hit latches before the style is chosen, so the None style stops the car without
            // triggering any death.
            if (collisionZone.IsInside(targetPosition))
            {
                hasHitTarget = true;
                if (_style == eHitByCarStyle.Ragdoll)
                {
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithRagDoll();
                }
                else if (_style == eHitByCarStyle.RagdollWithImpact)
                {
                    // With a forward of (0,0,1) and a ratio of 0.25, the vector (0,0.25,1)
                    // normalizes to about (0,0.243,0.970). Its upward share shrinks as the car's
                    // forward tilts further.
                    Vector3 direction = this.transform.forward;
                    direction.y = _impactRatioUp;
                    direction.Normalize();

                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithRagDollImpact(direction, _impactForce);
                }
                else if (_style == eHitByCarStyle.ImpactAnimation)
                {
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.DelayPlayerDeathViaAnimationTrigger(PlayerStatus.ePlayerDeathAnimation.HitByCar, true, this.transform.position);
                }
            }
        }
    }

}
