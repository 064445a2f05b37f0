/*
 * Scripted logic step that makes a resolved entity's cleaner-drone brain force a dialogue sequence
 * to start with the player. It reports not done while the game, the entity or its brain is
 * unavailable. After a successful start it copies the lock flag onto the drone group.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetCommunications : LogicCommand_Condition {
		public enum eAction {
			StartConversationWithPlayer,
			CancelConversation,
			Unused2,
			Unused3,
		}

		public eAction action = eAction.StartConversationWithPlayer;
		[ConditionalHide("action", (int)eAction.StartConversationWithPlayer, (int)eAction.CancelConversation)] public Object entityWhoIsTalkingToPlayer;
		[ConditionalHide("action", (int)eAction.StartConversationWithPlayer, (int)eAction.CancelConversation)] public DialogueSequence sequence;
		[ConditionalHide("action", (int)eAction.StartConversationWithPlayer, (int)eAction.CancelConversation)] public bool dontAllowPlayerToAbandonThisConversation = true;

		public override bool DoneExecuting() {
			switch (action) {
				case eAction.StartConversationWithPlayer:
					if (!AppManagerSomerville.IsGameAndMainPlayerReady)
						return false;

					// A failed resolve, or a missing brain component below, reports not done
					// instead of completing.
					var entity = entityWhoIsTalkingToPlayer.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>();
					if (!entity)
						return false;

					var characterBrain = entity.GetEntityComponent<EntityComponentAICleanerDroneBrain>();
					if (!characterBrain)
						return false;

					var success = characterBrain.droneComms.ForceConversationStart(sequence);
					if (success) {
						// The lock flag is written only when the start succeeded, so a failed
						// start leaves the group's lock state as it was.
						characterBrain.AIGroupControlCleanerDrones.LockedIntoConversationIsInProgress = dontAllowPlayerToAbandonThisConversation;
					}
					Debug.Log($"{entity.name} {sequence.name} {(success ? "OK" : "FAILED")}");

					// The step completes after any attempt, even one that failed; the failure is
					// only logged.
					return true;
			}

			// Any other action value completes at once with no effect.
			return true;
		}

		public override string DebugTextInfo() => sequence ? $"{action} <color=yellow>{sequence.name}</color>" : $"<color=red>FIELDS CAN'T BE EMPTY</color>";
	}
}
