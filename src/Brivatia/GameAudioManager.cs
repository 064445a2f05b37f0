/*
 * Drives Wwise audio from game state each update: it flips underwater and above-water states as
 * the player's head enters or leaves the swimming zone, starts and stops an air-rush sound while
 * the player falls, pushes camera field of view and the player's on-screen height as global RTPCs,
 * and switches dead and alive states with died and respawned events. Each check compares against
 * the value it stored on the previous update, so states and events are only posted on a change. A
 * static instance set in OnStart lets the static menu methods play through the global audio
 * object.
 */
using UnityEngine;
using Brivatia;

namespace brivatia
{
    // allow up to two instances of the game audio manager
    // - one for active game audio events
    // - one for audio events used in the front-end menus
    public class GameAudioManager : AudioManager
    {
        private static readonly Unity.Profiling.ProfilerMarker s_UpdatePerfMarker = new Unity.Profiling.ProfilerMarker(Unity.Profiling.ProfilerCategory.Audio, "Somerville.GameAudioManager.Update()");

        /// <summary>
        /// Set in OnStart; when two managers exist this holds whichever started last, and the
        /// static menu methods play through it.
        /// </summary>
        public static GameAudioManager instance { get; private set; }

        [Header("Underwater State")] 
        [SerializeField]
        private AK.Wwise.State underWaterState;
        [SerializeField]
        private AK.Wwise.State aboveWaterState;
        
        [Header("Air Rush")] [InspectorNote("Event to play when the current player character is falling. N.B. Plays globally, only for the player controlled character.")] 
        [SerializeField] private AK.Wwise.Event airRushStartEvent;
        [SerializeField] private AK.Wwise.Event airRushStopEvent;

        [Header("Camera RTPCs")]
        [InspectorNote("The camera's field of view, or view angle, in degrees. Narrower angles make objects appear closer.")]
        public AK.Wwise.RTPC cameraFieldOfView;
        [InspectorNote("How tall the player appears to be as a function of the camera's field of view angle and the distance from the camera.")]
        public AK.Wwise.RTPC playerNormalisedHeightOnScreen;
        
        [InspectorNote("Offset the head position by this much, as the head often bobs up and down below the water.")]
        [SerializeField] private float headHeightOffset = 0.3f;

        /// <summary>
        /// Player height in world units, passed to the on-screen height calculation.
        /// </summary>
        public float characterHeight = 1.8f;

        [Header("Death State")] 
        public AK.Wwise.Event playerDiedEvent;
        public AK.Wwise.Event playerRespawnedEvent;
        public AK.Wwise.State playerIsDeadState;
        public AK.Wwise.State playerIsAliveState;

        [Header("Charged Light Shared Sounds")]
        public SoundAsset chargeLightBluePowerSound;
        public SoundAsset chargeLightRedPowerSound;
        public SoundAsset chargeLightPurplePowerSound;

        [Header("UI")] 
        public AK.Wwise.Event menuSelectionChangeEvent;
        public AK.Wwise.Event menuConfirmEvent;
        public AK.Wwise.Event menuCancelEvent;
        public AK.Wwise.Event menuSliderMoveEvent;

        /// <summary>
        /// Previous-update values for edge detection; each Update method compares its new reading
        /// with these and writes them back.
        /// </summary>
        private bool wasPlayerUnderWater;
        private float previousFallTimer;
        /// <summary>
        /// Playing ID of the air-rush start event; zero means nothing is recorded to stop.
        /// </summary>
        private uint airRushEventId;

        // these are used to flag whether game syncs should be applied ...
        private float previousCameraFieldOfView;
        private float previousNormalisedPlayerHeightOnScreen;
        /// <summary>
        /// Starts false, so the first ready update with a living player sets the alive state
        /// without posting the respawn event, since the death count is still zero.
        /// </summary>
        private bool playerWasAlive;
        private int playerDeathCount;

        SoundAsset menuSelectionChangeSoundAsset;
        SoundAsset menuConfirmSoundAsset;
        SoundAsset menuCancelSoundAsset;
        SoundAsset menuSliderMoveSoundAsset;

        protected override void OnStart()
        {
            instance = this;
    
            base.OnStart();

            // Wraps each menu event once as a sound asset so the static play methods reuse them.
            menuSelectionChangeSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(menuSelectionChangeEvent);
            menuConfirmSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(menuConfirmEvent);
            menuCancelSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(menuCancelEvent);
            menuSliderMoveSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(menuSliderMoveEvent);

            // Starts above water, matching wasPlayerUnderWater's initial false, so the first
            // change posted is into the water.
            aboveWaterState.SetValue();
            
            isPadRumbleEnabled = HelperEditorSettings.UserSettings._enablePadRumble;
        }

