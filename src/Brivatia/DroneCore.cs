/*
 * Drives a physics-driven core that the player charges and pulls around with the blue power. Each
 * frame, Update clears forceThisFrame. UpdateState then runs a four-state machine (Idle, Charging,
 * Moving, Draining) whose helpers add to that force, and ApplyForce turns the total into a
 * mass-scaled impulse. While the blue power is active, the core charges, then flies toward the aim
 * target and rises. When the power ends, the core dims its light and falls with gravity switched
 * back on. SnapToAxis then eases the core toward the player's locked path plane, and every timed
 * helper reads stateTimer, which restarts on each state change.
 */
namespace brivatia
{
    using UnityEngine;

    public class DroneCore : SpawnableItem
    {
        [Header("GameObject refs")]
        public GameObject droneCoreObject;
        public ParticleSystem electricParticleEffect;
        public Rigidbody coreRigidbody;
        public Light droneCoreChargeLight;
        public LayerMask collisionLayer;

        [Header("General game feel parameters")]
        [Tooltip("Distinct from rigidbody mass by the force of gravity being applied.")]
        public float fallSpeed = 20f;

        public float timeToCharge = .5f;
        public float timeToDrain = 1.5f;
        public float zOffset = .5f;

        [Header("Speed")]
        public float initialSpeed = 5f;
        public float maxSpeed = 60f;
        public float timeToReachMaxSpeed = 2.5f;
        public float slowDistance = 2f;
        [Range(0, 1)]
        public float slowness = 1f;
        /// <summary>
        /// Units per second the core is moved straight onto the target when it is right at it,
        /// shrinking to zero at slowDistance.
        /// </summary>
        public float snapWhenClose = 1f;

        [Header("Rising")]
        public float initialRiseForce = 5f;
        public float riseForce = 1f;
        /// <summary>
        /// LiftCore blends from falling to rising over timeBeforeRising plus initialRiseDuration,
        /// adding initialRiseForce only in the part after timeBeforeRising.
        /// </summary>
        public float timeBeforeRising = 1f;
        public float initialRiseDuration = .5f;

        [Header("Behaviour when Stuck")]
        public float timeToCheckIfStuck = 1f;
        public float pullJohnForce = 300f;

        [Header("Player feedback parameters")]
        public float shakeForce = 1.0f;

        public float lightIntensityCharged = 10;
        public float lightIntensityDrained = 2;

        [Tooltip("How fast the drone core must be going to knock John back a little when he catches it.")]
        public float knockbackSpeed = 1f;

        [Tooltip("How much to push John backwards when the core hits him at a reasonably high speed.")]
        public float knockbackForce = .1f;

        [Header("Debug stuff"), Space]
        public Color debugColour = Color.white;

        public float debugDrawForceScale = .01f;

        private enum eChargeState
        {
            Idle,
            Charging,
            Moving,
            Draining
        }

        /// <summary>
        /// Change this only through SetChargeState so that stateTimer restarts with it.
        /// </summary>
        private eChargeState chargeState = eChargeState.Idle;
        /// <summary>
        /// Reset to 0 by SetChargeState and advanced by deltaTime at the end of every UpdateState,
        /// including the frame of a change.
        /// </summary>
        private float stateTimer = 0.0f;
        /// <summary>
        /// Lets Charge call Play and DrainCharge call Stop only once per cycle instead of every
        /// frame.
        /// </summary>
        private bool particlesPlaying = false;

        /// <summary>
        /// Acceleration gathered from the state helpers during one frame; cleared at the start of
        /// each Update.
        /// </summary>
        private Vector3 forceThisFrame = Vector3.zero;
        private EntityComponentPathFollower playerPathFollower;
        private EntityComponentItemController owner;
        private EntityComponentChargePower chargePower;
        /// <summary>
        /// Initialize runs lazily on the first ready frame because the player entity may not exist
        /// before the game reports ready.
        /// </summary>
        private bool initialized = false;

        private void Initialize()
        {
            // Caches components from whichever entity is the current player on that first frame; a
            // later change of player is not picked up.
            owner = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentItemController>();
            playerPathFollower = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentPathFollower>();
            chargePower = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentChargePower>();

            initialized = true;
        }

        private void Update()
        {
            // Until the game and main player are ready the core does nothing at all, not even
            // fall.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            if (!initialized)
            {
                Initialize();
            }

            var elapsed = Time.deltaTime;
            forceThisFrame.Set(0, 0, 0);
            UpdateState(elapsed);
            // Scaling by frame time here makes every value added to forceThisFrame a per-second
            // rate.
            ApplyForce(forceThisFrame * elapsed);

            if (HelperEditorSettings.DebugShowPhysics)
            {
                DebugManager.DrawArrow(droneCoreObject.transform.position, forceThisFrame, debugColour);
            }
        }

