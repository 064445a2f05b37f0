using AK.Wwise;
using System;
using System.Collections;
using System.Collections.Generic;
using Brivatia;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Burst = Unity.Burst;
using Jobs = Unity.Jobs;

namespace brivatia
{
	/// <summary>
	/// Gathers the nearby fill changes of every sediment chunk into one multi-position sound,
	/// capped at MAX_POSITIONS emitters, and drives one melt loop from their summed volume.
	/// </summary>
	public class SedimentChunkAudioPlayer
	{
		/// <summary>
		/// Also the position count the audio object is set up with, so the wrapper's Count must
		/// never report more than this.
		/// </summary>
		private const int MAX_POSITIONS = 32;

		// This structure is used as the Burst's native equivalent of a simple wrapper over
		// IList<float3> used for storing out the partially filled positions read from a thresholded
		// sound asset.
		public struct NativeListIListWrapper<T> : IList<T> where T : unmanaged
		{
			/// <summary>
			/// Holds the same native list as positionsList, so a Clear or Add on either is seen
			/// through the other.
			/// </summary>
			public NativeList<T> wrappedList;
			
			// Native lists store out their capacity, but always grow with its maximum capacity.
			// This leads to other issues, where the playback script will continue to pass the full capacity of the
			// list down to wwise causing it to error spam a full capacity of indices because too many are invalid.
			//
			// We track a maximum index count for how many of the item in list are considered valid. If we
			// start shrinking the capacity of this list, we risk stomping too much memory, so do not ever resize the
			// list, instead only track the maximum valid indexable count.
			//
			// Should be reset/cleared when the native list is cleared. 
			public int MaxIndexableCount;
			
			public T this[int index] { get => wrappedList[index]; set => wrappedList[index] = value; }

			// Have to return the minimum of the maximum indexable count and the actual amount of items in the
			// list, because this will get passed down to ak's set multiple positions, which will not accept
			// more entries than it was originally set up to accept.
			public int Count => Mathf.Min(wrappedList.Length, MaxIndexableCount);

			public bool IsReadOnly => false;

			public void Add(T item) => wrappedList.Add(in item);
			
			public void Clear() => wrappedList.Clear();

			/// <summary>
			/// Always false, whatever the list holds.
			/// </summary>
			public bool Contains(T item) => false;
			
			public void CopyTo(T[] array, int arrayIndex) => throw new NotSupportedException();
			
			public IEnumerator<T> GetEnumerator() => wrappedList.GetEnumerator();

			public int IndexOf(T item) => throw new NotSupportedException();

			public void Insert(int index, T item) => throw new NotSupportedException();

			public bool Remove(T item) => throw new NotSupportedException();

			public void RemoveAt(int index) => wrappedList.RemoveAt(index);

			IEnumerator IEnumerable.GetEnumerator() => wrappedList.GetEnumerator();
		}

		[Burst.BurstCompile]
		private struct SortPositionsJob : Jobs.IJob, IComparer<float3>
		{
			[ReadOnly] public float3 referencePosition;
			public NativeArray<float3> positionsToSort;
			
			public int Compare(float3 x, float3 y)
			{
				var xd = math.distancesq(referencePosition,x);
				var yd = math.distancesq(referencePosition, y);
				// Never returns 0, so equal distances are still ordered, and the order between
				// them is not fixed.
				return xd < yd ? -1 : 1;
			}
			
			/// <summary>
			/// Sorts in place, nearest to the listener first, which is what makes the Count cap
			/// keep the closest positions.
			/// </summary>
			public void Execute() => positionsToSort.Sort(this);
		}
		
		/// <summary>
		/// Audio event to post when this sediment chunk begins melting. Used to play those sounds from
		/// its proxy audio object.
		/// </summary>
		public AK.Wwise.Event stateChangeEvent;

		/// <summary>
		/// RTPC that is set with the melt rate as a parameter.
		/// </summary>
		public RTPC stateChngeAmountRtpc;

		/// <summary>
		/// Generated sound asset for the state change sound event.
		/// </summary>
		private SoundAsset solidChunkMeltSoundAsset;
		
		/// <summary>
		/// Reference for referencing the listener this sediment chunk will track as the primary reference
		/// </summary>
		private AudioListenerAsset listenerAsset;
		