        private void UpdatePlayerUnderWaterState()
        {
            // Defaults to above water, so while the game or player is not ready the player counts
            // as out of the water and a change back is posted.
            bool underWater = false;
            if (AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
            {
                GameObject headBone = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ikManager.bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head);
                Vector3 p = headBone ? headBone.transform.position : Vector3.zero;
                p.y += headHeightOffset; // Take account for head bobbing below the water
                // The head bone is tested before the zone query.
                if (headBone && ShapeManager.IsInside("simple_swimming_zone", p))
                {
                    underWater = true;
                }
            }

            // Posts a state only on the update the value flips; for example false then true posts
            // underwater once, and further true updates post nothing.
            if (underWater && (wasPlayerUnderWater == false))
            {
                underWaterState.SetValue();
            }
            else if ((underWater == false) && wasPlayerUnderWater)
            {
                aboveWaterState.SetValue();
            }
            wasPlayerUnderWater = underWater;
        }
        private void UpdatePlayerFallingAirRush()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
            {
                float timer = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.timeFalling;

                // Start fires on the update the fall timer goes from zero or less to positive.
                if (timer > 0 && previousFallTimer <= 0)
                {
                    airRushEventId = AudioEventInterface.PostStartEvent(airRushStartEvent, globalAudioObject); // fire off the event
                }
                else if (airRushEventId != 0 && timer <= 0 && previousFallTimer > 0)
                {
                    // If the stop event returns a zero ID, the stored playing ID is stopped
                    // directly through the sound engine instead.
                    bool success = AudioEventInterface.PostStopEvent(airRushStopEvent, globalAudioObject) != 0;
                    if (success == false)
                    {
                        AkSoundEngine.ExecuteActionOnPlayingID(AkActionOnEventType.AkActionOnEventType_Stop, airRushEventId);
                    }
                    airRushEventId = 0;
                }

                // Only written while the player is ready, so the previous value stays frozen
                // across not-ready updates.
                previousFallTimer = timer;
            }
        }

        private void UpdateCameraVariables()
        {
            Camera mainCamera = Camera.main;
            if (mainCamera)
            {
                float newCameraFOV = mainCamera.fieldOfView;
                // Exact float comparison against the last written value; since it starts at 0, the
                // first update writes the RTPC unless the field of view is exactly 0.
                if (previousCameraFieldOfView != newCameraFOV)
                {
                    cameraFieldOfView.SetGlobalValue(mainCamera.fieldOfView);
                    previousCameraFieldOfView = newCameraFOV;
                }

                if (AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    Vector3 playerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                    float newHeightOnScreen = AudioUtility.NormalisedObjectHeightOnScreen(mainCamera, playerPosition, characterHeight);
                    if (previousNormalisedPlayerHeightOnScreen != newHeightOnScreen)
                    {
                        playerNormalisedHeightOnScreen.SetGlobalValue(newHeightOnScreen);
                        previousNormalisedPlayerHeightOnScreen = newHeightOnScreen;
                    }
                }
            }
        }

        private void UpdateDeathState()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                bool playerIsDead = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied();
                // Death is posted once on the alive-to-dead edge and counted; dead updates after
                // that post nothing.
                if (playerWasAlive && playerIsDead)
                {
                    playerIsDeadState.SetValue();
                    AudioEventInterface.PostEvent(playerDiedEvent, globalAudioObject);
                    playerDeathCount++;
                }
                else if (!playerWasAlive && !playerIsDead)
                {
                    playerIsAliveState.SetValue();
                    if (playerDeathCount > 0)
                    {
                        AudioEventInterface.PostEvent(playerRespawnedEvent, globalAudioObject);
                    }
                }

                playerWasAlive = !playerIsDead;
            }
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            UpdatePlayerUnderWaterState();
            UpdatePlayerFallingAirRush();

            UpdateCameraVariables();
            UpdateDeathState();
        }

        static void PlayMenuSound(SoundAsset soundAsset)
        {
            // Without a started instance, menu sounds are dropped without playing.
            if (instance)
            {
                SoundManager.PlaySound(soundAsset, instance.globalAudioObject.handleId);
            }
        }

        public static void PlayMenuSelectionChangeSound()
        {
            // Passes null when no instance exists; PlayMenuSound then returns before using it.
            PlayMenuSound(instance ? instance.menuSelectionChangeSoundAsset : null);
        }

        public static void PlayMenuConfirmSound()
        {
            PlayMenuSound(instance ? instance.menuConfirmSoundAsset : null);
        }

        public static void PlayMenuCancelSound()
        {
            PlayMenuSound(instance ? instance.menuCancelSoundAsset : null);
        }

        public static void PlayMenuSliderMoveSound()
        {
            PlayMenuSound(instance ? instance.menuSliderMoveSoundAsset : null);
        }

        public static void PlayMenuOptionSelectSound()
        {
            // Option select reuses the slider-move sound.
            PlayMenuSliderMoveSound();
        }
    }
}
