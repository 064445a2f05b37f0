/*
 * Drives the game's Wwise audio from one MonoBehaviour. Awake caches four sibling audio managers
 * and prepares the start music. Start registers a global audio object, plays that music on it, and
 * hooks the screen fade manager's fade-out and fade-in events. OnUpdate, called from outside with
 * the elapsed time, ticks the sibling managers, applies volume changes queued by the setters,
 * posts pause and resume events when pause changes, and keeps the fade RTPC in step while a fade
 * runs. Start needs AppManagerSomerville.singleton and its screenFadeManager to exist.
 */
using System;
using AK.Wwise;
using Brivatia;
using UnityEngine;

namespace brivatia
{
  public class AudioManager : MonoBehaviour
  {
    [Header("Settings Syncs")]
    [SerializeField] RTPC MasterVolume;
    [SerializeField] RTPC soundEffectsVolume;
    [SerializeField] RTPC musicVolume;

    [Header("Pad Rumble")]
    public State padRumbleEnabledState;
    public State padRumbleDisabledState;

    [Header("Pause and Resume Game Events")]
    [SerializeField] AK.Wwise.Event PauseGameEvent;
    [SerializeField] AK.Wwise.Event ResumeGameEvent;

    [Header("Fade States and Events")]
    public State fadeOutState;
    public State fadeInState;
    public AK.Wwise.Event fadeOutStartEvent;
    public AK.Wwise.Event fadeInStartedEvent;
    public RTPC fadeAmountParameter;

    [Header("Global Mix States")]
    public State frontEndMixState;

    [Header("Music")]
    [SerializeField] AK.Wwise.Event StartMusicEvent;
    [Tooltip("This state is set for music when the game returns to the front end menu")] public State frontEndMusicState;

    public enum Output
    {
      Speakers,
      Headphones
    }

    private Output _userSelectedOutput = Output.Speakers;

    /// <summary>
    /// Registered in Start. It is the target for the start music and fade events, and it is
    /// unregistered in OnDestroy.
    /// </summary>
    protected AudioObject globalAudioObject { get; private set; }

    // Audio Parameters
    private bool volumeUpdated = false;
    /// <summary>
    /// User volumes default to full. The setters store them and raise volumeUpdated, and OnUpdate
    /// applies them.
    /// </summary>
    private float _userMusicVolume = 1.0f;
    private float _userSoundVolume = 1.0f;
    private float _userMasterVolume = 1.0f;
    private bool _isPadRumbleEnabled = true;

    /// <summary>
    /// Starts at -1 so the first OnUpdate sees a difference from the default 1.0 and applies the
    /// master volume.
    /// </summary>
    private float lastMasterVolumeUsed = -1.0f;

    /// <summary>
    /// Last pause state sent to audio. OnUpdate compares against it so that pause and resume events
    /// fire only on a change.
    /// </summary>
    bool gameAudioHasBeenPaused = false;

    private AudioObjectManager _audioObjectManager;
    private AudioEnvironmentManager _audioEnvironmentManager;
    private AudioRoomManager _audioRoomManager;
    private AudioGameSyncManager _audioGameSyncManager;

    // Single AudioManager instance
    private static AudioManager _instance = null;

    /// <summary>
    /// The four managers are fetched from this same GameObject and are used without null checks in
    /// Start and OnUpdate. The music asset is built here so it exists before Start plays it.
    /// </summary>
    private void Awake()
    {
      _audioObjectManager = GetComponent<AudioObjectManager>();
      _audioEnvironmentManager = GetComponent<AudioEnvironmentManager>();
      _audioRoomManager = GetComponent<AudioRoomManager>();
      _audioGameSyncManager = GetComponent<AudioGameSyncManager>();

      dynamicStartMusicSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(StartMusicEvent);

      padRumbleDisabledState.SetValue();
    }