		/// <summary>
		/// Thresholded sound instance used for playback management of the state change event.
		/// </summary>
		private ThresholdSoundPlaybackWrapper thresholdPlayback;

		/// <summary>
		/// List of positions of fill changes that are normalized basically to sort by most significant ot least
		/// significant.
		/// </summary>
		private NativeList<float3> positionsList;

		private NativeListIListWrapper<float3> positionsListWrapper;

		/// <summary>
		/// We do a bit of manual math to calculate the raw sum of all the radii of the fill changes in
		/// sediment chunk.
		/// </summary>
		private float currentAccumulatedChunkFillChange = 0;
		
		/// <summary>
		/// How quickly should the chunk melt rate (used for RTPC and parameter) stabilize?
		/// Also determines the amount of time we need to let go to before resetting the positions list.
		/// </summary>
		public float smoothingSpeed = 10;
		private float smoothedChunkMeltRate;

		public float fillChangeActivationDistance = 30;
		
		/// <summary>
		/// The gameobject that hosts our proxy audio object for this sediment chunk.
		/// </summary>
		private GameObject sedimentChunkAudioGameObj;

		/// <summary>
		/// The instance audio object used to dynamically compute for environment effects.
		/// </summary>
		private AudioObject sedimentChunkAudioObject;
		
		/// <summary>
		/// Stores out the aggregate spatial bounds of all of the present node positions.
		/// This is updated whenever the fill rate is played.
		///
		/// We use this spatial bound to do reevaluate separate environment effects while we're playing.
		/// </summary>
		private Bounds positionsWorldAabb;

		public Func<SedimentChunk.FillChangeInfo, float> fillChangeAccumulateDelegate;

		/// <summary>
		/// Whether the spatial bounds have changed (and need re-evaluation of nearby environment serviced effects).
		/// </summary>
		private bool positionsWorldAabbChanged;

		/// <summary>
		/// The accumulated chunk fill change the previous frame, used as the primary basis for playing the sound
		/// asset.
		/// </summary>
		public float accumulatedChunkFillChange { get; private set; } = 0;

		/// <summary>
		/// The playback rate of the current playing chunk melt loop (if any).
		/// </summary>
		public float chunkMeltRate => smoothedChunkMeltRate;

		/// <summary>
		/// Init runs here, so the fill-change subscription and the proxy object exist as soon as
		/// the player is constructed.
		/// </summary>
		public SedimentChunkAudioPlayer(GameObject ownerGameObject, AudioListenerAsset listenerAsset, 
			AK.Wwise.Event stateChangeEvent, RTPC stateChngeAmountRtpc)
		{
			this.listenerAsset = listenerAsset;
			this.stateChangeEvent = stateChangeEvent;
			this.stateChngeAmountRtpc = stateChngeAmountRtpc;
			Init(ownerGameObject);
		}

		/// <summary>
		/// Calling Init again disposes the old list but subscribes the handler and creates a proxy
		/// object again; call Deinit between uses.
		/// </summary>
		public void Init(GameObject ownerGameObject)
		{
			if (positionsList.IsCreated) 
				positionsList.Dispose();
			
			positionsList = new NativeList<float3>(MAX_POSITIONS, Allocator.Persistent);
			// The wrapper copies the list handle, so it must be rebuilt whenever positionsList is
			// reallocated, as done here.
			positionsListWrapper = new NativeListIListWrapper<float3> {
				wrappedList = positionsList, MaxIndexableCount = MAX_POSITIONS
			};
			
			// Subscribe to sediment chunk
			EnvironmentalSedimentSystem.sedimentChunkFillChanged += OnSedimentChunkFillChanged;
			
			// Create child audio object as a child of this object.
			sedimentChunkAudioGameObj = new GameObject("Sediment Chunk Proxy Audio Object");
			sedimentChunkAudioGameObj.transform.SetParent(ownerGameObject.transform);
			sedimentChunkAudioObject = AudioObjectManager.Register(sedimentChunkAudioGameObj);
			Brivatia.AudioObjectManager.SetPositionMode(sedimentChunkAudioObject.handleId, 
				Brivatia.AudioObjectManager.PositionMode.MultipleMovingPositions, MAX_POSITIONS
			);
			// Environments are assigned by hand in Update from the bounds of the positions rather
			// than by a spatial test.
			sedimentChunkAudioObject.canBeContainedByEnvironments = false;
			
			// Generate the sound for the state change sound event we want to play. 
			solidChunkMeltSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(stateChangeEvent);
			// With absoluteValue and a threshold of 0, any non-zero smoothed melt rate starts the
			// loop and a rate of exactly 0 stops it.
			thresholdPlayback = new ThresholdSoundPlaybackWrapper {
				soundAsset = solidChunkMeltSoundAsset,
				audioObjectHandle = sedimentChunkAudioObject.handleId,
				absoluteValue = true,
				comparison = AudioThresholdCompareType.GreaterThan,
				threshold = 0,
			};
		}

