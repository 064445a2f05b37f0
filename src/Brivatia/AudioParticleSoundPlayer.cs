using AK.Wwise;
using Brivatia;
using System.Collections.Generic;
using UnityEngine;
using static Brivatia.ParticleSystemEvents;

namespace brivatia
{
    /// <summary>
    /// This script plays sounds based on the life cycle and collision events of a particle system.
    /// </summary>
    public class AudioParticleSoundPlayer : MonoBehaviour
    {
        // HEADER('Config')
        [Header("Config")]
        [ComponentGuidType(typeof(ParticleSystemEvents))]
        /// <summary>
        /// GUID reference to the ParticleSystemEvents component that dispatches events for us to use.
        /// If you are working in a prefab, be sure to also use the particleSystemEventsInPrefab property - see below
        /// </summary>
        public ComponentGuidReference particleSystemEvents = null;
        /// <summary>
        /// This is a workaround for using AudioParticleSoundPlayer in prefabs, as CSRs won't work in prefabs.
        /// If you are working in a prefab, use this reference rather than the above one.
        /// </summary>
        [Tooltip("This is a workaround for using AudioParticleSoundPlayer in prefabs, as CSRs won't work in prefabs. If you are working in a prefab, use this reference rather than the above one.")]
        public ParticleSystemEvents particleSystemEventsInPrefab;
        // The ParticleSystemEvents component that will be providing the events we need
        public ParticleSystemEvents eventsDispatcher
        {
            get
            {
                // The prefab reference wins whenever it is set; otherwise the GUID reference is
                // resolved on every access, so callers should not assume a cached result.
                if (!particleSystemEventsInPrefab)
                {
                    return particleSystemEvents.GetComponent<ParticleSystemEvents>();
                }

                return particleSystemEventsInPrefab;
            }
        }

        // HEADER('Listener Selection')
        [Header("Listener Selection")]
        [AudioListenerSelection]
        /// <summary>
        /// Which listener to use for processing sounds
        /// </summary>
        public AudioListenerAsset listener;

        // POSITION_MODE_DROPDOWN
        /// <summary>
        /// What position mode should the audio object use? (Defaults to Custom(Position) so the sound position is wherever the particle is)
        /// If you use Custom (Bounds), be sure to enable ignoreCollisionSpeedThreshold and use a low value as WWISE doesn't do bounds based positions for custom(bounds), just set it once, and it never updates.
        /// </summary>
        [Space]
        public Brivatia.AudioObjectManager.PositionMode positionMode = Brivatia.AudioObjectManager.PositionMode.ObjectPositionCustom;

        /// <summary>
        /// What is the maximum amount of sounds that can play at once?
        /// </summary>
        [Min(1)]
        public int maxSounds = 16;

        // HEADER('Particle Life Cycle Events')
        [Header("Particle Life Cycle Events")]
        /// <summary>
        /// Sound to play while the particle is alive
        /// </summary>
        public AK.Wwise.Event particleBornEvent;

        /// <summary>
        /// Sound to play when the particle has died
        /// </summary>
        public AK.Wwise.Event particleDiedEvent;

        // HEADER('Particle Collision Events')
        [Header("Particle Collision Events")]
        /// <summary>
        /// Sound to play when the particle collides with something
        /// </summary>
        public AK.Wwise.Event particleCollisionEvent;

        /// <summary>
        /// Get a readonly int for the amount of particles currently playing a looping sound
        /// </summary>
        public int playingSoundCount
        {
            get
            {
                // Update and the particle handlers can run before Start has built the map, so an
                // unbuilt map reads as zero sounds.
                if (playingParticleSoundInstanceMap == null)
                {
                    return 0;
                }

                return playingParticleSoundInstanceMap.Count;
            }
        }

        /// <summary>
        /// What is the maximum amount of collision sounds that can play at once?
        /// </summary>
        public int maxCollisionSounds = 8;

        /// <summary>
        /// Collisions with an impact speed below this amount will be ignored to prevent spamming
        /// </summary>
        [Tooltip("Collisions with an impact speed below this amount will be ignored to prevent spamming")]
        [Min(0)]
        public float ignoreCollisionSpeedThreshold = 0.01f;

        /// <summary>
        /// Should the particles query surface materials for the collider they hit? Disabled by default as it can be performance intensive, so only use it where needed
        /// </summary>
        [Tooltip("Should the particles query surface materials for the collider they hit? Disabled by default as it can be performance intensive, so only use it where needed")]
        public bool useSurfaceMaterials = false;

