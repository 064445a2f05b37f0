/*
 * Gizmo tool that shows a rotation clamped between two angles around an axis: it draws the axis, a
 * reference circle, the arc between the limits and the local axes of the rotation that value
 * selects.
 */
using UnityEngine;

namespace brivatia {
	public class DebugDrawArc : MonoBehaviour {
		[SerializeField] private Vector3 axis;
		/// <summary>
		/// range.x and range.y are the lower and upper limits, in degrees about axis.
		/// </summary>
		[SerializeField] private Vector2 range;

		[Range(.0f, 1.0f)]
		[SerializeField] private float value;

		void OnDrawGizmosSelected() {
			var arrowHead = axis.normalized;
			// draw arrow in the direction of clamp
			DebugManager.DrawArrow(transform.position - arrowHead, transform.position + arrowHead, Color.white);
			// draw circle to help understand
			DebugManager.DrawCircle(axis, transform.position, 1.0f, segments: 12, Color.white);

			// draw arc between clamps, obviously
			DebugManager.DrawArc(-axis, transform.position, .5f, segments: 12, Color.cyan, startAngle: range.x, arcAngle: range.y - range.x);

			// see actual rotation
			var rotation = Quaternion.AngleAxis(-Mathf.Lerp(range.x, range.y, value), arrowHead);

			// The red, green and blue arrows show the rotated frame's right, up and forward; with
			// range (0, 90) and value .5 the frame turns -45 degrees about axis, which equals +45
			// about -axis, the axis the arc is drawn around.
			DebugManager.DrawArrow(transform.position, transform.position + rotation * Vector3.forward * 0.5f, Color.blue);
			DebugManager.DrawArrow(transform.position, transform.position + rotation * Vector3.up * 0.5f, Color.green);
			DebugManager.DrawArrow(transform.position, transform.position + rotation * Vector3.right * 0.5f, Color.red);
		}
	}
}
