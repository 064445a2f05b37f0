/*
 * Scripted logic step that sends the player character in NPC mode toward a target and waits until
 * it is close enough or a time limit passes, then turns NPC mode off. The first ready poll sets
 * the target and records the start time, and Reset clears both so the step can run again.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetPlayerGoToTarget : LogicCommand_Action {
		public GameObject m_Target;
		public float m_TargetDistanceTolerence = 0.1f;
		public bool m_EndUpFacingTargetYaw = true;
		public bool m_IgnoreY = true;
		public float m_MaxTimeAllowed = 1.0f;

		private float m_StartTime;
		private bool m_ActionInProgress;

		public override bool DoneExecuting() {
			if(!AppManagerSomerville.IsGameAndMainPlayerReady)
				return false;

			if(!m_ActionInProgress) {
				AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCTarget(m_Target, m_EndUpFacingTargetYaw);
				m_StartTime = Time.time;
				m_ActionInProgress = true;
			}

			var player_pos = AppManagerSomerville.Helper_PlayerEntity.PositionTracker.position;
			// With m_IgnoreY set, both heights are zeroed so only horizontal distance counts.
			if(m_IgnoreY)
				player_pos.y = 0;

			var target_pos = m_Target.transform.position;
			if(m_IgnoreY)
				target_pos.y = 0;

			// Example: started at 10 s with 1 s allowed, the step ends at 11 s even if the player
			// is still 0.5 away against a 0.1 tolerance.
			if(Vector3.Distance(player_pos, target_pos) <= m_TargetDistanceTolerence || Time.time >= m_StartTime + m_MaxTimeAllowed) {
				AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCMode(false);

				return true;
			}

			return false;
		}

		public override void Reset() {
			base.Reset();

			m_StartTime = 0;
			m_ActionInProgress = false;
		}

	}
}
