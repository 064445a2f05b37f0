/*
 * Applies per-spawn audio overrides to a stalker before it spawns. For each enabled override flag,
 * the paired value is copied into the head or locomotion audio component found on the spawned
 * item. If a flag is cleared or the component is missing, the prefab's value is kept.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
	public class StalkerAudioSpawnerLoadout : SpawnerLoadout
	{
		public StalkerAudioSpawnerLoadout()
		{
		}

		[Header("Beam")]
		public bool overrideBeamEvent;
		public AK.Wwise.Event beamEvent;
		
		[Header("Head Movement")]
		public bool overrideHeadMovementEvent;
		public AK.Wwise.Event headMovementEvent;
		
		[Space]
		public bool overrideHeadMovementNoiseFloor;
		
		/// <summary>
		/// Copied to the head component's angularSpeedNoiseFloor only when
		/// overrideHeadMovementNoiseFloor is set.
		/// </summary>
		[Min(0)]
		public float headMovementNoiseFloor = 60;

		[Space] 
		public bool overrideHeadMovementSpeedRTPC;
		public AK.Wwise.RTPC headMovementSpeedRTPC;
		
		
		[Header("Footsteps")]
		public bool overrideFootstepEvent;
		public AK.Wwise.Event footstepEvent;

		public override void OnPreSpawned(SpawnableItem owner)
		{
			base.OnPreSpawned(owner);

			// GetComponentInChildren also checks the owner itself and returns only the first
			// match.
			var stalkerHead = owner.GetComponentInChildren<EntityComponentStalkerHeadAudio>();
			if (stalkerHead)
			{
				if (overrideBeamEvent)
					stalkerHead.beamEvent = beamEvent;
				
				if (overrideHeadMovementEvent)
					stalkerHead.headMovementEvent = headMovementEvent;

				if (overrideHeadMovementNoiseFloor)
					stalkerHead.angularSpeedNoiseFloor = headMovementNoiseFloor;

				if (overrideHeadMovementSpeedRTPC)
					stalkerHead.headMovementSpeedRTPC = headMovementSpeedRTPC;
			}

			var stalkerLoco = owner.GetComponentInChildren<EntityComponentStalkerLocoAudio>();
			if (stalkerLoco)
			{
				if (overrideFootstepEvent)
					stalkerLoco.footstepEvent = footstepEvent;
			}
		}
	}
}
