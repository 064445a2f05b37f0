/*
 * Drives a throwable core item. The core is held out along the aim direction and launched by one
 * impulse when the throw control is held. While the pull control is held after that, the core
 * charges, flies back toward the player and can be caught and holstered. UpdateState is a
 * per-frame state machine whose Controlling state runs a second machine over the charge level,
 * which sets the light, particles, gravity and attraction. Every push on the core is an impulse
 * through AddForce. SetReleaseState switches the core between a kinematic child of its original
 * parent and a free body under the spawned-item parent. SnapToAxis runs in every state except
 * Held.
 */
using Cinemachine.PostFX;
using System;
using UnityEngine;

namespace brivatia
{
    public class CharacterItemDroneCore : CharacterItemBase 
    {  
        /// <summary>
        /// Top-level flow of the core. PutInHolster and Throw each last one update, and UpdateState
        /// moves on from them at the next one. None is never entered by this class.
        /// </summary>
        enum eState
        { 
            None,
            PutInHolster,
            Holstered,
            Held,
            Throw,
            Controlling,
        }

        [Header("GameObject refs")]
        public GameObject droneCoreObject;
        public ParticleSystem electricParticleEffect;
        public Rigidbody  coreRigidbody;
        public Light droneCoreChargeLight;

        [Header("Input parameters")]
        public InputControllerSomerville.eControlType throwInput = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
        public InputControllerSomerville.eControlType pullInput = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;

        [Header("Orientation of drone core to John")]
        public float heldOutOffset = 0.7f;
        public float catchDistance = 0.2f;
        /// <summary>
        /// Off by default, so with defaults the core is never caught and keeps being attracted for
        /// as long as the pull control is held.
        /// </summary>
        public bool  canBeCaught = false;
        /// <summary>
        /// Offset added to the aim centre to get the catch point. Attraction itself still aims at
        /// the aim centre.
        /// </summary>
        public Vector3 catchOffset = Vector3.zero;


        [Header("Speed")]    
        public float  initialSpeed = 5.0f;
        public float  maxSpeed = 60.0f;
        public float  timeToReachMaxSpeed = 2.5f;

        [Header("Rising")]
        public float  initialRiseForce = 5.0f;
        public float  riseForce = 1.0f;
        public float  timeBeforeRising = 1.0f;
        public float  risingDuration = 0.5f;

        [Header("General game feel parameters")]
        [Tooltip("Distinct from rigidbody mass by the force of gravity being applied.")]
        public float weight = 60.0f;         
        /// <summary>
        /// Multiplies the current attraction speed when the core is stuck and the player is pulled
        /// toward it instead.
        /// </summary>
        public float  pullJohnForce = 300.0f;
        public float  initialThrowImpulse = 250.0f;
        /// <summary>
        /// chargeTimer and drainTimer are the lengths, in seconds, of the charge and drain phases.
        /// chargeModifier and drainModifier divide the light lerp factor during those phases.
        /// </summary>
        public float  chargeTimer = 0.5f;
        public float drainTimer = 1.5f;
        public float chargeModifier = 10.0f;
        public float drainModifier = 20.0f;

        [Header("Player feedback parameters")]
        public float  shakeForce = 1.0f;
        public float  lightIntensityCharged = 10.0f;
        public float  lightIntensityDrained = 2.0f;

        [Tooltip("How fast the drone core must be going to knock John back a little when he catches it.")]
        public float knockbackSpeed = 1.0f;
        [Tooltip("How much to push John backwards when the core hits him at a reasonably high speed.")]
        public float knockbackForce = 0.1f;            
        [Header("After Touch parameters")]
        public bool allowAfterTouchForce = true;
        public bool onlyAllowAfterTouchWhenPulling = true;
        public float afterTouchForcePerSecondHorizontal = 1000f;
        public float afterTouchForcePerSecondVertical = 1000f;

