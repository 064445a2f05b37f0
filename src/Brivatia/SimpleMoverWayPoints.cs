/*
 * Moves a transform along a chain of waypoints. Segment lengths are cached once, and the distance
 * travelled grows each frame by the current speed scale times globalSpeedScale times delta time.
 * Position, rotation, scale and the next speed scale are interpolated on whichever segment
 * contains that distance.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class SimpleMoverWayPoints : MonoBehaviour
	{
		public List<WayPointHelper> wayPoints;

		public float globalSpeedScale = 4f;

		public Color debugColour = Color.green;
		public Color debugSpeedColour = Color.red;
		/// <summary>
		/// This is the per-waypoint speed factor taken from the last interpolated point, and it
		/// multiplies the next frame's advance.
		/// </summary>
		float currentSpeedScale = 1f;
		
		public Transform transformToModify;

		[Range(0f,1f)]
		public float debugPositionAlong;
		
		bool dataReady;
		float totalLength;
		float[] lengths;
		/// <summary>
		/// Distance travelled along the path; it grows without limit.
		/// </summary>
		float currentPosition;

		[Header("Should we look for the nearest surface?")]
		public LayerMask walkableLayer;

		public float distanceToCheck = 2f;

        public bool DetectBestSurface(Vector3 centre, LayerMask mask, Vector3 direction, out RaycastHit hit)
        {
			// Casts a single ray up to distanceToCheck against the given layers and reports any
			// hit.
			if (Physics.Raycast(new Ray(centre, direction), out hit, distanceToCheck, mask.value))
			{
				return true;
			}

			return false;
        }

        // Update is called once per frame
        void Update()
		{
			float sinceLast = Time.deltaTime;

			EnsureDataReady();

			// At a globalSpeedScale of 4, a speed scale of 1 and 0.5 seconds, the position
			// advances by 2 units.
			currentPosition += currentSpeedScale * globalSpeedScale * sinceLast;

			UpdateTransform(currentPosition);
		}

		private void UpdateTransform(float distance)
		{
			Vector3 centre;
			Quaternion rotation;
			Vector3 scale;
			float speedScale;
			// Past the end of the path this returns false, so the transform stays where it last
			// was and the speed scale stops changing.
			if(GetPositionAlong(distance, out centre, out rotation, out scale, out speedScale))
			{
				if (transformToModify)
				{
					transformToModify.transform.position = centre;
					transformToModify.transform.rotation = rotation;
					transformToModify.transform.localScale = scale;
					// The speed scale only updates when a transform is assigned. Otherwise
					// movement continues at the last value.
					currentSpeedScale = speedScale;
				}

				DebugManager.DrawStar(Vector3.up, centre, 0.5f, 0.25f, 10, debugColour);
			}
		}

		void EnsureDataReady(bool reset = false)
		{
			if (dataReady == true && !reset)
				return;

			// With fewer than two waypoints dataReady stays false, and the check repeats every
			// frame.
			if(wayPoints.Count > 1)
			{
				totalLength = 0f;
				// One length is stored per consecutive pair, so n waypoints give n-1 segments.
				lengths = new float[wayPoints.Count - 1];

				for(int i=1; i < wayPoints.Count; ++i)
				{
					float length = (wayPoints[i-1].Centre - wayPoints[i].Centre).magnitude;
					lengths[i - 1] = length;
					totalLength += length;
				}

				dataReady = true;
			}
		}

		bool GetPositionAlong(float distance, out Vector3 centre, out Quaternion rotation, out Vector3 scale, out float speedScale)
		{
			EnsureDataReady();
			if(dataReady)
			{
				int i = 0;
				float lastTotal = 0f;
				float total = 0;
				while(i<lengths.Length)
				{
					float length = lengths[i];
					total += length;

					// With lengths [3,5] and distance 4, the first segment is passed (total 3).
					// The second gives blend (4-3)/5 = 0.2 between waypoints 1 and 2.
					if(distance <= total)
					{
						// we are on this leg
						float blend = distance - lastTotal;
						blend = blend / length;

						WayPointHelper wa = wayPoints[i];
						WayPointHelper wb = wayPoints[i + 1];

						centre = Vector3.Lerp(wa.Centre, wb.Centre, blend);
						rotation = Quaternion.Lerp(wa.Rotation, wb.Rotation, blend);
						scale = Vector3.Lerp(wa.Scale, wb.Scale, blend);
						speedScale = Utils.RangeToRange(blend, 0f, 1f, wa.speedScale, wb.speedScale);
						return true;
					}
					lastTotal += length;
					++i;
				 }
			}
			
			// These defaults are returned when there is no data or the distance lies beyond the
			// total length.
			centre = Vector3.zero;
			rotation = Quaternion.identity;
			scale = new Vector3(1, 1, 1);
			speedScale = 1f;
			return false;
		}

		private void OnValidate()
		{
			if (UnityUtils.CanValidateObjectNow(this.gameObject))
			{
				if (wayPoints == null || wayPoints.Count == 0)
				{
					// This fills the list from child WayPointHelpers in hierarchy order, but only
					// when the list is empty, so a hand-ordered list is kept.
					wayPoints = new List<WayPointHelper>(GetComponentsInChildren<WayPointHelper>());
				}
			}
		}
	}
}
