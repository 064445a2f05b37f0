/*
 * Scripted logic step that applies one start value, in the range 0 to 1, to every interaction it
 * can resolve from a list, then completes.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetInteractionStartValue : LogicCommand_Action {
		public Object[] interactions;
		[Range(0, 1)] public float startValue;

		public override bool DoneExecuting() {
			var count = interactions.Length;
			for(int i = 0; i < count; i++) {
				// Entries that fail to resolve are skipped without stopping the loop.
				var interaction = interactions[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteraction01>();
				if(interaction) {
					interaction.ApplyStartValue(startValue);
				}
			}

			return true;
		}

		public override string DebugTextInfo() => $"Apply a start value of '{startValue}' to the interaction {ListObjectNames(interactions, " and ")}";
	}
}
