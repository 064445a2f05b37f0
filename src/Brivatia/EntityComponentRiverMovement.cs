using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;

namespace brivatia
{
	/// <summary>
	/// Sideways steering during a river ride. The character is placed on the river guide's
	/// transform plus a sideways offset along its right axis, so the forward motion comes entirely
	/// from the guide and the timeline that drives it.
	/// </summary>
	public class EntityComponentRiverMovement : EntityComponent
	{
		public float         m_HorMaxVelocity = 0.3f;
		public float         m_HorAcc = 0.3f;
		public float         m_HorDecc = 0.3f;
		[Range(0, 90)]
		public float         m_HorizantalAngleRange = 60f;
		public float         m_RotSpeed;
		public PlayableDirector     m_RiverTimeline;
		public RiverGuide			m_RiverGuide;

		private Transform         m_RootTrans;
		private InputControllerSomerville m_InputController;
		private bool              m_Init = false;


		public     bool         m_EnableDebug         = true;
		[HideInInspector]
		public     Vector3        m_TravelDir       = Vector3.zero;

		private     float        m_MaxHorDistance;
		private     float        m_HorOffsetDistance;
		private     float        m_HorVelocity;
		private 	bool		 m_RockHitControlOverride;

		/// <summary>
		/// This runs every late update until it succeeds. It needs the input controller manager and
		/// a character-controller owner. Only the first river guide found in any scene is used; if
		/// there is none, the component stays inert because of the checks below.
		/// </summary>
		void Init()
		{
			if (!m_Init &&
				AppManagerSomerville.singleton.inputControllerManager &&
				owner.IsUsingCharacterControllerComponent)
			{
				m_InputController = AppManagerSomerville.singleton.inputControllerManager.currentInputController;
				m_RootTrans = owner.transform;

				m_Init = true;

				// Find the river possibly
				List<RiverGuide> riverGuides = UnityUtils.FindComponentsInAllScenes<RiverGuide>(false);

				if (riverGuides.Count > 0)
				{
					m_RiverGuide    = riverGuides[0];

					m_RiverTimeline = riverGuides[0].m_RiverTimeline;
					// Half the area's X scale is the offset limit either side of the centre line.
					// For example, a scale of 8 allows offsets from -4 to +4.
					m_MaxHorDistance = m_RiverGuide.Area.transform.localScale.x * 0.5f;

					m_RiverGuide.RiverGuideSet = true;
				}
				
				m_TravelDir = Vector3.zero;
			}
		}

		/// <summary>
		/// This lets a caller assign a guide directly. It does not set the input controller or root
		/// transform, so the late-update Init must still succeed before steering runs.
		/// </summary>
		public void Init(RiverGuide riverGuide)
		{
			m_RiverGuide    = riverGuide;

			m_RiverTimeline = riverGuide.m_RiverTimeline;
			m_MaxHorDistance = m_RiverGuide.Area.transform.localScale.x * 0.5f;

			m_RiverGuide.RiverGuideSet = true;
		}

		public override void OnLateUpdate(float deltaTime)
		{
			if (!AppManagerSomerville.IsGameReady) { return; }

			Init();
			
			if (m_RiverTimeline && m_RiverTimeline.state == PlayState.Playing && m_RiverGuide != null && m_RiverGuide.gameObject.activeInHierarchy)
			{
				// Check for rocks first so we know whether to override the input controller for
				// a bit
				bool bHitsFromRight = false;

				// A rock hit sets a sideways kick of three times the max velocity, away from the
				// rock side. With the defaults that is ±0.9. Player input is then ignored until
				// the velocity decays to zero.
				if ((m_RiverGuide.CheckForRockHit(owner as EntityPlayer, ref bHitsFromRight)))	
				{
					m_HorVelocity = (bHitsFromRight ? -m_HorMaxVelocity : m_HorMaxVelocity) * 3f;

					m_RockHitControlOverride = true;
				}

				if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround))
				{
					// Do further manipulation of the velocity
					UpdateRiverVelocityDirection();
				}
				