        /// <summary>
        /// Surface to use if there is no surface material on the collider hit.
        /// </summary>
        [Tooltip("Surface to use if there is no surface material on the collider hit.")]
        public AK.Wwise.Switch defaultSurfaceSwitch;

        // HEADER('One Shot Events')
        [Header("One Shot Events")]
        /// <summary>
        /// Sound to play when particles are born - INTENDED FOR ONE SHOT SOUNDS ONLY
        /// </summary>
        public AK.Wwise.Event particlesBornOneShotEvent;

        /// <summary>
        /// The minimum amount of time to wait before playing the Particles Born One Shot Event again. Prevents spammy spawning during bursts
        /// </summary>
        [Tooltip("The minimum amount of time to wait before playing the Particles Born One Shot Event again. Prevents spammy spawning during bursts")]
        public float particlesBornOneShotCooldownTime = 2f;


        // Audio Object used to play sounds
        private AudioObject audioObject = null;

        /// <summary>
        /// Keep a reference to particle lifetime sound asset because it'll be reused a lot when the particles are born / die
        /// </summary>
        private SoundAsset particleLifetimeSoundAsset;

        /// <summary>
        /// Collision and burst assets are forced to one-shot playback in Start, so they are fired
        /// and forgotten rather than tracked in the pool.
        /// </summary>
        private SoundAsset particleCollisionSoundAsset;

        private SoundAsset particlesBornOneShotSoundAsset;

        /// <summary>
        /// Here we store the Multi Sound instances so we can reuse them 
        /// </summary>
        private List<ParticleSoundInstanceInfo> particleSoundInstances;

        /// <summary>
        /// Maps a particle's unique id to its pooled slot; its count is what caps looping sounds at
        /// maxSounds.
        /// </summary>
        private Dictionary<uint, ParticleSoundInstanceInfo> playingParticleSoundInstanceMap;

        /// <summary>
        /// Squared once so the per-collision check can compare against sqrMagnitude without a
        /// square root, e.g. a threshold of 0.01 becomes 0.0001.
        /// </summary>
        private float ignoreCollisionSpeedThresholdSq;

        private float particlesBornOneShotCooldownTimer;

        /// <summary>
        /// One pooled slot for a looping per-particle sound; a particle id of zero marks the slot
        /// as free.
        /// </summary>
        private class ParticleSoundInstanceInfo
        {
            public ISoundInstance soundInstance;
            public uint particleId;
                
            public bool isInUse
            {
                get
                {
                    // Particle id zero is reserved for "free", so a particle that really had id
                    // zero would never count as in use.
                    return (particleId != 0);
                }
            }

            public bool isSoundPlaying
            {
                get
                {
                    return (soundInstance != null && !soundInstance.isFinished);
                }
            }

            /// <summary>
            /// Make it ready for re-use by passing it back to the pool of sound instances
            /// </summary>
            public void Reset()
            {
                soundInstance = null;
                particleId = 0;
            }
        }

        /// <summary>
        /// Recomputes cached values when edited in the inspector so changes to the threshold or
        /// cooldown take effect without a restart.
        /// </summary>
        private void OnValidate()
        {
            CacheValues();
        }

        private void CacheValues()
        {
            // Square values we want to check distances against per frame to avoid excess square roots, as square roots are slow
            ignoreCollisionSpeedThresholdSq = ignoreCollisionSpeedThreshold * ignoreCollisionSpeedThreshold;

            // Starting the timer at the full cooldown lets the first burst play its one-shot
            // immediately instead of waiting one cooldown.
            particlesBornOneShotCooldownTimer = particlesBornOneShotCooldownTime;
        }

        /// <summary>
        /// Start is called before the first frame update
        /// </summary>
        void Start()
        {
            CacheValues();

            // Start assumes registration returns an audio object; the handlers later check for
            // null because OnDestroy clears it.
            audioObject = AudioObjectManager.Register(gameObject);
            Brivatia.AudioListenerManager.OverrideListenerForObject(listener, audioObject.handleId);

            // Create the sound assets using the Wwise events
            particleLifetimeSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(particleBornEvent, particleDiedEvent);
            particleCollisionSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(particleCollisionEvent);
            particlesBornOneShotSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(particlesBornOneShotEvent);

            // Set playback type to one shots only
            if (particleCollisionSoundAsset != null)
            {
                ((SoundEventAsset)particleCollisionSoundAsset)._playbackType = SoundAsset.PlaybackType.OneShotOnly;
            }

            if (particlesBornOneShotSoundAsset != null)
            {
                ((SoundEventAsset)particlesBornOneShotSoundAsset)._playbackType = SoundAsset.PlaybackType.OneShotOnly;
            }

            // Create the sound instances
            particleSoundInstances = new List<ParticleSoundInstanceInfo>(maxSounds);
            // The pool is sized once here; changing maxSounds afterwards does not resize it, while
            // the cap check reads the live value.
            for (int i = 0; i < maxSounds; i++)
            {
                particleSoundInstances.Add(new ParticleSoundInstanceInfo());
            }

            playingParticleSoundInstanceMap = new Dictionary<uint, ParticleSoundInstanceInfo>(maxSounds);

            // Add event handlers, and setup GUID system in case a GUID has to be added later to the referenced object
            if (!AddEventHandlers())
            {
                // If no dispatcher exists yet, handlers are attached later when a GUID is added to
                // the referenced object.
                particleSystemEvents.OnGuidAdded += new System.Action<GameObject>(ParticleSystemEvents_OnGuidAdded);
            }
        }

