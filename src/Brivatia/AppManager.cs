/*
 * Drives the whole application lifecycle as a persistent state machine ticked from Update. The
 * stages run from waiting on the platform save, through an optional front-end scene and menu, to
 * building a MasterGameStatus for play, then fading out, tearing down, and either reloading,
 * returning to the front end or quitting. Public Request methods only set flags, and OnUpdate
 * consumes them on a later frame, so a request never changes state directly. Alongside the state
 * machine it keeps the pause and time scale in step, throttles user-settings saves, and tracks
 * fixed-step times for an interpolation factor. It also toggles an autoplay manager, watches a
 * menu-button sequence on the front end and toggles fullscreen. Several members read state through
 * AppManagerSomerville.singleton rather than through this instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
    [AddComponentMenu("brivatia/Core/AppManager")]
    public class AppManager : MonoBehaviour
    {
        [Header("Default User Setting when game installed")]
        public float defaultMusicVolume;
        public float defaultSoundVolume = 1.0f;
        public float defaultMasterVolume = 1.0f;

        [Header("Build Settings")]
        public AppBuildSettings appBuildSettings;

        [Header("This is where the build looks for debug options - if allowed")]
        public HelperEditorSettings buildHelperEditorSettings;

        [Header("Misc Settings")]
        public bool autoSkipFrontEndMenu = true;

        [Header("Max Frame Rate Settings")]
        public bool useMaxFramerateSettings = false;
        public int vSyncCount;
        public int targetFrameRate = 60;

        public float physicsFixedTimestep = 0.02f;

        [Header("Do we cap the maximum frame delta when we hit low fps?")]
        public float maxFrameTimeAllowed = 0.06f;

        [Header("Set this to use a 3d level as bg for frontend")]
        public bool loadFrontEndScene;
        public StreamableScene frontEndScene;

        /// <summary>
        /// Created with the object and exposed read-only, so callers always get this same instance.
        /// </summary>
        private LevelStagingManager levelStagingManager = new LevelStagingManager(); //v3.43 make this top level
        public LevelStagingManager LevelStagingManager
        {
            get
            {
                return levelStagingManager;
            }
        }

        [Header("Game Managers")]
        public PlatformSettings platformSettings = null;
        public AppFrontEnd appFrontEndPrefab;
        /// <summary>
        /// Non-null exactly while UpdateAutoPlay has an autoplay manager alive; UpdateAutoPlay
        /// compares it against the desired mode to decide whether to create or destroy one.
        /// </summary>
        public AutoPlayManager autoPlayManagerInstance { get; set; }
        public AutoPlayManager autoPlayManagerPrefab;
        public MasterGameDefinition masterGameDefinition;
        public UnityMenuManager unityMenuManager;
        public InputControllerManager inputControllerManager;
        public ScreenFadeManager screenFadeManager;
        public StreamManager streamManager;
        public GameAudioManager audioManager;
        public GlobalPlayerSettings globalPlayerSettings;
        public GraphicsManager graphicsManager;
        public CurveManager curveManagerPrefab;
        public Camera appOnlyCamera;
        public Camera inGameCamera;
        public SoakTestManager soakTestManager;
        public Transform soakTestParent;
        private SoakTestManager soakTestManagerInstance;
        public static SoakTestManager SoakTestManagerInstance
        {
            // Resolves through AppManagerSomerville.singleton rather than this instance, and
            // returns null when no singleton exists or no soak-test prefab was set.
            get { if (!AppManagerSomerville.singleton) return null; return AppManagerSomerville.singleton.soakTestManagerInstance; }
        }
        public PlatformManager platformManager;
        private AppCameraHook inGameCameraHook;
        /// <summary>
        /// In this file it is only ever cleared, when a game finishes fading out, so anything
        /// polling it treats the torn-down game as loading again.
        /// </summary>
        protected static bool cached_GameIsReady = false; //added to enable poll version of Somerville.. a much more efficient way to call in update etc v3.43
        public List<SceneDefinition> _CachedLinearSceneArray;
        public bool _CachedLinearSceneArrayReady { get; set; }

        public enum eApplicationFocus
        {
            None,
            UsingDebugMenu,
            PlayingGame,
            UsingGameMenu
        }
        /// <summary>
        /// Starts as UsingDebugMenu; SetFocus is the only place in this file that changes it.
        /// </summary>
        private eApplicationFocus applicationFocus = eApplicationFocus.UsingDebugMenu;
        public int DebugLastTeleportIndexUsed { get; set; } = -1;

        #region GameProgressionBits
        public GameItemManager gameItemManager => masterGameStatus.gameItemManager;
        #endregion
        private float minimumSaveAgainPeriod = 1f; //how long before we try and save again
        /// <summary>
        /// True until the Initialising state has issued its single full OnLoad call; later frames
        /// only poll the status.
        /// </summary>
        private bool PerformInitialSaveGameCheck { get; set; } = true;
        public int CurrentSaveSlotIndex
        {
            // Reads and writes through AppManagerSomerville.singleton, not this instance.
            get
            {
                return AppManagerSomerville.singleton.gameUserSettings.saveSlotIndex;
            }
            set
            {
                // A save is only requested when the slot actually changes, so setting the same
                // index again costs nothing.
                if (AppManagerSomerville.singleton.gameUserSettings.saveSlotIndex != value)
                {
                    AppManagerSomerville.singleton.gameUserSettings.saveSlotIndex = value;
                    RequestSaveUserSettings();
                }
            }
        }

        public MenuPage frontEndMenu;

        [Header("Editor Launching")]
        public StreamableScene masterSceneLaunchedOnReloadInEditor;
        private StreamableScene testScene;
        private SceneDefinition editorLaunchedSceneDefinition;

        // flags
        protected bool audioIsReady;

        // override camera.main while fading out...
        public static Camera MainCamera
        {
            get
            {
                // Camera.main is cached here and refreshed every OnUpdate, so this returns null
                // only if no main camera has been found yet.
                if (currentActiveCamera == null)
                {
                    UpdateMainCameraCheck();
                }

                return currentActiveCamera;
            }
        }

        private static Camera currentActiveCamera;

        // settings
        private GameUserSettings userSettings = new GameUserSettings();
        /// <summary>
        /// Awake replaces the initial instance with one seeded from the default volume fields.
        /// </summary>
        public GameUserSettings gameUserSettings => userSettings;

        protected enum eState
        {
            None,
            Initialising,
            LoadFrontEnd,
            LoadingFrontEnd,
            BringUpFrontEnd,
            WaitForGameStart,
            FadeFrontEnd,
            UnloadFrontEnd,
            LoadGame,
            GameLoading,
            GameLoaded,
            FadeOutReadyToUnload,
            UnloadingGame,
            ExitApplication
        }
        /// <summary>
        /// Only this class can assign the state; subclasses read it. Each change goes through the
        /// end of OnUpdate, which resets stateTimer.
        /// </summary>
        protected eState currentState
        {
            get;
            private set;
        }
        private float stateTimer = 0.0f;
        private bool startNewGameRequested = false;
        public bool StartingNewGameAfterPlayerDied { get; set; } = false;
        private string reloadPointWanted;
        public string ReloadPointGameStartedFrom { get; set; }
        private string lastActiveReloadPointDeveloperName;
        private string skipStateName;
        private bool endGameRequested = false;
        private bool quitToFrontEnd = false;
        public bool IsCurrentGameEnding
        {
            get
            {
                // Covers both the fade-out and the teardown of a game, so it stays true from the
                // end or restart request until the unload finishes.
                return currentState == eState.FadeOutReadyToUnload || currentState == eState.UnloadingGame;
            }
        }
        private bool exitApplication = false;
        private AppFrontEnd appFrontEndInstance = null;
        private MasterGameStatus masterGameStatus = null;
        public MasterGameStatus gameStatus { get { return masterGameStatus; } }
        [Header("Game Data")]
        public MasterGameStatus masterGameStatusPrefab;

        private bool saveSettingRequested = false;
        private float timeSinceLastSave = 0.0f;
        /// <summary>
        /// Two-slot ring of Time.fixedTime values; m_newTimeIndex marks the latest, and
        /// OldTimeIndex gives the other slot.
        /// </summary>
        private float[] m_lastFixedUpdateTimes;
        private int m_newTimeIndex = 0;
        private static float m_interpolationFactor = 0;
        public static float InterpolationFactor { get { return m_interpolationFactor; } }
        private bool gameLoadTimeoutError;

        public bool IsGameShuttingDown()
        {
            return IsCurrentGameEnding;
        }

        private bool GameIsStillPlaying()
        {
            // FadeOutReadyToUnload counts as still playing, so fixed and late updates keep
            // reaching the game while the screen fades out.
            return currentState == eState.GameLoaded || currentState == eState.FadeOutReadyToUnload;
        }

        public bool DebugAppManager { get { return appBuildSettings.debugLogAppManager; } }
        public static bool ShowDebugBootUpMessages
        {
            // False when there is no singleton or no build settings asset, so it is safe to query
            // during early boot.
            get { return AppManagerSomerville.singleton && AppManagerSomerville.singleton.appBuildSettings && AppManagerSomerville.singleton.appBuildSettings.debugLogAppManager; }
        }

        // ====================================================================================================
        void Awake()
        {
			// The debug manager is set up before anything else, and the object is kept across
			// scene loads, because the state machine later loads and unloads scenes around it.
			DebugManager.PostMessage("AppManager Awake");

            // We need to make sure the Debug Manager is ready as early as possible otherwise errors in the parity of loaded Managers will
            // try to report messages and fail to find it's singleton...

            GameObject.DontDestroyOnLoad(this.gameObject);
            SetupDebugManager();

            // set up default settings...
            userSettings = new GameUserSettings();
            // The default fields only seed a fresh settings object; a saved OnSave elsewhere would
            // be the way they change afterwards.
            userSettings.musicVolume = defaultMusicVolume;
            userSettings.soundVolume = defaultSoundVolume;
            userSettings.masterVolume = defaultMasterVolume;

            // Both fixed-step slots start at zero, which makes them equal, so OnUpdate uses the
            // fallback factor of 1 until two fixed steps have run.
            m_lastFixedUpdateTimes = new float[2];
            m_newTimeIndex = 0;

            OnAwake();
        }

        private void Start()
        {
            // The base physics step is set here; UpdatePauseTimeScale later rescales it with
            // frameTimeScale.
            Time.fixedDeltaTime = physicsFixedTimestep;

            // Zero or a negative value leaves Unity's maximum delta untouched, so the cap is
            // opt-in.
            if (maxFrameTimeAllowed > 0.0f)
                Time.maximumDeltaTime = maxFrameTimeAllowed;

            OnStart();
        }

        void Update() { OnUpdate(Time.deltaTime); }

        void FixedUpdate() { OnFixedUpdate(); }

        void LateUpdate() { OnLateUpdate(Time.deltaTime); }

        public static void SetMouseVisibility(bool visible)
        {
            // Only a real change is applied and logged, so calling this every frame does not flood
            // the log.
            if (Cursor.visible != visible)
            {
                Cursor.visible = visible;
                DebugManager.PostMessage(string.Format("Mouse : {0}", Cursor.visible ? "SHOW" : "HIDE"));
            }
        }

        public eApplicationFocus ApplicationFocus { get { return applicationFocus; } }
        /// <summary>
        /// Called from Awake after the debug manager and default settings exist. Frame-rate
        /// settings are only applied when opted in.
        /// </summary>
        public virtual void OnAwake()
        {
            if(useMaxFramerateSettings)
            {
                QualitySettings.vSyncCount = vSyncCount;
                Application.targetFrameRate = targetFrameRate;
            }
            SetMouseVisibility(false);

            // make sure screen starts as black...
            screenFadeManager.Initialise(true);
        }
        private void SetupDebugManager()
        {
            // Only a DebugManager on this object or its children is configured; without one, debug
            // output stays at that component's own defaults.
            DebugManager dbg = gameObject.GetComponentInChildren<DebugManager>();

            if (dbg)
            {
                dbg.Initialise();

                if (appBuildSettings.allowDebugOutputInBuild)
                {
                    dbg.DebugOutputEnabled = true;
                    dbg.DebugLoggingVisibleToggle = appBuildSettings.startWithDebugLogVisible;
                }
                else
                {
                    dbg.DebugOutputEnabled = false;
                    dbg.audioDebugEnabled = false;
                    dbg.DebugErrorMessagesEnabled = false;
                }
            }
        }

        public virtual void OnStart()
        {
            // Restarting the state machine here means the first OnUpdate begins polling the
            // platform save manager.
            currentState = eState.Initialising;
            stateTimer = 0.0f;

            // managers
            if (curveManagerPrefab)
            {
                CurveManager cm = Instantiate(curveManagerPrefab);
                cm.transform.SetParent(gameObject.transform);
                cm.OnStart();
            }

            if (inputControllerManager)
            {
                inputControllerManager.OnStart();
            }

            if (appFrontEndPrefab)
            {
                // The front end is spawned under this object, so it persists with it, and it is
                // driven later through RequestActive and OnUpdate.
                appFrontEndInstance = Instantiate(appFrontEndPrefab, gameObject.transform);
                if (appFrontEndInstance)
                    appFrontEndInstance.OnStart();
            }

            if(soakTestManager)
            {
                // The soak-test copy is passed to Utils.EnsureActive with false right after
                // creation and only moved under soakTestParent when one is set; OnUpdate still
                // ticks it each frame.
                soakTestManagerInstance = Instantiate(soakTestManager, gameObject.transform);
                Utils.EnsureActive(soakTestManagerInstance.gameObject, false);
                if(soakTestParent)
                {
                    soakTestManagerInstance.transform.SetParent(soakTestParent);
                }
            }
        }

        public void RequestSaveUserSettings()
        {
            // Only raises a flag; UpdateSaveRequests performs the save, so many requests in quick
            // succession collapse into one save.
            saveSettingRequested = true;
        }
        private void UpdateSaveRequests(float elapsed)
        {
            // The timer runs whether or not a save is pending, so a request made long after the
            // last save goes through on the next frame. For example, after a save at t=0, a
            // request at t=0.3 waits until about t=1.0 with the default 1 second period.
            timeSinceLastSave += elapsed;
            if (saveSettingRequested)
            {
                if (timeSinceLastSave >= minimumSaveAgainPeriod)
                {
                    saveSettingRequested = false;
                    timeSinceLastSave = 0f;

                    AppManagerSomerville.singleton.gameUserSettings.OnSave();
                }
            }
        }

        private static void UpdateMainCameraCheck()
        {
            // Polled every OnUpdate so that MainCamera follows whichever camera is currently
            // tagged main.
            Camera cam = Camera.main;
            if (currentActiveCamera != cam)
            {
                currentActiveCamera = cam;
            }
        }

        //v3.30
        private void UpdatePauseStatus(float elapsed)
        {

            // Gameplay counts as paused under any modal or debug dialog, a pausing menu, or a
            // frame time scale of 0. The time scale is only touched when this verdict flips.
            bool gamePlayWantedPaused = CoreDebug.ModalDialogActive || DebugManager.AnyDebugDialogActive || unityMenuManager.IsPausingGameControl || frameTimeScale == 0f;
            if(gamePlayPauseStatus != gamePlayWantedPaused)
            {
                gamePlayPauseStatus = gamePlayWantedPaused;
                UpdatePauseTimeScale();
            }
        }

        bool WarnAboutReloadInEditor { get; set; } = false;

        private bool CanUseSceneInFrontEnd()
        {
            // The front-end scene is used only when it is enabled, assigned and present in the
            // build; otherwise the front end runs without a background scene.
            bool canUse = loadFrontEndScene && frontEndScene;

            if (canUse && streamManager.IsSceneInBuild(frontEndScene) == false)
            {
                canUse = false;
            }

            return canUse;
        }

        public virtual void OnUpdate(float elapsed)
        {

            // Runs first, so the time scale for the rest of the frame matches the pause state just
            // worked out.
            UpdatePauseStatus(elapsed); //V3 38

            //this means master ticks on Game Real Time still
            var timeElapsed = Time.unscaledDeltaTime;
            
            // None means stay in the current state; any other value is applied after the switch,
            // and stateTimer restarts.
            eState nextState = eState.None;

            UpdateMainCameraCheck();

            // Saves are throttled on unscaled time, so they still happen while gameplay is paused
            // at time scale 0.
            UpdateSaveRequests(timeElapsed);

            UpdateFrontEndChecks(elapsed);

            UpdateAutoPlay(elapsed);

            // Each case normally waits for one condition and then names the next state. A case
            // that sets no next state simply polls again on the next frame.
            switch (currentState)
            {
                // Nothing moves on until a platform manager exists, reports ready and supplies a
                // save manager.
                case eState.Initialising:
                    {
                        //keep polling until ready to progress...:
                        if (platformManager != null && platformManager.ReadyForGameStart() && platformManager.GetSaveManager() != null)
                        {
                            PlatformSaveManager.LoadSaveStatus loadStatus;
                            // OnLoad is started once; later frames only read its status until it
                            // stops reporting loading.
                            if (PerformInitialSaveGameCheck)
                            {
                                //Perform the load once and then onwards keep grabbing quick result..
                                loadStatus = platformManager.GetSaveManager().OnLoad(false);
                                PerformInitialSaveGameCheck = false;
                            }
                            else
                            {
                                loadStatus = platformManager.GetSaveManager().GetLoadSaveStatus();

                            }

                            // With no save present, one is created at the first reload point
                            // gathered from the game definition, so the front end always has
                            // progress to show.
                            if (loadStatus != PlatformSaveManager.LoadSaveStatus.eLoading)
                            {
                                //done as reload point when no save found..
                                if(platformManager.GetSaveManager().HasSaveLoaded() == false)
                                {
                                    //we need to assume there is no save...so we make a dummy one so that front menu behaves...
                                    List<GameProgressionReloadPoint> reloadPoints = masterGameDefinition.gameProgressionDefinitionMaster.GatherAllReloadPoints();

                                    if (reloadPoints.Count > 0)
                                    {
                                        GameProgressionReloadPoint start = reloadPoints[0];
                                        loadStatus = platformManager.GetSaveManager().OnSaveCurrentProgress(start.developerName, false);
                                        DebugManager.PostMessage(string.Format("No Save file found - Create New Save {0} {1}", start.developerName, loadStatus));
                                    }
                                    else
                                    {
                                        DebugManager.PostMessage(string.Format("No Save file found - No reload points found either!"));

                                    }
                                }
                                else
                                {
                                    DebugManager.PostMessage("SaveData found.");
                                }

                                // editorLoadedLevelInUse starts true and is cleared only by
                                // SetBootedFromLauncher or after an editor game unloads. While it
                                // is set, the front end is skipped, and the game starts at the
                                // reload point matched to the editor's test scene, if there is
                                // one.
                                if (editorLoadedLevelInUse)
                                {
                                    GameProgressionReloadPoint start = FindEditorReloadPoint(testScene);
                                    if (start)
                                    {
                                        reloadPointWanted = start.developerName;
                                    }

                                    nextState = eState.LoadGame;
                                }
                                else
                                {
                                    nextState = eState.LoadFrontEnd;
                                }
                            }
                        }
                    }
                    break;
                // Without a usable front-end scene the menu is activated at once and the loading
                // wait is skipped.
                case eState.LoadFrontEnd:
                    if (CanUseSceneInFrontEnd())
                    {
                        streamManager.RequestLoadMainScene(frontEndScene, true);
                        nextState = eState.LoadingFrontEnd;
                    }
                    else
                    {
                        if (appFrontEndInstance)
                            appFrontEndInstance.RequestActive(true);
                        nextState = eState.BringUpFrontEnd;
                    }
                    break;
                // The menu is activated only once the background scene reports fully loaded.
                case eState.LoadingFrontEnd:
                    if (streamManager.IsSceneFullyLoaded(frontEndScene, true))
                    {
                        if (appFrontEndInstance)
                            appFrontEndInstance.RequestActive(true);

                        nextState = eState.BringUpFrontEnd;
                    }
                    break;
                case eState.BringUpFrontEnd:
                    if (audioIsReady == false)
                    {
                        audioIsReady = true;
                    }
                    // Auto-skip goes straight to loading the game, unless the last game ended with
                    // a quit to the front end, which forces the menu to show once.
                    if (autoSkipFrontEndMenu && !quitToFrontEnd)
                    {
                        if (appFrontEndInstance)
                            appFrontEndInstance.RequestActive(false);
                        nextState = eState.LoadGame;
                    }
                    else
                    {
                        // The menu is shown only after any save load has finished. It uses a fade
                        // with false, the counterpart of the true fades that come before every
                        // IsCompletelyFadedOut wait, and clears the one-shot quitToFrontEnd flag.
                        if (platformManager.GetSaveManager().GetLoadSaveStatus() != PlatformSaveManager.LoadSaveStatus.eLoading)
                        {
                            quitToFrontEnd = false;
                            screenFadeManager.RequestFade(false, -1f);

                            SetFrontEndCamera(true);
                            nextState = eState.WaitForGameStart;
                        }
                    }
                    break;
                // Both checks run on the same frame, so if a start and an exit are both requested,
                // the exit wins because it assigns nextState last.
                case eState.WaitForGameStart:
                    if (startNewGameRequested)
                    {
                        if (appFrontEndInstance)
                            appFrontEndInstance.RequestActive(false);

                        screenFadeManager.RequestFade(true, -1f);
                        nextState = eState.FadeFrontEnd;
                    }
                    if (exitApplication)
                    {
                        nextState = eState.ExitApplication;
                    }
                    break;
                // The front-end camera is switched off only once the screen has fully faded.
                case eState.FadeFrontEnd:
                    if (screenFadeManager.IsCompletelyFadedOut())
                    {
                        SetFrontEndCamera(false);
                        nextState = eState.UnloadFrontEnd;
                    }
                    break;
                // The front-end scene is requested with false, the counterpart of the true request
                // that loaded it, and the state moves straight on without waiting for that request
                // to finish.
                case eState.UnloadFrontEnd:
                    if (CanUseSceneInFrontEnd())
                    {
                        streamManager.RequestLoadMainScene(frontEndScene, false);
                    }
                    nextState = eState.LoadGame;
                    break;
                // Waits for any save load to finish, then consumes the start request so it cannot
                // trigger a second load.
                case eState.LoadGame:
                    //v2 -changed to save manager
                    if (platformManager.GetSaveManager().GetLoadSaveStatus() != PlatformSaveManager.LoadSaveStatus.eLoading)
                    {
                        GameProgressionReloadPoint reloadPoint = null;

                        startNewGameRequested = false;

                        // The reload point is looked up unless this is an editor launch with no
                        // wanted name. In that case OnStart receives null. The wanted name also
                        // becomes the active and started-from reload point.
                        if (!editorLoadedLevelInUse || string.IsNullOrEmpty(reloadPointWanted) == false)
                        {
                            reloadPoint = FindReloadPoint(reloadPointWanted);
                            ReloadPointGameStartedFrom = reloadPointWanted;
                            SetActiveReloadPoint(reloadPointWanted);
                        }

                        // Cleared so that a later restart must supply a fresh name through
                        // RequestRestartGameFromReloadPoint.
                        reloadPointWanted = null;
                        masterGameStatus = Instantiate(masterGameStatusPrefab, transform);
                        masterGameStatus.OnStart(reloadPoint);

                        nextState = eState.GameLoading;
                    }
                    break;
                // The game is ticked while loading and is promoted only once it reports ready, has
                // a player status, and AppManagerSomerville.IsGameReady is true.
                case eState.GameLoading:
                    masterGameStatus.OnUpdate(elapsed);//so nothing to do at this stage anyway..only a blank box..
                    if (masterGameStatus.IsReady() && gameStatus.currentPlayerStatus)
                    {
                        if (audioIsReady == false)
                        {
                            audioIsReady = true;
                            DebugManager.PostMessage("Audio Ready");
                        }

                        {
                            if (AppManagerSomerville.IsGameReady)
                            {
                     
                                SetFrontEndCamera(false);
                                gameStatus.cameraManager.OnStartGame();
                                nextState = eState.GameLoaded;
                                DebugManager.PostMessage("Game loaded and ready [screen faded out] ...");
                            }
                        }
                    }

                    // Checked after the ready test, so an end request on the same frame wins over
                    // promotion to GameLoaded.
                    if (endGameRequested)
                    {
                        endGameRequested = false;

                        screenFadeManager.RequestFade(true, -1f);
                        nextState = eState.FadeOutReadyToUnload;
                    }
                    break;
                case eState.GameLoaded:
                    masterGameStatus.OnUpdate(elapsed);

                    // A restart request reuses the end-game fade-out. startNewGameRequested is
                    // left set here on purpose, because UnloadingGame reads it to choose between
                    // reloading and returning to the front end.
                    if (endGameRequested || startNewGameRequested)
                    {
                        endGameRequested = false;

                        screenFadeManager.RequestFade(true, -1f);
                        nextState = eState.FadeOutReadyToUnload;
                    }
                    break;
                // The game keeps ticking during the fade, and teardown starts only once the screen
                // is fully black.
                case eState.FadeOutReadyToUnload:
                    masterGameStatus.OnUpdate(elapsed);
                    if (screenFadeManager.IsCompletelyFadedOut())
                    {
                        streamManager.OnPreRequestDestroyCurrentGame();
                        cached_GameIsReady = false; //we need to treat it as if we are in loading mode.. as old code wont be valid

                        masterGameStatus.RequestDestroy();
                        nextState = eState.UnloadingGame;
                    }
                    break;
                // The game object is destroyed only after MasterGameStatus reports its own
                // teardown done.
                case eState.UnloadingGame:
                    masterGameStatus.OnUpdate(elapsed);
                    if (masterGameStatus.IsDestroyed())
                    {
                        Destroy(masterGameStatus.gameObject);
                        masterGameStatus = null;

                        // An editor-launched game, once unloaded, reloads the configured master
                        // scene by name and drops the editor-launch mode, so later loads go
                        // through the normal path.
                        if (editorLoadedLevelInUse)
                        {
                            editorLoadedLevelInUse = false;
                            if (masterSceneLaunchedOnReloadInEditor)
                            {
                                SceneManager.LoadScene(masterSceneLaunchedOnReloadInEditor.name);
                            }
                            else
                            {
                                Debug.Log("masterSceneLaunchedOnReloadInEditor is not set !");
                            }
                        }

                        AppManagerSomerville.singleton.audioManager.OnGameEnded();

                        // A pending restart goes straight back to LoadGame, where
                        // reloadPointWanted selects the start point. Otherwise menus are closed
                        // and the front end is brought back.
                        if (startNewGameRequested)
                        {
                            nextState = eState.LoadGame;
                            startNewGameRequested = false;
                        }
                        else
                        {
                            unityMenuManager.CloseAllMenus();
                            if (appFrontEndInstance)
                                appFrontEndInstance.RequestActive(true);

                            nextState = eState.LoadFrontEnd;
                        }
                    }
                    break;
                // The fade is re-requested every frame until it completes. The return then skips
                // all the manager updates below, for the frame on which Quit is called.
                case eState.ExitApplication:
                    screenFadeManager.RequestFade(true, -1f);
                    if (screenFadeManager.IsCompletelyFadedOut())
                    {
                        Application.Quit();
                        return;
                    }
                    break;
            }

            //used to monitor Progress test
            HinterlandClient.OnUpdate(currentState == eState.GameLoading && nextState == eState.GameLoaded, ReloadPointGameStartedFrom);

            // The state, and the stateTimer reset, change only when a case named a next state;
            // otherwise stateTimer accumulates unscaled time.
            if (nextState != eState.None)
            {
                if (DebugAppManager)
                {
                    DebugManager.PostMessage(string.Format("[AppManager] {0} -> {1}", currentState.ToString(), nextState.ToString()));
                }
                currentState = nextState;
                stateTimer = 0.0f;
            }
            else
            {
                stateTimer += timeElapsed;
            }

            // update managers...
            if (inputControllerManager)
            {
                // Managers get scaled delta, which is 0 while paused, except the soak-test
                // manager, which gets unscaled time.
                inputControllerManager.OnUpdate(elapsed);
            }

            if (audioManager)
            {
                audioManager.OnUpdate(elapsed);
            }

            if (appFrontEndInstance)
            {
                appFrontEndInstance.OnUpdate(elapsed);
            }

            if(soakTestManagerInstance)
            {
                soakTestManagerInstance.OnUpdate(timeElapsed);
            }

            // The slot at m_newTimeIndex holds the latest fixed-step time and the other slot holds
            // the one before it, both written by OnFixedUpdate.
            var oldestTime = m_lastFixedUpdateTimes[m_newTimeIndex];
            var lastTime = m_lastFixedUpdateTimes[OldTimeIndex()];

            if (oldestTime != lastTime)
            {
                // For example, with fixed times 1.00 and 0.98 and Time.time at 1.01, the factor is
                // 0.01 / 0.02 = 0.5.
                m_interpolationFactor = (Time.time - oldestTime) / (oldestTime - lastTime);
            }
            else
            {
                m_interpolationFactor = 1.0f; //force in progress rather than future if divide by 0 - might need to consider time assessment further but we shouldn't really  get here ever
            }

            UpdateScreenResolutionToggle(elapsed);
        }

        /// <summary>
        /// Fixed times are recorded only while a game is playing or fading out; otherwise the two
        /// slots keep their last values.
        /// </summary>
        public virtual void OnFixedUpdate()
        {
            if (GameIsStillPlaying())
            {
                // Flipping the index and then writing overwrites the older slot, so m_newTimeIndex
                // always points at the time just stored.
                m_newTimeIndex = OldTimeIndex();
                m_lastFixedUpdateTimes[m_newTimeIndex] = Time.fixedTime;
                masterGameStatus.OnFixedUpdate();
            }
        }

        public void OnLateUpdate(float elapsed)
        {
            if(GameIsStillPlaying())
            {
                masterGameStatus.OnLateUpdate(elapsed);
            }

            //check to see if the inGamePlayCam
            if (inGameCamera && inGameCamera.isActiveAndEnabled)
            {
                //check if there is a CinemachineBrain since we are told it might be required to call ManualUpdate
                var cineBrain = inGameCamera.GetComponent<Cinemachine.CinemachineBrain>();
                // A CinemachineBrain set to manual update is advanced here, after the game's own
                // late update has run.
                if (cineBrain)
                {
                    if (cineBrain.m_UpdateMethod == Cinemachine.CinemachineBrain.UpdateMethod.ManualUpdate)//https://docs.unity3d.com/Packages/com.unity.cinemachine@2.1/manual/CinemachineManualUpdate.html
                    {
                        cineBrain.ManualUpdate();
                    }
                    
                }
                
            }

            audioManager.OnLateUpdate(elapsed);
        }

        public void SetFocus(eApplicationFocus focus)
        {
            // None leaves player control as it was but is still recorded as the focus.
            switch (focus)
            {
                case eApplicationFocus.UsingDebugMenu:
                case eApplicationFocus.UsingGameMenu:
                    inputControllerManager.SetPlayerControl(false);
                    break;
                case eApplicationFocus.PlayingGame:
                    inputControllerManager.SetPlayerControl(true);
                    break;
            }

            applicationFocus = focus;
        }

        private bool gamePlayPauseStatus = false;
        public bool IsGamePlayPaused
        {
            get { return gamePlayPauseStatus; }
        }

        private float frameTimeScale = 1f; //This is the value set for time scaling in gameplay - for example slow mo - but remove the pause option
        public void SetFrameTimeScale(float value)
        {
            // The value is stored even while paused, and UpdatePauseTimeScale applies it once
            // gameplay resumes. UpdatePauseStatus also treats a value of 0 as a pause.
            frameTimeScale = value;
            UpdatePauseTimeScale();
        }
        public float GetFrameTimeScale()
        {
            return frameTimeScale;
        }

        private void UpdateObiSolverPauseState(bool wantPaused)
        {
            JSObiManager.UpdatePauseState(wantPaused);
        }

        public void UpdatePauseTimeScale()
        {
            // Pausing forces the time scale to 0 but leaves frameTimeScale alone, so unpausing
            // restores the same slow-motion or speed-up value.
            float timeScaleWanted = IsGamePlayPaused ? 0 : frameTimeScale;

            if (Time.timeScale != timeScaleWanted)
            {
                Time.timeScale = timeScaleWanted;
                // The physics step is scaled together with time, so 0.5 with a 0.02 step gives
                // 0.01. It is changed only when the time scale itself changes, so a pause keeps
                // the last scaled step.
                Time.fixedDeltaTime = frameTimeScale * physicsFixedTimestep;
            }

            // The Obi pause state is pushed on every call, even when the time scale was already
            // correct.
            UpdateObiSolverPauseState(gamePlayPauseStatus);
        }

        public void RequestExitApplication()
        {
            exitApplication = true;
        }

        //v3.22
        public void RequestRestartGame()
        {
            // Only sets the flag, leaving any reloadPointWanted as it is. WaitForGameStart or
            // GameLoaded acts on it on a later frame.
            startNewGameRequested = true;
        }
        public bool RestartAlreadyPending()
        {
            return startNewGameRequested;
        }

        public bool RequestRestartGameFromReloadPoint( string reloadPointName = null, bool playerDeathRestart = false )
        {
            // Recorded before validation, so it is updated even when this call returns false.
            StartingNewGameAfterPlayerDied = playerDeathRestart;

            // Fallback order: the given name, then the last active reload point, then the reload
            // point in the loaded save. With none of these, it reports an error and returns false
            // without requesting anything.
            if (string.IsNullOrEmpty(reloadPointName))
            {
                if (string.IsNullOrEmpty(lastActiveReloadPointDeveloperName) == false)
                {
                    reloadPointName = lastActiveReloadPointDeveloperName;
                }
                else if(platformManager.GetSaveManager().HasSaveLoaded())
                {
                    reloadPointName = platformManager.GetSaveManager().GetSaveData().reloadPointName;
                }
                else
                {
                    DebugManager.PostError("No reload point set to restart from", true);
                    return false;
                }
            }

            startNewGameRequested = true;
            reloadPointWanted = reloadPointName;

            // The front-end menu is hidden at once, so it is not left showing while the state
            // machine fades out.
            if (appFrontEndInstance)
                appFrontEndInstance.RequestActive(false);

            return true;
        }

        public void RequestEndGame(bool _quitToFrontEnd)
        {
            // quitToFrontEnd makes the next BringUpFrontEnd show the menu even when auto-skip is
            // on.
            endGameRequested = true;
            quitToFrontEnd = _quitToFrontEnd;
        }

        public static GameItemInventory CurrentPlayerCharactersInventory
        {
            get
            {
                // Returns null when there is no player entity, so callers must handle the case of
                // no game or no player being loaded.
                if (AppManagerSomerville.Helper_PlayerEntity)
                {
                    return AppManagerSomerville.singleton.masterGameStatus.gameItemManager.GetInventory(AppManagerSomerville.Helper_PlayerEntity.assetTagID);
                }
                return null;
            }
        }

        public void SetBootedFromLauncher() { editorLoadedLevelInUse = false; }

        public bool IsRestartSupported
        {
            get
            {
                // An editor-launched game can restart only when a test scene was set through
                // SetEditorReloadScene.
                return editorLoadedLevelInUse == false || testScene != null;
            }
        }

        public void SetActiveReloadPoint(string developerName)
        {
            lastActiveReloadPointDeveloperName = developerName;
            // -1 marks that no debug teleport index has been used since the reload point changed.
            DebugLastTeleportIndexUsed = -1; //moving reload point - so reset for debug commands
        }

        public string GetActiveReloadPointName()
        {
            return lastActiveReloadPointDeveloperName;
        }

        public GameProgressionReloadPoint GetActiveReloadPoint()
        {
            return FindReloadPoint(lastActiveReloadPointDeveloperName);
        }

        public bool IsPastReloadPoint(GameProgressionReloadPoint reloadPoint)
        {
            bool past = false;

            string lastPoint = GetActiveReloadPointName();
            // With no active reload point, nothing counts as past. Otherwise the result is true
            // when CompareReloadPointsPositions returns zero or less for the given point against
            // the active one.
            if(string.IsNullOrEmpty(lastPoint) == false)
            {
                if(masterGameDefinition.gameProgressionDefinitionMaster.CompareReloadPointsPositions(reloadPoint, lastPoint) <= 0)
                {
                    past = true;
                }
            }
            return past;
        }

        public bool IsStreamManagerInUse { get { return editorLoadedLevelInUse == false; } }

        public void SetEditorReloadScene(SceneDefinition sceneDefinition)
        {
            // A null definition clears the test scene, which makes IsRestartSupported false for
            // editor launches.
            testScene = sceneDefinition ? sceneDefinition.mainSceneFile : null;
            editorLaunchedSceneDefinition = sceneDefinition;
        }

        public StreamableScene EditorLaunchedScene { get { return testScene; } }
        public SceneDefinition EditorLaunchedSceneDefinition { get { return editorLaunchedSceneDefinition; } }

        private void SetFrontEndCamera(bool enable)
        {
            // The two cameras are always set to opposite states. The in-game camera gets an
            // AppCameraHook the first time it is seen, and the cached reference stops it being
            // added twice.
            appOnlyCamera.gameObject.SetActive(enable);
            inGameCamera.gameObject.SetActive(!enable);
            if(inGameCamera && inGameCameraHook == null)
            {
                inGameCameraHook = inGameCamera.gameObject.AddComponent<AppCameraHook>();   
            }
        }

        private GameProgressionReloadPoint FindReloadPoint(string name)
        {
            GameProgressionReloadPoint reloadPoint = null;

            var masterGame = masterGameDefinition.gameProgressionDefinitionMaster;
            // Definitions are searched in list order and the first match wins. A name found in no
            // definition gives null.
            for (int i = 0; i < masterGame.definitions.Count; ++i)
            {
                reloadPoint = masterGame.definitions[i].FindReloadPoint(name);
                if (reloadPoint)
                {
                    break;
                }
            }
            return reloadPoint;
        }

        private GameProgressionReloadPoint FindEditorReloadPoint(StreamableScene scene)
        {
            GameProgressionReloadPoint reloadPoint = null;

            var masterGame = masterGameDefinition.gameProgressionDefinitionMaster;

            for(int i=0; i<masterGame.definitions.Count; ++i)
            {
                // The scene reference is tried across all definitions first; only if that finds
                // nothing, and a scene was given, is the scene's name tried as a reload-point
                // name.
                reloadPoint = masterGame.definitions[i].FindReloadPoint(scene);
                if (reloadPoint)
                {
                    break;
                }
            }

            if (reloadPoint == null && scene != null)
            {
                for (int i = 0; i < masterGame.definitions.Count; ++i)
                {
                    reloadPoint = masterGame.definitions[i].FindReloadPoint(scene.name);
                    if (reloadPoint)
                    {
                        break;
                    }
                }

            }

            return reloadPoint;
        }

        private int GetTestValue()
        {
            // Starts one below MenuMoveUp because the loop pre-increments, so the first button
            // checked is MenuMoveUp itself.
            int testValue = (int)InputControllerSomerville.eControlType.MenuMoveUp - 1;

            // Checks the five menu buttons from MenuMoveUp on (up, down, left, right, select) and
            // returns the index of the first one pressed this frame, or -1 if none; only one press
            // counts per frame.
            for (int i = 0; i < 5; ++i)
            {
                if (inputControllerManager.currentInputController.GetInput((InputControllerSomerville.eControlType)(++testValue), InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Counts how many presses of the expected sequence have matched in a row;
        /// UpdateFrontEndChecks resets it on any mismatch or on completion.
        /// </summary>
        private int noiseIndex = 0;
        /// <summary>
        /// Each character's digit value is compared with the button index from GetTestValue, one
        /// press per character.
        /// </summary>
        const string _randomNoise = "333300002222000033334";

        /// <summary>
        /// Defaults to true, so a run without SetBootedFromLauncher behaves as an editor launch:
        /// the front end is skipped and the test scene's reload point is used.
        /// </summary>
        private bool editorLoadedLevelInUse = true;
        private void UpdateAutoPlay(float elapsed)
        {
            // Autoplay follows the debug flag every frame: an instance is created when the flag
            // turns on and destroyed when it turns off.
            bool autoPlayDesired = HelperEditorSettings.DebugForceAutoPlayMode;
            bool autoPlayIsWaiting = autoPlayManagerInstance != null;

            if (autoPlayDesired != autoPlayIsWaiting)
            {
                if (autoPlayDesired)
                {
                    autoPlayManagerInstance = Instantiate(autoPlayManagerPrefab);
                    autoPlayManagerInstance.transform.SetParent(transform);

                    // Each content entry is replaced by its own instantiated copy parented under
                    // the manager, so the manager works on copies rather than on the assets
                    // referenced by the prefab.
                    for (int i = 0; i < autoPlayManagerInstance.contents.Count; ++i)
                    {
                        AutoPlayContent content = Instantiate(autoPlayManagerInstance.contents[i]);
                        content.transform.SetParent(autoPlayManagerInstance.transform);
                        autoPlayManagerInstance.contents[i] = content;
                    }
                }
                else
                {
                    Destroy(autoPlayManagerInstance.gameObject);
                    autoPlayManagerInstance = null;

                    //ensure control gets given back to player...
                    if (AppManagerSomerville.IsGameAndMainPlayerReady)
                    {
                        AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCMode(false); //First call after restart takes control back from NPC
                    }
                }
            }

            if (autoPlayManagerInstance)
            {
                autoPlayManagerInstance.OnUpdate(elapsed);
            }

        }

        private void UpdateFrontEndChecks(float elapsed)
        {
            // Presses are only watched while the front-end menu waits for a game start.
            if (currentState != eState.WaitForGameStart)
            {
                return;
            }

            //test sequence...
            if (inputControllerManager && inputControllerManager.currentInputController)
            {
                int testValue = GetTestValue();

                // A frame with no menu press leaves progress unchanged.
                if (testValue != -1)
                {
                    if (noiseIndex >= _randomNoise.Length) //was out of index at the one before the end..
                    {
                        noiseIndex = 0;
                        return;
                    }

                    // A wrong press resets progress to zero without counting as the first press of
                    // a new attempt.
                    if (testValue != (_randomNoise[noiseIndex] - '0'))
                    {
                        noiseIndex = 0;
                        return;
                    }

                    // The last character completes the sequence, so a string of n digits needs n
                    // matching presses in a row; progress then starts again from zero.
                    if (noiseIndex >= _randomNoise.Length - 1)
                    {
                        noiseIndex = 0;
                        AppManagerSomerville.SetTargetMet(); //open secret doors...
                    }
                    else
                    {
                        ++noiseIndex;
                    }
                }
            }
        }

        private int OldTimeIndex()
        {
            // Flips between slots 0 and 1, so the two-slot time ring alternates on each fixed
            // step.
            return m_newTimeIndex == 0 ? 1 : 0;
        }

        public KeyCode screenToggleKeyCode = KeyCode.F12;
        public Vector2Int windowedResolution = new Vector2Int(1920, 1080);
        public Vector2Int fullScreenResolution = new Vector2Int(1920, 1080);
        private void UpdateScreenResolutionToggle(float elapsed)
        {
            // Setting the key to None turns the toggle off completely.
            if (screenToggleKeyCode == KeyCode.None)
            {
                return;
            }

            if (Input.GetKeyDown(screenToggleKeyCode) == false)
            {
                return;
            }


            // Each key press flips the current fullscreen state, switching to the configured
            // resolution for the other mode.
            if(Screen.fullScreen == true)
            {
                Screen.SetResolution(windowedResolution.x, windowedResolution.y, false);
            }
            else
            {
                Screen.SetResolution(fullScreenResolution.x, fullScreenResolution.y, true);
            }
        }

    }
}
