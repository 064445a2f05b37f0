/*
 * Ties an AI entity's item interaction to a player's interaction and defines a serializable
 * stalker command. Each frame the controller resolves its three inspector references until they
 * are all found, then reads the player interaction's transmitter value and use state. It latches
 * whether the player or the AI started first and decides whether the AI should be interacting. On
 * each change it sends one start or stop request to the AI brain and adjusts a shared hive-mind
 * disable tally. The stalker command picks its extra fields by command and turns async control on
 * or off as the command is edited.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace brivatia
{
    public class GroupInteractionController : MonoBehaviour
    {
        [Header("Is the AI allowed to give up if the player stops before interaction complete?")]
        public bool lockAIToInteractionUntilCompleted = true;
        [Header("Can the AI give up earlier than the player?")]
        public float allowAILetGoAtThisPoint = 1;
        [Header("Disable active HiveMind while we do this?")]
        public bool disableHiveMindWhenInUse = true;

        [Header("Set AI interaction value progress from player's")] public bool playerInteractionProgressDrivesAI;

        /// <summary>
        /// Each of these is resolved through ReferencingUtils into the typed private field below.
        /// </summary>
        [Space] public Object aiEntity;
        public Object playerInteraction;
        public Object AIInteraction;

        EntityBase _aiEntity;
        CharacterItemInteractionBase _playerInteraction;
        CharacterItemInteractionBase _AIInteraction;
        /// <summary>
        /// These flags only become true or false through the checks in Update, so they carry state
        /// across frames.
        /// </summary>
        bool interactionHasBeenUsedByPlayer;
        bool aiHasBeenSetToInteract;
        bool hiveMindTallyIncremented;
        EntityComponentAINavigationInteractionBehaviours aibrain;

        void Update()
        {
            // Resolution is retried every frame until it succeeds. After that the cached value is
            // kept even if the inspector field changes.
            if (aiEntity && !_aiEntity)
            {
                _aiEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(aiEntity);

                if (_aiEntity)
                {
                    aibrain = _aiEntity.GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
                }
            }

            if (playerInteraction && !_playerInteraction)
            {
                _playerInteraction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(playerInteraction);
            }

            if (AIInteraction && !_AIInteraction)
            {
                _AIInteraction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(AIInteraction);
            }

            // If the entity lacks the navigation-interaction component, aibrain stays null and the
            // controller does nothing.
            if (!aibrain || !_playerInteraction || !_AIInteraction)
            {
                return;
            }

            float playerInteractionValue = _playerInteraction.GetTransmitterData();
            bool playerIsUsing = _playerInteraction.IsInUseByPlayer;

            if (!interactionHasBeenUsedByPlayer && playerIsUsing)
            {
                interactionHasBeenUsedByPlayer = true;
            }

            // If the AI is already using its interaction before the player has used theirs, it
            // counts as set to interact. With the lock off and the player idle, the stop branch
            // below then sends StopInteracting on this same frame.
            if (!aiHasBeenSetToInteract && _AIInteraction.IsInUse && !interactionHasBeenUsedByPlayer)
            {
                aiHasBeenSetToInteract = true;
            }

            bool disableAndForceStop = false;

            // Two cases force a stop. With a threshold of 1, a transmitter value of 1.2 stops the
            // AI. Separately, once the player has used the interaction, its becoming disabled
            // stops the AI.
            if (playerInteractionValue > allowAILetGoAtThisPoint || (interactionHasBeenUsedByPlayer && _playerInteraction.IsDisabled))
            {
                // LGTM = Letting Go Threshold Met....
                disableAndForceStop = true;
            }

            // With the lock on, a player who starts and then lets go keeps this true, so the AI
            // carries on.
            bool aiIsSupposedToActivelyInteract = playerIsUsing ||  (lockAIToInteractionUntilCompleted && interactionHasBeenUsedByPlayer) || (aiHasBeenSetToInteract ? lockAIToInteractionUntilCompleted : false);

            if (disableAndForceStop)
            {
                aiIsSupposedToActivelyInteract = false;
                // Disabling stops later Update calls, but the stop branch below still runs on this
                // frame, so the stop request and tally decrement are not skipped.
                enabled = false;
            }

            // This reads the flag before this frame's start branch sets it, so mirroring the value
            // begins on the frame after a start.
            if (aiHasBeenSetToInteract && playerInteractionProgressDrivesAI)
            {
                aibrain.SetInteractionTargetValue(playerInteractionValue);
                _AIInteraction.updateSentDataThisFrame = true;
            }

            if (aiIsSupposedToActivelyInteract && !aiHasBeenSetToInteract)
            {
                aiHasBeenSetToInteract = true;
                aibrain.interactionController.ClearForcedStopIntendedInteraction();
                aibrain.SetInteractionRequired(EntityAICommandInteraction.eMode.StartInteracting, _AIInteraction);

                if (disableHiveMindWhenInUse)
                {
                    // The tally is shared with other users. Each increment here is paired with the
                    // decrement in the stop branch through the hiveMindTallyIncremented flag.
                    AppManagerSomerville.singleton.gameStatus.hiveMindGroupMonitor.ExternallyDisableAllHiveMindsTally++;
                    // The decrement checks this flag instead of disableHiveMindWhenInUse, so a
                    // change to that setting mid-interaction cannot unbalance the tally.
                    hiveMindTallyIncremented = true;
                }
            }
            else if (!aiIsSupposedToActivelyInteract && aiHasBeenSetToInteract)
            {
                aiHasBeenSetToInteract = false;
                aibrain.SetInteractionRequired(EntityAICommandInteraction.eMode.StopInteracting, _AIInteraction);

                if (hiveMindTallyIncremented)
                {
                    hiveMindTallyIncremented = false;
                    AppManagerSomerville.singleton.gameStatus.hiveMindGroupMonitor.ExternallyDisableAllHiveMindsTally--;
                }
            }
        }
    }

    [Serializable] public class EntityAICommandSetStalkerCommand : EntityAICommand
    {
        public enum eCommand
        {
            DisableBrain,
            FollowTargetAndAttackOnSight,
            FollowTargetButDontAttack,
            AttackTargetOnSight,
            SetTargetData,
            Freeze,
            PlaySequence,
            Unfreeze,
            UseShortRangeJumpAttack,
            UseLongRangeAttack,
            TriggerLongRangeAttack,
            EnableBeamLight,
            DisableBeamLight,
        }

        public eCommand command;

        /// <summary>
        /// ConditionalHide shows each field only when command holds one of the listed values.
        /// </summary>
        [ConditionalHide("command", (int)eCommand.PlaySequence)]
        public CommunicationSequence sequence;

        [ConditionalHide("command", (int)eCommand.SetTargetData)]
        [AddButton(AddTo.NewChild)]
        public StalkerTargetData targetData;

        [ConditionalHide("command", (int)eCommand.FollowTargetAndAttackOnSight, (int)eCommand.AttackTargetOnSight)]
        public Object target;

        [ConditionalHide("command", (int)eCommand.TriggerLongRangeAttack)]
        public StalkerLongRangeAttack overrideDefaultLongRangeAttack;

        /// <summary>
        /// Returns true only when AllowAsyncControl was changed. For example, switching from
        /// PlaySequence to Freeze clears it and returns true, and the next edit returns false.
        /// </summary>
        public override bool OnUserEditsCommand()
        {
            if (command == eCommand.PlaySequence || command == eCommand.TriggerLongRangeAttack)
            {
                if (!AllowAsyncControl)
                {
                    AllowAsyncControl = true;
                    return true;
                }
            }
            else
            {
                if (AllowAsyncControl)
                {
                    AllowAsyncControl = false;
                    return true;
                }
            }
            return false;
        }

        public override string DebugGetAsHumanReadable()
        {
            // The sequence text is appended only for PlaySequence, and the other commands pass an
            // empty string.
            return DebugGetAsHumanReadable(command + " ", command == eCommand.PlaySequence ? sequence.ToString() : "");
        }
    }
}
