/*
 * Scripted logic step that makes a resolved player entity the main player: it stores the entity's
 * asset tag in the player status and resumes its controller.
 */
using UnityEngine;
using Cinemachine;

namespace brivatia {
	public class LogicCommand_SwitchPlayer : LogicCommand_Action {
		public Object m_Character;

		public override bool DoneExecuting() {
			var character = m_Character.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityPlayer>();
			if(character) {
				AssignControlToPlayer(character);
			}

			// Completes even when the character fails to resolve.
			return true;
		}

		void AssignControlToPlayer(EntityPlayer new_player) {
			var old_player = AppManagerSomerville.Helper_PlayerEntity;
			if(new_player == old_player)
				return;

			// Nothing happens if the stored main-player tag already matches the new one, even when
			// the current player entity is a different object.
			if(AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.mainPlayersAssetID != new_player.assetTagID) {
				Debug.Log($"Switching character {old_player.assetTagID} to {new_player.assetTagID}");
				AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.mainPlayersAssetID = new_player.assetTagID;

				var controller = new_player.GetEntityComponent<EntityComponentMasterPlayerController>();
				if(controller) {
					controller.OnResumePlayerControllable();
				}

				// After a switch, the camera mixer's last-zone speed is set to 1.
				GlobalCameraMixer.Instance.lastZoneEnteredSpeed = 1;
			}
			
		}

		public override string DebugTextInfo() => $"Switching Player: <color=yellow>{m_Character.name}</color>";
	}
}
