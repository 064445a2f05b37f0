/*
 * Sets progress with a true flag once the game is ready, then disables itself. A null marker just
 * disables it.
 */
using UnityEngine;

namespace brivatia {

	public class SetProgress : MonoBehaviour {
		[Header ("The progress we set")]
		public GameProgressionMarker progress;

		void Update () {
			if (!AppManagerSomerville.IsGameReady) {
				return;
			}

			if (progress) {
				AppManagerSomerville.singleton.gameStatus.SetGameProgress (progress, true);
			}

			enabled = false;
		}
	}
}