        private void UpdateState(float deltaTime)
        {
            // Inside the blue_beam shape the core gets maxSpeed of upward acceleration in every
            // state, on top of whatever the state adds.
            bool pullControlHeld = IsPullControlHeld();

            // Special case
            if (ShapeManager.IsInside("blue_beam", droneCoreObject.transform.position))
            {
                // Flying using the core!
                forceThisFrame.y += maxSpeed;
            }

            if (pullControlHeld)
            {
                // Holding pull: Idle or Draining restart the charge, Charging counts toward
                // timeToCharge, and Moving pulls and lifts; a frame that only changes state adds
                // no force of its own.
                switch (chargeState)
                {
                    case eChargeState.Idle:
                    case eChargeState.Draining:
                        SetChargeState(eChargeState.Charging);
                        break;
                    case eChargeState.Charging:
                        Charge(deltaTime);
                        break;
                    case eChargeState.Moving:
                        // Sometimes we get stuck on the core due to having been charging in mid-air and forcing
                        // down when there's a button stuck to the ceiling
                        if (coreRigidbody.useGravity) coreRigidbody.useGravity = false;

                        // Pull may return early after pushing the player, but lift is applied
                        // either way.
                        PullCoreOrJohn(deltaTime);
                        LiftCore(deltaTime);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Releasing pull: Charging or Moving switch to Draining, which turns gravity back
                // on and falls while the light dims until Idle, where the core keeps falling.
                switch (chargeState)
                {
                    case eChargeState.Idle:
                        Fall(deltaTime);
                        break;

                    case eChargeState.Charging:
                    case eChargeState.Moving:
                        SetChargeState(eChargeState.Draining);
                        break;

                    case eChargeState.Draining:
                        if (!coreRigidbody.useGravity) coreRigidbody.useGravity = true;
                        Fall(deltaTime);
                        DrainCharge(deltaTime);
                        break;
                }
            }

            // Runs in every state, so the core is drawn onto the path plane whether it is held or
            // not.
            SnapToAxis(deltaTime);
            stateTimer += deltaTime;
        }

        private void SetChargeState(eChargeState newState)
        {
            chargeState = newState;
            stateTimer = 0.0f;
        }

        private void Fall(float elapsed)
        {
            // In Draining the rigidbody's gravity is also on, so both pull down together.
            forceThisFrame.y -= fallSpeed;
        }

        private void Charge(float elapsed)
        {
            if (!particlesPlaying)
            {
                electricParticleEffect.Play();
                particlesPlaying = true;
            }

            // During the charge window the core jitters sideways by up to shakeForce along x each
            // frame, and the light eases toward the charged level; lerping from the current
            // intensity with a rising factor makes it close in faster near the end.
            if (stateTimer < timeToCharge)
            {
                coreRigidbody.MovePosition(coreRigidbody.position + new Vector3(Random.insideUnitSphere.x * shakeForce, 0, 0));
                droneCoreChargeLight.intensity = Mathf.Lerp(droneCoreChargeLight.intensity, lightIntensityCharged, stateTimer / timeToCharge);
            }
            else
            {
                // Snaps the light to full before switching, so Moving always starts at the charged
                // intensity.
                droneCoreChargeLight.intensity = lightIntensityCharged;
                SetChargeState(eChargeState.Moving);
            }
        }

        private void DrainCharge(float elapsed)
        {
            if (particlesPlaying)
            {
                electricParticleEffect.Stop();
                particlesPlaying = false;
            }

            if (stateTimer < timeToDrain)
            {
                // Eases the light toward lightIntensityDrained the same way Charge brightens it.
                droneCoreChargeLight.intensity = Mathf.Lerp(droneCoreChargeLight.intensity, lightIntensityDrained, stateTimer / timeToDrain);
                stateTimer += elapsed;
            }
            else
            {
                droneCoreChargeLight.intensity = lightIntensityDrained;
                SetChargeState(eChargeState.Idle);
            }
        }

        private void LiftCore(float elapsed)
        {
            // Give myself some air.
            float f = riseForce;
            // With defaults the blend lasts 1.5 s. At stateTimer 0.75 the force is Lerp(-20, 1,
            // 0.5) = -9.5. At 1.2 it is -20 + 21 × 0.8 = -3.2, plus initialRiseForce 5, giving
            // 1.8. From 1.5 on it stays at riseForce.
            float timeUntilSteadyRise = timeBeforeRising + initialRiseDuration;
            if (stateTimer < timeUntilSteadyRise)
            {
                f = Mathf.Lerp(-fallSpeed, riseForce, stateTimer / timeUntilSteadyRise);
                if (stateTimer > timeBeforeRising) f += initialRiseForce;
            }

            forceThisFrame.y += f;
        }

        private void PullCoreOrJohn(float deltaTime)
        {
            Vector3 currentTarget = GetCurrentAimTarget();
            Vector3 delta = currentTarget - droneCoreObject.transform.position;
            Vector3 deltaNormalized = delta.normalized;
            float deltaSqrMagnitude = delta.sqrMagnitude;
            float speed = maxSpeed;

            // Speed ramps linearly from initialSpeed to maxSpeed over timeToReachMaxSpeed; with
            // defaults, at 1.25 s it is Lerp(5, 60, 0.5) = 32.5.
            if (stateTimer < timeToReachMaxSpeed)
            {
                speed = Mathf.Lerp(initialSpeed, maxSpeed, stateTimer / timeToReachMaxSpeed);
            }

            // If the core has been moving long enough yet is nearly still, a 0.2-unit ray toward
            // the target looks for a collider on collisionLayer. On a hit, the player is pushed in
            // the direction from the target to the core, and the core gets no pull this frame.
            if (stateTimer >= timeToCheckIfStuck)
            {
                var velocity = coreRigidbody.velocity;
                if (Mathf.Abs(velocity.magnitude) < .5f)
                {
                    if (Physics.Raycast(droneCoreObject.transform.position, deltaNormalized, 0.2f, (int)collisionLayer))
                    {
                        // The push goes straight to the player's rigidbody and scales with current
                        // speed, pullJohnForce and frame time.
                        AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.rigidBody.AddForce(-deltaNormalized * (speed * pullJohnForce * deltaTime));
                        return;
                    }
                }
            }

            // closeness is squared distance over squared slowDistance, clamped to 1: with
            // slowDistance 2 and the core 1 unit away it is 0.25.
            var closeness = Mathf.Clamp01(deltaSqrMagnitude / (slowDistance * slowDistance));
            var minSpeed = (1 - slowness) * speed;

            // Pull falls from speed at slowDistance or beyond to minSpeed at the target; with
            // slowness 1 and closeness 0.25 it is a quarter of speed.
            forceThisFrame += deltaNormalized * Mathf.Lerp(minSpeed, speed, closeness);
            // Moves the transform directly toward the target by up to (1 - closeness) ×
            // snapWhenClose per second: nothing at slowDistance, full strength at the target.
            droneCoreObject.transform.position = Vector3.MoveTowards(droneCoreObject.transform.position, currentTarget, (1 - closeness) * snapWhenClose * deltaTime);
        }

        private void ApplyForce(Vector3 force)
        {
            // An impulse of force times mass changes velocity by exactly force, so the core's mass
            // does not change how it moves.
            coreRigidbody.AddForce(force * coreRigidbody.mass, ForceMode.Impulse);
            if (HelperEditorSettings.DebugShowPhysics)
            {
                DebugManager.DrawArrow(coreRigidbody.position, force * debugDrawForceScale + coreRigidbody.position, debugColour, 0.02f);
            }
        }

        private void SnapToAxis(float elapsed)
        {
            // Only a default: GetYawLock overwrites it through out, and when GetYawLock returns
            // false no snapping happens.
            float yawToLockTo = 90;

            if (playerPathFollower.GetYawLock(out yawToLockTo)
                && playerPathFollower.GetCurrentZone().IsInside(droneCoreObject.transform.position))
            {
                var localImpactPosition = droneCoreObject.transform.localPosition;
                var playerTransform = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.transform;
                var johnPosition = playerTransform.position;
                // Rotating the right vector by the locked yaw and taking absolute values gives
                // per-axis weights. Yaw 0 gives (1,0,0), so x is taken from the player. Yaw 90
                // gives about (0,0,1), so z becomes the player's z minus zOffset.
                Vector3 normalToJohnsFace = Quaternion.AngleAxis(yawToLockTo, Vector3.up) * Vector3.right;

                if (normalToJohnsFace.x < 0) normalToJohnsFace.x = -normalToJohnsFace.x;
                if (normalToJohnsFace.y < 0) normalToJohnsFace.y = -normalToJohnsFace.y;
                if (normalToJohnsFace.z < 0) normalToJohnsFace.z = -normalToJohnsFace.z;

                // Each axis blends the core's own coordinate with the player's, weighted by that
                // component; a diagonal yaw mixes both.
                localImpactPosition.x = (1 - normalToJohnsFace.x) * localImpactPosition.x + normalToJohnsFace.x * johnPosition.x;
                localImpactPosition.z = (1 - normalToJohnsFace.z) * localImpactPosition.z + normalToJohnsFace.z * johnPosition.z - zOffset;

                // Using elapsed as the step limits the correction to one unit per second.
                droneCoreObject.transform.localPosition =
                    Vector3.MoveTowards(droneCoreObject.transform.localPosition, localImpactPosition, elapsed);
            }
        }

        private bool IsThrowControlHeld()
        {
            return chargePower.currentPower == EntityComponentChargePower.Power.Red && chargePower.currentIntensity > 0;
        }

        private bool IsPullControlHeld()
        {
            // Pull counts as held whenever the player's current power is Blue with any intensity
            // above zero.
            return chargePower.currentPower == EntityComponentChargePower.Power.Blue && chargePower.currentIntensity > 0;
        }

        /// <returns>the point of the cursor or reticle where the player wants to throw the drone core</returns>
        private Vector3 GetCurrentAimTarget()
        {
            // Starts at the owner's aim centre; when OnGetUserInputs reports input, the first
            // value shifts x and the second shifts y.
            Vector3 result = owner.aimCentre.transform.position;
            float x, z;
            if (owner.OnGetUserInputs(out x, out z))
            {
                result.x += x;
                result.y += z;
            }
            // The same zOffset that SnapToAxis takes off the core is taken off the target.
            result.z -= zOffset;

            return result;
        }
    }
}
