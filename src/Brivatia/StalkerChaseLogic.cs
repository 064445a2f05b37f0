/*
 * Drives a scripted chase in which the entity held in m_BalaEntity tackles the stalker, triggered
 * by three events. The wait event poses that entity at a wait transform, turns off its gravity and
 * physics, and loops a wait clip. The attack event starts a coroutine that plays the run-downhill
 * timeline and a turn clip. It then waits until the stalker's predicted position is close enough,
 * or a timeout passes, and plays the tackle timeline while rotating both entities. The trip event
 * makes the player trip. References are resolved lazily once the game and player are ready. The
 * wait event must come before the attack coroutine ends, because that coroutine restores the mover
 * cached by the wait logic.
 */
using System.Collections;
using System.Linq;
using AK.Wwise;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Brivatia;

namespace brivatia
{
	public class StalkerChaseLogic : MonoBehaviour
	{
		public Object m_BalaRef = null;
		public Object m_StalkerRef = null;
		public float m_StalkerDistanceForAttack = 5.0f;
		public EventData m_BalaAttackEvent = null;
		public EventData m_PlayerTripEvent = null;
		public EventData m_BalaWaitEvent = null;
		public AnimationClip m_BalaWaitAnim = null;
		public AnimationClip m_BalaTurnAnim = null;

		public BrivatiaSequenceController m_BalaRunDownHill = null;
		public BrivatiaSequenceController m_BalaStalkerTackle = null;

		public Transform m_BalaWaitTranform = null;

		bool m_RefAssigned = false;
		EntityBase m_BalaEntity = null;
		EntityBase m_StalkerEntity = null;
		EntityPlayer m_Player = null;
		Animator m_BalaAnimator = null;
		AnimatorOverrideController m_BalaAnimatorOverride = null;
		Coroutine m_BalaTargetMatchRoutine = null;
		EntityComponentSimpleMover m_BalaSimpleMover = null;

		/// <summary>
		/// This is the start time of the tackle timeline's stalker track; the stalker starts
		/// turning only once the director time passes it.
		/// </summary>
		private double m_StalkerTackledStartTime = 0.0;

		/// <summary>
		/// This is the maximum number of seconds to wait for the stalker to come into range before
		/// tackling anyway.
		/// </summary>
		public float m_FallbackMaximumDelayBeforeTackle = 5.0f;

        /// <summary>
        /// This is compared against Time.time, so it acts as seconds during which the tackle
        /// re-aims at the stalker; 0.1 gives about a tenth of a second.
        /// </summary>
        public float m_BalaPositionAdaptTimeNormalized = 0.1f;
        
        /// <summary>
        /// This is the lead time for aiming. At a velocity of (10,0,0) the predicted stalker
        /// position is 3.12 units ahead of its current one.
        /// </summary>
        const float m_BalaJumpTime = 0.312f;

		private void Start()
		{
			EventManager.AddEventListener(m_BalaWaitEvent, BalaWaitLogic);
			EventManager.AddEventListener(m_BalaAttackEvent, BalaAttackLogic);
			EventManager.AddEventListener(m_PlayerTripEvent, PlayerTripLogic);

            // The tackle controller must be assigned and hold a TimelineAsset. If several track
            // names contain "stalker", the last one wins.
            foreach (var track in (m_BalaStalkerTackle.OurPlayableDirector.playableAsset as TimelineAsset).GetOutputTracks())
            {
                if (track.name.Contains("stalker"))
                {
                    m_StalkerTackledStartTime = track.start;
                }
            }
		}

		private void Update()
		{
			// This is retried every frame until all three references resolve.
			if(!m_RefAssigned && AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				m_RefAssigned = AssignRefs();
			}
		}

		private void OnDestroy()
		{
			if(m_BalaTargetMatchRoutine != null)
			{
				StopCoroutine(m_BalaTargetMatchRoutine);
			}

			EventManager.RemoveEventListener(m_BalaWaitEvent);
			EventManager.RemoveEventListener(m_BalaAttackEvent);
			EventManager.RemoveEventListener(m_PlayerTripEvent);
		}

		bool AssignRefs()
		{
			m_BalaEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(m_BalaRef);
			m_StalkerEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(m_StalkerRef);
			m_Player = AppManagerSomerville.Helper_PlayerEntity;

			if(m_BalaEntity)
			{
				m_BalaAnimator = m_BalaEntity.GetComponentInChildren<Animator>();
				m_BalaAnimatorOverride = m_BalaAnimator.runtimeAnimatorController as AnimatorOverrideController;

				// A plain controller is wrapped in an override so that clips can be swapped into
				// the "Bespoke_Anim_Placeholder" slot.
				if(m_BalaAnimatorOverride == null)
				{
					m_BalaAnimatorOverride = new AnimatorOverrideController(m_BalaAnimator.runtimeAnimatorController);
					m_BalaAnimator.runtimeAnimatorController = m_BalaAnimatorOverride;
				}
			}
			// This is true only when all three are found. The animator is still set up even if
			// only m_BalaEntity resolved.
			return m_BalaEntity && m_StalkerEntity && m_Player;
		}

		void BalaWaitLogic()
		{
			// This handles the wait event arriving before Update has resolved the references.
			if(!m_BalaEntity)
			{
				AssignRefs();
			}

			// The mover is cached here because the attack coroutine re-enables its gravity and
			// physics at the end.
			m_BalaSimpleMover = m_BalaEntity.GetEntityComponent<EntityComponentSimpleMover>();

			m_BalaSimpleMover.applyGravity = false;
			m_BalaSimpleMover.usePhysics = false;

			m_BalaEntity.transform.position = m_BalaWaitTranform.position;
			m_BalaEntity.transform.rotation = m_BalaWaitTranform.rotation;
			m_BalaAnimatorOverride["Bespoke_Anim_Placeholder"] = m_BalaWaitAnim;
			m_BalaAnimator.SetBool("loop_bespoke_anim", true);
			m_BalaAnimator.Play("BespokeAnim", 0, 0.0f);
		}

