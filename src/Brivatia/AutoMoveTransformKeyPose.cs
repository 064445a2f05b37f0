/*
 * Holds wait and speed overrides that AutoMoveTransform reads when heading to this destination.
 */
using UnityEngine;

namespace brivatia
{
	public class AutoMoveTransformKeyPose : MonoBehaviour
	{
		public float delay;
		public float setNewSpeed;
		public float setNewAngularVelocity;
	}
}