        [Space]
        [Header("Debug stuff")]
        public Color debugColour= Color.white;
        public float debugDrawForceScale = 0.01f;
        /// <summary>
        /// Starts Holstered, so the first aim takes the core straight to Held.
        /// </summary>
        private eState currentState = eState.Holstered;
        private float  stateTimer = 0.0f;
        /// <summary>
        /// elapsedChargeTime and elapsedDrainTime each reset when the opposite phase runs.
        /// elapsedAttractTime resets in Charge, and elapsedWaitTime resets in DrainCharge.
        /// </summary>
        private float elapsedChargeTime = 0.0f;        
        private float elapsedDrainTime = 0.0f;        
        private float elapsedAttractTime = 0.0f;
        private float elapsedWaitTime = 0.0f;
        /// <summary>
        /// Seconds, counted from the last drain, during which an attracted core is always pushed
        /// before the stuck check may pull the player instead.
        /// </summary>
        private float waitTime = 1.0f;
        /// <summary>
        /// Makes sure Play and Stop are called once per change rather than on every frame.
        /// </summary>
        private bool particlesPlaying = false;
        private Vector3 throwDirection = Vector3.zero;
        /// <summary>
        /// Filled on the first SetReleaseState call, while the core still sits under its starting
        /// parent.
        /// </summary>
        private Transform originalParent = null;
        private EntityComponentPathFollower playerPathFollower;

        /// <summary>
        /// Cycle of the charge level: Drained goes to Charging on pull, then to Charged. Releasing
        /// the pull gives Draining, then Drained. Pulling again during Draining jumps back to
        /// Charging.
        /// </summary>
        enum eChargeState
        {
            Drained,
            Charging,
            Charged,
            Draining
        }
        /// <summary>
        /// Starts Charged, so the first pull after a throw attracts at once without a charge-up.
        /// </summary>
        private eChargeState chargeState = eChargeState.Charged;
            
        /// <summary>
        /// Points from the aim centre to the aim target. HoldCore normalises it for the hold and
        /// throw direction.
        /// </summary>
        private Vector3 AimOffset { get { return owner.aimTarget.transform.position - owner.aimCentre.transform.position; } }  
        private Vector3 AimCentre { get { return owner.aimCentre.transform.position; } }
        private Vector3 CatchCentre { get { return owner.aimCentre.transform.position + catchOffset; } }
        
        public override void OnUpdate(float elapsed)
        {
            // Debug stuff
            if (HelperEditorSettings.DebugShowPhysics)
            {
                DebugManager.DrawCross(AimCentre, 0.1f, debugColour);
            }
            UpdateState(elapsed);
        }

        /// <summary>
        /// While the item is not in use, every action is allowed. While it is in use, actions
        /// listed in restrictedActionsWhenInUse are allowed only in the Controlling state, and all
        /// other actions defer to the base class.
        /// </summary>
        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action, bool inUse)
        {            
            if(!inUse)
            {
                return true;
            }
            
            foreach (var actionToCheck in restrictedActionsWhenInUse)
            {
                if (action == actionToCheck)
                {
                    if (currentState == eState.Controlling)
                    {
                        return true;
                    }
                    return false;
                }
            }
            return base.IsActionAllowed(action, inUse);
        }

        /// <summary>
        /// Returns the core to its holster from any state: kinematic, reparented, hidden and set to
        /// Holstered. The charge state and its timers keep their values.
        /// </summary>
        public override void OnUseEnd(bool isOwned)
        {
            base.OnUseEnd(isOwned);
            SetReleaseState(false);
            
            droneCoreObject.SetActive(false);

            stateTimer = 0.0f;
            currentState = eState.Holstered;
        }

        private void UpdateState(float elapsed)
        {
            // The player entity is read by SnapToAxis and the pull code, so no state runs without
            // one.
            if (AppManagerSomerville.singleton.gameSettings.currentPlayerEntity == null)
            {
                return;
            }

            // Held is the only state that skips snapping, because HoldCore writes the core
            // position itself on every frame.
            bool snapToAxis = true;
            switch (currentState)
            {
                case eState.PutInHolster:
                {
                    SetState(eState.Holstered);
                    break;
                }

                case eState.Holstered:
                {                    
                    if (isBeingAimed)
                    {
                        SetState(eState.Held);
                    }
                    break;
                }

                case eState.Held:
                {
                    HoldCore();                    
                    snapToAxis = false;
                    break;
                }

                // The throw impulse was already applied by SetReleaseState in HoldCore, so this
                // state only hands over to Controlling on the next update.
                case eState.Throw:
                {
                    SetState(eState.Controlling);
                    break;
                }

                case eState.Controlling:
                {
                    UpdateChargedState(elapsed);
                    break;
                }
            }

            if (snapToAxis)
            {
                SnapToAxis(elapsed);
            }
            stateTimer += elapsed;
        }

