/*
 * Lets the player character whose asset tag matches playerId pet the dog entity through an item
 * interaction. Each frame it first decides whether the interaction object should be shown. It then
 * runs a state machine: Idle, then Starting, Active, StopInteracting, Finished and back to Idle.
 * Starting fires the animator triggers on both characters and records the dog's pose. Active lasts
 * one animation period, or ends sooner if the dog moves, and player input is switched off for that
 * time. Finished acts as a cooldown, and throughout, the chosen player animator layers fade out
 * and the dog is put into its sit pose while petting is active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class DogPettingController : MonoBehaviour
    {
        /// <summary>
        /// Master switch. While it is false, Update returns at once, so there is no initialisation,
        /// no state change and no visibility update.
        /// </summary>
        public bool __isEnabled = false;
        /// <summary>
        /// None is never stored in currentState. DoUpdate uses it only to mean that there is no
        /// transition this frame.
        /// </summary>
        public enum eState
        {
            None = 0,
            Idle,
            Starting,
            Active,
            StopInteracting,
            Finished,
        }

        /// <summary>
        /// When the dog is not sitting, petting is offered only if this is set and the dog brain
        /// reports that it is idle while following the player.
        /// </summary>
        public bool _allowPettingWhenIdleFollowingOwner = false;
        public bool _onlyAllowPettingInPettingZone = true;
        /// <summary>
        /// The sphere test is applied only while petting is not already Starting or Active, so a
        /// blocked sphere cannot hide a petting that has begun.
        /// </summary>
        public bool _checkForCollision = false;

        /// <summary>
        /// Radius of the sphere tested at collisionSphereOrigin against collisionMask.
        /// </summary>
        public float __collisionSphereRadius = 1.0f;
        [Header("If checkForCollision set we check a sphere this size is clear of any colliders")]
        public LayerMask collisionMask;
        public Transform collisionSphereOrigin;

        /// <summary>
        /// Length of the Active state. Active ends on the first frame where stateTimer reaches this
        /// value.
        /// </summary>
        public float _animationPeriod = 3.667f; // seconds
        /// <summary>
        /// Trigger set on the player's animator; the next field is the trigger set on the dog's
        /// animator.
        /// </summary>
        public string __animationTriggerJohn = "trigger_pet_bento";
        public string __animationTriggerBento = "trigger_being_petted";
        /// <summary>
        /// Animator layer indices resolved from the names in playerLayersToDisableWhenActive. A
        /// name the animator does not know returns -1 and is dropped.
        /// </summary>
        private List<int> __playerLayersToDisableWhenActive = new();

        /// <summary>
        /// Cooldown. The Finished state lasts this many seconds before going back to Idle, and
        /// timeSinceTriggered stops counting at this value.
        /// </summary>
        public float __preventRepeatingPeriod = 8; // seconds

        public GameObject interactionParent = null;
        /// <summary>
        /// Its IsInUse and CurrentState drive every transition in DoUpdate.
        /// </summary>
        public CharacterItemInteraction01 interaction = null;     // item to turn it on off
        public EntityAnimated bentoEntity;
        /// <summary>
        /// Only a player entity with exactly this asset tag is used; any other character leaves the
        /// controller uninitialised.
        /// </summary>
        public AssetTagID playerId;
        public List<string> playerLayersToDisableWhenActive;

        /// <summary>
        /// Seconds since the last transition. It is reset to 0 on a transition, and elapsed time is
        /// not added on that frame.
        /// </summary>
        private eState currentState = eState.Idle;
        private float stateTimer = 0;
        /// <summary>
        /// Reset to 0 each time petting is triggered, then counted up by elapsed time until it
        /// reaches __preventRepeatingPeriod.
        /// </summary>
        private float timeSinceTriggered = 0;

        private EntityPlayer player;
        private EntityComponentAIDogBrain dogBrain;
        private EntityComponentFeatureDetector featureDetector;

        private bool isInitialised = false;
        /// <summary>
        /// Dog position and yaw captured when petting is triggered. ShouldAbandonPetting compares
        /// the dog's current pose against them.
        /// </summary>
        private Vector3 initialPosition;
        private float initialYaw;
        /// <summary>
        /// Blend value that eases toward 1 while Active and toward 0 otherwise. The player layer
        /// weights are set to 1 minus this value.
        /// </summary>
        private float currentOnValue = 0;
        /// <summary>
        /// The step passed per frame is elapsed / 0.5. At 60 fps that is about 0.0167 / 0.5, which
        /// is roughly 0.033.
        /// </summary>
        const float onLerpPeriod = 0.5f;

        /// <summary>
        /// Returns early, leaving isInitialised false, while interaction or bentoEntity is
        /// unassigned, the player is not available yet, or the player is a different character; so
        /// it is retried every frame. Layer indices are resolved only if the player's animator
        /// instance exists at this moment, and they are not resolved again once isInitialised is
        /// set.
        /// </summary>
        void EnsureInitialised()
        {// delay this in case of script ordering problems in scenes
            if (isInitialised)
                return;
            if (!interaction || !bentoEntity)
                return;

            player = AppManagerSomerville.Helper_PlayerEntity;
            if(!player)
                return;
            if(player.assetTagID != playerId)
            {// clear player if its the wrong specific character
                player = null;
                return;
            }

            dogBrain = bentoEntity.GetEntityComponent<EntityComponentAIDogBrain>();
            featureDetector = player.GetEntityComponent<EntityComponentFeatureDetector>();

            __playerLayersToDisableWhenActive.Clear();
            if (player.SpawnedAnimatorInstance)
            {
                for (int i = 0; i < playerLayersToDisableWhenActive.Count; i++)
                {
                    int idx = player.SpawnedAnimatorInstance.GetLayerIndex(playerLayersToDisableWhenActive[i]);
                    if(idx >= 0)
                        __playerLayersToDisableWhenActive.Add(idx);
                }
            }

            isInitialised = true;
        }

        /// <summary>
        /// Runs nothing until initialisation succeeds, so player, dogBrain and the layer list are
        /// all set before DoUpdate uses them.
        /// </summary>
        private void Update()
        {
            if (!__isEnabled)
                return;

            EnsureInitialised();
            if (!isInitialised)
                return;

            DoUpdate(Time.deltaTime);
        }

        /// <summary>
        /// Returns true when no origin is assigned, so the collision check always passes in that
        /// case.
        /// </summary>
        bool IsCollisionFree()
        {
            if (collisionSphereOrigin && Physics.CheckSphere(collisionSphereOrigin.position, __collisionSphereRadius, collisionMask.value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one visibility flag through a chain of vetoes and applies it to
        /// interactionParent. The vetoes are: the player, the dog's state, the petting zone, the
        /// cooldown, other activity and collision. The sitting or idle requirement, the
        /// other-activity checks and the collision check are skipped while Starting or Active. The
        /// zone and Finished checks always apply.
        /// </summary>
        void UpdateInteractionAllowed()
        {
            bool isEnabled = __isEnabled;

            bool isActive = currentState == eState.Active || currentState == eState.Starting;

            if (isEnabled && player) {
                if (player.assetTagID != playerId)
                    isEnabled = false;
            }
            else if (!player)
                isEnabled = false;

            if (isEnabled && !isActive)
            {
                bool allowedToInteract = false;
                if (dogBrain)
                {
                    if (dogBrain.IsSitting)
                    {
                        allowedToInteract = true;
                    }
                    else if (_allowPettingWhenIdleFollowingOwner)
                    {
                        if (dogBrain.IsIdleWhilstFollowingPlayer())
                            allowedToInteract = true;
                    }
                }

                // Without a dog brain, nothing can allow interaction, so the object stays hidden
                // unless petting is already active.
                isEnabled = allowedToInteract;
            }

            // Both the player and the dog must be inside the shape named "petting_zone".
            if (isEnabled && _onlyAllowPettingInPettingZone) {
                if(!ShapeManager.IsInside("petting_zone", player.WorldPosition)) {
                    isEnabled = false;
                }
                else if(!ShapeManager.IsInside("petting_zone", bentoEntity.WorldPosition)) {
                    isEnabled = false;
                }
            }

            if (isEnabled && currentState == eState.Finished) {
                isEnabled = false;
            }

            if (isEnabled && !isActive)
            {
                // Any item interaction in progress, or a locked or non-on-foot player state, hides
                // the object before petting starts.
                if (player.cached_EntityComponentInteractionController.IsItemInteractionInProgress)
                {
                    isEnabled = false;
                }
                else if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
                {
                    if(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.IsLockedIntoHandHolding
                    || AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.CurrentHighLevelAction != StateDrivenCharacterBase.eHighLevelAction.OnFoot)
                    {// e.g. are we being lowered down into a watter tank
                        isEnabled = false;
                    }
                }
            }

            if(isEnabled && !isActive && _checkForCollision && !IsCollisionFree())
            {
                isEnabled = false;
            }

            interactionParent.EnsureActive(isEnabled);
        }

        /// <summary>
        /// Uses a position tolerance of 0.1 units, tested on squared distance against 0.01, and a
        /// yaw tolerance of 0.1 degrees. DeltaAngle handles the wrap-around, so yaws of 359.95 and
        /// 0.02 differ by 0.07 and do not abandon petting.
        /// </summary>
        bool ShouldAbandonPetting()
        {
            // see if we've moved or rotated, if so abort petting
            if ((initialPosition - bentoEntity.WorldPosition).sqrMagnitude > (0.1f * 0.1f))
                return true;
            if (Mathf.Abs(Mathf.DeltaAngle(initialYaw, bentoEntity.WorldRotation.eulerAngles.y)) > 0.1f)
                return true;
            return false;
        }

        /// <summary>
        /// Order per frame: advance the cooldown counter, refresh visibility, run one state
        /// transition, then blend the player layers and set the dog's pose.
        /// </summary>
        void DoUpdate(float elapsed)
        {
            if (timeSinceTriggered < __preventRepeatingPeriod)
                timeSinceTriggered += elapsed;

            UpdateInteractionAllowed();

            if (!player || !bentoEntity)
                return;

            var interactionState = interaction.CurrentState;
            var newState = eState.None;

            switch (currentState)
            {
                case eState.Idle:
                    if (__isEnabled && interaction.IsInUse)
                    {
                        newState = eState.Starting;
                    }
                    break;
                case eState.Starting:
                    // If the interaction is released before it reaches UsingItem, the state goes
                    // straight to StopInteracting. Otherwise it waits for UsingItem and then
                    // triggers petting.
                    if (!interaction.IsInUse)
                    {
                        newState = eState.StopInteracting;
                    }
                    else if (interactionState == CharacterItemInteraction01.eState.UsingItem && DoTriggerPetting())
                    {
                        newState = eState.Active;

                        // we disable player input? because otherwise player can just 
                        // stroke dog and do item interaction to continue it!
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, false);
                    }
                    break;
                case eState.Active:
                    // this will progress until we get to the end or is stopped or player moves forward
                    bool playerMoved = ShouldAbandonPetting();
                    // Active is left only through this branch, so player input, which was disabled
                    // on entering Active, is always restored when Active ends.
                    if (playerMoved || stateTimer >= _animationPeriod)
                    {
                        newState = eState.StopInteracting;
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, true);
                    }
                    break;
                case eState.StopInteracting:
                    // Forces the interaction to finish again on every frame in this state, until
                    // IsInUse reports false.
                    interaction.ForceFinishInteraction();
                    if (!interaction.IsInUse)
                    {
                        newState = eState.Finished;
                    }
                    break;
                case eState.Finished:
                    if (stateTimer >= __preventRepeatingPeriod)
                    {
                        newState = eState.Idle;
                    }
                    break;
                default:
                    break;
            }

            // Re-running the visibility check right after a transition means the object reflects
            // the new state on the same frame.
            if (newState != eState.None)
            {
                currentState = newState;
                stateTimer = 0;

                // do this immediately could save some a frame of petting wrongly
                UpdateInteractionAllowed();
            }
            else
            {
                stateTimer += elapsed;
            }

            // Target for the blend: 1 only while Active, otherwise 0.
            float ioOnValue = (currentState == eState.Active ? 1 : 0);
            currentOnValue = Utils.ApproachPerFrame(currentOnValue, ioOnValue, elapsed / onLerpPeriod);
            if (player.SpawnedAnimatorInstance)
            {
                // For example, currentOnValue 0.25 gives a layer weight of 0.75. After the blend
                // finishes in Active, the listed layers weigh 0.
                float invOnValue = 1-currentOnValue;
                for (int i = 0; i < __playerLayersToDisableWhenActive.Count; i++)
                {
                    player.SpawnedAnimatorInstance.SetLayerWeight(__playerLayersToDisableWhenActive[i], invOnValue);
                }
            }

            // the dog sits a little before the player and bow head
            if (dogBrain)
            {
                // The dog wants the sit pose only while Active. IK look is turned off every frame
                // it sits, and turned back on once, on the frame the pose is released.
                bool inSitPose = (currentState == eState.Active);
                bool changed = dogBrain.WantInSitPosition != inSitPose;
                if (changed)
                {
                    dogBrain.WantInSitPosition = inSitPose;
                }
                if (changed || inSitPose)
                {
                    dogBrain.iKManagerDog.SetIKLookEnabled(!inSitPose);
                }
            }
        }

        /// <summary>
        /// Fires both animator triggers and records the dog's pose as the reference for
        /// ShouldAbandonPetting. It returns false only when the player or the dog is missing, and
        /// in that case the state stays Starting.
        /// </summary>
        bool DoTriggerPetting()
        {
            if (!player || !bentoEntity)
                return false;
            SomervilleUtils.AnimatorSetTrigger(player.SpawnedAnimatorInstance, __animationTriggerJohn);
            SomervilleUtils.AnimatorSetTrigger(bentoEntity.SpawnedAnimatorInstance, __animationTriggerBento);

            {
                initialPosition = bentoEntity.WorldPosition;
                initialYaw = bentoEntity.WorldRotation.eulerAngles.y;
                timeSinceTriggered = 0;
            }

            return true;
        }
    }
}
