/*
 * Each frame, once the game and main player are ready, turns a transform (this one unless another
 * is assigned) so its forward axis points at the player's position tracker. The up hint comes from
 * the optional pole transform, or world up if there is none.
 */
using UnityEngine;

namespace brivatia
{
	public class AimTransformAtPlayer : MonoBehaviour
	{
		public Transform transformToAnimate;
		public Transform upPoleVector;
		Transform targetToAimAt;



		// Use this for initialization
		private void Start()
		{
			
		}
		
		// Update is called once per frame
		Vector3 forwardLook;
		Vector3 referenceVector;
		void Update()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				// The tracker is looked up lazily and cached. If it still cannot be found, the
				// frame is skipped.
				if (!targetToAimAt)
					targetToAimAt = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
				if (!targetToAimAt)
					return;
			}
			else return;

			if (!transformToAnimate)
				transformToAnimate = transform;

			forwardLook = targetToAimAt.position - transformToAnimate.position;
			referenceVector = Vector3.up;					// default reference vector
			if (upPoleVector != null)
				referenceVector = upPoleVector.position - transformToAnimate.position;

			transformToAnimate.rotation = Quaternion.LookRotation(forwardLook, referenceVector);
		}
	}
}