        private void SetState(eState newState)
        {
            currentState = newState;
            stateTimer = 0.0f;
        }

        /// <summary>
        /// Places the core before the aim and throw checks, so it tracks the aim even on the frame
        /// it is holstered or thrown.
        /// </summary>
        private void HoldCore()
        {
            Vector3 dir = AimOffset.normalized;

            droneCoreObject.transform.position = dir * heldOutOffset + owner.aimCentre.transform.position;

            if (!isBeingAimed)
            {
                SetState(eState.PutInHolster);
                return;
            }

            // throwDirection must be set before SetReleaseState(true), because that call reads it
            // for the launch impulse.
            if (IsThrowControlHeld())
            {
                throwDirection = dir;
                SetReleaseState(true);
                SetState(eState.Throw);
            }

        }

        private void UpdateChargedState(float elapsed)
        {
            bool pullActive = IsPullControlHeld();
            if (pullActive)
            {
                switch (chargeState)
                {
                    // On the first pull frame from Drained only the state changes. Charge starts
                    // running on the next update.
                    case eChargeState.Drained:
                        {                           
                            chargeState = eChargeState.Charging;
                            break;
                        }

                    case eChargeState.Charging:
                        {
                            Charge(elapsed);
                            break;
                        }

                    case eChargeState.Charged:
                        {

                            elapsedAttractTime += elapsed;
                            // Gravity is switched off while attracting, and it is turned back on
                            // once the pull is released.
                            if (coreRigidbody.useGravity)
                            { 
                              coreRigidbody.useGravity = false;
                            }
                                                
                            Vector3 distance_away = droneCoreObject.transform.position - CatchCentre;
                            // Compares squared lengths. With catchDistance 0.2, the core is caught
                            // within a squared distance of 0.04.
                            bool is_caught = canBeCaught && distance_away.sqrMagnitude <= catchDistance * catchDistance;

                            if (is_caught)
                            {
                                CatchCore();
                            }
                            else
                            {
                                ApplyPhysicsToJohnOrDroneCore(elapsed);
                            }
                            // Runs on every charged frame, whether or not the core was just
                            // caught.
                            LiftCore(distance_away, elapsed);

                            if (HelperEditorSettings.DebugShowPhysics)
                            {
                                DebugManager.DrawCircle(Vector3.forward, CatchCentre, catchDistance, 12, is_caught ? Color.green : Color.red);
                            }

                            break;
                        }

                    case eChargeState.Draining:
                        {

                            chargeState = eChargeState.Charging;
                            break;
                        }
                }
            }
            else
            {
                // This check runs before the state becomes Draining, so the frame the pull is
                // released from Charged gets no weight push. Later frames get weight*elapsed,
                // about 1 per frame at 60 fps with weight 60.
                if (chargeState == eChargeState.Draining || chargeState== eChargeState.Drained)
                {
                    AddForce(Vector3.down * (weight * elapsed));
                }
            
                // Once Drained, DrainCharge stops running and the light stays at its drained
                // intensity.
                if (chargeState != eChargeState.Drained)
                {
                    chargeState = eChargeState.Draining;
                    DrainCharge(elapsed);
                    coreRigidbody.useGravity = true;
                }
            }

            // Runs in every charge state. UpdateAfterTouch itself decides whether the pull must be
            // held.
            UpdateAfterTouch(elapsed, pullActive);
        }

        private void Charge(float elapsed)
        {
            if (!particlesPlaying)
            {
                electricParticleEffect.Play();
                particlesPlaying = true;
            }

            // Clears these timers so the next drain and the next attraction ramp start from zero.
            elapsedDrainTime = 0.0f;
            elapsedAttractTime = 0.0f;


            if (elapsedChargeTime < chargeTimer)
            {
                // Shakes only sideways, with a random x offset between -shakeForce and shakeForce
                // on each charging frame.
                coreRigidbody.MovePosition(coreRigidbody.position + new Vector3(UnityEngine.Random.insideUnitSphere.x * shakeForce, 0.0f, 0.0f));
                // The lerp factor is at most chargeTimer/(chargeTimer*chargeModifier). With the
                // defaults that is just under 0.1, so each frame closes under a tenth of the
                // remaining gap, and the else branch snaps the light to full.
                droneCoreChargeLight.intensity = Mathf.Lerp(droneCoreChargeLight.intensity, lightIntensityCharged, elapsedChargeTime / (chargeTimer * chargeModifier));
                elapsedChargeTime += elapsed;
                
            }
            else
            {
                droneCoreChargeLight.intensity = lightIntensityCharged;
                chargeState = eChargeState.Charged;
            }                                      
        }

