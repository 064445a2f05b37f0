/*
 * Gizmo preview of sampling a spot light's cone with rays: it forces the light to Spot type,
 * splits the cone's far disc into isocell rings, where ring n holds (2n-1)·circularResolution
 * cells, and casts a ray from the light towards each cell centre. A sphere in the light's colour
 * marks the first collider hit, or the cell centre when nothing is hit. With autoThick the rays
 * become sphere casts half a ring wide.
 */
using UnityEngine;
using UnityEngine.Events;

namespace brivatia {
	[RequireComponent(typeof(Light))]
	public class IsocellConeRay : MonoBehaviour {
		
		[SerializeField] private float minRayDistance = .5f;

		[Space]
		[SerializeField] private int concentricResolution = 5;
		[SerializeField] private int circularResolution = 3;

		[Space]
		[SerializeField] private bool drawCells = false;
		[SerializeField] private bool autoThick = false;

		/// <summary>
		/// minRayDistance as of the last draw, so the ring count is rebuilt only when it changes.
		/// </summary>
		[SerializeField][HideInInspector] private float prevRayDistance = 1f;

		private float actualRayDistance;
		private int numberOfRays;
		/// <summary>
		/// Half a ring width from the last rebuild; DoRay uses it as the sphere-cast radius, unlike
		/// the local raySize in OnDrawGizmos.
		/// </summary>
		private float raySize;

		/// <summary>
		/// Cached and serialized; fetched again whenever it is missing.
		/// </summary>
		[SerializeField][HideInInspector] private Light myLight;

		private const float smallSphereRadius = .01f;

		void OnDrawGizmos() {
			if (!myLight) { myLight = this.GetComponent<Light>(); }

			if (myLight.type != LightType.Spot) {
				myLight.type = LightType.Spot;
			}

			Vector3 up = transform.up;
			Vector3 forward = transform.forward;

			// Centre of the cone's far disc, one light range along forward.
			Vector3 destination = transform.position + forward * myLight.range;

			// Radius of that disc: range 10 and spot angle 60 give 10·tan 30° ≈ 5.77.
			float radius = myLight.range * Mathf.Tan(Mathf.Deg2Rad* myLight.spotAngle * .5f);

			if (minRayDistance != prevRayDistance) {
				// Overwrites the inspector ring count: radius 5.77 with minRayDistance .5 gives 11
				// rings.
				concentricResolution = (int)(radius / minRayDistance);
				this.actualRayDistance = radius / concentricResolution;
				this.raySize = this.actualRayDistance * 0.5f;
				numberOfRays = circularResolution * concentricResolution * concentricResolution;
			}

			// circularResolution·N² cells in total, since successive rings hold 1, 3, 5 and so on
			// times circularResolution.
			int tempGrid = circularResolution * concentricResolution * concentricResolution;
			float circleRadius = radius / concentricResolution;
			// Here actualRayDistance means half a ring width, the offset from a ring's outer edge
			// to its cell centres.
			float actualRayDistance = circleRadius * 0.5f;
			// Drawn sphere size: half a ring with autoThick, otherwise a small fixed dot.
			float raySize = autoThick ? actualRayDistance : smallSphereRadius;

			// DEBUG
			if (drawCells) {
				for (int cc = 0; cc < concentricResolution; cc++) {
					DebugManager.DrawCircle(forward, destination, (cc * circleRadius), 10, Color.grey);
				}
			}

			// cone top should not be touched
			int numCircle = 1;
			int circleIndex = 0;
			int currentCircularRes = circularResolution;

			Gizmos.color = myLight.color;
			for (int loop = 0; loop < tempGrid; loop++) {
				if (circleIndex >= currentCircularRes) {
					numCircle++;
					circleIndex = 0;
					currentCircularRes = (2 * numCircle - 1) * circularResolution;
				}

				// up advances one step of the current ring every cell, the first cell of a new
				// ring included, and is never reset to transform.up.
				up = Quaternion.AngleAxis(360f / currentCircularRes, forward) * up;

				// The centre of ring n lies at n·width − width/2 from the axis.
				float cellDist = numCircle * circleRadius - actualRayDistance;

				if (drawCells) {
					Vector3 offset = Quaternion.AngleAxis(180f / currentCircularRes, forward) * up;
					DebugManager.DrawLine(destination + offset * (cellDist - actualRayDistance), destination + offset * (cellDist + actualRayDistance), Color.grey);
				}

				// When ring 1 holds a single cell, that cell sits on the cone's axis.
				if (loop == 0 && circularResolution == 1) {
					cellDist = 0;
				}
				
				var rayDestination = destination + up * cellDist;

				RaycastHit hit;
				// Aims from the light at the cell centre; on a hit the marker moves onto the
				// surface.
				if (DoRay(transform.position, rayDestination, out hit)) {
					rayDestination = hit.point;
				}

				Gizmos.DrawSphere(rayDestination, raySize);

				circleIndex++;
			}

			prevRayDistance = minRayDistance;
		}

		/// <summary>
		/// Uses a line cast that ends at the cell point, or with autoThick a sphere cast of radius
		/// raySize in the same direction, which has no distance limit and can report hits beyond
		/// the cell point.
		/// </summary>
		bool DoRay(Vector3 origin, Vector3 destination, out RaycastHit hit) {
			if (autoThick) {
				return Physics.SphereCast(origin, raySize, destination - origin, out hit);
			}

			return Physics.Linecast(origin, destination, out hit);
		}
	}
}
