using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class IKLimbSimple : IKLimbBase
	{
		[Range(0,10)]
		public float limbALength = 1f;
		[Range(0,10)]
		public float limbBLength = 1f;
		public Vector2 jointAngleRange = new Vector2(0f,180f);
		[Header("IKLimbSimple")]
		public Transform staticParent;

		Quaternion currentKneeRotation;

		protected Transform _staticParent {
			get{
				if (!staticParent)
					return transform;
				return staticParent;
			}
		}

		protected Vector3 socket;
		protected Vector3 knee;
		protected Vector3 foot;
		List<Vector3> debugPoints;
		public Color debugColour = Color.white;
		/// <summary>
		/// Same solve as IKLimb, but it only stores socket, knee and foot positions in world space
		/// and turns no transforms; subclasses draw from those points.
		/// </summary>
		public override void OnSolveLimbIK(Vector3 start, Vector3 end)
		{
			transform.position = start;

			Vector3 axis = Vector3.left;
			
			Vector3 dir = end - start;
			
			// Falls back to this transform when no staticParent is set.
			Vector3 vlocal = Quaternion.Inverse(_staticParent.rotation) * dir;

			float d = dir.magnitude; // end - start

			// time to calc the angle that is left between the two limbs
			float angleOfHinge = 0; // this make the joint not bend at all if we dont get this calc right

			if(d>=limbALength+limbBLength)
			{
				angleOfHinge = 180;
			}
			else if (d<0)	// pole theorm can there be this situation ?
			{
				angleOfHinge = 0;
			}
			else
			{
				var numerator = limbALength * limbALength + limbBLength * limbBLength - d * d;
			    var denominator = 2 * limbALength * limbBLength;
			    angleOfHinge = Mathf.Acos(Mathf.Clamp(numerator / denominator, -1, 1)) * Mathf.Rad2Deg;
			}
			 
			angleOfHinge = Mathf.Clamp(angleOfHinge,jointAngleRange.x,jointAngleRange.y);
			 
			// a value we can use in a little while 
			var local_position = new Vector3(0.0f, limbALength, 0);
			
			Vector3 final = (Quaternion.AngleAxis(angleOfHinge, axis) * new Vector3(0, -limbBLength, 0));

			final += local_position;

			Quaternion afterRotation = Quaternion.FromToRotation(final, vlocal);
			// Moves the aim rotation from the parent's space into world space, so the knee and
			// foot points below are world positions.
			afterRotation = _staticParent.rotation * afterRotation;
	
			// dbg
			socket = start;
			knee = afterRotation * local_position + start;
			foot = afterRotation * final + start;

			// Debug points are built only while debugInEditor is on, and a new list is made on
			// every solve.
			if(debugInEditor)
			{
				debugPoints = new List<Vector3>();
				debugPoints.Add(socket);
				debugPoints.Add(knee);
				debugPoints.Add(foot);
			}
		}

		public override void FromOnSceneGUI()
		{
		}
	}
}