    /// <summary>
    /// The global audio object must be registered before PlaySound uses its handle and before the
    /// fade handlers post on it. OnStart runs last, so subclasses see all of this set up.
    /// </summary>
    private void Start()
    {
      _instance = this;

      _audioRoomManager.OnStart();
      globalAudioObject = AudioObjectManager.Register(gameObject);

      SoundManager.PlaySound(dynamicStartMusicSoundAsset, globalAudioObject.handleId);

      AppManagerSomerville.singleton.screenFadeManager.fadeOutStarted += OnScreenFadeOutStarted;
      AppManagerSomerville.singleton.screenFadeManager.fadeInStarted += OnScreenFadeInStarted;

      OnStart();
    }
    protected virtual void OnStart()
    {
    }

    /// <summary>
    /// Sets the fade-out state and posts its event, pushes the current fade value at once, and
    /// flags OnUpdate to keep pushing it while the fade is in progress.
    /// </summary>
    private void OnScreenFadeOutStarted()
    {
      fadeOutState.SetValue();
      AudioEventInterface.PostEvent(fadeOutStartEvent, globalAudioObject, AudioEventInterface.DebugFlags.None);
      shouldUpdateFadeParameter = true;
      fadeAmountParameter.SetGlobalValue(AppManagerSomerville.singleton.screenFadeManager.currentFadeValue);
    }

    /// <summary>
    /// Does the same as the fade-out handler, using the fade-in state and event.
    /// </summary>
    private void OnScreenFadeInStarted()
    {
      fadeInState.SetValue();
      AudioEventInterface.PostEvent(fadeInStartedEvent, globalAudioObject, AudioEventInterface.DebugFlags.None);
      shouldUpdateFadeParameter = true;
      fadeAmountParameter.SetGlobalValue(AppManagerSomerville.singleton.screenFadeManager.currentFadeValue);
    }

    private static readonly Unity.Profiling.ProfilerMarker s_UpdatePerfMarker = new Unity.Profiling.ProfilerMarker(Unity.Profiling.ProfilerCategory.Audio, "Somerville.AudioManager.OnUpdate()");
    private static readonly Unity.Profiling.ProfilerMarker s_EnvironmentManagerPerfMarker = new Unity.Profiling.ProfilerMarker(Unity.Profiling.ProfilerCategory.Audio, "AudioEnvironmentManager.OnUpdate()");
    private static readonly Unity.Profiling.ProfilerMarker s_RoomManagerPerfMarker = new Unity.Profiling.ProfilerMarker(Unity.Profiling.ProfilerCategory.Audio, "AudioRoomManager.OnUpdate()");
    private static readonly Unity.Profiling.ProfilerMarker s_ObjectManagerPerfMarker = new Unity.Profiling.ProfilerMarker(Unity.Profiling.ProfilerCategory.Audio, "AudioObjectManager.OnUpdate()");
    private static readonly Unity.Profiling.ProfilerMarker s_GameSyncManagerPerfMarker = new Unity.Profiling.ProfilerMarker(Unity.Profiling.ProfilerCategory.Audio, "AudioGameSyncManager.OnUpdate()");

    public virtual void OnUpdate(float elapsed)
    {
        // The environment manager updates only when a player exists, and the player's position is
        // passed as both the player and the listener position.
        if (AppManagerSomerville.IsGameAndMainPlayerReady)
        {
          var updateInfo = new AudioEnvironment.UpdateInfo()
          {
            playerWorldPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition,
            listenerWorldPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition
          };
            _audioEnvironmentManager.OnUpdate(updateInfo);
        }
          // The room, object and game sync managers update on every call, whether or not the game
          // is ready.
          _audioRoomManager.OnUpdate();

            _audioObjectManager.OnUpdate();

              _audioGameSyncManager.OnUpdate();

        // Master volume is reapplied on any volume change or when it differs from the last value
        // applied. Sound and music are reapplied only on volumeUpdated, which is then cleared.
        float userMasterVolume = _userMasterVolume;
        if (volumeUpdated || userMasterVolume != lastMasterVolumeUsed)
        {
          lastMasterVolumeUsed = userMasterVolume;
          DoSetMasterVolume(userMasterVolume);
        }

        if (volumeUpdated)
        {
          volumeUpdated = false;
          DoSetSoundVolume(_userSoundVolume);
          DoSetMusicVolume(_userMusicVolume);
        }

        // Detects edges, so one event is posted per pause or resume rather than one per frame.
        bool paused = AppManagerSomerville.singleton.IsGamePlayPaused;
        if (paused != gameAudioHasBeenPaused)
        {
          gameAudioHasBeenPaused = paused;
          OnPauseAudio(paused);
        }

        if (shouldUpdateFadeParameter)
        {
          ScreenFadeManager screenFadeManager = AppManagerSomerville.singleton.screenFadeManager;
          // The flag takes isFadeInProgress before the write below, so the frame on which a fade
          // finishes still writes its final value and then stops.
          shouldUpdateFadeParameter = screenFadeManager.isFadeInProgress;

          fadeAmountParameter.SetGlobalValue(screenFadeManager.currentFadeValue);
        }
    }

