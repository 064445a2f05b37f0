/*
 * Gizmo test that splits a disc into an isocell grid, where ring n (counted from 1) holds
 * (2n-1)·circularResolution equal cells, so N rings hold circularResolution·N² cells. It walks the
 * cells ring by ring, draws a sphere at each centre (optionally pulled back onto a cone towards a
 * spot point), colours them by sector and links each to its matching cell in the ring inside it
 * through a computed index. Last, it finds the cell nearest testPoint and draws it, plus a line to
 * that position snapped to a world grid.
 */
using UnityEngine;

namespace brivatia {
	public class IsocellCircleDistribution : MonoBehaviour {

		[SerializeField] private float minRayDistance = .5f;

		[Space]
		[SerializeField] private int concentricResolution = 5;
		[SerializeField] private int circularResolution = 3;
		/// <summary>
		/// Distance of the spot point behind the disc; zero or less leaves every cell flat in the
		/// disc.
		/// </summary>
		[SerializeField] private float spotLength;

		/// <summary>
		/// Scene handle whose nearest cell is drawn at the end of each pass.
		/// </summary>
		[SerializeField][ScenePoint] private Vector3 testPoint = new Vector3(-2f, .0f, .0f);

		[Space]
		[SerializeField] private bool drawCells = false;
		[SerializeField] private bool autoThick = false;

		/// <summary>
		/// minRayDistance as of the last draw, so the ring count is rebuilt only when it changes;
		/// the starting 1 differs from the default .5, so a new component rebuilds on its first
		/// draw.
		/// </summary>
		[SerializeField][HideInInspector] private float prevRayDistance = 1f;

		private float actualRayDistance;
		private int numberOfRays;
		private int gridPoints;

