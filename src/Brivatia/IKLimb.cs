using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	public class IKLimb : IKLimbBase
	{
		[Header("IKLimb")]
		public Vector2 jointAngleRange = new Vector2(10f,170f);
		public float limbALength = 1f;
		public float limbBLength = 1f;
		public Transform parent;
		public Transform socket;
		public Transform joint;

		public Transform restJointTransform;
		public Transform restSocketTransform;

		public override void OnEditorUpdate()
		{
			socket.position = transform.position;

			// leave it up to class above
			base.OnEditorUpdate();
		}
	
		/// <summary>
		/// Solves a two-segment limb from socket to target by setting the joint hinge angle, then
		/// swinging the socket so the straightened chain points at the target.
		/// </summary>
		public override void OnSolveLimbIK(Vector3 start, Vector3 end)
		{
			// A limb locked at rest copies the rest pose rotations and skips solving; both rest
			// transforms must be set or the solve runs as normal.
			if (lockInRestPosition && restJointTransform && restSocketTransform)
			{
				joint.transform.localRotation = restJointTransform.localRotation;
				socket.localRotation = restSocketTransform.localRotation;
				return;
			}

			Vector3 axis = Vector3.left;

			Vector3 dir = end - start;
			
			// Target direction in the parent's space, so the socket's local rotation can aim along
			// it.
			Vector3 vlocal = Quaternion.Inverse(parent.rotation) * dir;

			float d = dir.magnitude; // end - start

			// a2 = (a²+b²-c²)/(2ab)
			// time to calc the angle that is left between the two limbs
			float angleOfHinge = 0; // this make the joint not bend at all if we dont get this calc right

			// At or beyond full reach the hinge goes straight (180 degrees); with lengths 1 and 1
			// any distance of 2 or more gives this.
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
				// basic trig
				var numerator = limbALength * limbALength + limbBLength * limbBLength - d * d;
			    var denominator = 2 * limbALength * limbBLength;
			    // Law of cosines on the triangle of the two segments and the reach. With lengths 1
			    // and 1 and a reach of 1, the value is (1+1-1)/2 = 0.5, giving 60 degrees. The
			    // clamp keeps Acos inside its domain against rounding.
			    angleOfHinge = Mathf.Acos(Mathf.Clamp(numerator / denominator, -1, 1)) * Mathf.Rad2Deg;
			}
			 
			// The hinge angle always ends inside jointAngleRange, so with the default 10 to 170 a
			// limb never folds flat or locks fully straight.
			angleOfHinge = Mathf.Clamp(angleOfHinge,jointAngleRange.x,jointAngleRange.y);
			 
			// a value we can use in a little while 
			var local_position = new Vector3(0.0f, limbALength, 0);

			// Foot position in socket space: segment A runs up the local Y axis, and segment B
			// hangs down from its end, bent by the hinge.
			Vector3 final = (Quaternion.AngleAxis(angleOfHinge, axis) * new Vector3(0, -limbBLength, 0)) + local_position;
			joint.transform.localRotation = Quaternion.AngleAxis(angleOfHinge, axis);

			// Rotates the unaimed foot position onto the target direction; this only aims the
			// chain, so any twist around that line stays as it was.
			var afterRotation = Quaternion.FromToRotation(final, vlocal);
			
			socket.localRotation = afterRotation;
		}
	}
}
