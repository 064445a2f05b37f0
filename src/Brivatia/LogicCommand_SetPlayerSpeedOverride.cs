/*
 * Scripted logic step that scales the player character's walk and run speeds to reach a target
 * speed, or restores both multipliers to 1, and writes a transition time either way. DoneExecuting
 * waits until the game and the character are ready, then applies the chosen action once.
 */
using System;
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetPlayerSpeedOverride : LogicCommand_Action {
		public enum eAction {
			SetOverride,
			ClearOverride
		}

		public eAction action;
		[Range(0,1.5f)]
		[ConditionalHide(nameof(action), (int)eAction.SetOverride)] public float targetMaxSpeed = .7f;
		public float transitionTimeInSeconds;

		void DoPlayerControlOverride() {
			if(!AppManagerSomerville.IsGameReady || AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase == null)
				return;

			// The target is snapped to the closest valid speed and written back into the field;
			// zero or a negative value becomes 0.
			targetMaxSpeed = targetMaxSpeed > 0
				? AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetClosestValidSpeed(targetMaxSpeed)
				: 0;

			var movementSpeed = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase._runTargetSpeed;
			// The multiplier is relative to the run target speed. For example, a target of 0.7
			// with a run speed of 1.4 gives 0.5, used for both walk and run. A run speed of 0
			// gives 0.
			var multiplier = movementSpeed == 0 ? 0 : targetMaxSpeed / movementSpeed;

			AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefWalkSpeedMultiplier = multiplier;
			AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefRunSpeedMultiplier = multiplier;
			AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefTransitionTime = transitionTimeInSeconds;
		}

		void ResetPlayerControlOverride() {
			if(!AppManagerSomerville.IsGameReady || AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase == null)
				return;

			AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefWalkSpeedMultiplier = 1;
			AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefRunSpeedMultiplier = 1;
			// Clearing the override also writes the transition time.
			AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefTransitionTime = transitionTimeInSeconds;
		}

		public override bool DoneExecuting() {
			if(!AppManagerSomerville.IsGameReady || AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase == null)
				return false;


			switch(action) {
				case eAction.SetOverride:
					DoPlayerControlOverride();
					return true;
				case eAction.ClearOverride:
					ResetPlayerControlOverride();
					return true;
			}

			// An unknown action value reports not done.
			return false;
		}
	}
}
