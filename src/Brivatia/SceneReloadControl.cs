/*
 * Once the game is ready, sets target active or inactive according to the test and whether this
 * object is in a reload scene, then disables itself.
 */
using UnityEngine;

namespace brivatia {
	public class SceneReloadControl : MonoBehaviour {
		public eTest test = eTest.OnlyOnReload;

		public eAction action = eAction.IsActive;

		public GameObject target;

		// Update is called once per frame
		void Update () {
			if (!target) {
				return;
			}

			if (!AppManagerSomerville.IsGameReady) {
				return;
			}

			var onReload = AppManagerSomerville.singleton.gameStatus.IsInReloadScene (gameObject);

			// The result is true only in a matching case. With test None it is always false, so
			// target is deactivated.
			var doAction = (test == eTest.OnlyOnReload && onReload) || (test == eTest.OnlyWhenNotReload && !onReload);

			if (target.activeSelf != doAction) {
				target.SetActive (doAction);
			}

			enabled = false;
		}

		public enum eAction {
			None,
			IsActive,
			IsNotActive,
		}

		public enum eTest {
			None,
			OnlyOnReload,
			OnlyWhenNotReload
		}
	}
}
