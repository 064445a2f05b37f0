/*
 * Runs one game session through a state machine ticked by OnUpdate: OnStart sets
 * InitialiseNewGame, which queues scene streaming and restores progress markers, then
 * GameInitialising waits for streaming to go idle, PlayingGame runs the world and entities, and a
 * destroy request leads through GameEnding to GameDestroyed. It also keeps the session's set of
 * progression markers and a single PendingRequest slot for scene loads, unloads and progress
 * changes. That slot is either applied at once or by a second fade state machine
 * (UpdateProgressTransition), which is ticked only during PlayingGame. The fixed-update,
 * late-update and pre-render hooks forward to the entity manager only while PlayingGame.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivatia;
using Brivatia.HerbUtils;
using Brivatia.TransformUtils;
using Brivatia.BrivatiaGraphUtils;
using Brivatia.BrivatiaGraphUtils.FusionGraphSystem;
using UnityEngine.Timeline;
using UnityEngine.Rendering.HighDefinition;
using System;
using HinterlandMsg;
using Obi;
using Brivatia.SortUtils;
using AK.Wwise;

namespace brivatia
{
public class MasterGameStatus : MonoBehaviour
{
    // components that might need to be in game only .. in time
    public CameraManager cameraManager;
    public PlayerStatus currentPlayerStatus;
    public EntityManager entityManager;
    public GameOcclusionManager occlusionManager;
    public ZoneManager zoneManager;
    public TargetManager targetManager;
    public RigidBodyManager rigidBodyManager;
    public GameItemManager gameItemManager;
    public InventorySetup defaultInventory;
    public SceneDefinition launchedFromScene;

    // moved from app .. should probably be elsewhere
    public TimelineSignalManager	timelineSignalManager = null;
    public InGamePromptManager promptManager = null;

    [Space]
    [Header("HiveMind")]
    public HiveMindGroupMonitor hiveMindGroupMonitor;
    public ParticleSystem hiveMindSnakeEffectPrefab;
    
    public eSpecialState InSpecialState { get; set; }

    public enum eSpecialState {None, PlayerKilledFadeOut}

    /// <summary>
    /// Asks the save manager on every read; nothing is cached here.
    /// </summary>
    public bool GameLoadedFromSaveData { get { return AppManagerSomerville.singleton.platformManager.GetSaveManager().HasSaveLoaded();} }
    
    /// <summary>
    /// Treated as a set: SetGameProgress skips duplicates, and OnStartGame replaces it with a fresh
    /// list at the start of each session.
    /// </summary>
    List<GameProgressionMarker> currentGameProgress = new List<GameProgressionMarker>();

    /// <summary>
    /// None is used only as the "no transition this tick" value in UpdateProgressTransition; Ready
    /// is the idle state that accepts new requests.
    /// </summary>
    enum eImmediatePendingProgressState
    {
        None,
        Ready,
        FadingOut,
        FadedOut,
        FadingIn
    }

    /// <summary>
    /// Starts at Ready so that the first request can be accepted.
    /// </summary>
    eImmediatePendingProgressState immediatePendingProgressState = eImmediatePendingProgressState.Ready;
	/// <summary>
	/// Reset to zero on each fade-state transition and otherwise grows by elapsed.
	/// </summary>
	float immediatePendingProgressStateTimer = 0.0f;

    /// <summary>
    /// One reusable request slot. isInUse marks it as taken, and while it is taken both request
    /// methods refuse new work.
    /// </summary>
    public class PendingRequest
    {
        public List<StreamableScene> unload = new List<StreamableScene>();
        public List<StreamableScene> load = new List<StreamableScene>();
        public List<GameProgressionMarker> progress = new List<GameProgressionMarker>();
        public bool hasAnchor = false;
        public Vector3 anchorPosition = new Vector3();

        public SceneDefinition useSceneDefinition = null;
        /// <summary>
        /// A value of -1 means no custom period was given. The fade periods are passed to the fade
        /// manager as stored, and the blackout period is raised to at least one second in FadedOut.
        /// </summary>
        public float fadeOutPeriod = -1.0f;
        public float blackOutPeriod = -1.0f;
        public float fadeInPeriod = -1.0f;
        public bool doSoftResetAndPurgeBehindFade = false;

        public bool isInUse = false;

        /// <summary>
        /// Clears the lists, the periods, the scene definition and the soft-reset flag. hasAnchor
        /// and anchorPosition are not cleared, and are only written when a load list is supplied.
        /// </summary>
        public void Reset(bool active)
        {
            isInUse = active;
            fadeOutPeriod = -1.0f;
            blackOutPeriod = -1.0f;
            fadeInPeriod = -1.0f;
            unload.Clear();
            load.Clear();
            progress.Clear();
            useSceneDefinition = null;
            doSoftResetAndPurgeBehindFade = false;
		}

        /// <summary>
        /// Does nothing unless the slot is in use. The order is: optional soft reset, then unloads,
        /// then loads, then progress markers, then scene-definition data. Any soft reset therefore
        /// happens before the new streaming and progress are requested.
        /// </summary>
        public void ApplyRequests(MasterGameStatus masterGameStatus)
        {
			if (isInUse)
			{
                if (doSoftResetAndPurgeBehindFade)
                {
                    // The soft reset is only attempted once the game reports ready, so a request
                    // made while still initialising skips it.
                    if (AppManagerSomerville.IsGameReady)
                    {
                        AppManagerSomerville.singleton.DoSoftGameResetDuringFadedLevelTransition();
                    }
                }

                foreach (StreamableScene scene in unload)
                {
                    // Passing false to RequestLoadMainScene is how an unload is requested. The
                    // staging manager is told about each scene being unloaded.
                    AppManagerSomerville.singleton.streamManager.RequestLoadMainScene(scene, false);
                    AppManagerSomerville.singleton.LevelStagingManager.OnUnloadPreviousMainScene(scene);
                }

                foreach (StreamableScene scene in load)
                {
                    // Every loaded scene gets the same anchor, when one is set.
                    AppManagerSomerville.singleton.streamManager.RequestLoadMainScene(scene, true, hasAnchor, anchorPosition);
                }

                foreach (GameProgressionMarker marker in progress)
                {
                    masterGameStatus.SetGameProgress(marker, true);
                }

                if (useSceneDefinition)
                {
                    masterGameStatus.SetFromSceneDefinitionData(useSceneDefinition);
                }
            }
        }

        /// <summary>
        /// FadedOut uses this to decide whether to hold the blackout until streaming finishes.
        /// </summary>
        public bool ContainsStreamingRequests { get { return unload.Count > 0 || load.Count > 0; } }
    }
    PendingRequest pendingRequest = new PendingRequest();

    enum eState
    {
        None, InitialiseNewGame, GameInitialising, PlayingGame, GameEnding, GameDestroyed
    }

    /// <summary>
    /// Counts time spent in FadedOut since streaming was last seen busy. It is zeroed on entering
    /// FadedOut and again on every busy tick.
    /// </summary>
    float nonBusyTimer = 0.0f;

    eState state = eState.None;
    float stateTimer = 0.0f;
    /// <summary>
    /// Read by IsReady. It is never set back to false here, so it stays true for the rest of the
    /// object's life.
    /// </summary>
    bool gameIsReady = false;   // false until game fully initialised, processed after game initialisation to set as true (first iteration of the playing loop)
    bool destroyGame = false;   // flag to request the destruction of the entire current game session
    bool initialFadeInTriggered = false;

    GameItemInventory unassignedItemInventory;
    GameProgressionReloadPoint gameReloadPoint;
    StreamManager.SceneData gameReloadSceneData;
    /// <summary>
    /// Filled with the reload point's otherScenesRequired and cleared at the start of each new
    /// game.
    /// </summary>
    List<StreamableScene> reloadScenesLoadedButProgressIgnored = new List<StreamableScene>();

    //
    // tick functions
    public void OnStart(GameProgressionReloadPoint _gameReloadPoint)
    {
        // The real initialisation happens in the InitialiseNewGame case on the next OnUpdate.
        state                       = eState.InitialiseNewGame;
        gameReloadPoint             = _gameReloadPoint;
        // Cleared so that OnSceneLoad can capture the new reload scene's data once it streams in.
        gameReloadSceneData         = null;
        
        CameraManager.OnNewGameStarted();
        AppManagerSomerville.singleton.LevelStagingManager.OnGameStarted(gameReloadPoint);
    }

    public void OnUpdate(float elapsed)
    {
        var mainApp = AppManagerSomerville.singleton;

        // The occlusion manager is ticked in every state, not only during play.
        if (occlusionManager)
        {
            occlusionManager.OnUpdate(elapsed);
        }

        // Stays None unless a case picks a transition. The block after the switch uses it to
        // decide between changing state and growing stateTimer.
        eState next = eState.None;

        switch (state)
        {
            case eState.InitialiseNewGame:
            {
                    // This must run before progress is restored below, because OnStartGame
                    // replaces currentGameProgress with an empty list.
                    OnStartGame();

                    reloadScenesLoadedButProgressIgnored.Clear();

                    int startingLinearSceneIndex = 0;
                    SceneDefinition sceneDefinition = null;

                    // A scene launched from the editor takes priority for the linear index and the
                    // definition. If a reload point also exists, the definition is still replaced
                    // below by the linear entry at the returned index.
                    if (mainApp.EditorLaunchedScene)
                    {
                        startingLinearSceneIndex    = InitialiseLinearScenes(mainApp.EditorLaunchedScene);
                        sceneDefinition             = mainApp.EditorLaunchedSceneDefinition;
                    }
                    else
                    {
                        // With no reload point, InitialiseLinearScenes(null) returns 0 and sets
                        // the next linear index to 1.
                        startingLinearSceneIndex    = InitialiseLinearScenes(gameReloadPoint ? gameReloadPoint.mainScene : null);
                    }

                    if (gameReloadPoint)
                    {
                        // Covers every reload point up to this one, so markers from all earlier
                        // checkpoints are set again.
                        List<GameProgressionReloadPoint> reloadPoints = AppManagerSomerville.MasterGameDefinition.gameProgressionDefinitionMaster.FindAllReloadPointsUpToAndIncluding(gameReloadPoint);

                        if (gameReloadPoint.otherScenesRequired != null)
                        {
                            for (int i = 0; i < gameReloadPoint.otherScenesRequired.Count; ++i)
                            {
                                // The extra scenes are requested before the reload point's main
                                // scene and are recorded in the ignored-progress list.
                                var scene = gameReloadPoint.otherScenesRequired[i];
                                reloadScenesLoadedButProgressIgnored.Add(scene);
                                mainApp.streamManager.RequestLoadMainScene(scene, true);
                            }
                        }

                        mainApp.streamManager.RequestLoadMainScene(gameReloadPoint.mainScene, true);
                        
                        // gameplay scene initialisation

                        foreach (GameProgressionReloadPoint reloadPoint in reloadPoints)
                        {
                            // bit dodgy
                            for (int i = 0; i < reloadPoint.markersAlreadySet.Count; ++i)
                            {
                                // Passes false, which differs from the true used when applying
                                // requests during play.
                                SetGameProgress(reloadPoint.markersAlreadySet[i], false);
                            }
                        }

                        // NOW per-scene load progress!
                        // since we don't necessarily save progress until a game relaod point is passed, we save any progress made on each new load up until that point ..

                        if (AppManagerSomerville.singleton.platformManager.GetSaveManager().HasSaveLoaded())
                        {
                            GameSaveDataAndSettings saveData = AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData();
                            // NOW per-scene load progress!
                            for (int i = 0; i < saveData.progress.Length; ++i)
                            {
                                // Each saved progress name is resolved through the progression
                                // master. A name it cannot find is skipped silently.
                                string s = saveData.progress[i];
                                GameProgressionMarker progress = AppManagerSomerville.MasterGameDefinition.gameProgressionDefinitionMaster.FindProgressNamed(s);
                                if (progress)
                                {
                                    SetGameProgress(progress, false);
                                }
                            }
                        }

                        // set session level progress
                        // can also can fill in the progress state?
                        // core has takes on responsibility for caching the progress scripted mechanics like litter etc
                        var linear = mainApp.masterGameDefinition.currentSettings.LinearSceneArray;
                        // Guards the index. InitialiseLinearScenes returns 0 when nothing matches,
                        // so an empty linear array leaves the editor definition, or null, in
                        // place.
                        if (startingLinearSceneIndex >= 0 && startingLinearSceneIndex < linear.Count)
                        {
                            sceneDefinition = linear[startingLinearSceneIndex];
                        }
                    }
                    launchedFromScene = null;
                    initialFadeInTriggered = false;

                    // this gets invoked on the exit from PlayingGame state next frame ..
                    // at which point stuff gets fired off (now  (??) all the streaming has started)
                    // question here .. target scene files? or changed definitions?

                    launchedFromScene = sceneDefinition;
                    // If neither the editor nor a reload point supplied a definition, this
                    // receives null and only logs an error.
                    SetFromSceneDefinitionData(launchedFromScene);

                    next = eState.GameInitialising;
                }
            break;
            case eState.GameInitialising:
                {
                    // Play only begins once every queued stream request is idle. With a reload
                    // point, that includes the main scene and its other required scenes.
                    if (mainApp.streamManager.IsBusy() == false)
                    {
                        AppManagerSomerville.RequestRefreshSceneWhenInEditor = true;

                        // Switches the application focus only after streaming has gone idle.
                        mainApp.SetFocus(AppManager.eApplicationFocus.PlayingGame);

                        next = eState.PlayingGame;
                    }
                }
            break;
            case eState.PlayingGame:
                {
                    if (!initialFadeInTriggered)
                    {
                        // A definition with a bespoke fade-in uses its own duration. Otherwise,
                        // including when launchedFromScene is null, the standard fade-in period is
                        // used.
                        var duration =   launchedFromScene&&launchedFromScene.useBespokeFadeInPeriod ? launchedFromScene.bespokeFadeInPeriod : mainApp.screenFadeManager.standardFadeInPeriod;
                        mainApp.screenFadeManager.RequestFade(false, duration);
                        initialFadeInTriggered = true;
                    }

                    // Set on the first PlayingGame tick, which is after streaming finished and the
                    // fade-in was requested.
                    gameIsReady = true;

                    // Scene and progress requests only advance while playing. A request accepted
                    // in another state waits here with its slot in use.
                    UpdateProgressTransition(elapsed);

                    if (!AppManagerSomerville.singleton.RestartAlreadyPending())
                    {
                        // Death is either damage at or above the limit, or drowning. For example,
                        // with a 2 s wait at 60 fps, about 120 consecutive ticks in that condition
                        // pass before a restart is requested. Recovering resets the timer, and
                        // while a restart is already pending the timer is left unchanged.
                        if (currentPlayerStatus.playerDamageCurrentLevel >= currentPlayerStatus.playerDamageLimit || currentPlayerStatus.playerHasDrowned)
                        {
                            timeSincePlayerDied += elapsed;
                            if (timeSincePlayerDied >= AppManagerSomerville.singleton.gameSettings._waitPeriodAfterDeathBeforeFadeStarts)
                            {
                                AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint();
                            }
                        }
                        else
                        {
                            timeSincePlayerDied = 0.0f;
                        }
                    }

                    mainApp.gameSettings.worldManager.OnUpdate(elapsed);
                    entityManager.OnUpdate(elapsed);

                    // end game?
                    if (destroyGame)
                    {
                        destroyGame = false;
                        OnShutdownGame();
                        next = eState.GameEnding;
                    }

                }
                break;
            case eState.GameEnding:
                {
                    // ensure everything is destroyed and we can detect our global destroyed state (singletons burn in peace) ..
                    if (mainApp.streamManager.IsBusy() == false)
                    {
                        next = eState.GameDestroyed;
                    }
                }

                break;
        }

        // state switch
        if (next != eState.None)
        {
            if (mainApp.DebugAppManager)
            {
                DebugManager.PostMessage(string.Format("[MasterGameStatus] {0} -> {1}", state.ToString(), next.ToString()));
            }
            // stateTimer measures time spent in the current state and restarts on every
            // transition.
            state = next;
            stateTimer = 0.0f;
        }
        else
        {
            stateTimer += elapsed;
        }

        // The staging manager is ticked every frame, in every state, after the state logic.
        AppManagerSomerville.singleton.LevelStagingManager.OnUpdate(elapsed);
    }

    // game loop (performed only in the game when not in any overlay state)
    public void OnFixedUpdate()
    {
        if (state == eState.PlayingGame)
        {
            entityManager.OnFixedUpdate();
        }
    }
    public void OnLateUpdate(float elapsed)
    {
        if (state == eState.PlayingGame)
        {
            entityManager.OnLateUpdate(elapsed);
        }
    }

    // rendering stuff
    public void OnCameraPreRender()
    {
        if (state == eState.PlayingGame)
        {
            // do prepaint render here
            entityManager.OnCameraPreRender();
        }
    }

    //
    // utility

    void OnStartGame()
    {
        // Builds a fresh global inventory holding one of every catalogue item.
        // IsItemAvailableToOwn checks against this inventory.
        var app = AppManagerSomerville.singleton;

        app.gameSettings.OnStartGame();

        // default init esp for quest/debug in case empty
        currentGameProgress     = new List<GameProgressionMarker>();
        unassignedItemInventory = new GameItemInventory();
        unassignedItemInventory.DebugOwnerName = "**GlobalInventory**";
        foreach(var entry in app.gameItemManager.itemCatalogue)
        {
            unassignedItemInventory.AddItem(entry.itemID);
        }

        entityManager.OnStartGame();

        // The entity manager is started before the player status.
        currentPlayerStatus.OnStartGame();
    }

    void OnShutdownGame()
    {
        // unload all of the streamables
        AppManagerSomerville.singleton.streamManager.RemoveScenes(StreamableScene.eType.NonPersistant);

        // The non-persistent scene removal is requested first, then entities are shut down.
        // GameEnding waits for that removal to finish.
        entityManager.OnShutdownGame();
    }

#region Inventory
    // simple overloaded helper functions
    public bool IsItemAvailableToOwn(string id)
    {
        // Returns true while the global inventory still holds at least one of this id.
        return unassignedItemInventory.CountItems(id) > 0;
    }

    public bool IsItemOwnedByPlayer(string id)
    {
        return currentPlayerStatus.inventory.CountItems(id) > 0;
    }
    #endregion

    #region ProgressGetSet

    /// <summary>
    /// A null marker is ignored. A marker already present is not added again, but the exclusivity
    /// check still runs on every call. The checkNewProgressMade argument is not read in this body.
    /// </summary>
    public void SetGameProgress(GameProgressionMarker item, bool checkNewProgressMade = true)
    {
        if (item == null)
        {
            return;
        }

        if (!currentGameProgress.Contains(item))
        {
            currentGameProgress.Add(item);
        }

        // reduce the garbo a bit
        MasterGameDefinition master = AppManagerSomerville.MasterGameDefinition;

        if (master)
        {
            // Hands this object and the new marker to the progression master when a master
            // definition exists.
            master.gameProgressionDefinitionMaster.OnProgressSetCheckExclusivity(this, item);
        }

    }

    public void UnsetGameProgress(GameProgressionMarker item, bool debugEditorOnly = false)
    {
        // Only transient markers may be cleared normally. For any other marker the method shows an
        // error dialog and returns, unless debugEditorOnly is passed.
        if (!item.isTransientProgress && !debugEditorOnly)
        {
            DebugManager.PostErrorDialog("Progress Flag Not Allowed to Be Unset", string.Format("Trying to reset progress {0} !", item.name));
            return;
        }

        if (currentGameProgress.Contains(item))
        {
            currentGameProgress.Remove(item);

            if (DebugManager.IsDebugEnabled)
            {
                DebugManager.PostMessage(string.Format("UnsetGameProgress : {0}", item.name));
            }
        }
    }

    /// <summary>
    /// Removes the marker with no transient check and no message.
    /// </summary>
    public void DebugUnsetGameProgress(GameProgressionMarker item)
    {
        if (currentGameProgress.Contains(item))
        {
            currentGameProgress.Remove(item);
        }
    }

    public bool CheckGameProgress(GameProgressionMarker item)
    {
        return currentGameProgress.Contains(item);
    }

    public List<GameProgressionMarker> GetAllProgressMarkers()
    {
        // Returns the internal list itself, so any change a caller makes alters the session's
        // progress.
        return currentGameProgress;
    }

    public List<GameProgressionMarker> FindProgressMarkers(string[] progressStrings)
    {
        List<GameProgressionMarker> returnVal = new List<GameProgressionMarker>();

        for (int i = 0; i < progressStrings.Length; ++i)
        {
        }

        return returnVal;
    }
    #endregion

    #region old functions

    public bool IsReady()
    {
        // Turns false as soon as a destroy is requested, before shutdown actually runs.
        return gameIsReady && !destroyGame;
    }
    public bool IsInitialised()
    {
        // Becomes true once the first InitialiseNewGame tick has moved the state on.
        return state != eState.None && state != eState.InitialiseNewGame;
    }
    public void RequestDestroy()
    {
        // Only acted on during PlayingGame.
        destroyGame = true;
    }
    public bool IsDestroyed()
    {
        return state == eState.GameDestroyed;
    }

    void KillExistingEntities()
    {
    }

    /// <summary>
    /// Accepted only when the fade machine is Ready and the slot is free. Otherwise it returns
    /// false and nothing is stored. Without hideBehindScreenFade the request is applied at once and
    /// the slot is freed in the same call. With it, the slot stays in use, and the next PlayingGame
    /// tick starts the fade-out.
    /// </summary>
    public bool RequestSceneLoadingAndProgress(bool hideBehindScreenFade, 
                                               List<StreamableScene> unload, 
                                               List<StreamableScene> load,
                                               SceneDefinition useSceneDefinition,
                                               bool hasAnchor,
                                               Vector3 anchorPosition,
                                               List<GameProgressionMarker> progressToSet,
                                               bool useCustomFade = false, float fadeOutPeriod = -1.0f, float blackOutPeriod = -1.0f, float fadeInPeriod = -1.0f)
    {
        if (immediatePendingProgressState == eImmediatePendingProgressState.Ready && !pendingRequest.isInUse)
        {
            pendingRequest.Reset(true);

            // let definition override settings and set sensible hasAnchor param
            if (useSceneDefinition)
            {
                // A definition that forbids repositioning overrides any anchor passed in.
                if (useSceneDefinition.doNotRepositionThisScene)
                {
                    hasAnchor = false;
                }
                // The soft reset is only requested when a scene definition is given and the work
                // is hidden behind the fade.
                if (hideBehindScreenFade)
                {
                    pendingRequest.doSoftResetAndPurgeBehindFade = true;
                }
            }

            if (unload != null)
            {
                pendingRequest.unload.AddRange(unload);
            }

            if (load != null)
            {
                pendingRequest.load.AddRange(load);

                // The anchor is recorded only together with a load list.
                pendingRequest.hasAnchor = hasAnchor;
                pendingRequest.anchorPosition = anchorPosition;
            }
            
            pendingRequest.useSceneDefinition = useSceneDefinition;

            if (progressToSet != null)
            {
                pendingRequest.progress.AddRange(progressToSet);
            }

            // If we want to hide the streaming behind the fade then process after the fade out has completed ..
            // else (esp webgl) we can process the request immediately
            if (!hideBehindScreenFade)
            {
                pendingRequest.ApplyRequests(this);
                pendingRequest.Reset(false);
            }

            // Written after the immediate branch, so these periods only take effect when the
            // request stays pending for the fade path. Without useCustomFade they stay -1.
            if (useCustomFade)
            {
                pendingRequest.fadeOutPeriod = fadeOutPeriod;
                pendingRequest.blackOutPeriod = blackOutPeriod;
                pendingRequest.fadeInPeriod = fadeInPeriod;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Always goes through the fade path, since the slot is left in use. With no scenes, FadedOut
    /// waits only for the blackout period.
    /// </summary>
    public bool RequestBlackOutProgress(List<GameProgressionMarker> progressToSet,
                                        float fadeOutPeriod,
                                        float blackOutPeriod,
                                        float fadeInPeriod)
    {
        if (immediatePendingProgressState == eImmediatePendingProgressState.Ready && !pendingRequest.isInUse)
        {
            pendingRequest.Reset(true);

            pendingRequest.fadeOutPeriod = fadeOutPeriod;
            pendingRequest.blackOutPeriod = blackOutPeriod;
            pendingRequest.fadeInPeriod = fadeInPeriod;

            pendingRequest.progress.AddRange(progressToSet);

            return true;
        }

        return false;
    }


    /// <summary>
    /// Ready leads to FadingOut once the slot is taken. FadingOut re-requests the fade each tick
    /// and applies the request when fully faded out. FadedOut holds the black screen. FadingIn
    /// re-requests the fade-in and frees the slot when fully faded in, then returns to Ready.
    /// </summary>
    void UpdateProgressTransition(float elapsed)
    {
        eImmediatePendingProgressState next = eImmediatePendingProgressState.None;
        switch (immediatePendingProgressState)
        {
            case eImmediatePendingProgressState.Ready:
                if (pendingRequest.isInUse)
                {
                    next = eImmediatePendingProgressState.FadingOut;
                }
                break;

            case eImmediatePendingProgressState.FadingOut:
                AppManagerSomerville.singleton.screenFadeManager.RequestFade(true, pendingRequest.fadeOutPeriod);

                if (AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut())
                {
                    // Applying while the screen is fully black hides the scene swap and the soft
                    // reset.
                    pendingRequest.ApplyRequests(this);
                    nonBusyTimer = 0.0f;
                    next = eImmediatePendingProgressState.FadedOut;
                }
                break;

            case eImmediatePendingProgressState.FadedOut:
                if (pendingRequest.ContainsStreamingRequests)
                {
                    // Holding the timer at zero means the blackout is counted from when streaming
                    // goes idle, not from when the screen went black.
                    if (AppManagerSomerville.singleton.streamManager.IsBusy())
                    {
                        nonBusyTimer = 0.0f;
                    }
                }

                const float minimumScreenFadeBlackoutPeriod = 1.0f;

                // For example, with blackOutPeriod -1 the wait becomes 1 s. If streaming stays
                // busy for 3 s, fade-in starts about 1 s after it goes idle. The comparison comes
                // before the increment, so the switch happens one tick after the threshold is
                // reached.
                float blackPeriod = Mathf.Max(pendingRequest.blackOutPeriod, minimumScreenFadeBlackoutPeriod);
                if (nonBusyTimer >= blackPeriod)
                {
                    next = eImmediatePendingProgressState.FadingIn;
                }

                nonBusyTimer += elapsed;
                break;

            case eImmediatePendingProgressState.FadingIn:
                AppManagerSomerville.singleton.screenFadeManager.RequestFade(false, pendingRequest.fadeInPeriod);

                if (AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn())
                {
                    // Freeing the slot only after a full fade-in blocks new requests for the whole
                    // transition.
                    pendingRequest.Reset(false);
                    next = eImmediatePendingProgressState.Ready;
                }
                break;
        }

        if (next != eImmediatePendingProgressState.None)
        {
            immediatePendingProgressStateTimer = 0.0f;
            immediatePendingProgressState = next;
        }
        else
        {
            immediatePendingProgressStateTimer += elapsed;
        }
    }

    /// <summary>
    /// Keeps the SceneData of the reload point's main scene when it arrives. IsInReloadScene relies
    /// on this data.
    /// </summary>
    public void OnSceneLoad(StreamManager.SceneData sceneData)
    {
        DebugSceneControl.OnNewSceneLoaded();

        if (gameReloadPoint && gameReloadPoint.mainScene == sceneData.sceneInfo)
        {
            gameReloadSceneData = sceneData;
        }
    }

    /// <summary>
    /// Returns false with no reload point, or before that scene's data has been captured. Otherwise
    /// it matches the object's scene build index against the reload scene or one of its sub-scenes.
    /// </summary>
    public bool IsInReloadScene(GameObject gameObject)
    {
        if (!gameReloadPoint)
        {
            return false;
        }
        
        if (gameReloadSceneData != null)
        {
            if (gameObject.scene.buildIndex == gameReloadSceneData.buildIndex)
            {
                return true;
            }
            if (AppManagerSomerville.singleton.streamManager.IsSubSceneBuildIndex(gameReloadSceneData, gameObject.scene.buildIndex))
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Finds the first linear entry whose main scene file matches, returns its index, and sets the
    /// next linear index to one past it. For example, a match at index 3 returns 3 and sets next to
    /// 4. No match, or a null scene, returns 0 and sets next to 1.
    /// </summary>
    public int InitialiseLinearScenes(StreamableScene startingInScene)
    {
        int foundSceneIndex = 0;
        var app = AppManagerSomerville.singleton;
        app.streamManager.nextGameLinearSceneIndex = -1;

        if (startingInScene != null)
        {
            var defaultInSceneArray = app.masterGameDefinition.currentSettings.LinearSceneArray;
            for (int i = 0; i < defaultInSceneArray.Count; ++i)
            {
                if (defaultInSceneArray[i].mainSceneFile == startingInScene)
                {
                    foundSceneIndex = i;

                    // this can be overridden if for example the scene definition asset contains multiple scenes 
                    // ( "patching" a game iteration on the fly for towns etc iterations)
                    app.streamManager.nextGameLinearSceneIndex = foundSceneIndex + 1;

                    break;
                }
            }
        }
       
        if (app.streamManager.nextGameLinearSceneIndex == -1)
        {
            app.streamManager.nextGameLinearSceneIndex = 1;
        }

        return foundSceneIndex;
    }

    /// <summary>
    /// Finds the first linear entry that contains the object's scene name and outputs the entry
    /// after it. For example, with three entries and a match at index 2, index 3 is out of range,
    /// so the method returns false with null.
    /// </summary>
    public bool FindNextSceneAfterThis(GameObject currentSceneItem, out SceneDefinition nextScene)
    {
        var defaultInSceneArray = AppManagerSomerville.singleton.masterGameDefinition.currentSettings.LinearSceneArray;

        string scene_name = currentSceneItem.scene.name;

        int foundSceneIndex = -1;

        for (int i = 0; i < defaultInSceneArray.Count; ++i)
        {
            if (defaultInSceneArray[i].ContainedNamedScene(scene_name))
            {
                foundSceneIndex = i;
                break;
            }
        }

        if (foundSceneIndex != -1)
        {
            foundSceneIndex++;

            if (foundSceneIndex < defaultInSceneArray.Count)
            {
                nextScene = defaultInSceneArray[foundSceneIndex];
                return true;
            }
        }

        nextScene = null;
        return false;
    }

    #region ScreenfadeAndScenesStaging
    #endregion

    #region progressState

    /// <summary>
    /// Copies only the player environment into the player status. A null definition logs an error
    /// and changes nothing.
    /// </summary>
    public void SetFromSceneDefinitionData(SceneDefinition sceneDefinition)
    {
        if (sceneDefinition == null)
        {
            DebugManager.PostError("SetFromSceneDefinitionData no SceneDefinition found!");
            return;
        }
        
        currentPlayerStatus.playerEnvironment = sceneDefinition.playerEnvironment;
    }
    
    #endregion



    #endregion

    /// <summary>
    /// Seconds the player has spent continuously dead or drowned during PlayingGame. It is compared
    /// against the game settings' wait period before a restart is requested.
    /// </summary>
    float timeSincePlayerDied = 0f;


}

}
