/*
 * Editor gizmo that draws a short line at the chosen yaw about the object's up axis, green when
 * approachAngles accepts that yaw and red otherwise.
 */
using UnityEngine;

namespace brivatia {
	public class AnglePickerTest : MonoBehaviour {
		public AnglePicker approachAngles;

		[Range(.0f, 360f)]
		public float angle;

		void OnDrawGizmosSelected() {
			Debug.DrawLine(transform.position, transform.position + (Quaternion.AngleAxis(angle, transform.up) * transform.forward * 2f), approachAngles.IsInside(angle) ? Color.green : Color.red);
		}
	}
}
