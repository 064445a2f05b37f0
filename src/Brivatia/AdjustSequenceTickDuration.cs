/*
 * Whenever inspector values change, copies tickDuration onto every PowerSequencePrototype on this
 * object or its children.
 */
using UnityEngine;

namespace brivatia {
	public class AdjustSequenceTickDuration : MonoBehaviour {
		public float tickDuration = .15f;

		void OnValidate() {
			var sequencers = GetComponentsInChildren<PowerSequencePrototype>();
			var l = sequencers.Length;
			for (int i = 0; i < l; i++) {
				sequencers[i].tickDuration = this.tickDuration;
			}
		}
	}
}
