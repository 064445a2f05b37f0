/*
 * Logs the frame number every frame and, on every 222nd frame, logs an error instead.
 */
using UnityEngine;

namespace brivatia {
	public class DebugConsole : MonoBehaviour {

		public Object[] array;

		void Update() {
			var frame = Time.frameCount;

			if (frame % 222 == 0) {
				Debug.LogError("<color=red>!FAKE ERROR MESSAGE WOW!</color>");
			} else {
				Debug.Log(frame);
			}


		}
	}
}
