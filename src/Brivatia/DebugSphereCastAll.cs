/*
 * Gizmo tool that sweeps a sphere forward from this object, draws the swept volume in yellow and
 * puts a small sphere at each hit point.
 */
using UnityEngine;
using Noble;

namespace brivatia {
	public class DebugSphereCastAll : MonoBehaviour {

		[SerializeField] private float maxDistance = 10;
		[SerializeField] private float radius = 1;

		void OnDrawGizmos() {
			var hits = Physics.SphereCastAll(this.transform.position, radius, transform.forward, this.maxDistance);

			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(transform.position, this.radius);
			Gizmos.DrawWireSphere(transform.position + transform.forward * this.maxDistance, this.radius);
			Gizmos.DrawLine(transform.position, transform.position + transform.forward * this.maxDistance);

			// SphereCastAll returns every collider along the sweep, not only the nearest, so each
			// one gets a marker.
			for (int i = 0; i < hits.Length; i++) {
				Gizmos.DrawSphere(hits[i].point, .1f);
			}
		}
	}
}