		/// <summary>
		/// Stops playback before the position mode is reset and the object unregistered, so the
		/// loop never plays on a freed handle.
		/// </summary>
		public void Deinit()
		{
			thresholdPlayback.StopPlayback();
			Brivatia.AudioObjectManager.SetPositionMode(sedimentChunkAudioObject.handleId, 
				Brivatia.AudioObjectManager.PositionMode.SinglePosition,
				1
			);
			AudioObjectManager.Unregister(sedimentChunkAudioObject.gameObject);
			EnvironmentalSedimentSystem.sedimentChunkFillChanged -= OnSedimentChunkFillChanged;
			UnityEngine.Object.Destroy(sedimentChunkAudioGameObj);
			if (positionsList.IsCreated)
				positionsList.Dispose();
		}
		
		/// <summary>
		/// Clears out our spatial data. Should occur whenever we get a window of no playing.
		/// </summary>
		private void ResetSpatialState()
		{
			positionsList.Clear();
			positionsWorldAabb = new Bounds(Vector3.zero, Vector3.zero);
			positionsWorldAabbChanged = true;
		}

		/// <summary>
		/// Called for every chunk that changes, so positions and amounts from many chunks add up in
		/// one frame.
		/// </summary>
		private void OnSedimentChunkFillChanged(SedimentChunk sedimentChunk)
		{
			// This was the first spatial change so clear out our previous spatial data.
			if (currentAccumulatedChunkFillChange <= math.EPSILON)
				ResetSpatialState();

			// Calculate the raw summation of all the radii that were added/removed from this sediment chunk, which
			// will be used to evaluate our state change sound asset for the sediment chunk.
			var totalCollectedChunkFillChange = 0f;
			if (Brivatia.AudioListenerManager.FindListener(listenerAsset, out var listenerBase))
			{
				float3 listenerPosition = listenerBase.transform.position;
				float4x4 localToWorldMatrix = sedimentChunk.transform.localToWorldMatrix;
				for (var i = 0; i < sedimentChunk.fillChangesList.Length; i++)
				{
					var fillChange = sedimentChunk.fillChangesList[i];
					// Delegate is optionally set to determine the method of to determine what constitutes a
					// "fill change" in the sim chunk (e.g. liquid is added/removed, solid is removed)
					var fillAmount = fillChangeAccumulateDelegate?.Invoke(fillChange) ?? 0f;
					// Zero or negative amounts add no position, so only changes the delegate
					// counts as positive are heard.
					if (fillAmount <= 0f)
						continue;

					var nodeStaticState = sedimentChunk.nodeStaticStateContainer[fillChange.nodeIndex];
					var nodeWorldPosition = math.transform(localToWorldMatrix, nodeStaticState.localPosition);
					// Compares squared distances: with the default 30 a node must be closer than
					// 30 units, since 900 is the limit.
					if (math.distancesq(nodeWorldPosition, listenerPosition) >=
					    fillChangeActivationDistance * fillChangeActivationDistance) 
						continue;
					
					totalCollectedChunkFillChange += fillAmount;

					// This was the first spatial change so we need to reset the positions aabb to provide the default
					// such that future encapsulations will be correct.
					if (positionsList.Length == 0) 
						positionsWorldAabb.SetMinMax(nodeWorldPosition, nodeWorldPosition);
					else
						positionsWorldAabb.Encapsulate(nodeWorldPosition);
					
					// Flag the bounds as changed so that we can trigger a re-check of any nearby environments.
					positionsWorldAabbChanged = true;
						
					// Add our node position to the aggregate position list such that we can play this out as
					// a multi-position spatialized sound when we play things out.
					positionsList.Add(in nodeWorldPosition);
				}
			}

			// Only the amounts of nodes that passed the filters count, each scaled by the chunk's
			// node volume; with no listener found nothing is added.
			currentAccumulatedChunkFillChange += totalCollectedChunkFillChange * sedimentChunk.nodeVolume;
		}

