/*
 * Posts a start or stop sound on this object's registered audio object when a configured reason
 * occurs: start, destroy, the player entering or leaving its trigger or zone, or a collision
 * beginning or ending. Registration happens in Start and is retried every Update until the audio
 * object manager exists, and the OnStart reason fires at that moment. When Start produces a
 * runtime sound asset from the start and stop events, it is played through the sound manager.
 * Otherwise the Wwise events are posted directly, and a counter of starts limits overlapping plays
 * while a stop reason is set. Disabling pauses the sound when pause and unpause events are both
 * valid and something is playing, and stops it otherwise.
 */
using System;
using Brivatia;
using UnityEngine;

namespace brivatia
{
    public class AudioEvent : MonoBehaviour, IPlayAudioInEditMode
    {
        [Header("Config")]
        [SerializeField] private bool isEnabled = true;

        [Tooltip("If the event can post stop events (its Stop Event Reason field is set to something other than None), how many start events can be fired without a corresponding stop event? The default value of 1 will mean there are no duplicate starts allowed.")]
        [Min(1)]
        [SerializeField] private int simultaneousEvents = 1;
        
        [Header("Listener Selection")]
        [AudioListenerSelection]
        public AudioListenerAsset listener;

        [Header("Attenuation")]
        [Min(0.0f)]
        public float attenuationDistanceMultiplier = 1.0f;

        [Header("Wwise Events")]
        public AK.Wwise.Event startEvent;
        public AK.Wwise.Event stopEvent;
        [Space]
        public AK.Wwise.Event pauseEvent;
        public AK.Wwise.Event unpauseEvent;

        enum EventPostReason
        {
            OnStart,
            OnDestroy,
            OnPlayerTriggerEnter,
            OnPlayerTriggerExit,
            OnCollisionEnter,
            OnCollisionExit,
            OnPlayerZoneEnter,
            OnPlayerZoneExit,
            None,
        }

        /// <summary>
        /// With no initializer the start reason defaults to the enum's first member, OnStart. The
        /// stop reason defaults to None, which also lifts the cap on starts.
        /// </summary>
        [Header("Event Reasons")]
        [SerializeField]
        EventPostReason startEventReason;

        [SerializeField]
        EventPostReason stopEventReason = EventPostReason.None;

        [Header("Callbacks")]
        [Tooltip("Should the callback event be fired when the event has ended? Enable this if something is waiting on the AudioEvent to end.")]
        public bool callbackOnEnd;

        /// <summary>
        /// Guards EnsureRegistered against registering twice and lets OnDestroy skip objects that
        /// never registered.
        /// </summary>
        bool weAreRegistered;

        AudioObject audioObject;

        ZoneBase _zone;
        /// <summary>
        /// Holds the previous inside result, used to detect zone entry and exit as edges. It starts
        /// false, so a player already inside the zone triggers the enter reason on the first check.
        /// </summary>
        bool _wasPlayerInside;

        /// <summary>
        /// Counts starts posted through Wwise that have no matching stop yet; plays of the runtime
        /// sound asset are tracked through soundInstance instead.
        /// </summary>
        int _startCounter;
        uint _postedEventId;
        SoundAsset runtimeCreatedSoundAsset;

        /// <summary>
        /// Requests only the end-of-event callback, used when callbackOnEnd is set.
        /// </summary>
        AK.Wwise.CallbackFlags callbackFlags = new AK.Wwise.CallbackFlags { value = (uint)AkCallbackType.AK_EndOfEvent };

        public event Action eventEnded;

        /// <summary>
        /// Whether or not AudioEvents should attempt to post events on the attached object.
        /// </summary>
        public bool shouldPostEvents
        {
            // Both the serialized isEnabled and the runtime flag must be true; the setter changes
            // only the runtime flag.
            get => isEnabled && _shouldPostEvents;
            set => _shouldPostEvents = value;
        }
        bool _shouldPostEvents = true;

        /// <summary>
        /// Whether or not an object should pause its sounds instead of stopping them when it gets disabled.
        /// </summary>
        public bool shouldPauseOnDisable => pauseEvent.IsValid() && unpauseEvent.IsValid();

        void FireEventEndedEvent(ISoundInstance soundInstance)
        {
            eventEnded?.Invoke();
        }

        void AudioEventCallback(object in_cookie, AkCallbackType in_type, AkCallbackInfo in_info)
        {
            FireEventEndedEvent(null);
        }

        ISoundInstance soundInstance;

