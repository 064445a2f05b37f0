/*
 * Holds the power and radius that Stalker3 passes to its material, and draws the radius when
 * selected.
 */
using UnityEngine;

namespace Brivatia
{
	public class StalkerInflateEffector : MonoBehaviour {
		public float power = 1.0f;
		public float radius = 1.0f;

		public void OnDrawGizmosSelected() {
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawWireSphere(Vector3.zero, radius);
		}
	}
}
