/*
 * Tests points against a cone from the transform's position along its forward axis, with full
 * opening angle beamAngle and length beamDistance. When a spotlight is assigned, IsInside first
 * copies its angle and range, overwriting the inspector values.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
	[ExecuteInEditMode]
	[AddComponentMenu("brivatia/Shapes/ShapeCone")]
	public class ShapeCone : ShapePrimitive
	{
		#region ShapeCone
		[Header("Optionally we can set our values from spotlight")]
		public Light spotLight;

		[Header("Debug render options")]
		public int debugDrawEdgeTotal = 16;

		[Range(0.0f, 360.0f)]
		public float beamAngle = 45.0f;

		[Range(0.0f, 999.0f)]
		public float beamDistance = 10.0f;

		private void UpdateFromSpotlight()
		{
			if (spotLight)
			{
				beamAngle = spotLight.spotAngle;
				beamDistance = spotLight.range;
			}
		}
		#endregion

		#region ShapePrimitive

		public override void DoDebugDrawShape(Color colour)
		{
			base.DoDebugDrawShape(colour);

			DebugManager.DrawWireFrameCone(debugDrawEdgeTotal, transform.position, transform.forward, beamAngle, beamDistance, MakeDebugColor(colour), debugDotWireframeLines);
		}

		// Is this position inside us
		public override bool IsInside(Vector3 position, bool isDebug = false)
		{
			UpdateFromSpotlight();

			base.IsInside(position, isDebug);

			Vector3 posRel = position - transform.position;
			// Squared lengths avoid a square root, so beamDistance 10 rejects points beyond 10
			// units (squared 100); the cone therefore ends in a spherical cap, not a flat base.
			if (posRel.sqrMagnitude > (beamDistance * beamDistance))
			{
				return false;
			}

			// Bring this into our space
			posRel = (Quaternion.Inverse(transform.rotation) * posRel);
			// beamAngle is the full angle, so with 45 any point more than 22.5 degrees off the
			// local forward axis is outside.
			if (Vector3.Angle(Vector3.forward, posRel) > beamAngle * 0.5f)
			{
				return false;
			}

			// Only non-debug queries set the was-inside flag.
			if (!isDebug)
			{
				debugShowWasInside = true;
			}
			return true;
		}
		#endregion
	}
}
