/*
 * Drives the audio for one sediment puddle through a child audio object that plays from many
 * points at once. Init must run first: it creates and registers that object in multiple-position
 * mode with room for the puddle's simulation node count, and allocates the position list that
 * Update reuses. Each frame, Update sends the world positions of every island to the object and
 * sets the size RTPC from the largest unfrozen island. It also plays a solidify one-shot when more
 * nodes have frozen, limited by a cooldown. Play and Stop control the liquid loop separately, and
 * Deinit stops it before unregistering the object.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
	public class SedimentPuddleAudioInstance
	{
		private AudioObject audioObject;
		private ISoundInstance liquidLoopSound;
		private System.Collections.Generic.List<Vector3> multiPositions;
		private int previousFrozenNodeCount;
		/// <summary>
		/// Counts down by deltaTime in Update; a solidify one-shot can fire only once this reaches
		/// zero.
		/// </summary>
		private float solidifyOneShotCooldownTimer;

		public SedimentPuddle sedimentPuddle { get; private set; }

		public SoundAsset liquidLoopSoundAsset { get; private set; }

		public SoundAsset solidifyLiquidOneShotSoundAsset { get; private set; }

		public float solidifyLiquidOneShotCooldownTime { get; private set; }

		public AK.Wwise.RTPC puddleSizeRtpc { get; private set; }

		public bool isPlaying => liquidLoopSound != null && !liquidLoopSound.isFinished;
		
		public SedimentPuddleAudioInstance(
			SoundAsset liquidLoopSoundAsset,
			SoundAsset solidifyLiquidOneShotSoundAsset,
			float solidifyLiquidOneShotCooldownTime,
			AK.Wwise.RTPC puddleSizeRtpc
		)
		{
			this.liquidLoopSoundAsset = liquidLoopSoundAsset;
			this.solidifyLiquidOneShotSoundAsset = solidifyLiquidOneShotSoundAsset;
			this.solidifyLiquidOneShotCooldownTime = solidifyLiquidOneShotCooldownTime;
			this.puddleSizeRtpc = puddleSizeRtpc;
		}
		
		public void Init(SedimentPuddle sedimentPuddle)
		{
			this.sedimentPuddle = sedimentPuddle;
			
			var audioGameObject = new GameObject(sedimentPuddle.name + " Audio Object");
			audioGameObject.transform.position = Vector3.zero;
			audioGameObject.transform.rotation = Quaternion.identity;
			// worldPositionStays is false, so the zeroed position and rotation become local values
			// and the audio object sits exactly on the puddle's origin.
			audioGameObject.transform.SetParent(sedimentPuddle.transform, false);
			
			audioObject = AudioObjectManager.Register(audioGameObject);
			Brivatia.AudioObjectManager.SetPositionMode(
				audioObject.handleId,
				Brivatia.AudioObjectManager.PositionMode.MultipleMovingPositions, 
				sedimentPuddle.simulationNodeCount
			);
			
			SetRTPC.SetValueWithParameters(0, puddleSizeRtpc, false, audioObject);

			// Capacity is preset to the node count so the per-frame Clear and Add calls reuse the
			// same storage.
			multiPositions = new System.Collections.Generic.List<Vector3>(sedimentPuddle.simulationNodeCount);

			previousFrozenNodeCount = 0;
		}

		public void Deinit()
		{
			multiPositions = null;
			// Stop runs before the audio object is unregistered, so the loop is stopped while its
			// object is still registered.
			Stop();
			Brivatia.AudioObjectManager.SetPositionMode(
				audioObject.handleId,
				Brivatia.AudioObjectManager.PositionMode.SinglePosition,
				1
			);
			AudioObjectManager.Unregister(audioObject.gameObject);
			audioObject = null;
		}

		public void Play() => liquidLoopSound = SoundManager.PlaySound(liquidLoopSoundAsset, audioObject.handleId);

		public void Stop()
		{
			liquidLoopSound?.Stop();
			liquidLoopSound = null;
		}

		public void Update()
		{
			// Unity's bool conversion also returns here for a destroyed puddle; with no islands
			// the last positions and RTPC value stay as they were.
			if (!sedimentPuddle || sedimentPuddle.islandCount <= 0)
				return;

			multiPositions.Clear();
			var largestIsland = 0f;
			var aggregateFrozenNodes = 0;
			
			// Iterate over all disconnected islands to create an all-encompassing multi-position positions list
			// We could synthesize interesting audio shapes here using the distribution, but right now we want to
			// play more legible, recognizable sounds and so are only replacing size modifiers
			for (var islandIdx = 0; islandIdx < sedimentPuddle.islandCount; islandIdx++)
			{
				var island = sedimentPuddle.islandDescriptions[islandIdx];
				
				// Despite its name this holds the centroid in world space after TransformPoint.
				var localCentroid = sedimentPuddle.transform.TransformPoint(island.localCentroid);
				if (!island.isFrozen)
				{
					var surfaceArea = island.islandDetail.surfaceArea;
					// A NaN area would make Mathf.Max return NaN and spoil the maximum, so it is
					// treated as zero.
					if (float.IsNaN(surfaceArea))
						surfaceArea = 0;

					largestIsland = Mathf.Max(largestIsland, surfaceArea);
				}
				else
				{
					// Frozen islands add to the frozen node count but never to the size RTPC,
					// though their positions are still sent below.
					aggregateFrozenNodes += island.nodeIndices.Count;
				}
				
				// Each island adds its centroid followed by its node positions, so islands of 3
				// and 5 nodes give 10 entries.
				multiPositions.Add(localCentroid);
				for (var nodeIdx = 0; nodeIdx < island.nodeIndices.Count; nodeIdx++)
				{
					var nodeIndex = island.nodeIndices[nodeIdx];
					multiPositions.Add(sedimentPuddle.nodeWorldSpacePositions[nodeIndex]);
				}
			}
			
			Brivatia.AudioObjectManager.SetMultiplePositionModePositions(audioObject.handleId, multiPositions);
			SetRTPC.SetValueWithParameters(largestIsland, puddleSizeRtpc, false, audioObject);

			// With a 2 second cooldown and 0.5 second frames, the timer reaches zero after four
			// frames.
			solidifyOneShotCooldownTimer = Mathf.Max(solidifyOneShotCooldownTimer - Time.deltaTime, 0);
			// Plays only when the frozen count grows; because the previous count is updated every
			// frame, growth during the cooldown never plays later.
			if (aggregateFrozenNodes > previousFrozenNodeCount && solidifyOneShotCooldownTimer <= 0)
			{
				SoundManager.PlaySound(solidifyLiquidOneShotSoundAsset, audioObject.handleId);
				solidifyOneShotCooldownTimer = solidifyLiquidOneShotCooldownTime;
			}

			previousFrozenNodeCount = aggregateFrozenNodes;
		}
	}
}
