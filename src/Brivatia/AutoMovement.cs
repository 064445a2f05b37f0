/*
 * Moves this transform from startPoint to endPoint over timeToMove seconds, eased by animCurve, in
 * world or local space. With loop on, it jumps back to the start and repeats; otherwise it stops
 * at the end.
 */
using UnityEngine;

namespace brivatia
{
	public class AutoMovement : MonoBehaviour
	{
		[SerializeField][ScenePoint]
		private Vector3 startPoint;
		[SerializeField][ScenePoint]
		private Vector3 endPoint;
		[SerializeField] private bool localPos;
		[SerializeField] private AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		[SerializeField] private float timeToMove = 1f;
		[SerializeField] private bool loop = true;

		private Transform my;
		private float moved = 0f;

		private void Start()
		{
			my = transform;
		}

		private void Update()
		{
			moved += Time.deltaTime;
			// Example: with timeToMove 2, a moved value of 2.5 wraps to 0.5, sampling the curve at
			// 0.25.
			if (loop)
				moved %= timeToMove;
			else
				moved = Mathf.Min(moved, timeToMove);

			if (localPos)
			{
				// Local mode lerps between startPoint and endPoint in local space.
				my.localPosition = Vector3.Lerp(startPoint, endPoint, animCurve.Evaluate(moved/timeToMove));
			}
			else
			{
				my.position = Vector3.Lerp(startPoint, endPoint, animCurve.Evaluate(moved/timeToMove));
			}
		}
	}
}