    public void OnLateUpdate(float elapsed)
    {

    }

    public void OnDestroy()
    {
      // Releases the object registered in Start.
      AudioObjectManager.Unregister(globalAudioObject.gameObject);
    }

    public void OnGameEnded()
    {
      // Restores the front-end mix and music states for the return to the front end.
      frontEndMixState.SetValue();
      frontEndMusicState.SetValue();
    }

    // Audio Properties

    public float userMusicVolume
    {
      get
      {
        return _userMusicVolume;
      }

      // The volume setters only record the value; OnUpdate applies it on the next call, clamped to
      // 0..1.
      set
      {
        _userMusicVolume = value;
        volumeUpdated = true;
      }
    }

    public float userSoundVolume
    {
      get
      {
        return _userSoundVolume;
      }

      set
      {
        _userSoundVolume = value;
        volumeUpdated = true;
      }
    }

    public float userMasterVolume
    {
      get
      {
        return _userMasterVolume;
      }

      set
      {
        _userMasterVolume = value;
        volumeUpdated = true;
      }
    }

    public bool isPadRumbleEnabled
    {
      get
      {
        return _isPadRumbleEnabled;
      }
      // Applies the Wwise rumble state immediately, unlike the volume setters.
      set
      {
        if (value == true)
        {
          padRumbleEnabledState.SetValue();
        }
        else
        {
          padRumbleDisabledState.SetValue();
        }
        _isPadRumbleEnabled = value;
      }
    }

    public Output userSelectedOutput
    {
      get
      {
        return _userSelectedOutput;
      }

      // Sets the Wwise panning rule only when the value changes; setting the current value again
      // does nothing. The engine's result goes to AudioVerifier.Check.
      set
      {
        if (_userSelectedOutput != value)
        {
          _userSelectedOutput = value;

          switch (_userSelectedOutput)
          {
            case Output.Headphones:
              AudioVerifier.Check = AkSoundEngine.SetPanningRule(AkPanningRule.AkPanningRule_Headphones);
              break;

            case Output.Speakers:
              AudioVerifier.Check = AkSoundEngine.SetPanningRule(AkPanningRule.AkPanningRule_Speakers);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Posts on this component's GameObject rather than on the global audio object.
    /// </summary>
    protected virtual void OnPauseAudio(bool isPaused)
    {
      if(isPaused)
      {
        PauseGameEvent.Post(gameObject);
      }
      else
      {
        ResumeGameEvent.Post(gameObject);
      }
    }

    /// <summary>
    /// Clamps to 0..1 before setting the global RTPC, so 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    protected virtual void DoSetMasterVolume(float volume)
    {
      MasterVolume.SetGlobalValue(Mathf.Clamp01(volume));
    }

    protected virtual void DoSetMusicVolume(float volume)
    {
      musicVolume.SetGlobalValue(Mathf.Clamp01(volume));
    }

    protected virtual void DoSetSoundVolume(float volume)
    {
      soundEffectsVolume.SetGlobalValue(Mathf.Clamp01(volume));
    }

    /// <summary>
    /// Built in Awake from StartMusicEvent and played on the global audio object in Start.
    /// </summary>
    private SoundAsset dynamicStartMusicSoundAsset;

    /// <summary>
    /// Set by both fade handlers and cleared by OnUpdate once the fade is no longer in progress.
    /// </summary>
    private bool shouldUpdateFadeParameter;
  }
}
