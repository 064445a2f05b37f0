/*
 * Stores a set of allowed yaw sectors as the bits of an int, one bit per 11.25-degree slice (32
 * slices fill the circle), and tests whether a yaw falls in an allowed slice.
 */
using UnityEngine;

namespace brivatia {

	[System.Serializable]
	public struct AnglePicker {
		public int angles;

		// the least significant angle
		private const float min = 11.25f;

		public bool IsInside(float yaw) {
			if (yaw < .0f) {
				// Only a single turn is added or removed, so -10 becomes 350.
				yaw = 360f + yaw;
			}
			if (yaw > 360f) {
				yaw = yaw - 360f;
			}
			// For example, a yaw of 30 gives index 2, so bit 2 decides.
			var index = (int)(yaw / min);
			return BitArray.GetBit(angles, index);
		}

		public static implicit operator int(AnglePicker me) {
			return me.angles;
		}

		public static implicit operator AnglePicker(int me) {
			return new AnglePicker { angles = me };
		}
	}
}
