/*
 * Gizmo preview of rays spread evenly over a sphere around a point light: it forces the light to
 * Point type, places numRays points on a Fibonacci spiral scaled by the light's range, and stops
 * each at the first collider hit.
 */
using UnityEngine;
using UnityEngine.Events;

namespace brivatia {
	[RequireComponent(typeof(Light))]
	public class FibonacciSphereDistribution : MonoBehaviour {

		[SerializeField] private int numRays = 100;

		[SerializeField][HideInInspector] private Light myLight;

		private const float smallSphereRadius = .01f;

		void OnDrawGizmos() {
			if (!myLight) { myLight = this.GetComponent<Light>(); }

			if (myLight.type != LightType.Point) {
				myLight.type = LightType.Point;
			}

			Vector3 origin = this.transform.position;

			// off is the vertical step between points; with 100 rays y runs from -0.99 to 0.99 in
			// steps of 0.02.
			float off = 2.0f / numRays;
			// inc is the golden angle in radians, about 2.4, the turn between one point and the
			// next.
			float inc = Mathf.PI * (3.0f - Mathf.Sqrt(5.0f));
			Gizmos.color = Color.cyan;

			Vector3 ray;
			ray.y = 0;
			RaycastHit hit;
			for (int p = 0; p < numRays; p++) {
				// Fib. distribution
				ray.y = p * off - 1 + (off / 2);
				// r is the radius of the horizontal circle at height y, which keeps the point on
				// the unit sphere.
				float r = Mathf.Sqrt(1 - ray.y * ray.y);
				float phi = ((p + 1) % numRays) * inc;
				ray.x = Mathf.Cos(phi) * r;
				ray.z = Mathf.Sin(phi) * r;

				ray = origin + ray * myLight.range;

				if (Physics.Linecast(origin, ray, out hit)) {
					ray = hit.point;
				}

				Gizmos.DrawSphere(ray, smallSphereRadius);
			}
		}
	}
}