		void BalaAttackLogic()
		{
			// Starting a new attack cancels any run already in progress.
			if(m_BalaTargetMatchRoutine != null)
			{
				StopCoroutine(m_BalaTargetMatchRoutine);
			}

			m_BalaTargetMatchRoutine = StartCoroutine(BalaTakeDownStalkerTargetMatching());
		}

		void PlayerTripLogic()
		{
			if(m_Player)
			{
				m_Player.SpawnedAnimatorInstance.SetTrigger("Trip_Trigger");
				m_Player.SpawnedAnimatorInstance.SetBool("Trip_GetUp", true);
			}
		}

		IEnumerator BalaTakeDownStalkerTargetMatching()
		{
			yield return null;

			var stalkerMover = m_StalkerEntity.GetEntityComponent<EntityComponentSurfaceSnakerMover>();

			m_BalaRunDownHill.RequestStartPlaying();
			yield return null;

			// The run-downhill timeline is slowed to 0.7 speed one frame after the play request.
			m_BalaRunDownHill.OurPlayableDirector.playableGraph.GetRootPlayable(0).SetSpeed(0.7);
			yield return null;

            while (m_BalaRunDownHill.IsPlaying)
			{
				yield return null;
			}

            m_BalaAnimator.SetBool("loop_bespoke_anim", true);
            m_BalaAnimatorOverride["Bespoke_Anim_Placeholder"] = m_BalaTurnAnim;
            m_BalaAnimator.Play("BespokeAnim", 0, 0.0f);
            m_BalaAnimator.speed = 1;

            float timeSpentWaitingForStalker = 0.0f;
			// With m_BalaEntity at the origin and the stalker at (8,0,0) moving at (-10,0,0), the
			// predicted position is (4.88,0,0). That is under the default 5, so the tackle starts.
			while (Vector3.Distance(m_BalaEntity.transform.position, m_StalkerEntity.transform.position + stalkerMover.SmoothCurrentVelocity * m_BalaJumpTime) > m_StalkerDistanceForAttack 
				&& timeSpentWaitingForStalker < m_FallbackMaximumDelayBeforeTackle)
			{
				timeSpentWaitingForStalker += Time.deltaTime;
				yield return null;
			}
			
			m_BalaStalkerTackle.RequestStartPlaying();
			yield return null;

			var stalkerData = m_StalkerEntity.GetComponentInChildren<Stalker3>();

			var balaPosition = Vector3.zero;
			var stalkerPosition = Vector3.zero;
			
			balaPosition = m_BalaEntity.transform.position;
			// Zeroing y keeps the look rotation to yaw only.
			balaPosition.y = 0;

			stalkerPosition = m_StalkerEntity.transform.position + stalkerMover.SmoothCurrentVelocity * m_BalaJumpTime;
			stalkerPosition.y = 0;

			var balaTargetRot = Quaternion.LookRotation(Vector3.Normalize(stalkerPosition - balaPosition));
			
			var cacheStalkerStartTime = true;
			var targetStalkerRot = Quaternion.identity;

            var startTime = Time.time;
			while(m_BalaStalkerTackle.IsPlaying)
			{
				// The aim is re-tracked only during the first adapt window, then stays fixed.
				if (Time.time < startTime + m_BalaPositionAdaptTimeNormalized)
				{
					balaPosition = m_BalaEntity.transform.position;
					balaPosition.y = 0;

					stalkerPosition = m_StalkerEntity.transform.position + stalkerMover.SmoothCurrentVelocity * m_BalaJumpTime;
					stalkerPosition.y = 0;

					balaTargetRot = Quaternion.LookRotation(Vector3.Normalize(stalkerPosition - balaPosition));
				}
                
				// Turns at up to 200 degrees per second toward the aim.
				m_BalaEntity.transform.rotation = Quaternion.RotateTowards(m_BalaEntity.transform.rotation, balaTargetRot, 200 * Time.deltaTime);

				if(m_BalaStalkerTackle.OurPlayableDirector.time > m_StalkerTackledStartTime)
				{
					if(cacheStalkerStartTime)
					{
						// The stalker's facing is chosen once, as a quarter-turn from
						// m_BalaEntity's aim. If that rotation applied to (1,1,1) points away from
						// the player, the opposite quarter-turn is used.
						targetStalkerRot = balaTargetRot * Quaternion.Euler(0, 90, 0);

						if(Vector3.Dot(Vector3.Normalize(m_Player.PositionTracker.position - m_StalkerEntity.transform.position), targetStalkerRot * Vector3.one) < 0)
						{
							targetStalkerRot = balaTargetRot * Quaternion.Euler(0, -90, 0);
						}

						// The mover is disabled so it stops steering the stalker while the tackle
						// drives its rotation.
						stalkerMover.enabled = false;
						cacheStalkerStartTime = false;
					}

					// The procedural blend is zeroed every frame, and the stalker turns at up to
					// 400 degrees per second.
					stalkerData.proceduralAnimationBlend = 0;
					m_StalkerEntity.transform.rotation = Quaternion.RotateTowards(m_StalkerEntity.transform.rotation, targetStalkerRot, 400 * Time.deltaTime);
				}

				yield return null;
			}

			// This stops the looping clip and hands m_BalaEntity back to gravity and physics.
			m_BalaAnimator.SetBool("loop_bespoke_anim", false);

			m_BalaSimpleMover.applyGravity = true;
			m_BalaSimpleMover.usePhysics = true;
		}
	}
}
