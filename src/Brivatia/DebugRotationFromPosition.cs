/*
 * On reset, stores the Euler angles of a rotation facing along the local position's direction.
 */
using UnityEngine;

namespace brivatia {
	public class DebugRotationFromPosition : MonoBehaviour {
		public Vector3 euler;

		private void Reset() {
			euler = Quaternion.LookRotation(transform.localPosition.normalized).eulerAngles;
		}
	}
}
