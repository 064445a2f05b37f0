/*
 * Scripted logic step that starts a dialogue on a council communication-states object resolved
 * from a field. It plays either a chosen sequence or, for the repeat action, the most recent
 * sequence with a fallback.
 */
using UnityEngine;
using Brivatia;

namespace brivatia {
	public class LogicCommand_SetCommunicationsCouncil : LogicCommand_Action {
		public enum eAction {
			StartConversationWithPlayer,
			RepeatMostRecentDialogueSequence
		}

		[Header("Reference to council CommunicationStates object")]
		public Object councilCommunicationStates;
		public eAction action = eAction.StartConversationWithPlayer;
		[ConditionalHide("action", (int)eAction.StartConversationWithPlayer)] public DialogueSequence sequence;
		[ConditionalHide("action", (int)eAction.RepeatMostRecentDialogueSequence)] public DialogueSequence fallbackInCaseThereIsNothingToRepeat;

		public override bool DoneExecuting() {
			// Both actions wait for the game and main player to be ready and for the council
			// object to resolve before doing anything.
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
				return false;

			var councilComStates = councilCommunicationStates.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CouncilCommunicationStates>();
			if (!councilComStates)
				return false;

			switch (action) {
				case eAction.StartConversationWithPlayer:
					var success = councilComStates.ForceConversationStart(sequence);
					Debug.Log($"Council {sequence.name} {(success ? "OK" : "FAILED")}");

					// Completes whether or not the start succeeded; the result is only logged.
					return true;

				case eAction.RepeatMostRecentDialogueSequence:
					var tempSequence = councilComStates.GetMostRecentDialogueSequence();
					// A most recent sequence takes priority, and the fallback is used only when
					// there is none.
					if (tempSequence != null) {
						var success2 = councilComStates.ForceConversationStart(tempSequence);
						Debug.Log($"Council {tempSequence.name} {(success2 ? "OK" : "FAILED")}");
						return true;
					} else if (fallbackInCaseThereIsNothingToRepeat != null) {
						var success3 = councilComStates.ForceConversationStart(fallbackInCaseThereIsNothingToRepeat);
						Debug.Log($"Council {fallbackInCaseThereIsNothingToRepeat.name} {(success3 ? "OK" : "FAILED")}");
						return true;
					}

					// With nothing to repeat and no fallback set, the step reports not done.
					return false;
			}

			return true;
		}

		/// <summary>
		/// The debug text needs both sequence and the council reference to be set, whichever action
		/// is chosen.
		/// </summary>
		public override string DebugTextInfo() => sequence && councilCommunicationStates ? $"Council {action} {sequence.name.AddRichTextColourTag(Color.yellow)}" : "FIELDS CAN'T BE EMPTY".AddRichTextColourTag(Color.red);
	}
}