        // Add event handlers
        private bool AddEventHandlers()
        {
            // Start listening to events concerning the particle system
            if (eventsDispatcher)
            {
                eventsDispatcher.particleBorn += new System.Action<ParticleEventInfo>(OnParticleBorn);
                eventsDispatcher.particleDied += new System.Action<ParticleEventInfo>(OnParticleDied);
                eventsDispatcher.particleCollision += new System.Action<ParticleCollisionEvent>(OnParticleCollisionEvent);
                eventsDispatcher.particleEnteredTrigger += new System.Action<ParticleEventInfo>(OnParticleEnteredTrigger);
                eventsDispatcher.particleExitedTrigger += new System.Action<ParticleEventInfo>(OnParticleExitedTrigger);

                return true;
            }

            return false;
        }

        // Remove Event Handlers
        private void RemoveEventHandlers()
        {
            // Remove if we need to
            if (eventsDispatcher)
            {
                // Removing a freshly built delegate works because delegate equality compares
                // target and method, not the delegate instance.
                eventsDispatcher.particleBorn -= new System.Action<ParticleEventInfo>(OnParticleBorn);
                eventsDispatcher.particleDied -= new System.Action<ParticleEventInfo>(OnParticleDied);
                eventsDispatcher.particleCollision -= new System.Action<ParticleCollisionEvent>(OnParticleCollisionEvent);
                eventsDispatcher.particleEnteredTrigger -= new System.Action<ParticleEventInfo>(OnParticleEnteredTrigger);
                eventsDispatcher.particleExitedTrigger -= new System.Action<ParticleEventInfo>(OnParticleExitedTrigger);
            }
        }

        private void ParticleSystemEvents_OnGuidAdded(GameObject obj)
        {
            AddEventHandlers();
        }

        private void OnDestroy()
        {
            // Unregister before dropping the reference so handlers that still fire see a null
            // audio object and return early.
            AudioObjectManager.Unregister(gameObject);
            audioObject = null;

            RemoveEventHandlers();
        }

        private ParticleSoundInstanceInfo GetFirstAvailableParticleSoundInstance()
        {
            // Linear scan over the fixed pool; returns null when every slot is taken.
            for (int i = 0; i < particleSoundInstances.Count; ++i)
            {
                if (!particleSoundInstances[i].isInUse)
                {
                    return particleSoundInstances[i];
                }
            }

            return null;
        }

        private void OnParticleBorn(ParticleEventInfo eventInfo)
        {
            if (audioObject == null)
            {
                return;
            }

            // New looping sounds are only started while under the cap, but the burst one-shot
            // below still plays regardless of the cap.
            if (playingParticleSoundInstanceMap.Count < maxSounds)
            {
                ParticleSoundInstanceInfo particleSoundInstanceInfo;

                // A repeated born event for the same id restarts its sound in the existing slot
                // rather than taking a second slot.
                if (playingParticleSoundInstanceMap.TryGetValue(eventInfo.particleUniqueId, out particleSoundInstanceInfo))
                {
                    // Restart the sound
                    if (particleSoundInstanceInfo.isSoundPlaying)
                    {
                        particleSoundInstanceInfo.soundInstance.Stop();
                    }

                    particleSoundInstanceInfo.soundInstance = SoundManager.PlaySound(particleLifetimeSoundAsset, audioObject.handleId);
                }
                else
                {
                    // The map count is below maxSounds here, and Update frees slots and map
                    // entries together, so a free slot is expected while the pool matches
                    // maxSounds.
                    particleSoundInstanceInfo = GetFirstAvailableParticleSoundInstance();

                    // Play new sound
                    particleSoundInstanceInfo.particleId = eventInfo.particleUniqueId;
                    particleSoundInstanceInfo.soundInstance = SoundManager.PlaySound(particleLifetimeSoundAsset, audioObject.handleId);
                    // Add throws on a duplicate key, which the TryGetValue branch above prevents.
                    playingParticleSoundInstanceMap.Add(particleSoundInstanceInfo.particleId, particleSoundInstanceInfo);
                }
            }

            // Bursts spawn many particles in one frame; the timer lets only the first one trigger
            // the one-shot until the cooldown has elapsed again.
            if (particlesBornOneShotCooldownTimer >= particlesBornOneShotCooldownTime)
            {
                SoundManager.PlaySound(particlesBornOneShotSoundAsset, audioObject.handleId);
                particlesBornOneShotCooldownTimer = 0;
            }
        }