        private void DrainCharge(float elapsed)
        {
            if (particlesPlaying)
            {
                electricParticleEffect.Stop();
                particlesPlaying = false;
            }
            elapsedChargeTime = 0.0f;
            // Resetting the wait gives the next charged pull a fresh period of pushing the core
            // before the stuck check applies.
            elapsedWaitTime = 0.0f;

            if (elapsedDrainTime < drainTimer)
            {
                // With the defaults the factor stays below 1.5/30 = 0.05, so the light eases only
                // part way before the else branch sets it to the drained intensity.
                droneCoreChargeLight.intensity = Mathf.Lerp(droneCoreChargeLight.intensity, lightIntensityDrained, elapsedDrainTime / (drainTimer * drainModifier));
                elapsedDrainTime += elapsed;
            }
            else
            {
                droneCoreChargeLight.intensity = lightIntensityDrained;
                chargeState = eChargeState.Drained;
            }
        }

        /// <summary>
        /// The up force ramps from -weight toward riseForce over timeBeforeRising+risingDuration,
        /// with initialRiseForce added after timeBeforeRising. With the defaults it is -60 at 0 s,
        /// -29.5 at 0.75 s and -11.2+5 = -6.2 at 1.2 s. From 1.5 s on it is a constant 1.
        /// </summary>
        private void LiftCore(Vector3 distance_away, float elapsed)
        {            
            float upForce = riseForce;
            if (elapsedAttractTime < timeBeforeRising + risingDuration)
            {
                upForce = Mathf.Lerp(-weight, riseForce, elapsedAttractTime / ( timeBeforeRising +  risingDuration));
                if (elapsedAttractTime > timeBeforeRising)
                {
                    upForce += initialRiseForce;
                }
            }
            AddForce(Vector3.up * upForce * elapsed);
        }

        private void CatchCore()
        {
            // Squared speed check. With knockbackSpeed 1, any catch faster than 1 unit per second
            // also pushes the player.
            if (coreRigidbody.velocity.sqrMagnitude > knockbackSpeed * knockbackSpeed)
            {
               KnockJohnBack();              
            }
            
            // The core is made kinematic and reparented before PutInHolster, which becomes
            // Holstered on the next update.
            SetReleaseState(false);
            SetState(eState.PutInHolster);
        }
        
        private void ApplyPhysicsToJohnOrDroneCore(float elapsed)
        {
            // The direction points from the core toward the aim centre, not the catch centre.
            Vector3 direction = (AimCentre - droneCoreObject.transform.position).normalized;
            float current_speed = maxSpeed;

            if (elapsedAttractTime < timeToReachMaxSpeed)
            {
                // Example: at 1.25 s with the defaults, Lerp(5, 60, 0.5) gives a speed of 32.5.
                current_speed = Mathf.Lerp(initialSpeed, maxSpeed, elapsedAttractTime / timeToReachMaxSpeed);
            }

            float speed = Mathf.Abs(coreRigidbody.velocity.magnitude);
            if (elapsedWaitTime >= waitTime)
            {
                // Counts as stuck when the core moves slower than 0.5 and a collider lies within 1
                // unit toward the aim centre. The force then goes to the player, opposite to
                // direction, that is, toward the core.
                if (speed < 0.5f && Physics.Raycast(droneCoreObject.transform.position, direction, 1.0f))
                {
                    AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.rigidBody.AddForce(-direction * (current_speed * pullJohnForce) * elapsed);
                }
                else
                {
                    AddForce(direction * current_speed * elapsed);
                }
            }
            else
            {                              
                AddForce(direction * current_speed * elapsed);
                elapsedWaitTime += elapsed;
            }
        }
        
