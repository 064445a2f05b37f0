/*
 * Per-drone state machine for the council: the drone waits for a Help message, triggers its join
 * behaviour, loops its chaos sequence once that goes idle, stops on a Together message and waits
 * until the council starts it syncing, then loops its sync sequence. Messages count only within
 * comRadius of their source. Until resolved, each ready frame it looks up the drone transform and
 * attaches fakeCore to it.
 */
using UnityEngine;

namespace brivatia {
	public class ProtoDroneJoinCouncil : MonoBehaviour {
		[Space]
		public float comRadius = 4.0f;

		public Object droneSpawner;
		public Transform fakeCore;
		public AIControlBox joinCouncil;

		[Space]
		public PowerSequencePrototype chaos;
		public PowerSequencePrototype sync;

		private Transform drone;
		private bool spawned;
		/// <summary>
		/// Starts at WaitForHelp, the enum's first value.
		/// </summary>
		private State state;

		enum State {
			WaitForHelp,

			Joining,
			Chaos,
			ReadyToSync,

			Sync,
		}

		void Update() {
			if (!AppManagerSomerville.IsGameAndMainPlayerReady) {
				return;
			}
			if (!spawned) {
				// Retried on each ready frame until spawned is set; fakeCore is reparented under
				// the result.
				drone = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(droneSpawner, ignoreError:false);
				if (droneSpawner) {
					fakeCore.parent = drone;
					spawned = true;
				}
			}

			switch (state) {
				// Joining ends when the join control box goes idle, which starts the chaos loop.
				case State.Joining:
					if (joinCouncil.IsAIControlBoxIdle()) {
						chaos.Play();
						state = State.Chaos;
					}
					break;

				case State.Chaos:
					// Replaying whenever it stops keeps chaos looping until a Together message
					// stops it.
					if (!chaos.IsPlaying()) {
						chaos.Play();
					}
					break;

				case State.Sync:
					if (!sync.IsPlaying()) {
						sync.Play();
					}
					break;
			}
		}

		public void ReceiveMessage(ProtoDroneCouncil.Message message, Vector3 sourcePosition) {
			// magnitude gives the plain distance, compared directly with comRadius.
			var sqrMag = (this.drone.position - sourcePosition).magnitude;
			if (sqrMag < this.comRadius) {
				switch (message) {
					case ProtoDroneCouncil.Message.Help:
						// Help only starts joining from WaitForHelp and Together only moves Chaos
						// to ReadyToSync; any other message or state is ignored.
						if (state == State.WaitForHelp) {
							JoinCouncil();
						}
						break;

					case ProtoDroneCouncil.Message.Together:
						if (state == State.Chaos) {
							this.chaos.Stop();
							this.state = State.ReadyToSync;
						}
						break;
				}
			}
		}

		void JoinCouncil() {
			joinCouncil.Trigger();
			this.state = State.Joining;
		}

		/// <summary>
		/// Polled by the council each frame to decide when every drone starts syncing.
		/// </summary>
		public bool ReadyToSync() {
			return this.state == State.ReadyToSync;
		}

		/// <summary>
		/// Called by the council; afterwards Update replays sync whenever it stops.
		/// </summary>
		public void StartSync() {
			this.sync.Play();
			this.state = State.Sync;
		}
	}
}