        private void OnParticleDied(ParticleEventInfo eventInfo)
        {
            ParticleSoundInstanceInfo particleSoundInstanceInfo;

            // Particles that never got a slot because the cap was reached have no entry and are
            // ignored here.
            if (playingParticleSoundInstanceMap.TryGetValue(eventInfo.particleUniqueId, out particleSoundInstanceInfo))
            {
                if (particleSoundInstanceInfo.isSoundPlaying)
                {
                    particleSoundInstanceInfo.soundInstance.Stop();
                }

                // The slot is reset and unmapped together so the pool and the map stay in step.
                particleSoundInstanceInfo.Reset();
                playingParticleSoundInstanceMap.Remove(eventInfo.particleUniqueId);
            }
        }

        private void OnParticleCollisionEvent(ParticleCollisionEvent eventInfo)
        {
            if (audioObject == null || particleCollisionSoundAsset == null)
            {
                return;
            }

            // The surface switch is set on the shared audio object before the sound plays, so each
            // collision overwrites the previous surface.
            if (useSurfaceMaterials)
            {
                // Early out if we didn't hit a collider
                Collider collisionCollider = eventInfo.colliderComponent as Collider;

                if (collisionCollider != null)
                {
                    SurfaceMaterialAsset surfaceMaterialAsset;

                    // Any failure to find a usable surface material, or a hit without a Collider,
                    // falls back to the default switch when it is valid.
                    if (SurfaceMaterialManager.QuerySurfaceMaterial(collisionCollider, out surfaceMaterialAsset))
                    {
                        if (surfaceMaterialAsset.AudioSurfaceMaterial.IsValid())
                        {
                            surfaceMaterialAsset.AudioSurfaceMaterial.SetValue(audioObject.gameObject);
                        }
                        else
                        {
                            if (defaultSurfaceSwitch.IsValid())
                            {
                                defaultSurfaceSwitch.SetValue(audioObject.gameObject);
                            }
                        }
                    }
                    else
                    {
                        if (defaultSurfaceSwitch.IsValid())
                        {
                            defaultSurfaceSwitch.SetValue(audioObject.gameObject);
                        }
                    }
                }
                else
                {
                    if (defaultSurfaceSwitch.IsValid())
                    {
                        defaultSurfaceSwitch.SetValue(audioObject.gameObject);
                    }
                }
            }

            // Collisions at or below the threshold speed play nothing, but the surface switch
            // above has already been set.
            if (eventInfo.velocity.sqrMagnitude > ignoreCollisionSpeedThresholdSq)
            {
                SoundManager.PlaySound(particleCollisionSoundAsset, audioObject.handleId);
            }
        }

        // Unused nfo here
        private void OnParticleEnteredTrigger(ParticleEventInfo eventInfo)
        {

        }

        // Unused info here
        private void OnParticleExitedTrigger(ParticleEventInfo eventInfo)
        {

        }

        void Update()
        {
            if (particleSoundInstances == null) 
            {
                return;
            }

            // Go through existing sounds and mark any that have stopped as free for future use
            for (int i = 0; i < particleSoundInstances.Count; ++i)
            {
                ParticleSoundInstanceInfo soundInstance = particleSoundInstances[i];

                // If the sound instance is in use but has finished
                if (soundInstance.isInUse && !soundInstance.isSoundPlaying)
                {
                    // Remove from active list
                    playingParticleSoundInstanceMap.Remove(soundInstance.particleId);
                    soundInstance.Reset();
                }
            }

            // Accumulates every frame, so the cooldown is measured in scaled game time and keeps
            // growing while no particles spawn.
            particlesBornOneShotCooldownTimer += Time.deltaTime;
        }
    }
}