        private void SetReleaseState(bool released)
        {
            // Cached before any reparenting, so later releases and catches always return the core
            // to its first parent.
            if (!originalParent)
            {
                originalParent = droneCoreObject.transform.parent;
            }       

            if (released)
            {
                // Keeps the world position, so the flight starts where the core was held.
                droneCoreObject.transform.SetParent(AppManagerSomerville.singleton.gameStatus.entityManager.SpawnedItemParent, true);
                // Kinematic bodies ignore forces, so the body has to be made dynamic before the
                // launch impulse.
                coreRigidbody.isKinematic = false;
                AddForce(throwDirection * initialThrowImpulse);                               
            }
            else
            {
                coreRigidbody.isKinematic = true;
                // Keeps the world position, so the core stays where it was caught until HoldCore
                // or SnapToAxis moves it.
                droneCoreObject.transform.SetParent(originalParent,true);
            }
        }

        private void KnockJohnBack()
        {
            // Pushes the player along the core's velocity scaled by knockbackForce, using the
            // rigidbody's default force mode.
            AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.rigidBody.AddForce(coreRigidbody.velocity * knockbackForce);
        }

        private bool IsThrowControlHeld()
        {
            // OnHeld is tested on every call, so throwing is triggered on any frame while the
            // control is held during Held.
            return AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(throwInput, InputControllerSomerville.eTrigger.OnHeld);
        }

        private bool IsPullControlHeld()
        {
            return AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(pullInput, InputControllerSomerville.eTrigger.OnHeld);
        }

        /// <summary>
        /// Steers the core with the owner's aim input. It is skipped when after-touch is disabled,
        /// or when it requires the pull and the pull is not held.
        /// </summary>
        private void UpdateAfterTouch(float elapsed, bool pullActive)
        {
            if (!allowAfterTouchForce)
            {
                return;
            }
            if (!pullActive && onlyAllowAfterTouchWhenPulling)
            {
                return;
            }
            float aimX, aimY;
            if (owner.OnGetUserInputs(out aimX, out aimY))
            {
                // z is zero, so steering stays in the x/y plane. Full right input at 60 fps gives
                // about 1000*0.0167 ≈ 16.7 per frame.
                Vector3 force = new Vector3(aimX * afterTouchForcePerSecondHorizontal, aimY * afterTouchForcePerSecondVertical, 0);
                AddForce(force * elapsed);
            }
        }

        /// <summary>
        /// Every force on the core is an impulse. Callers multiply by elapsed to get a per-second
        /// rate, except the one-shot throw impulse.
        /// </summary>
        private void AddForce(Vector3 force)
        {
            coreRigidbody.AddForce(force, ForceMode.Impulse);
            if (HelperEditorSettings.DebugShowPhysics)
            {
                DebugManager.DrawArrow(coreRigidbody.position, force * debugDrawForceScale + coreRigidbody.position, debugColour, 0.02f);
            }           
        }

        private void SnapToAxis(float elapsed)
        {
            // Cached on first use. The Unity null check retries the lookup while the component is
            // missing.
            if (!playerPathFollower)
            {
                playerPathFollower = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentPathFollower>();
            }

            float normal_yaw = 90.0f;
            // Snaps only when there is a yaw lock and the core is inside the path follower's
            // current zone.
            if (playerPathFollower && droneCoreObject && playerPathFollower.GetYawLock(out normal_yaw) && playerPathFollower.GetCurrentZone().IsInside(droneCoreObject.transform.position))
            {     
                Vector3 core_position = droneCoreObject.transform.localPosition;         
                Vector3 player_position = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.transform.position;
                
                // Example: a yaw of 90 turns right into (0,0,-1), and taking absolute values gives
                // (0,0,1), so z follows the player and x is kept. A yaw of 0 gives (1,0,0), which
                // pins x instead.
                Vector3 normal = Quaternion.AngleAxis(normal_yaw, Vector3.up) * Vector3.right;
                // Absolute values keep each blend weight between 0 and 1 whatever the yaw.
                if (normal.x < 0.0f)
                {
                    normal.x = -normal.x;
                }
                if (normal.y < 0.0f)
                {
                    normal.y = -normal.y;
                }
                if (normal.z < 0.0f)
                {
                    normal.z = -normal.z;
                }

                // Blends x and z toward the player by the normal's weights and leaves y untouched.
                core_position.x = ((1.0f - normal.x) * core_position.x) + (normal.x * player_position.x);
                core_position.z = ((1.0f - normal.z) * core_position.z) + (normal.z * player_position.z);

                // The step is limited to elapsed, so the core slides at most one unit per second
                // toward the axis.
                droneCoreObject.transform.localPosition = Vector3.MoveTowards(droneCoreObject.transform.localPosition, core_position, elapsed);
            }
        }
    }
}
