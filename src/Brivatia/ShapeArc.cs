using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
	// A simple shape
	// Looks like an arc
	[AddComponentMenu("brivatia/Shapes/ShapeArc")]
	public class ShapeArc : ShapePrimitive
	{
		#region ShapeArc
		/// <summary>
		/// Radius and height come from the transform's local scale, so scaling the object resizes
		/// the zone.
		/// </summary>
		float radius { get { return transform.localScale.x; } }
		public float arcAngle = 135.0f;
		#endregion

		#region ShapePrimitive
		float height { get { return transform.localScale.y; } }

		public override void DoDebugDrawShape(Color colour)
		{
			base.DoDebugDrawShape(colour);

			colour = MakeDebugColor(colour);
			DebugManager.DrawArc(surfaceNormal: Vector3.up, transform.position, radius, segments: 12, colour, transform.eulerAngles.y, arcAngle, height, dottedLine: debugDotWireframeLines);
		}

		// Is this position inside us
		public override bool IsInside(Vector3 position, bool isDebug = false)
		{
			base.IsInside(position, isDebug);

			Vector3 ourPosition = position - transform.position;
			// Height is tested against the world vertical offset, either above or below the
			// centre.
			if (Mathf.Abs(ourPosition.y) > height)
			{
				return false;
			}

			ourPosition = (Quaternion.Inverse(transform.rotation) * ourPosition); // Local position
			ourPosition.y = 0; // We only want 2D for the next calculation
			if (ourPosition.sqrMagnitude > (radius * radius))
			{
				return false;
			}

			// Inside radius, on same horizontal plane, outside height and arc lets see if it's inside our arc zone, first remove y component because we can't transform localspace into world angle with heights, the grass blade could be standing up at 90degs
			ourPosition = position - transform.position;
			ourPosition.y = 0;

			// Only angles strictly between 0 and arcAngle count, so the arc spans one side of
			// forward. With 135, a point at 90 is inside, and points at -10 or exactly 0 are not.
			float angle = Vector3.SignedAngle(transform.forward, ourPosition, Vector3.up);
			bool isInside = (angle > 0 && angle < arcAngle);
			debugShowWasInside = isInside;
			return isInside;
		}
		#endregion
	}
}