        /// <summary>
        /// Returns while the component is disabled or posting is off. When a stop reason exists,
        /// starts are capped: with simultaneousEvents at 1, a second start is ignored until a stop
        /// lowers the counter back to 0. With no stop reason there is no cap.
        /// </summary>
        public void PostStartEvent()
        {
            if (!enabled || !shouldPostEvents)
            {
                return;
            }

            if (_startCounter >= simultaneousEvents && stopEventReason != EventPostReason.None)
            {
                return;
            }

            // The runtime sound asset takes precedence over the Wwise start event, and its
            // instance is kept so a later stop can end it.
            if (runtimeCreatedSoundAsset)
            {
                soundInstance = SoundManager.PlaySound(runtimeCreatedSoundAsset, audioObject.handleId);
                if (callbackOnEnd)
                {
                    soundInstance.finished += FireEventEndedEvent;
                }
            }
            else
            {
                if (callbackOnEnd)
                {
                    _postedEventId = AudioEventInterface.PostEventWithCallback(startEvent, callbackFlags,
                        AudioEventCallback, audioObject);
                }
                else
                {
                    // Asks for the Persist debug flag only when a stop reason is set, that is,
                    // when the sound is expected to be stopped later.
                    _postedEventId = AudioEventInterface.PostEvent(startEvent, audioObject,
                        stopEventReason == EventPostReason.None
                            ? AudioEventInterface.DebugFlags.None
                            : AudioEventInterface.DebugFlags.Persist);
                }

                // Counts posts from both Wwise branches, with or without an end callback.
                ++_startCounter;
            }
        }

        /// <summary>
        /// Checks only shouldPostEvents and not the component's enabled state, so a stop can still
        /// go out while the component is disabled.
        /// </summary>
        public void PostStopEvent()
        {
            if (!shouldPostEvents)
            {
                return;
            }

            PostStopEventsUnchecked();
        }

        void PostStopEventsUnchecked()
        {
            // A live sound instance is stopped and released. Otherwise the explicit stop event is
            // posted if it is valid, or else the start event itself is stopped on the audio
            // object.
            if (soundInstance != null)
            {
                soundInstance.Stop();
                soundInstance = null;
            }
            else
            {
                if (stopEvent.IsValid())
                {
                    AudioEventInterface.PostStopEvent(stopEvent, audioObject);
                }
                else
                {
                    AudioEventInterface.StopEvent(startEvent, audioObject, _postedEventId);
                }

                // Each stop lowers the counter, but never below zero.
                if (_startCounter > 0)
                {
                    --_startCounter;
                }
            }
        }

        /// <summary>
        /// Posts only when the reason matches the configured start reason. Callers pass each reason
        /// to both filters, so if start and stop share a reason, the start is posted and then
        /// stopped straight after.
        /// </summary>
        void PostStartEvent(EventPostReason reason)
        {
            if (reason == startEventReason)
            {
                PostStartEvent();
            }
        }

        void PostStopEvent(EventPostReason reason)
        {
            if (reason == stopEventReason)
            {
                PostStopEvent();
            }
        }

        void Start()
        {
            // Resetting the flag makes a repeated Start, such as the edit-mode Enable, register
            // again.
            weAreRegistered = false;
            CreateDynamicSoundAsset();
            EnsureRegistered();
        }

        void CreateDynamicSoundAsset()
        {
            runtimeCreatedSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(startEvent, stopEvent);
        }

        /// <summary>
        /// Sets the flag before registering. The attenuation scale is overridden only when it
        /// differs from 1. The chosen listener is then bound to the new audio object's handle, and
        /// a zone component on the same object, if any, is picked up before the OnStart reason
        /// fires.
        /// </summary>
        void EnsureRegistered()
        {
            if (weAreRegistered || !AudioObjectManager.instance)
            {
                return;
            }
            weAreRegistered = true;

            audioObject = AudioObjectManager.Register(gameObject);
            if (attenuationDistanceMultiplier != 1.0f)
            {
                audioObject.OverrideAttenuationScalingFactor(attenuationDistanceMultiplier);
            }

            Brivatia.AudioListenerManager.OverrideListenerForObject(listener, audioObject.handleId);

            _zone = GetComponent<ZoneBase>();

            PostStartEvent(EventPostReason.OnStart);
            PostStopEvent(EventPostReason.OnStart);
        }

        void OnEnable()
        {
            // The first OnEnable runs before Start, when no audio object exists yet, so nothing is
            // unpaused then; later it resumes only if something was started.
            if (audioObject != null && shouldPauseOnDisable)
            {
                if (_startCounter > 0 || soundInstance != null)
                {
                    unpauseEvent.Post(audioObject.gameObject);
                }
            }
        }

