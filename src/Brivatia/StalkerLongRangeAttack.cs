/*
 * Runs one long-range stalker attack as a timed state machine. TriggerStart enters PrepareAttack
 * and captures the aim; then, on each unpaused frame, Update drives DoUpdate through
 * PrepareAttack, Attacking and AttackFinished using preAttackPeriod and attackPeriod, toggling the
 * configured effect objects on the way. Listeners hear each change through stateChanged.
 * TriggerFinished decides the outcome, killing the player or enabling the miss object depending on
 * style and the player's distance from the aimed point. The aim is endPoint or the player's
 * position plus a rotated offset.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class StalkerLongRangeAttack : MonoBehaviour
    {
        /// <summary>
        /// Only KillPlayerIfTheyDontEvadeInTime and PlayerCannotEvade can set meshHitsPlayer in
        /// TriggerFinished; any other style leaves it false.
        /// </summary>
        [Header("Can the player evade this attack etc?")]
        public EntityComponentAIStalkerBrain.eLongDistanceAttackStyle style = EntityComponentAIStalkerBrain.eLongDistanceAttackStyle.PlayerCannotEvade;
        /// <summary>
        /// Radius around the aimed end point within which the player is still hit; it is compared
        /// squared, so 1.0 means within 1 unit.
        /// </summary>
        [Header("If player can evade this attack how far away do they need to get from it ...")]
        public float minimumEvadeDeathDistance = 1.0f;
        
        /// <summary>
        /// When set, TriggerStart skips the initial aim, and Update re-aims and repositions the
        /// effect objects every frame while startPoint is set, even after the attack.
        /// </summary>
        [Header("If shot is instant and anims need to play correct")]
        public bool isInstant;
        
        /// <summary>
        /// Seconds in PrepareAttack before the strike; the beam subclass also divides by it to grow
        /// the beam.
        /// </summary>
        public float preAttackPeriod = 2.0f;
        public float attackPeriod;
        public float postAttackPeriod;
        
        /// <summary>
        /// Seconds of PrepareAttack during which the aim keeps updating; at 0 it still aims on the
        /// first frame, because the check is &lt;=.
        /// </summary>
        [Header("Set this above 0 to update the aim position during pre-attack")]
        public float aimDuringPreAttack;
        
        /// <summary>
        /// Taken from TriggerStart's argument only when left empty; LiveStartPosition reads it
        /// live, so it must be set before any aim.
        /// </summary>
        [Header("Leave blank to use entity's attack point - LOS detector")]
        public Transform startPoint;

        [Header("Leave blank to use players position")]
        public Transform endPoint;
        [Header("Want an offset added to the target point?")]
        public Vector3 additionalEndPointOffset = Vector3.zero;   
        
 
        
        public enum eState
        {
            None,
            Idle,
            PrepareAttack,
            Attacking,
            AttackFinished,
        }
        
        
        
        /// <summary>
        /// Starts Idle; DoUpdate has no Idle case, so nothing happens until TriggerStart.
        /// </summary>
        protected eState currentState = eState.Idle;
        
        /// <summary>
        /// Seconds spent in the current state; reset on every state entry, including re-entering
        /// the same state.
        /// </summary>
        protected float stateTimer;

        [Header("This gets enabled when the pre attack starts")]
        public GameObject enableOnPreAttack;
        [Header("This gets enabled only during pre attack and is turned off after")]
        public GameObject enableOnlyDuringPreAttack;

        [Header("This gets positioned at beam attack")]
        public GameObject positionAtBeamStart;
        
        [Header("This gets oriented to beam direction")]
        public GameObject orientToBeamDirection;
        
        [Header("This gets positioned at attack target")]
        public GameObject positionAtTarget;

        [Header("This gets enabled when the attack hits the target")]
        public GameObject enableOnAttackStrike;
        [Header("This gets enabled when the attack has finished")]
        public GameObject enableOnAttackFinished;
        [Header("This gets enabled when the attack has finished and player got killed")]
        public UnityEngine.Object enableOnAttackIfPlayerKilled;
        [Header("This gets enabled when the attack has finished and player did not get hit")]
        public GameObject enableOnAttackIfPlayerMissed;

        /// <summary>
        /// Invoked only when the state actually changes, so a repeated TriggerStart during
        /// PrepareAttack resets the timer without notifying.
        /// </summary>
        public Action<StalkerLongRangeAttack.eState> stateChanged;

        private Vector3 LookDirection { get; set; }
        private Quaternion LookRotation { get; set; }
        
        protected Vector3 LiveStartPosition => startPoint.position;
        /// <summary>
        /// The last aimed point; it keeps its previous value when there is neither an endPoint nor
        /// a player.
        /// </summary>
        protected Vector3 EndPosition { get; set; }

        public bool HasAttackFinished()
        {
            // Becomes true once postAttackPeriod seconds have passed in AttackFinished, where
            // stateTimer keeps growing because no state follows it.
            return currentState == eState.AttackFinished && stateTimer >= postAttackPeriod;
        }
        
        void OnNewState(eState _state)
        {
            var oldState = currentState;
            
            currentState = _state;
            stateTimer = 0;
            
            if (currentState != oldState)
            {
                stateChanged?.Invoke(currentState);
            }
        }

        public virtual void TriggerStart(Transform optionalStartPosition)
        {
            OnNewState(eState.PrepareAttack);

            // A startPoint set on the component takes priority over the passed-in transform.
            if (startPoint == null) startPoint = optionalStartPosition;

            if (!isInstant)
            {
                UpdateAimPosition();
            }
        }

        private void UpdateAimPosition()
        {
            // The offset is in this object's local frame and is rotated into world space before it
            // is added.
            var endOffset = transform.rotation * additionalEndPointOffset;
            if (endPoint != null)
            {
                EndPosition = endPoint.position + endOffset;
            }
            else
            {
                if (AppManagerSomerville.Helper_PlayerEntity)
                {
                    EndPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition + endOffset;
                }
            }

            var orientationStartPosition = LiveStartPosition;
            
            var offsetDir = (EndPosition - orientationStartPosition);
            LookDirection = offsetDir.normalized;
            LookRotation = Quaternion.LookRotation(LookDirection, Vector3.up);
        }
        
        public virtual void TriggerFinished()
        {
            bool meshHitsPlayer = false;
            
            switch (this.style)
            {
                case EntityComponentAIStalkerBrain.eLongDistanceAttackStyle.KillPlayerIfTheyDontEvadeInTime:
                    // Uses the last aimed EndPosition, so a player who moves more than
                    // minimumEvadeDeathDistance away from a frozen aim survives.
                    meshHitsPlayer = (AppManagerSomerville.Helper_PlayerEntity.WorldPosition - EndPosition).sqrMagnitude <= (minimumEvadeDeathDistance * minimumEvadeDeathDistance);
                    break;
                case EntityComponentAIStalkerBrain.eLongDistanceAttackStyle.PlayerCannotEvade:
                    meshHitsPlayer = true;
                    break;
            }

            bool effectOnTargetIsNegative = true;

            // The immortal debug setting forces a miss.
            if (HelperEditorSettings.DebugPlayerIsImmortal)
            {
                meshHitsPlayer = false;
            }

            // If the main player is already dead, there is no second kill, and the miss object is
            // enabled instead.
            if (meshHitsPlayer && !AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied())
            {
                Debug.Log("Long range attack kills player !");
                
                effectOnTargetIsNegative = false;

                // The killed reaction may be a reference, a direct object or an asset tag id; it
                // is resolved to a Transform.
                var obj = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(enableOnAttackIfPlayerKilled, false);
                
                if (obj) Utils.EnsureActive(obj.gameObject, true);
                
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
            }

            if (effectOnTargetIsNegative)
            {
                Utils.EnsureActive(enableOnAttackIfPlayerMissed, true);
            }
        }

        void Update()
        {
            // While the game is not ready, is paused or is shutting down, neither states nor
            // timers advance.
            if (!AppManagerSomerville.IsGameReadyAndNotPausedOrShuttingDown)
                return;
            
            DoUpdate(Time.deltaTime);

            if (isInstant && startPoint)
            {
                UpdateAimPosition();

                if (positionAtTarget)
                {
                    positionAtTarget.transform.position = EndPosition;
                    positionAtTarget.transform.rotation = LookRotation;
                }
                
                if (orientToBeamDirection)
                {
                    orientToBeamDirection.transform.rotation = LookRotation;
                }

                if (positionAtBeamStart)
                {
                    positionAtBeamStart.transform.position = startPoint.position;
                }
            }
        }
        
        protected virtual void DoUpdate(float elapsed) {
            var nextState = eState.None;

            // Runs every frame, so this object switches off as soon as the state leaves
            // PrepareAttack.
            Utils.EnsureActive(enableOnlyDuringPreAttack, currentState == eState.PrepareAttack);
            
            switch (currentState)
            {
                case eState.PrepareAttack:
                {
                    if (stateTimer <= aimDuringPreAttack)
                    {
                        UpdateAimPosition();
                    }
                    
                    Utils.EnsureActive(enableOnPreAttack, true);

                    if (!isInstant)
                    {
                        if (positionAtTarget)
                        {
                            positionAtTarget.transform.position = EndPosition;
                            positionAtTarget.transform.rotation = LookRotation;
                        }
                        
                        if (orientToBeamDirection)
                        {
                            orientToBeamDirection.transform.rotation = LookRotation;
                        }

                        if (positionAtBeamStart && startPoint)
                        {
                            positionAtBeamStart.transform.position = startPoint.position;
                        }
                    }

                    // Moving into Attacking enables the strike object; for PlayerCannotEvade it
                    // also stops the player moving, unless the immortal debug setting is on.
                    if (stateTimer >= preAttackPeriod)
                    {
                        Utils.EnsureActive(enableOnAttackStrike, true);
                        if (style == EntityComponentAIStalkerBrain.eLongDistanceAttackStyle.PlayerCannotEvade &&
                            !HelperEditorSettings.DebugPlayerIsImmortal)
                        {
                            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, false);
                        }
                        nextState = eState.Attacking;
                    }
                    break;
                }
                case eState.Attacking:
                {
                    if (stateTimer >= attackPeriod)
                    {
                        Utils.EnsureActive(enableOnAttackFinished, true);
                        nextState = eState.AttackFinished;
                    }
                    break;
                }
                case eState.AttackFinished:
                {
                    break;
                }
            }

            // The timer advances only on frames without a transition, so each new state starts at
            // exactly zero: with preAttackPeriod 2, the switch happens on the first frame where
            // the accumulated time reaches 2.
            if (nextState != eState.None)
            {
                OnNewState(nextState);
            }
            else
            {
                stateTimer += elapsed;
            }
        }	
    }
}
