/*
 * Condition that compares the player's charge-power state with a chosen value, optionally
 * inverted. It passes only after the result has held continuously for minTimeRequired seconds.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_TestPlayerInput : LogicCommand_Condition {
		public enum eTest {
			CurrentInputEquals,
			CurrentInputNotEquals,
		}

		public EntityComponentChargePower.State inputState = EntityComponentChargePower.State.BlueCharge;
		public eTest testCondition = eTest.CurrentInputEquals;
		public float minTimeRequired;
		float timer = 0;

		public override bool DoneExecuting() {
			bool result = false;
			if(AppManagerSomerville.IsGameAndMainPlayerReady) {
				var chargePower = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
				if(chargePower) {
					result = inputState == chargePower.CurrentState;
					if(testCondition == eTest.CurrentInputNotEquals) {
						result = !result;
					}
				}
			}

			// The timer adds frame time while the result holds and resets on any failing poll,
			// including when the game or the component is unavailable.
			if(result) {
				timer += Time.deltaTime;
			} else {
				timer = 0;
			}

			// Example: with minTimeRequired at 0.5 and 0.1 s frames, this passes on about the
			// fifth true poll in a row; a value of 0 passes on the first.
			return result && timer >= minTimeRequired;
		}

		public override string DebugTextInfo() => $"Input {(testCondition == eTest.CurrentInputEquals ? "==" : "!=")} {inputState.ToString()}";
	}
}
