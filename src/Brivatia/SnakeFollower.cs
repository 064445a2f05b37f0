/*
 * Drives a chain of 256 points behind a target. Start lays the chain out along world +X from the
 * target, and an external caller invokes OnUpdate to move it in either snake-game steps or
 * string-pulling style. Only the first activeSegments points, set through SetActiveSegmentTotal,
 * take part in string pulling, length measurement and debug drawing. An optional anchor pins the
 * tail so the chain is pulled from both ends.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
	public class SnakeFollower : MonoBehaviour
	{		
		public bool debugUpdate = false;
		public Transform optionalTarget = null;
		[Header("If you want the snake to stay anchored set this")]
		public Transform anchorTarget = null;

		public Vector3 OptionalOffsetFromTarget { get; set; } = new Vector3();

		Vector3 GetTargetPosition()
		{
			Transform target = (optionalTarget)?optionalTarget:transform;
			// The offset is rotated into the target's frame but not scaled; offset (0,0,1) on a
			// target turned 90 degrees about Y lands one unit along world +X.
			return (target.position + (target.rotation * OptionalOffsetFromTarget));
		}

		public enum eStyle
		{
			SnakeGame, // old style snake game movement (head moves first then body follows)
			PullingString, // string pulling snake style (drag to follow the target)
			
		}
		public eStyle _style = eStyle.PullingString;

		public const int MaxSlots = 256;
		int activeSegments = 0;
		public float slotRadius = 0.5f;
		List<Vector3> segments = new List<Vector3>();

        List<Vector3> CreateArray()
		{
			Vector3 p = GetTargetPosition();
			Vector3 s = slotRadius * new Vector3(1f, 0f, 0f);
			List<Vector3> list = new List<Vector3>();
			for(int i =0; i< MaxSlots; ++i)
			{
				// Neighbouring points start slotRadius apart, half the 2 x slotRadius spacing the
				// update styles allow.
				Vector3 x = i * s;
				list.Add(p+x);
			}

			return list;
        }

        void Start()
        {
			segments = CreateArray();
        }

        public void OnUpdate (float elapsed)
		{
            if (_style == eStyle.PullingString)
			{
				UpdatePullingStringStyle(elapsed);
            }
            else if (_style == eStyle.SnakeGame)
            {
                UpdateSnakeGameStyle(elapsed);
            }
        }

		void UpdateSnakeGameStyle (float elapsed)
		{
			float maxDist = AllowedRadius (false)*2f;

			Vector3 targetPosition = GetTargetPosition();

			Vector3 delta = targetPosition - segments[0];
			delta.y = 0f;
			// Only horizontal distance counts; with slotRadius 0.5 the head steps 1 unit toward
			// the target once the target is at least 1 unit away, so a target 2.5 away takes two
			// updates to close.
			if (delta.magnitude < maxDist) 
			{
				return;
			}

			Vector3 newHeadPosition = maxDist * delta.normalized + segments [0];
			newHeadPosition.y = targetPosition.y;

			// Shifts every point back one slot from the tail end, dropping the last point and
			// freeing slot 0 for the new head; this covers the whole list, not just active points.
			for (int i = 0; i < segments.Count - 1; i++)
			{
				int p = segments.Count - i - 1;
				segments [p] = segments [p - 1];
			}

			// segment 0 is always the head
			segments [0] = newHeadPosition;
		}

		void UpdatePullingStringStyle (float elapsed)
		{
			if(segments==null || segments.Count==0)
			{
				return;
			}

			bool anchored = anchorTarget != null;

			Vector3 targetPosition = GetTargetPosition();

			segments[0]=targetPosition;

			//calc the max range that the segments can be apart
			float maxDist = AllowedRadius(anchored)*2f;
			float maxDistSq = maxDist* maxDist;

			// The head (segment[0]) stays in the target position
			Vector3 delta = new Vector3 ();
			Vector3 lastPos = targetPosition;
			for (int s = 0; s < activeSegments; s++)
			{
				Vector3 pos = segments[s];

				// Don't do anything with the head, it always stays on the target.
				// Last segment doesn't change if anchored
				bool isFree = s>0 && (anchored==false || s<(activeSegments-1));
				// A point farther than maxDist from the one before it is moved back along the same
				// line to exactly maxDist; with maxDist 1, a point 1.5 away is pulled 0.5 closer.
				if(isFree)
				{
					float maxD = maxDist;
					float maxDSq = maxDistSq;

					delta = (lastPos - pos);
					bool outsideSphere = delta.sqrMagnitude > maxDSq;

					if(outsideSphere)
					{
						float mag = delta.magnitude;

						Vector3 correctedPosition = -(delta.normalized * maxD) + lastPos;

						pos = correctedPosition; 
					}

					segments [s] = pos;
				}

				lastPos = pos;
            }

            // The second pass runs from the anchor toward the head with the same limit, so slack
            // is taken up from both ends; s counts steps, so index 0 and the anchored tail stay
            // fixed.
            if (anchored==true)
            {	
				//snake goes both forwards and backwards
				// so reset our expected position
				lastPos = anchorTarget.position;
                segments[activeSegments - 1] = lastPos;

                // Before snake go to anchor then when the anchor moves away pull towards it
                for (int s = 0; s < activeSegments; s++)
                {
					int index = (activeSegments - s -1);
					Vector3 pos = segments[index];

					bool isFree = s > 0 && (anchored == false || s < (activeSegments - 1));
					if (isFree)
					{
						float maxD = maxDist;
						float maxDSq = maxDistSq;
						delta = (lastPos - pos);
						bool outsideSphere = delta.sqrMagnitude > maxDSq;
						if (outsideSphere)
						{
							float mag = delta.magnitude;

							Vector3 correctedPosition = -(delta.normalized*maxD) + lastPos;

							pos = correctedPosition; 
						}

						segments[index] = pos;
					}

					lastPos = pos;
				}
            }
        }

		public bool TryGetPosition(int index, out Vector3 position)
		{
			int checkIndex = index;
			if(checkIndex >=0 && checkIndex < segments.Count)
			{
				position = segments[checkIndex];
				return true;
			}

			position = Vector3.zero;
			return false;
		}

		/// <summary>
		/// Stored unclamped; the update loops index segments with it, so it must stay within 0 to
		/// MaxSlots and, when anchored, above 0.
		/// </summary>
		public void SetActiveSegmentTotal(int total)
		{
			activeSegments = total;
		}

        public void ShowDebug()
        {
			float r = AllowedRadius(true);
			for (int i=0; i<activeSegments; ++i)
			{
				Vector3 location;
				if(TryGetPosition(i, out location))
				{
					DebugManager.DrawCircle(Vector3.up, location, slotRadius, 10, Color.green);
					DebugManager.DrawCircle(Vector3.up, location, r, 10, Color.cyan);
				}

			}
			
			if(anchorTarget)
            {
				DebugManager.DrawStar(Vector3.up, anchorTarget.position, slotRadius, slotRadius * 0.5f, 10, Color.red);
            }

			Transform t = (optionalTarget == null) ? transform : optionalTarget;
            DebugManager.DrawStar(Vector3.up, t.position, slotRadius, slotRadius * 0.5f, 10, Color.blue);
        }

		float CalculateLength ()
		{
			float length = 0f;
			
			Vector3 lastPosition = new Vector3();

			for (int i = 0; i < activeSegments; i++)
			{
				Vector3 measurePoint = segments [i];
				if (i > 0)
				{
					length += (lastPosition - measurePoint).magnitude;
				}

				lastPosition = measurePoint;
			}

			return length;
		}

		/// <summary>
		/// Stretching returns half the average spacing of the active points. This is trimmed by 5%
		/// when the first and last entries of the full list are closer than 2 x slotRadius per gap,
		/// and it never falls below slotRadius. For example, 5 active points with a length of 8
		/// give 1, or 0.95 after trimming.
		/// </summary>
		float AllowedRadius (bool allowStretch)
		{
			if(allowStretch)
            {
				float length = CalculateLength ();
				float radius = length / (activeSegments - 1) * 0.5f;
				
				Vector3 pos0 = segments[0];
				Vector3 pos1 = segments[segments.Count-1];
				float chordLength = (pos0 - pos1).magnitude;

				float minDist = slotRadius*2f*(segments.Count-1);

				if(chordLength < minDist)
                {
					radius *= 0.95f;
                }

				return Mathf.Max(radius, slotRadius);
			}
			else
			{
				return slotRadius;
			}
        }
	}
}
