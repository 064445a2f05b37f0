/*
 * While the player is inside the spline shape and has a fluid swimmer, carries them along the
 * river path: each frame it finds the closest path point and direction, ramps a stored speed,
 * turns the player, and moves them.
 */
using UnityEngine;

namespace brivatia {
	[RequireComponent(typeof(ShapePathBaseSpline))]
	public class RiverCurrent : MonoBehaviour {
		public PathBase m_Path;
		public float m_RiverAcceleration = 0f;
		public float m_RiverConstSpeed = 0f;

		public float m_RotationSpeed = 0.2f;

		public bool m_SwimUnconcious = false;

		private ShapePathBaseSpline m_PathShape;

		private float m_PlayerSpeed = 0;

		private Vector3 m_PlayerVelocity = Vector3.zero;

		private void Awake() {
			if ( m_PathShape == null )
            {
				m_PathShape = GetComponent<ShapePathBaseSpline>();
			}

			if ( m_Path == null )
            {
				m_Path = m_PathShape.path;
			}

			if ( m_Path )
            {
				m_Path.m_RiverPath = true;
			}
        }

		private void Update() {
			EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
			StateDrivenCharacterBase character = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
			// Watch out!  One or more of the references could be null!
			if (!player || !character || !character.fluidSwimmer) {
				return;
			}

			Transform t = player.PositionTracker;
			if ( m_PathShape.IsInside(t.position) && m_Path != null )
            {
				Vector3 uphillRiverDirection;
				Vector3 uphillRiverPoint;
				float timeWithinPath;
				int startingIndex;
				if (m_Path.FindClosestPositionAndDirectionOnPath(t.position, 0, out timeWithinPath, out uphillRiverDirection, out uphillRiverPoint, out startingIndex)) {

					// Speed only rises toward the constant and is never reset here; for example
					// from 0 toward 4 with acceleration 1 at 0.02 s per frame the first step gives
					// 0.08.
					if (m_PlayerSpeed < m_RiverConstSpeed) {
						m_PlayerSpeed = Mathf.Lerp(m_PlayerSpeed, m_RiverConstSpeed, m_RiverAcceleration * Time.deltaTime);
					}

					// Rotate model
					PlayerCharacterInputState ics = character.GetHistoricInput(0);
					Vector3 playerInputDirection = new Vector3(ics.cameraFloorAligned3dMovementX, 0, ics.cameraFloorAligned3dMovementZ);
					playerInputDirection.Normalize();

					// The player steers only while conscious and while their input points at least
					// partly along the path direction (positive dot product); otherwise they turn
					// to face the path.
					if ( !m_SwimUnconcious && Vector3.Dot( playerInputDirection, uphillRiverDirection ) > 0 ) {
						player.MoveToNewRotation(Quaternion.Lerp(player.WorldRotation, Quaternion.LookRotation(playerInputDirection), m_RotationSpeed * Time.deltaTime));
					} else {
						player.MoveToNewRotation(Quaternion.Lerp(player.WorldRotation, Quaternion.LookRotation(uphillRiverDirection), m_RotationSpeed * Time.deltaTime));
					}


					// 70% of speed follows the path and, when conscious, 30% follows the player's
					// facing; an unconscious player moves at only 70% speed.
					m_PlayerVelocity = m_PlayerSpeed * 0.7f * uphillRiverDirection;
					if (!m_SwimUnconcious) {
						m_PlayerVelocity += m_PlayerSpeed * 0.3f * t.forward;
					}

					character.fluidSwimmer.IsUnconcious = m_SwimUnconcious;
					player.MoveToNewPosition(t.position + m_PlayerVelocity * Time.deltaTime);
				}
			}
		}
	}
}
