/*
 * Tracks the points and targets of the current conversation step in cursor space, which is local
 * position divided by MomentumCommunicationCursor.localRadius, and advances through an array of
 * step objects. Targets register through AddPoint and are confirmed with ConfirmTouch. Line points
 * are added through AddLineEnd and touched through TouchesPoint. A step is done when touchedCount
 * reaches the size of the point list, and ordered targets are gated by subStep against subSteps.
 * AI cursors are kept in a separate list for proximity checks.
 */
using System.Collections.Generic;

using UnityEngine;

namespace brivatia
{
	public class MomentumCommunicationManager : MonoBehaviour
	{
		[System.Serializable]
		public struct Point
		{
			public Vector2 position;
			public bool touched;
			public MomentumCommunicationTarget target;

			/// <summary>
			/// The copy keeps its target link, so points rebuilt by touching or cancelling still
			/// match by target.
			/// </summary>
			public Point(Point copy, bool touched)
			{
				position = copy.position;
				this.touched = touched;
				target = copy.target;
			}

			public Point(MomentumCommunicationTarget target, bool touched)
			{
				position = target.transform.localPosition / MomentumCommunicationCursor.localRadius;
				this.touched = touched;
				this.target = target;
			}
		}

		/// <summary>
		/// Touch radius in cursor space: 0.05 is 15 local units at localRadius 300. Looser checks
		/// use twice this radius.
		/// </summary>
		[SerializeField] private float pointRadius = .05f;

		private List<Point> targetPoints = new();
		/// <summary>
		/// Positions where two line ends met. New line ends within twice pointRadius of any of
		/// these are rejected.
		/// </summary>
		private List<Vector2> noPoint = new();
		private List<MomentumCommunicationAI> aiCursors = new();
		private int touchedCount;
		[SerializeField] private GameObject[] conversationSteps;
		private int currentStep;
		private int subStep;
		/// <summary>
		/// Number of targets registered through AddPoint in this step; subStep counts confirmations
		/// against it.
		/// </summary>
		private int subSteps;

		[Space]
		[SerializeField] private GameObject activeWhenDone;

		[Space]
		public bool debugVisuals;
		public static bool DebugVisuals;

		public void AddLineEnd(Vector2 point)
		{
			if (!CanExist(point))
				return;
			// Two line ends close together cancel out: the existing point is removed, its touch is
			// uncounted, and the spot is blocked for later line ends.
			if (TouchesPoint(point, false, out Point otherPoint))
			{
				noPoint.Add(otherPoint.position);
				if (otherPoint.touched)
					touchedCount--;
				targetPoints.Remove(otherPoint);
				return;
			}
			// A plain line point has no target, so TouchesTarget ignores it.
			targetPoints.Add(new Point() { position = point });
		}

		public void AddPoint(MomentumCommunicationTarget target)
		{
			targetPoints.Add(new Point(target, false));
			// Every call raises subSteps, including a target's respawn, so each registration needs
			// one more confirmation before the step can end.
			subSteps++;
		}

		public bool TouchesPoint(Vector2 point, bool triggerTouch, out Point touchedPoint)
		{
			float sqrRadius = pointRadius * pointRadius;
			// Without triggerTouch the radius doubles, since the squared radius is multiplied by
			// 4. For example, 0.05 becomes 0.1.
			if (!triggerTouch)
				sqrRadius *= 4f;

			for (int i = 0, count = targetPoints.Count; i < count; i++)
				if ((point - targetPoints[i].position).sqrMagnitude < sqrRadius)
				{
					touchedPoint = targetPoints[i];

					// Only the first touch of a point counts, so lingering over it doesn't inflate
					// touchedCount.
					if (triggerTouch && !targetPoints[i].touched)
					{
						targetPoints[i] = new Point(targetPoints[i], true);
						touchedCount++;
					}
					return true;
				}

			touchedPoint = new();
			return false;
		}

		public bool TouchesTarget(Vector2 point, out MomentumCommunicationTarget touchedTarget)
		{
			for (int i = 0, count = targetPoints.Count; i < count; i++)
			{
				MomentumCommunicationTarget target = targetPoints[i].target;
				if (target)
				{
					// A target is reachable only once its order is at most subStep. Order 0
					// targets are open from the start, and order 1 targets open after one
					// confirmation.
					if ((point - targetPoints[i].position).sqrMagnitude < target.radius * target.radius
						&& target.order <= subStep)
					{
						touchedTarget = target;
						return true;
					}
				}
			}

			touchedTarget = null;
			return false;
		}

		public bool CanExist(Vector2 pointPosition)
		{
			float sqrRadius = pointRadius * pointRadius * 4f;
			foreach (Vector2 point in noPoint)
				if ((point - pointPosition).sqrMagnitude < sqrRadius)
					return false;

			return true;
		}

		public void CancelTouchedPoint(Vector2 position)
		{
			for (int i = 0; i < targetPoints.Count; i++)
				if (targetPoints[i].position == position)
				{
					targetPoints[i] = new(targetPoints[i], false);
					touchedCount--;
				}
		}

		public void CancelAllTouchedPoints()
		{
			touchedCount = 0;
			for (int i = 0; i < targetPoints.Count; i++)
				targetPoints[i] = new(targetPoints[i], false);
		}

		/// <summary>
		/// An empty point list counts as reached, since 0 &gt;= 0.
		/// </summary>
		public bool AllTargetsReached() => touchedCount >= targetPoints.Count;

		public void ClearAll()
		{
			targetPoints.Clear();
			touchedCount = 0;
		}

		public void ConfirmTouch(MomentumCommunicationTarget target)
		{
			touchedCount++;
			subStep++;
			target.Complete();
			// Removing the point keeps it from being touched again. touchedCount was already
			// raised, so the finished target still counts toward AllTargetsReached.
			for (int i = 0; i < targetPoints.Count; i++)
				if (targetPoints[i].target == target)
				{
					targetPoints.RemoveAt(i);
					break;
				}

			if (subStep >= subSteps)
				TryNextStep();
		}

		public void TryNextStep()
		{
			if (AllTargetsReached())
			{
				// Points and counters are cleared before the next step object is activated, so
				// targets that register afterwards belong to the new step.
				ClearAll();
				conversationSteps[currentStep].SetActive(false);
				currentStep++;
				subStep = 0;
				subSteps = 0;

				// Past the last step, activeWhenDone is shown and no step object is re-enabled.
				if (currentStep >= conversationSteps.Length)
				{
					activeWhenDone.SetActive(true);
					return;
				}

				conversationSteps[currentStep].SetActive(true);
			}
		}

		public void AddAICursor(MomentumCommunicationAI aiCursor)
		{
			if (!aiCursors.Contains(aiCursor))
				aiCursors.Add(aiCursor);
		}


		public void RemoveAICursor(MomentumCommunicationAI aiCursor) => aiCursors.Remove(aiCursor);

		public bool TouchesAICursor(Vector3 point, out MomentumCommunicationAI touched)
		{
			// AI cursors use the plain pointRadius, and the first one in range is returned.
			float sqrRadius = pointRadius * pointRadius;
			for (int i = 0, count = aiCursors.Count; i < count; i++)
				if ((point - aiCursors[i].cursor.GetCurrentPosition()).sqrMagnitude < sqrRadius)
				{
					touched = aiCursors[i];
					return true;
				}

			touched = null;
			return false;
		}
	}
}
