/*
 * Shows or hides every object in itemsUnderControl each frame, based on progress. The condition
 * holds when marker is set (or null) and markerNotSet is not set (or null). It is false until the
 * game is ready.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia {
	public class ProgressControl : EditorUpdatableComponent {
		[Header ("When this progress is set")]
		public GameProgressionMarker marker;

		[Header ("And this progress is not set")]
		public GameProgressionMarker markerNotSet;

		[Header ("then do this action")]
		public eAction action = eAction.SetObjectsActive;

		public List<GameObject> itemsUnderControl = new List<GameObject> ();

		// Update is called once per frame
		void Update () {
			DoUpdate ();
		}

		void DoUpdate () {
			var progressAchieved = CheckAllProgressAchieved ();

			UpdateVisuals (progressAchieved);
		}

		void UpdateVisuals (bool progress_achieved) {
			// With action None, doSwitch stays true, so every item is forced active whatever the
			// progress state.
			bool doSwitch = true;

			switch (action) {
			case eAction.SetObjectsActive:
				doSwitch = progress_achieved;
				break;

			case eAction.SetObjectsInactive:
				// Example: with SetObjectsInactive, items stay active until the condition is met,
				// and are hidden from then on.
				doSwitch = !progress_achieved;
				break;
			}

			for (var itemCounter = 0; itemCounter < itemsUnderControl.Count; itemCounter++) {
				var itm = itemsUnderControl [itemCounter];
				if (itm) {
					// Only items whose state differs are changed, and null entries are skipped.
					if (itm.activeSelf != doSwitch) {
						itm.SetActive (doSwitch);
					}
				}
			}
		}

		bool CheckAllProgressAchieved () {
			bool progressMet = true;

			if (AppManagerSomerville.IsGameReady) {

				if (marker != null) {
					if (!AppManagerSomerville.singleton.gameStatus.CheckGameProgress (marker)) {
						progressMet = false;
					}
				}

				if (markerNotSet != null) {
					if (AppManagerSomerville.singleton.gameStatus.CheckGameProgress (markerNotSet)) {
						progressMet = false;
					}
				}

			} else {
				// Before the game is ready the condition counts as false, so SetObjectsActive
				// hides its items and SetObjectsInactive shows them.
				progressMet = false;
			}

			return progressMet;
		}

		public enum eAction {
			None,
			SetObjectsActive,
			SetObjectsInactive,
		}
	}
}
