/*
 * Watches the player's charge power each frame and records every change into a sequence of powers.
 * When that sequence equals the greeting, help or together pattern, the matching message goes to
 * every drone with the player's position and the sequence restarts; staying powerless over 1.5
 * seconds also restarts it. Once every drone reports ready, all start syncing and the council
 * switches to mirroring: the main charge light shows the player's power only while it matches the
 * first drone's sync light.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivatia {
	public class ProtoDroneCouncil : MonoBehaviour {

		public ProtoDroneJoinCouncil[] drones;

		[Space]
		public ChargeLight mainChargeLight;

		[Space]
		public List<PowerSequencePrototype.Power> greetingSequence;
		public List<PowerSequencePrototype.Power> helpSequence;
		public List<PowerSequencePrototype.Power> togetherSequence;
		/// <summary>
		/// Recorded powers, one entry per change; index always points at its last entry.
		/// </summary>
		private List<PowerSequencePrototype.Power> powerSequence = new List<PowerSequencePrototype.Power>();

		public enum Message {
			None,

			Greetings,
			Help,
			Together
		}

		/// <summary>
		/// Index of the last entry of powerSequence, -1 while it is empty.
		/// </summary>
		private int index = -1;
		private EntityComponentChargePower chargePower;
		/// <summary>
		/// Seconds spent in None after which the recorded sequence is dropped.
		/// </summary>
		private const float EMPTYTIME = 1.5f;
		/// <summary>
		/// Time on the current power since it was recorded; grows only while that power stays
		/// unchanged.
		/// </summary>
		private float timer;
		/// <summary>
		/// Set once the drones start syncing; from then on only PostSyncUpdate runs and no
		/// sequences are recorded.
		/// </summary>
		private bool allSync;

		void Initialise() {
			// Update calls this only once the game and main player are ready, and again on any
			// frame it is missing.
			chargePower = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
		}

		void Update() {
			if (AppManagerSomerville.IsGameAndMainPlayerReady) {
				if (!chargePower) {
					Initialise();
				}

				if (allSync) {
					PostSyncUpdate();
				} else {
					PreSyncUpdate();
				}
			}
		}

		void PostSyncUpdate() {
			// Any mismatch with the first drone's sync light turns the main light to None.
			if (drones[0].sync.chargeLight.currentCharge == chargePower.currentPower) {
				mainChargeLight.SetNewCharge(chargePower.currentPower);
			} else {
				mainChargeLight.SetNewCharge(EntityComponentChargePower.Power.None);
			}
		}

		void PreSyncUpdate() {
			// Both red charging states map to one RedCharge entry, so powering up and reaching
			// full charge count as a single step.
			switch (chargePower.CurrentState) {
				case EntityComponentChargePower.State.None:
					TryAddPower(PowerSequencePrototype.Power.None);

					// An empty sequence also reads as None, so clearing after the timeout may have
					// nothing to remove.
					if (timer > EMPTYTIME) {
						ClearPowerSequence();
					}
					break;

				case EntityComponentChargePower.State.BlueCharge:
					TryAddPower(PowerSequencePrototype.Power.BlueCharge);
					break;

				case EntityComponentChargePower.State.RedChargePoweringUp:
				case EntityComponentChargePower.State.RedFullyCharged:
					TryAddPower(PowerSequencePrototype.Power.RedCharge);
					break;

				case EntityComponentChargePower.State.RedBurst:
					TryAddPower(PowerSequencePrototype.Power.RedBurst);
					break;

				case EntityComponentChargePower.State.PurpleCharge:
					TryAddPower(PowerSequencePrototype.Power.PurpleCharge);
					break;
			}

			// A full match sends its message and empties the sequence, so the same steps cannot
			// trigger it twice.
			if (this.powerSequence.SequenceEqual(greetingSequence)) {
				Debug.Log("GREETINGS");
				SendMessage(Message.Greetings);
				ClearPowerSequence();
			}

			if (this.powerSequence.SequenceEqual(helpSequence)) {
				Debug.Log("HELP");
				SendMessage(Message.Help);
				ClearPowerSequence();
			}

			if (this.powerSequence.SequenceEqual(togetherSequence)) {
				Debug.Log("TOGETHER");
				SendMessage(Message.Together);
				ClearPowerSequence();
			}

			// Checked every frame before sync; once every drone is ready, all start together and
			// allSync ends any further pre-sync handling.
			if (AllDronesReady()) {
				var l = this.drones.Length;
				for (int i = 0; i < l; i++) {
					drones[i].StartSync();
				}
				allSync = true;
			}
		}

		/// <summary>
		/// True only if each drone reports ReadyToSync; with no drones it returns true.
		/// </summary>
		private bool AllDronesReady() {
			var l = drones.Length;
			for (int i = 0; i < l; i++) {
				if (!drones[i].ReadyToSync()) {
					return false;
				}
			}
			return true;
		}

		void SendMessage(Message message) {
			var l = this.drones.Length;
			for (int i = 0; i < l; i++) {
				// Sends the player's position so each drone applies its own range check.
				drones[i].ReceiveMessage(message, this.chargePower.OwnerPositionTracker.position);
			}
		}

		/// <summary>
		/// Appends newPower only when it differs from the last entry; a repeat adds this frame's
		/// time to timer instead. An empty sequence counts as ending in None, so a leading None is
		/// never recorded: holding None then Blue gives just [BlueCharge].
		/// </summary>
		void TryAddPower(PowerSequencePrototype.Power newPower) {
			var lastPower = LastPower();
			if (lastPower == newPower) {
				timer += Time.deltaTime;
				return;
			}

			index++;
			this.powerSequence.Add(newPower);
			timer = .0f;
		}

		/// <summary>
		/// Returns None while nothing has been recorded.
		/// </summary>
		private PowerSequencePrototype.Power LastPower() {
			if (index < 0) {
				return PowerSequencePrototype.Power.None;
			}

			return this.powerSequence[index];
		}

		void ClearPowerSequence() {
			// Does nothing when the sequence is already empty.
			if (index >= 0) {
				index = -1;
				this.powerSequence.Clear();
			}
		}
	}
}