        void OnDisable()
        {
            // Pausing needs both pause and unpause events and something playing; in every other
            // case the sound is stopped instead.
            if (audioObject != null)
            {
                if (shouldPauseOnDisable && (_startCounter > 0 || soundInstance != null))
                {
                    pauseEvent.Post(audioObject.gameObject);
                }
                else
                {
                    PostStopEventsUnchecked();
                }
            }
        }

        void OnDestroy()
        {
            if (!weAreRegistered)
            {
                return;
            }

            weAreRegistered = false;
            // The OnDestroy reason fires before unregistering, because posting needs the audio
            // object.
            PostStartEvent(EventPostReason.OnDestroy);
            PostStopEvent(EventPostReason.OnDestroy);

            AudioObjectManager.Unregister(gameObject);
            audioObject = null;
        }

        void OnTriggerEnter(Collider other)
        {
            // Returns until the game and main player are ready or while the player has no
            // state-driven character. The collider counts as the player when its game object is
            // the player's walkable-ground or step-slope collider object, or when it is the
            // player's character controller itself.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;
            var somervilleMasterPlayerController = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentMasterPlayerController>();
            if (somervilleMasterPlayerController == null)
                return;
            var playerController = somervilleMasterPlayerController.stateDrivenCharacter;
            if (playerController == null)
                return;

            if (playerController.walkableGroundCollider == other.gameObject ||
                playerController.stepSlopeCollider == other.gameObject ||
                playerController.OwningCharacterController == other)
            {
                PostStartEvent(EventPostReason.OnPlayerTriggerEnter);
                PostStopEvent(EventPostReason.OnPlayerTriggerEnter);
            }
        }

        void OnTriggerExit(Collider other)
        {
            // Uses the same player check as OnTriggerEnter, for the exit reasons.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;
            var somervilleMasterPlayerController = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentMasterPlayerController>();
            if (somervilleMasterPlayerController == null)
                return;
            var playerController = somervilleMasterPlayerController.stateDrivenCharacter;
            if (playerController == null)
                return;

            if (playerController.walkableGroundCollider == other.gameObject ||
                playerController.stepSlopeCollider == other.gameObject ||
                playerController.OwningCharacterController == other)
            {
                PostStartEvent(EventPostReason.OnPlayerTriggerExit);
                PostStopEvent(EventPostReason.OnPlayerTriggerExit);
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            PostStartEvent(EventPostReason.OnCollisionEnter);
            PostStopEvent(EventPostReason.OnCollisionEnter);
        }

        void OnCollisionExit(Collision collision)
        {
            PostStartEvent(EventPostReason.OnCollisionExit);
            PostStopEvent(EventPostReason.OnCollisionExit);
        }

        void UpdateZoneDetection()
        {
            if (_zone == null || !AppManagerSomerville.IsGameAndMainPlayerReady)
                return;
            // Skips the player position query unless a start or stop reason is zone based.
            if (startEventReason != EventPostReason.OnPlayerZoneEnter &&
                startEventReason != EventPostReason.OnPlayerZoneExit &&
                stopEventReason != EventPostReason.OnPlayerZoneExit &&
                stopEventReason != EventPostReason.OnPlayerZoneEnter)
            {
                return;
            }

            var isInside = _zone.IsInside(AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.WorldPosition);
            // Enter and exit fire only when the result changes between frames, not on every frame
            // the player stays inside or outside.
            if (isInside && !_wasPlayerInside)
            {
                PostStartEvent(EventPostReason.OnPlayerZoneEnter);
                PostStopEvent(EventPostReason.OnPlayerZoneEnter);
            }

            if (!isInside && _wasPlayerInside)
            {
                PostStartEvent(EventPostReason.OnPlayerZoneExit);
                PostStopEvent(EventPostReason.OnPlayerZoneExit);
            }

            _wasPlayerInside = isInside;
        }

        void Update()
        {
            // Retries registration each frame, so an audio object manager created later is still
            // picked up.
            EnsureRegistered();
            UpdateZoneDetection();
        }

        void IPlayAudioInEditMode.Enable()
        {
            Start();
        }

        /// <summary>
        /// Stops through the checked path, so nothing is stopped while posting is off, then
        /// unregisters.
        /// </summary>
        void IPlayAudioInEditMode.Disable()
        {
            if (audioObject != null)
            {
                PostStopEvent();
                AudioObjectManager.Unregister(gameObject);
                audioObject = null;
            }
        }

        public event Action<IPlayAudioInEditMode> dataChanged;

        /// <summary>
        /// The empty accessors discard every subscription, so handlers added to deleted are never
        /// called.
        /// </summary>
        event Action<IPlayAudioInEditMode> IPlayAudioInEditMode.deleted
        {
            add { }
            remove { }
        }
    }
}
