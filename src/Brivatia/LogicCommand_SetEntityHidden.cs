/*
 * Scripted logic step that hides or shows either the player entity or a resolved target, and can
 * switch off the entity's updates while it is hidden.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetEntityHidden : LogicCommand_Action {
		public bool hidden = true;
		public bool disableWhenHidden = true;
		[Tooltip("Leave null if player.")] public Object targetIfNotPlayer;

		public override bool DoneExecuting() {
			var entity = GetEntity();
			if(entity) {
				// Updates are disabled only when hiding with disableWhenHidden set; unhiding
				// always turns them back on.
				entity.disableEntityUpdate = hidden && disableWhenHidden;
				entity.SetHidden(hidden);
			}

			return true;
		}

		/// <summary>
		/// An empty target means the player entity; a target that fails to resolve makes the step
		/// do nothing but still complete.
		/// </summary>
		EntityBase GetEntity() =>
			!targetIfNotPlayer ? AppManagerSomerville.Helper_PlayerEntity :
			targetIfNotPlayer.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>();

		public override string DebugTextInfo() {
			var info = "";
			if(hidden) {
				info += "Hide ";
				if(disableWhenHidden) {
					info += "and disable ";
				}
			} else {
				info += "Unhide ";
			}

			if(targetIfNotPlayer) {
				info += $"<color=yellow>{targetIfNotPlayer.name}</color>";
			} else {
				info += $"the Player Entity";
			}

			return info;
		}
	}
}