		// Update is called once per frame
		public void Update()
		{
			// Skipped when the frame has no elapsed time, which would make the division below
			// infinite.
			if (Time.deltaTime > 0)
			{
				// Example: 0.2 accumulated over a 0.02 s frame gives a raw rate of 10 per second.
				float rawChunkMeltRate = currentAccumulatedChunkFillChange  / Time.deltaTime;
				smoothedChunkMeltRate = Utils.ApproachPerFrame(
					current: smoothedChunkMeltRate,
					target: rawChunkMeltRate,
					step: smoothingSpeed * Time.deltaTime
				);
			}

			// If we're no longer playing anything, we clear out the spatial bounds and aggregate spatial positions
			if (smoothedChunkMeltRate <= 0f)
				ResetSpatialState();

			// Sort our positions list by nearest to furthest away positions.
			if (Brivatia.AudioListenerManager.FindListener(listenerAsset, out var listenerBase) && 
			    positionsListWrapper.Count > 0)
			{
				// Scheduled and completed at once, so the sort is finished before the list is read
				// on this thread.
				new SortPositionsJob {
					referencePosition = listenerBase.transform.position,
					positionsToSort = positionsList
				}.Schedule().Complete();
				Brivatia.AudioObjectManager.SetMultiplePositionModePositions(
					sedimentChunkAudioObject.handleId,
					positionsListWrapper
				);
			}
			
			// Reevaluate nearby environments to only user the positions list to only use this positions list
			// if we've actually changed
			if (positionsWorldAabbChanged && positionsList.Length > 0)
			{
				// Remove all previous registered environments without spatial asset
				for (var i = 0; i < sedimentChunkAudioObject.environmentsWithoutSpatialTest.Count; i++) 
					sedimentChunkAudioObject.RemoveEnvironment(
						sedimentChunkAudioObject.environmentsWithoutSpatialTest[i]
					);
				
				var environments = AudioEnvironmentManager.instance.audioEnvironments;
				// Every environment whose bounds overlap the positions' box is added, whatever the
				// listener position.
				for (var i = 0; i < environments.Count; i++)
				{
					var environment = environments[i];
					if (environment.bounds.Intersects(positionsWorldAabb))
						sedimentChunkAudioObject.TryAddEnvironmentWithoutSpatialTest(environment);
				}

				sedimentChunkAudioObject.RequestAuxSendUpdate();
			}

			// Cleared every frame so the environment search only reruns after the positions change
			// again.
			positionsWorldAabbChanged = false;

			// Update our rtpc values and automatically let getting updated.
			SetRTPC.SetValueWithParameters(smoothedChunkMeltRate, stateChngeAmountRtpc, false, 
				sedimentChunkAudioObject);
			
			// Play/stop the sediment chunk melt loop if we're currently doing so.
			thresholdPlayback.Update(smoothedChunkMeltRate);
			
			// Set the accumulated chunk fill change (which will be used for playback) to the current
			// accumulated chunk fill rate. 
			accumulatedChunkFillChange = currentAccumulatedChunkFillChange;
			
			// Zero out the last accumulated chunk fill change such that we can accumulate once more
			currentAccumulatedChunkFillChange = 0;
		}

		/// <summary>
		/// Shows the positions' bounds at a quarter of the given alpha and each stored position as
		/// a small sphere.
		/// </summary>
		public void DrawGizmos(Color boundsColor)
		{
			boundsColor.a *= 0.25f;
			Gizmos.color = boundsColor;
			Gizmos.DrawCube(positionsWorldAabb.center, positionsWorldAabb.size);
			
			Gizmos.color = Utils.MakeColor(ColourLibrary.Magenta.Ruby, .5f);
			if (positionsList.IsCreated)
				foreach (var pos in positionsList)
					Gizmos.DrawSphere(pos, 0.1f);
		}
	}
}