		void OnDrawGizmos() {
			Vector3 origin = transform.position;
			// The disc radius follows the transform's x scale.
			float radius = transform.localScale.x;
			Vector3 up = transform.up;
			Vector3 forward = transform.forward;

			DebugManager.DrawCircle(forward, origin, radius, 30, Color.white);

			// Derives the ring count from the wanted ring width, overwriting the inspector value:
			// radius 2 and minRayDistance .5 give 4 rings of exactly .5.
			if (minRayDistance != prevRayDistance) {
				concentricResolution = (int)(radius / minRayDistance);
				this.actualRayDistance = radius / concentricResolution;
				numberOfRays = circularResolution * concentricResolution * concentricResolution;
			}

			// Disc radius per unit of spot length; used below to slope the rings back towards the
			// spot point.
			float intensity = radius / spotLength;
			if (spotLength > 0f) {
				Gizmos.color = Color.white;
				Gizmos.DrawSphere(origin - forward * spotLength, 0.1f);
			}

			// Total cells: with circularResolution 3 and 5 rings the rings hold 3, 9, 15, 21 and
			// 27 cells, 75 = 3·5².
			int tempGrid = circularResolution * concentricResolution * concentricResolution;
			// Ring width, recomputed every draw; this local shadows the field of the same name.
			float actualRayDistance = radius / concentricResolution;
			// Half a ring width: the centre of ring n lies at n·width − raySize, the middle of
			// that ring.
			float raySize = actualRayDistance * 0.5f;

			float thick = autoThick ? raySize : 0.1f;

			// DEBUG
			if (drawCells) {
				for (int cc = 0; cc < concentricResolution; cc++) {
					DebugManager.DrawCircle(forward, origin, (cc * actualRayDistance), Mathf.Clamp((2 * cc - 1) * circularResolution, 8, 50), Color.grey);
				}
			}

			// cone top should not be touched
			int numCircle = 1;
			int circleIndex = 0;
			int currentCircularRes = circularResolution;
			// rot turns up by one cell step of the current ring; ring 1 with circularResolution 3
			// steps 120 degrees.
			Quaternion rot = Quaternion.AngleAxis(360f / currentCircularRes, forward);

			// hashed implementation
			var hashedRays = new Vector3[tempGrid];
			for (int loop = 0; loop < tempGrid; loop++) {
				// On reaching a new ring the cell count becomes (2n-1)·circularResolution and up
				// restarts from transform.up, turned by n steps of that ring: ring 2 with
				// circularResolution 3 starts at 2·40 = 80 degrees.
				if (circleIndex >= currentCircularRes) {
					numCircle++;
					circleIndex = 0;
					currentCircularRes = (2 * numCircle - 1) * circularResolution;
					up = Quaternion.AngleAxis(numCircle * 360f / currentCircularRes, forward) * base.transform.up;
					rot = Quaternion.AngleAxis(360f / currentCircularRes, forward);
				} else {
					// Within a ring each cell turns one step further, so the very first cell
					// already sits one step past transform.up.
					up = rot * up;
				}

				float cellDist = numCircle * actualRayDistance - raySize;

				if (drawCells) {
					// Cell borders lie half a step either side of a centre; the grey line spans
					// the ring's width there.
					Vector3 offset = Quaternion.AngleAxis(180f / currentCircularRes, forward) * up;
					DebugManager.DrawLine(origin + offset * (cellDist - raySize), origin + offset * (cellDist + raySize), Color.grey);
				}

				// When ring 1 holds a single cell, that cell sits at the disc centre instead of
				// half a ring out.
				if (loop == 0 && circularResolution == 1) {
					cellDist = 0;
				}

				var rayDestination = origin + up * cellDist;
				if (spotLength > 0f) {
					// Pulls the cell back along -forward by (radius − outer edge of its ring) /
					// intensity, so the outer ring stays in the disc and inner rings near the spot
					// point: radius 2, spotLength 4, ring 1 of 5 with edge .4 gives (2 − .4)/.5 =
					// 3.2.
					float targetDist = (radius - (numCircle * actualRayDistance)) / intensity;
					rayDestination -= (forward * targetDist);
				}

				// Stored so cells of the next ring can link to this one by index.
				hashedRays[loop] = rayDestination;
				// circleIndex/(2n-1) is the sector the cell falls in; only sectors 0 to 4 get a
				// colour of their own.
				switch (circleIndex / (2 * numCircle - 1)) {
					case 0:
						Gizmos.color = new Color(1, 0, 0);
						break;
					case 1:
						Gizmos.color = new Color(0, 1, 0);
						break;
					case 2:
						Gizmos.color = new Color(0, 0, 1);
						break;
					case 3:
						Gizmos.color = new Color(1, 0, 1);
						break;
					case 4:
						Gizmos.color = new Color(1, 1, 0);
						break;
				}

				if (numCircle > 1) {
					// Each sector of ring n holds 2n-1 cells; panel is the cell's place inside its
					// sector.
					int length = (2 * numCircle - 1);
					int sector = circleIndex / length;
					int panel = circleIndex % length;

					int previousLength = (2 * numCircle - 1) - 2;
					// Index of the matching cell in the ring inside: circularResolution·(n-2)²
					// cells come before that ring, sector·previousLength finds the same sector,
					// and panel is scaled to its width. With circularResolution 3, ring 3,
					// circleIndex 7: sector 1, panel 2, round(2·2/4) + 3 + 3 = 7, the middle cell
					// of sector 1 in ring 2; in ring 2 the hash is just the sector.
					int hash =
						Mathf.RoundToInt((previousLength - 1) * ((float)panel) / (length - 1))
						+ circularResolution * (numCircle - 2) * (numCircle - 2)
						+ sector * previousLength;

					Gizmos.DrawLine(rayDestination, hashedRays[hash]);
				}

				Gizmos.DrawSphere(rayDestination, thick);

				circleIndex++;
			}

			// find cell that is closest to point position
			var delta = testPoint - origin;
			// Picks the ring that contains the point: ring n spans distances (n-1)·w to n·w, and
			// adding w/2 before rounding maps that span to n, so w .4 and distance 1.0 give ring
			// 3.
			var closestCircle = Mathf.RoundToInt((delta.magnitude + raySize) / actualRayDistance);
			var circularRes = (2 * closestCircle - 1) * circularResolution;
			// Measured from up as the loop left it, the direction of the last cell placed, and
			// brought into 0 to 360.
			var angle = Vector3.SignedAngle(up, delta, forward);
			if (angle < .0f) { angle += 360f; }

			var chunkAngle = 360f / circularRes;
			// Snaps to the nearest multiple of that ring's cell step; ring 3 with
			// circularResolution 3 has 15 cells, so steps of 24 degrees.
			var closestAngle = Mathf.RoundToInt(angle / chunkAngle) * chunkAngle;
			var position = origin + Quaternion.AngleAxis(closestAngle, forward) * up * (closestCircle * actualRayDistance - raySize);

			Gizmos.DrawWireSphere(position, thick);

			// Rounds each world coordinate to a multiple of raySize; with raySize .2, an x of .53
			// becomes .6.
			position.x = Mathf.Round(position.x / raySize) * raySize;
			position.y = Mathf.Round(position.y / raySize) * raySize;
			position.z = Mathf.Round(position.z / raySize) * raySize;

			Gizmos.DrawLine(origin, position);

			// Recorded last so the next draw can tell whether minRayDistance has changed.
			prevRayDistance = minRayDistance;
		}
	}
}
