/*
 * Drives sediment audio: a looping sound for each puddle, active while the listener is near it,
 * plus two shared players for melting and regrowing chunks. Awake caches sound assets, subscribes
 * to puddle add and remove events and registers puddles that already exist. It then builds the
 * chunk players, each with a delegate that turns a fill change into an amount. LateUpdate updates
 * the puddles and then the chunk players every frame. OnDestroy deinitialises every player and
 * puddle instance before unsubscribing.
 */
namespace brivatia
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using Brivatia;

    public class SedimentAudioManager : MonoBehaviour
    {
        #region Config

        [Header("Config")]
        [AudioListenerSelection(leaveDefaultAsNull = false)]
        public AudioListenerAsset listener;

        #endregion

        #region Puddle Audio Config
        [Header("Puddles - Liquid State")]
        public AK.Wwise.Event liquidStateLoopEvent;
        public AK.Wwise.RTPC puddleSizeRtpc;

        [Header("Puddles")]
        [Min(0f), Tooltip("How close to a puddle's bounds does the listener need to be to activate the sound? This needs to be at least as much as the max distance on puddles to hear the full distancing rolloff")]
        public float puddleAudioActivationDistance = 15f;

        [Header("Puddles - Frozen State")]
        public AK.Wwise.Event solidifyLiquidOneShotEvent;
        public float solidifyOneShotCooldownTime = 2f;

        #endregion

        #region Chunks Audio Config

        [Header("Chunks - Melting")]
        public AK.Wwise.Event solidChunkMeltEvent;
        public AK.Wwise.RTPC solidChunkMeltAmountRtpc;
        [Header("Chunks")]
        [Min(0f), Tooltip("How close to the listener does some sediment melting or regrowing have to be to affect the audio player? This is helpful to not bug out the smoothing of the melt rate")]
        public float chunkAudioActivationDistance = 30f;
        [Tooltip("The melt amount RTPC is smoothed to prevent hard stops - this value sets the smooth speed when the value is dropping.")]
        public float solidChunkMeltSmoothingSpeed = 10f;

        [Header("Chunks - Regrowing")]
        public AK.Wwise.Event solidChunkRegrowEvent;
        public AK.Wwise.RTPC solidChunkRegrowAmountRtpc;
        [Tooltip("The regrow amount RTPC is smoothed to prevent hard stops - this value sets the smooth speed when the value is dropping.")]
        public float solidChunkRegrowSmoothingSpeed = 10f;

        #endregion

        #region Private Data
        private SoundAsset liquidLoopSoundAsset;
        private SoundAsset solidifyLiquidOneShotSoundAsset;
        private SedimentChunkAudioPlayer chunkMeltAudioPlayer;
        private SedimentChunkAudioPlayer chunkRegrowAudioPlayer;
        /// <summary>
        /// Holds one audio instance per puddle, keyed by the puddle's instance ID so that add and
        /// remove events can find the matching instance.
        /// </summary>
        private Dictionary<int, SedimentPuddleAudioInstance> sedimentPuddleAudioInstances = new Dictionary<int, SedimentPuddleAudioInstance>();
        #endregion

        #region Unity Methods

        private void Awake()
        {
            // Cache the sound assets ahead of time to avoid constant asset proxy creation and destruction
            liquidLoopSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(liquidStateLoopEvent);
            solidifyLiquidOneShotSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(solidifyLiquidOneShotEvent);

            // Hook up creation and removal of puddles so we can create and manage the puddle audio sources
            EnvironmentalSedimentSystem.puddleAdded += OnPuddleAdded;
            EnvironmentalSedimentSystem.puddleRemoved += OnPuddleRemoved;

            // Cover any puddles that were added before we initialised
            foreach (SedimentPuddle puddle in EnvironmentalSedimentSystem.ReadPuddles())
            {
                // Existing puddles go through the same handler as announced ones, so they receive
                // identical setup.
                OnPuddleAdded(puddle);
            }

            // Create an audio player for melting chunks
            chunkMeltAudioPlayer = new SedimentChunkAudioPlayer(
                gameObject,
                listener,
                solidChunkMeltEvent,
                solidChunkMeltAmountRtpc
                )
            {
                smoothingSpeed = solidChunkMeltSmoothingSpeed,
                fillChangeActivationDistance = chunkAudioActivationDistance,
                fillChangeAccumulateDelegate = fillChangeInfo =>
                {
                    // We only get melt data, so any changes in fill are negative, so we can effectively dump out all of the 
                    // aggregate fill change into the RTPC
                    return Mathf.Max(-fillChangeInfo.fillChange, 0f);
                }
            };

            // Mirrors the melt player above, whose delegate turns a fill change of -0.3 into 0.3
            // and clamps positive changes to 0. Here a change of 0.2 gives 0.2 and negative
            // changes give 0. Both players copy the smoothing and activation settings once, so
            // inspector edits after Awake do not reach them.
            chunkRegrowAudioPlayer = new SedimentChunkAudioPlayer(
                gameObject,
                listener,
                solidChunkRegrowEvent,
                solidChunkRegrowAmountRtpc
                )
            {
                smoothingSpeed = solidChunkRegrowSmoothingSpeed,
                fillChangeActivationDistance = chunkAudioActivationDistance,
                fillChangeAccumulateDelegate = fillChangeInfo =>
                {
                    // We only get regrow data, so any changes in fill are positive, so we can effectively dump out all of the
                    // aggregate fill change into the RTPC
                    return Mathf.Max(fillChangeInfo.fillChange, 0f);
                }
            };
        }

        private void OnDestroy()
        {
            chunkMeltAudioPlayer?.Deinit();
            chunkRegrowAudioPlayer?.Deinit();

            foreach(var kvp in sedimentPuddleAudioInstances)
            {
                kvp.Value?.Deinit();
            }
            sedimentPuddleAudioInstances.Clear();

            EnvironmentalSedimentSystem.puddleRemoved -= OnPuddleRemoved;
            EnvironmentalSedimentSystem.puddleAdded -= OnPuddleAdded;
        }

        #endregion

        #region Puddle Audio Management
        private void OnPuddleAdded(SedimentPuddle sedimentPuddle)
        {
            var instanceID = sedimentPuddle.GetInstanceID();
            // A puddle already tracked is left as it is, so a repeated add notification does not
            // create a second loop.
            if (!sedimentPuddleAudioInstances.ContainsKey(instanceID))
            {
                // Create a new sediment puddle instance and init it to start the physical storage move data process
                var sedimentPuddleInstance = new SedimentPuddleAudioInstance(
                    liquidLoopSoundAsset, 
                    solidifyLiquidOneShotSoundAsset, 
                    solidifyOneShotCooldownTime, 
                    puddleSizeRtpc);

                // Init binds the instance to its puddle before it is stored; playback starts only
                // later, when the per-frame update finds the listener near.
                sedimentPuddleInstance.Init(sedimentPuddle);
                sedimentPuddleAudioInstances.Add(instanceID, sedimentPuddleInstance);
            }
        }

        private void OnPuddleRemoved(SedimentPuddle sedimentPuddle)
        {
            var instanceID = sedimentPuddle.GetInstanceID();
            // Removing a puddle that is not tracked does nothing.
            if (sedimentPuddleAudioInstances.TryGetValue(instanceID, out var sedimentAudioInstance))
            {
                sedimentAudioInstance.Deinit();
                sedimentPuddleAudioInstances.Remove(instanceID);
            }
        }

        /// <summary>
        /// If no listener is found this frame, puddle instances are neither started, stopped nor
        /// updated, so any loop already playing keeps running.
        /// </summary>
        private void UpdateSedimentPuddleAudio()
        {
            // Check if there is a valid listener
            if(Brivatia.AudioListenerManager.FindListener(listener, out AudioListenerBase listenerBase))
            {
                // For all puddles, check if we are close enough to the puddle to hear it
                foreach (var instance in sedimentPuddleAudioInstances)
                {
                    var sedimentPuddleInstance = instance.Value;

                    var puddleAABB = sedimentPuddleInstance.sedimentPuddle.worldBounds;
                    // Bounds.Expand grows the size by the amount, which is half of it on each
                    // side. Example: bounds spanning x 0 to 4 with a distance of 15 become -7.5 to
                    // 11.5.
                    puddleAABB.Expand(puddleAudioActivationDistance);
                    bool shouldPlay = puddleAABB.Contains(listenerBase.transform.position);
                    // isPlaying is read before Play or Stop, so the Update below follows the state
                    // from before this frame's change. A just-started instance is first updated on
                    // the next frame, and a just-stopped one still gets one more Update.
                    bool isPlaying = sedimentPuddleInstance.isPlaying;

                    if (shouldPlay && !isPlaying)
                    {
                        sedimentPuddleInstance.Play();
                    }
                    else if(!shouldPlay && isPlaying)
                    {
                        sedimentPuddleInstance.Stop();
                    }
                    
                    if (isPlaying)
                    {
                        sedimentPuddleInstance.Update();
                    }
                }
            }
        }
        #endregion

        #region Chunk Audio Management

        private void UpdateSedimentChunkAudio()
        {
            // Both players were given the listener and activation distance in Awake, so no
            // listener check is made here.
            chunkMeltAudioPlayer?.Update();
            chunkRegrowAudioPlayer?.Update();
        }

        #endregion

        private void LateUpdate()
        {
            UpdateSedimentPuddleAudio();
            UpdateSedimentChunkAudio();
        }

        private void OnDrawGizmos()
        {
            // Distinct gizmo colours keep the melt player's drawing apart from the regrow
            // player's.
            chunkMeltAudioPlayer?.DrawGizmos(ColourLibrary.Yellow.Dijon);
            chunkRegrowAudioPlayer?.DrawGizmos(ColourLibrary.Blue.Azure);
        }
    }
}
