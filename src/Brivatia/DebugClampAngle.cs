/*
 * Inspector tool for checking MathUtils.ClampAngle: editing any value stores the clamped result,
 * and gizmos draw the input angle in white and the result in cyan, slightly shorter so both stay
 * visible when they are equal.
 */
using UnityEngine;

namespace brivatia {
	public class DebugClampAngle : MonoBehaviour {
		[SerializeField] private Vector2 clampLimits;

		[Space]
		[SerializeField] private float angle;

		[SerializeField] private float result;

		void OnValidate() {
			result = MathUtils.ClampAngle(angle, clampLimits.x, clampLimits.y);
		}

		void OnDrawGizmos() {
			DebugManager.DrawLine(transform.position, transform.position + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward, Color.white);

			DebugManager.DrawLine(transform.position, transform.position + Quaternion.AngleAxis(result, Vector3.up) * Vector3.forward * .9f, Color.cyan);
		}
	}
}