				// This is a final clamp into the river area on the XZ plane only, keeping the
				// current height. It runs even when movement is not allowed.
				if (m_Init && m_RiverGuide != null && !m_RiverGuide.Area.IsInside(m_RootTrans.position, false, true))
				{
					Vector3 closestPoint = m_RiverGuide.Area.GetClosestPoint(m_RootTrans.position);

					m_RootTrans.position = new Vector3(closestPoint.x, m_RootTrans.position.y, closestPoint.z);
				}
			}
		}

		private void UpdateRiverVelocityDirection()
		{
			if (!m_Init || !m_RiverGuide) 	return;

			m_TravelDir = m_RiverGuide.RiverPathFrameDiff.normalized;
			
			m_InputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out float horizontal, InputControllerSomerville.eTrigger.OnHeld);

			// Movement vector
			Vector3 movement = new Vector3(horizontal, 0.0f, 0.0f);

			RiverMovementRotation(movement);
			
			if (m_EnableDebug)
			{
				// Main positions
				Debug.DrawLine(owner.transform.position, owner.transform.position + m_TravelDir * 3f, Color.blue);
				Debug.DrawLine(owner.transform.position, owner.transform.position + m_RiverGuide.transform.up * 3f, Color.green);

				// Final decided positions
				Vector3 diff = (Quaternion.LookRotation(m_TravelDir, m_RiverGuide.transform.up) * Quaternion.AngleAxis(90f, Vector3.up) * Vector3.forward);
				Debug.DrawLine(owner.transform.position, owner.transform.position + diff * 3f, Color.red);
			}
		}

		void RiverMovementRotation(Vector3 move)
		{
			// Goal is to decide on the horizontal velocity, based on horizontal input from the player (added to the river guide obj height position)
			if (m_RockHitControlOverride)
			{
				move = Vector3.zero;
			}

			// Slow down the velocity if we are stopping
			if (move.magnitude > 0.0f)
			{
				// Input is negated, so positive horizontal input gives a negative offset along the
				// guide's right axis.
				m_HorVelocity += -move.x * m_HorAcc;

				// Speed is clamped only while input is held. The rock kick (×3) can exceed the max
				// because input is zeroed during the override.
				if (Mathf.Abs(m_HorVelocity) > m_HorMaxVelocity)
				{
					m_HorVelocity = m_HorMaxVelocity * Mathf.Sign(m_HorVelocity);
				}
			}
			else
			{
				float absVel = Mathf.Abs(m_HorVelocity);

				if (absVel > 0)
				{
					// The deceleration is applied per frame, not scaled by deltaTime. Any
					// remainder smaller than one step snaps to exactly zero, which is what the
					// override release below relies on.
					if (absVel < m_HorDecc)
					{
						m_HorVelocity = 0;
					}
					else
					{
						m_HorVelocity += m_HorVelocity < 0 ? m_HorDecc : -m_HorDecc;
					}
				}
			}

			// Now move the object by the building velocity
			m_HorOffsetDistance += m_HorVelocity * Time.deltaTime;

			// The offset is clamped to ±m_MaxHorDistance. If no guide was ever found, this is zero
			// and the character stays on the centre line.
			if (Mathf.Abs(m_HorOffsetDistance) > m_MaxHorDistance)
			{
				m_HorOffsetDistance = m_MaxHorDistance * Mathf.Sign(m_HorOffsetDistance);
			}

			// Now apply the changes we expect! Note we adjust our position on the xz plane, NOT the y
			// We will match that position to the river high points break down points so as not to break the illusion
			m_RootTrans.rotation = m_RiverGuide.transform.rotation;
			m_RootTrans.position = m_RiverGuide.transform.position + (m_RiverGuide.transform.right * m_HorOffsetDistance);

			// Finally, remove the harsher override once velocity has stopped
			if (m_RockHitControlOverride && m_HorVelocity == 0)
			{
				m_RockHitControlOverride = false;
			}
		}
	}
}
