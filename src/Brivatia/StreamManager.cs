/*
 * Keeps an append-only list of scene records, each with a wanted flag, a state and an order
 * number, and streams Unity scenes additively, one at a time, until the records match what callers
 * want. Request methods only mark a record wanted or unwanted and stamp it with a rising order
 * number. Each Update either advances the single in-flight record through its load or unload state
 * machine or, when nothing is in flight, picks the pending record with the lowest order number and
 * starts it. Loads hold activation back until Unity reports 0.9 progress, and activation and the
 * post-unload asset release are delayed or skipped while the game is visible. An optional OnGUI
 * overlay draws per-scene state colours and the slowest activations seen.
 */
using System.Collections.Generic;
using Brivatia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.HighDefinition;
using System;

namespace brivatia
{
    public class StreamManager : MonoBehaviour
    {
        /// <summary>
        /// Optional; when set, Update writes IsBusy into its loadingOccurring flag every frame.
        /// </summary>
        public LoadingIconUI loadingIcon;

        /// <summary>
        /// Signature of onNextSceneLoadStarted, which runs just before each LoadSceneAsync call.
        /// </summary>
        public delegate void OnNextSceneLoadStarted();

        /// <summary>
        /// Per-scene record; records are only ever appended to scenes and never removed, so an
        /// index into that list stays valid for the manager's lifetime.
        /// </summary>
        public class SceneData
        {
            public StreamableScene sceneInfo;
            /// <summary>
            /// The target set by requests; UpdateNewRequests and UpdateLoading move currentState
            /// toward it.
            /// </summary>
            public bool wantLoaded;
            public eSceneState currentState;
            /// <summary>
            /// Copied from the Unity scene after activation and -1 until then; the build-index
            /// lookups use it to map a loaded Unity scene back to its record.
            /// </summary>
            public int buildIndex = -1;
            public int orderNumber = -1;        // order to process the data
            public bool hasAnchorPosition = false;
            public Vector3 anchorPosition;
            public bool wasRelocated = false;

            /// <summary>
            /// Only notLoaded counts; a record part-way through loading or unloading returns false.
            /// </summary>
            public bool IsNotLoaded()
            {
                if (currentState == StreamManager.eSceneState.notLoaded)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// currentAsyncSceneIndex points into this list.
        /// </summary>
        private List<SceneData> scenes = new List<SceneData>();
        /// <summary>
        /// Index of the one record whose load or unload is in progress, or -1 when idle; while it
        /// is set, no new request is started.
        /// </summary>
        private int currentAsyncSceneIndex = -1;
        /// <summary>
        /// The operation from LoadSceneAsync, UnloadSceneAsync or UnloadUnusedAssets that the
        /// in-flight record is waiting on.
        /// </summary>
        private AsyncOperation currentAsyncOperation = null;

        /// <summary>
        /// The stable states are notLoaded, loadedAndReady and EDITOR_LAR; the others are steps
        /// that UpdateLoading walks through at most one per frame, and none only marks "no change"
        /// inside UpdateLoading.
        /// </summary>
        public enum eSceneState
        {
            none,
            notLoaded,
            startLoad,
            loading,
            loaded,
            activating,
            loadedAndReady,
            startUnload,
            unloading,
            EDITOR_LAR,
            EDITOR_startUnload,
            unloadingResources,
            delayBeforeActivating,
            delayBeforeLoadedAndReady
        }

        /// <summary>
        /// Pixel margin of the debug overlay from the chosen screen corner.
        /// </summary>
        public Vector2 alignOffset = new Vector2(8, 8);

        public enum eAlign
        {
            None,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        public eAlign align = eAlign.TopRight;

        public int lineLength = 512;
        /// <summary>
        /// Height in pixels of one overlay row; group blocks are two rows high and stall rows one.
        /// </summary>
        public int lineHeight = 24;
        public int lineGap = 2;

        /// <summary>
        /// With forceSlowLoading on, Update runs the streaming logic at most once per this many
        /// seconds, so each state step can be watched.
        /// </summary>
        const float debugSlowTime = 0.2f;
        private float debugTimer = 0.0f;

        [Header("Debug Visuals")]
        public bool showVerboseDebug = false;
        public bool forceSlowLoading = false;

        /// <summary>
        /// Indexed by state value modulo the list length, so a short list wraps; an empty list
        /// gives red for every state.
        /// </summary>
        public List<Color> debugStateColours;
        private bool debugStreamManager
        {
            get { return HelperEditorSettings.DebugShowStreamingDebug; }
        }
        private bool ShowDebug
        {
            get
            {
                return (showVerboseDebug || debugStreamManager);
            }
        }

        /// <summary>
        /// The next order number to hand out; it starts at 1 and grows by one per accepted change,
        /// so a lower number means an older request.
        /// </summary>
        private int currentLoadOrderIndex = 1;

        public int nextGameLinearSceneIndex
        {
            get;
            set;
        }

        Color MainGroupColour = new Color(1f, 0f, 0f, 0.25f);
        Color SubGroupColour = new Color(0f, 0f, 1f, 0.25f);

        private void OnEnable()
        {
            // Sets Unity's global background loading priority to High whenever this component is
            // enabled, giving async loads more time per frame.
            Application.backgroundLoadingPriority = ThreadPriority.High;
        }

        /// <summary>
        /// Called each time a load is about to start, before LoadSceneAsync.
        /// </summary>
        public OnNextSceneLoadStarted onNextSceneLoadStarted;

        private void Update()
        {
            float elapsed = Time.deltaTime;
            // Frames where the slow-down timer has not yet run out return early and skip both the
            // state machine and the loading icon update.
            if (forceSlowLoading)
            {
                debugTimer -= elapsed;
                if (debugTimer > 0.0f)
                {
                    return;
                }
                debugTimer = debugSlowTime;
            }
            // In-flight work takes the whole frame, and a new request is picked only when
            // UpdateLoading reports idle, so at most one scene is loading or unloading at any
            // time.
            if (!UpdateLoading(elapsed))
            {
                UpdateNewRequests(elapsed);
            }

            if (loadingIcon)
            {
                bool busy = IsBusy();
                loadingIcon.loadingOccurring = busy;
            }
        }

        /// <summary>
        /// Worst activation time per scene, held to TotalWorstStallsToShow entries by
        /// DebugProcessLevelLoadingInfo.
        /// </summary>
        Dictionary<StreamableScene, float> worstSceneStallDictionary = new Dictionary<StreamableScene, float>();
        private bool StallingDebugInfoUpdated { get; set; }

        /// <summary>
        /// Unity's AsyncOperation progress stops at 0.9 while allowSceneActivation is false, so
        /// this value means the data is in memory and waiting to be activated.
        /// </summary>
        const float PROGRESS_AMOUNT_THAT_MEANS_LOADED = 0.9f;
        /// <summary>
        /// Countdown shared by both delay states; each UpdateLoading call in a delay state takes
        /// one off.
        /// </summary>
        private int waitFrames;
        private float DebugStopwatchStartTime;

        private bool sceneSettingsCreated = false;
        /// <summary>
        /// Scene file names without folder or extension, filled once by EnsureSceneSettingCreated.
        /// </summary>
        private List<string> _ScenesInBuild;

        /// <summary>
        /// True only when every axis is within 0.001 in absolute value; for example (0.0005, 0,
        /// -0.0009) can be ignored but (0.002, 0, 0) cannot.
        /// </summary>
        public static bool RelocationOffsetSmallEnoughToIgnore(Vector3 offset)
        {
            if (Mathf.Abs(offset.x) > 0.001f)
            {
                return false;
            }
            if (Mathf.Abs(offset.y) > 0.001f)
            {
                return false;
            }
            if (Mathf.Abs(offset.z) > 0.001f)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Visible means the screen fade is fully in and the game is ready, unpaused and not
        /// shutting down; the loading and unloading steps hold back heavy work while this is true.
        /// </summary>
        private bool IsGameLiveAndVisible()
        {
            return AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn() && AppManagerSomerville.IsGameReadyAndNotPausedOrShuttingDown;
        }

        private void DebugStopWatchStart()
        {
            DebugStopwatchStartTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// message is a format string whose {0} receives the elapsed seconds, coloured yellow above
        /// 0.1 s and cyan otherwise. It is posted only when streaming debug is on and the game is
        /// visible, but the raw seconds are always returned for stall tracking.
        /// </summary>
        private float DebugStopWatchStop(string message, bool resetStartTime)
        {
            float timeNow = Time.realtimeSinceStartup;
            float timetaken = timeNow - DebugStopwatchStartTime;
            Color colourOfNumber = timetaken > 0.1f ? Color.yellow : Color.cyan;
            string strTiming = UnityUtils.AddRichTextColourTag(string.Format("{0:0.00}s", timetaken), colourOfNumber);
            if (HelperEditorSettings.DebugShowStreamingDebug && IsGameLiveAndVisible())
            {
                DebugManager.PostMessage(string.Format(message, strTiming));
            }

            // Resetting the start lets consecutive calls time successive segments.
            if (resetStartTime)
            {
                DebugStopwatchStartTime = timeNow;
            }
            return timetaken;
        }

        /// <summary>
        /// Advances the in-flight record by at most one state per call. It returns true whenever a
        /// record is in flight, even if its state did not change, which stops Update from starting
        /// another request; it returns false when idle.
        /// </summary>
        private bool UpdateLoading(float elapsed)
        {
            if (currentAsyncSceneIndex != -1)
            {
                if (currentAsyncSceneIndex < 0 || currentAsyncSceneIndex > scenes.Count)
                {
                    DebugManager.PostError(string.Format("Illegal currentAsyncSceneIndex {0} !", currentAsyncSceneIndex, true));
                    return false;
                }

                var scene = scenes[currentAsyncSceneIndex];
                // Stays none when the record should keep its state this frame; only a different
                // value is written back below.
                var nextState = eSceneState.none;
                switch (scene.currentState)
                {
                    case eSceneState.startLoad:
                        {
                            if (onNextSceneLoadStarted != null)
                            {
                                onNextSceneLoadStarted.Invoke();
                            }

                            // Additive mode keeps the scenes that are already streamed in loaded.
                            currentAsyncOperation = SceneManager.LoadSceneAsync(scene.sceneInfo.SceneName, LoadSceneMode.Additive);
                            // With no operation there is nothing to wait on, so the slot is
                            // released at once; the chosen state is still written to this record
                            // below because scene was fetched beforehand.
                            if (currentAsyncOperation == null)
                            {
                                currentAsyncSceneIndex = -1;
                                if (IsGameLiveAndVisible())
                                {
                                    Debug.Log("Delaying loadedAndReady!");
                                    waitFrames = 20;
                                    nextState = eSceneState.delayBeforeLoadedAndReady;
                                }
                                else
                                {
                                    nextState = eSceneState.loadedAndReady;
                                }
                            }
                            else
                            {
                                // Holding activation keeps the scene from going live until the
                                // loaded step decides when.
                                currentAsyncOperation.allowSceneActivation = false;
                                nextState = eSceneState.loading;
                            }
                        }
                        break;
                    case eSceneState.delayBeforeLoadedAndReady:
                        {
                            waitFrames--;
                            if (waitFrames <= 0)
                            {
                                nextState = eSceneState.loadedAndReady;
                            }

                        }
                        break;
                    case eSceneState.loading:
                        {
                            // The value is checked for exact equality with 0.9, the value Unity
                            // reports once loading has finished but activation is held.
                            if (currentAsyncOperation.progress == PROGRESS_AMOUNT_THAT_MEANS_LOADED)
                            {
                                nextState = eSceneState.loaded;
                            }
                        }
                        break;
                    case eSceneState.loaded:
                        {
                            // While the player can see the game, activation waits 20 frames;
                            // otherwise it is released at once and the stopwatch starts timing it.
                            if (IsGameLiveAndVisible())
                            {
                                waitFrames = 20;
                                nextState = eSceneState.delayBeforeActivating;
                            }
                            else
                            {
                                DebugStopWatchStart();
                                currentAsyncOperation.allowSceneActivation = true;
                                nextState = eSceneState.activating;
                            }
                        }
                        break;
                    case eSceneState.delayBeforeActivating:
                        {
                            waitFrames--;
                            if (waitFrames <= 0)
                            {
                                DebugStopWatchStart();
                                currentAsyncOperation.allowSceneActivation = true;
                                nextState = eSceneState.activating;
                            }
                        }
                        break;
                    case eSceneState.activating:
                        {
                            // A null operation also counts as finished.
                            if (currentAsyncOperation == null || currentAsyncOperation.isDone)
                            {
                                // print a nice title
                                float sceneTimeTaken = DebugStopWatchStop(UnityUtils.AddRichTextColourTag(scene.sceneInfo.SceneName, Color.cyan) + " activated in {0}", true);
                                if (IsGameLiveAndVisible())
                                {
                                    // Only activations the player could see, and that took longer
                                    // than 0.18 s, go into the stall table; for example 0.25 s
                                    // qualifies and 0.15 s does not.
                                    if (sceneTimeTaken > MinimumStallPeriodToReport && DebugProcessLevelLoadingInfo(scene.sceneInfo, sceneTimeTaken))
                                    {
                                        StallingDebugInfoUpdated = true;
                                    }
                                }

                                if (showVerboseDebug)
                                {
                                    DebugManager.PostMessage("Activated level ...");
                                    DebugManager.PostMessage(string.Format("scene.sceneInfo.SceneName {0}", scene.sceneInfo.SceneName));
                                }
                                // Looked up by name to read the build index and, for a master
                                // scene, to make it the active scene that receives newly created
                                // objects.
                                Scene unity_scene = SceneManager.GetSceneByName(scene.sceneInfo.SceneName);

                                if (!unity_scene.IsValid())
                                {
                                    DebugManager.PostError(string.Format("SceneManager.GetSceneByName {0} failed", scene.sceneInfo.SceneName));
                                }
                                else
                                {
                                    if (scene.sceneInfo.IsMasterScene)
                                    {
                                        // this was a master scene
                                        SetActiveScene(scene, unity_scene);
                                    }
                                    scene.buildIndex = unity_scene.buildIndex;
                                }
                                // Freeing the slot here lets UpdateNewRequests start the next
                                // request on the following frame.
                                currentAsyncOperation = null;
                                currentAsyncSceneIndex = -1;

                                if (showVerboseDebug)
                                {
                                    DebugManager.PostMessage(string.Format("level is build index {0}, OnLoadComplete ...", scene.buildIndex));
                                }
                                OnLoadComplete(scene);

                                if (showVerboseDebug)
                                {
                                    DebugManager.PostMessage(string.Format("Stream Manager OK !!!"));
                                }

                                // The staging manager hears true for a finished load; both unload
                                // endings call it with false.
                                AppManagerSomerville.singleton.LevelStagingManager.OnMainSceneLoadedInStreamManager(scene.sceneInfo, true);
                                nextState = eSceneState.loadedAndReady;
                            }
                        }
                        break;
                    case eSceneState.startUnload:
                        {
                            if (RequestReleaseUnusedAssets)
                            {
                                RequestReleaseUnusedAssets = false;
                            }

                            // Runs before UnloadSceneAsync, while the scene can still be found by
                            // name.
                            SomervilleUtils.UnparentEntitiesParentedToGeoInScene(SceneManager.GetSceneByName(scene.sceneInfo.SceneName), true);
                            currentAsyncOperation = SceneManager.UnloadSceneAsync(scene.sceneInfo.SceneName);
                            nextState = eSceneState.unloading;
                        }
                        break;
                    // Records in EDITOR_LAR skip Unity unloading entirely: they become notLoaded
                    // and free the slot at once.
                    case eSceneState.EDITOR_startUnload:
                        {
                            currentAsyncSceneIndex = -1;
                            nextState = eSceneState.notLoaded;
                        }
                        break;
                    case eSceneState.unloading:
                        {
                            if (currentAsyncOperation == null || currentAsyncOperation.isDone)
                            {
                                float totalLightmapsLoaded;
                                float pendingLightmapRequests;
                                // pendingLightmapRequests receives the count of records still
                                // loaded but no longer wanted, and totalLightmapsLoaded the count
                                // of wanted records not yet loaded; this record is in unloading,
                                // so it counts in neither.
                                CountPendingRequests(out totalLightmapsLoaded, out pendingLightmapRequests);
                                bool canReleaseMemory = true;

                                // For example, with two scenes unwanted, the first to finish sees
                                // one more unload queued and skips the release, and only the last
                                // one releases assets (if the game is not visible).
                                if (IsGameLiveAndVisible() || pendingLightmapRequests > 0f)
                                {
                                    // only release memory when the game is not visible and no further unloads are pending
                                    canReleaseMemory = false;
                                }

                                if (!canReleaseMemory)
                                {
                                    currentAsyncSceneIndex = -1;
                                    nextState = eSceneState.notLoaded;
                                    AppManagerSomerville.singleton.LevelStagingManager.OnMainSceneLoadedInStreamManager(scene.sceneInfo, false);
                                }
                                else
                                {
                                    if (HelperEditorSettings.DebugShowStreamingDebug)
                                    {
                                        DebugManager.PostMessage(string.Format("Resources.UnloadUnusedAssets:{0} {1} {2}", scene.sceneInfo.SceneName, totalLightmapsLoaded, pendingLightmapRequests));
                                    }

                                    // UnloadUnusedAssets is itself asynchronous, so the record
                                    // waits in unloadingResources until it completes.
                                    currentAsyncOperation = Resources.UnloadUnusedAssets();

                                    nextState = eSceneState.unloadingResources;
                                }
                            }
                        }
                        break;
                    case eSceneState.unloadingResources:
                        {
                            if (currentAsyncOperation == null || currentAsyncOperation.isDone)
                            {
                                currentAsyncSceneIndex = -1;
                                nextState = eSceneState.notLoaded;
                                AppManagerSomerville.singleton.LevelStagingManager.OnMainSceneLoadedInStreamManager(scene.sceneInfo, false);
                            }
                        }
                        break;
                }

                if (nextState != eSceneState.none)
                {
                    if (debugStreamManager && showVerboseDebug && scene.sceneInfo)
                    {
                        DebugManager.PostMessage(string.Format("StreamManager {0} -> {1}", scene.sceneInfo.name, nextState.ToString()));
                    }
                    scene.currentState = nextState;

                    AppManagerSomerville.RequestRefreshSceneWhenInEditor = true;
                }

                // True even when nothing changed, so new requests stay blocked until the slot is
                // freed.
                return true;
            }
            return false;
        }

        private void ReportAllEntitiesInScene(Scene unity_scene)
        {
        }

        /// <summary>
        /// Returns the requested target, not the actual state; a scene that was never requested
        /// returns false.
        /// </summary>
        public bool IsSceneWanted(StreamableScene streamableScene) 
        {
            for (int i = 0; i < scenes.Count; i++)
            {
                SceneData sceneData = scenes[i];
                if (sceneData.sceneInfo == streamableScene)
                {
                    return sceneData.wantLoaded;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the work still to do: loadRemaining is the number of wanted records in notLoaded,
        /// and unloadRemaining the number of unwanted records still at a stable loaded state.
        /// Records in mid-transition count in neither.
        /// </summary>
        private void CountPendingRequests(out float loadRemaining, out float unloadRemaining)
        {
            loadRemaining = 0;
            unloadRemaining = 0;
            for (int i = 0; i < scenes.Count; i++)
            {
                SceneData check = scenes[i];
                if (check.wantLoaded)
                {
                    if (check.currentState == eSceneState.notLoaded)
                    {
                        loadRemaining += 1f;
                    }
                }
                else
                {
                    bool atStableState = (check.currentState == eSceneState.loadedAndReady
                        || check.currentState == eSceneState.EDITOR_LAR);

                    if (atStableState)
                    {
                        unloadRemaining += 1f;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the single pending load or unload with the smallest orderNumber. A winning
        /// candidate clears the other kind, so only one index is set; for example, a pending unload
        /// at 5 and a load at 3 gives the load. On equal numbers the earlier list entry wins
        /// because the comparison is strict.
        /// </summary>
        private void UpdateNewRequests(float elapsed)
        {
            int loadAtIndex = -1;
            int unloadAtIndex = -1;

            int bestOrderIndex = -1;

            for (int i = 0; i < scenes.Count; i++)
            {
                SceneData check = scenes[i];
                if (check.wantLoaded)
                {
                    if (check.currentState == eSceneState.notLoaded)
                    {
                        if (bestOrderIndex == -1 || bestOrderIndex > check.orderNumber)
                        {
                            loadAtIndex = i;
                            unloadAtIndex = -1;
                            bestOrderIndex = check.orderNumber;
                        }
                    }
                }
                else
                {
                    bool atStableState = (check.currentState == eSceneState.loadedAndReady
                        || check.currentState == eSceneState.EDITOR_LAR);

                    if (atStableState)
                    {
                        if (bestOrderIndex == -1 || bestOrderIndex > check.orderNumber)
                        {
                            unloadAtIndex = i;
                            loadAtIndex = -1;
                            bestOrderIndex = check.orderNumber;
                        }
                    }

                }
            }

            if (unloadAtIndex != -1)
            {
                RequestUnload(unloadAtIndex);
            }
            else if (loadAtIndex != -1)
            {
                RequestLoad(loadAtIndex);
            }
        }

        /// <summary>
        /// Only claims the slot and marks the record; LoadSceneAsync is called on the next frame's
        /// UpdateLoading.
        /// </summary>
        private void RequestLoad(int index)
        {
            var scene = scenes[index];
            currentAsyncSceneIndex = index;

            scene.currentState = eSceneState.startLoad;

            if (debugStreamManager && showVerboseDebug)
            {
                DebugManager.PostMessage(string.Format("RequestLoad {0}", index));
            }
        }

        /// <summary>
        /// Claims the slot like RequestLoad, but an EDITOR_LAR record takes the EDITOR_startUnload
        /// path, which bypasses Unity unloading.
        /// </summary>
        private void RequestUnload(int index)
        {
            var scene = scenes[index];
            currentAsyncSceneIndex = index;
            if (scene.currentState == eSceneState.EDITOR_LAR)
            {
                scene.currentState = eSceneState.EDITOR_startUnload;
            }
            else
            {
                scene.currentState = eSceneState.startUnload;
            }

            if (debugStreamManager && showVerboseDebug)
            {
                DebugManager.PostMessage(string.Format("RequestUnload {0}", index));
            }
        }

        /// <summary>
        /// Linear search; returns -1 when the scene has no record.
        /// </summary>
        private int FindSceneIndex(StreamableScene scene)
        {
            for (int i = 0; i < scenes.Count; i++)
            {
                if (scenes[i].sceneInfo == scene)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Sub scenes take the same request path as main scenes, with no anchor.
        /// </summary>
        public void ExternalRequestLoadSubScene(StreamableScene scene, bool wantLoaded)
        {
            RequestLoadScene(scene, wantLoaded, false, Vector3.zero);
        }

        public void RequestLoadMainScene(StreamableScene scene, bool wantLoaded, bool hasAnchorPoint, Vector3 anchorPoint)
        {
            RequestLoadScene(scene, wantLoaded, hasAnchorPoint, anchorPoint);
        }

        public void RequestLoadMainScene(StreamableScene scene, bool wantLoaded)
        {
            RequestLoadMainScene(scene, wantLoaded, false, Vector3.zero);
        }

        /// <summary>
        /// Builds the name list once, from build index 1 upward, so the scene at index 0 is never
        /// in it. Each path is cut to the text between the last '/' and the last '.', so
        /// Assets/Scenes/Forest.unity becomes Forest.
        /// </summary>
        private void EnsureSceneSettingCreated()
        {
            if (sceneSettingsCreated)
            {
                return;
            }
            sceneSettingsCreated = true;
            _ScenesInBuild = new List<string>();

            for (int i = 1; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                var scenePath = SceneUtility.GetScenePathByBuildIndex(i);
                int lastSlash = scenePath.LastIndexOf("/");
                _ScenesInBuild.Add(scenePath.Substring(lastSlash + 1, scenePath.LastIndexOf(".") - lastSlash - 1));
            }
        }

        /// <summary>
        /// Uses the same name list, so the scene at build index 0 reports false.
        /// </summary>
        public bool IsSceneInBuild(StreamableScene scene)
        {
            EnsureSceneSettingCreated();
            if (!_ScenesInBuild.Contains(scene.SceneName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records only the wish; nothing is loaded here. A null scene or name is logged and
        /// ignored, a load of a scene missing from the build shows an error dialog and is dropped,
        /// and an unload of a scene with no record is ignored without creating one. Repeating the
        /// current wish returns early, so the first request's order number and anchor are kept.
        /// </summary>
        private void RequestLoadScene(StreamableScene scene, bool wantLoaded, bool hasAnchorPoint, Vector3 anchorPoint)
        {
            EnsureSceneSettingCreated();

            if (scene == null || scene.SceneName == null)
            {
                Debug.LogError("Bad StreamableScene found\n");
                return;
            }

            if (wantLoaded)
            {
                if (!_ScenesInBuild.Contains(scene.SceneName))
                {
                    DebugManager.PostErrorDialog("Scene not included in build", string.Format("{0} needs to be added to build", scene.SceneName), "ok", true);
                    return;
                }
            }

            int index = FindSceneIndex(scene);
            if (index == -1)
            {
                if (!wantLoaded)
                {
                    return;
                }
                index = AddNewSceneData(scene);
            }

            var sceneData = scenes[index];
            if (sceneData.wantLoaded == wantLoaded)
            {
                return;
            }
            sceneData.wantLoaded = wantLoaded;
            // A changed wish gets a fresh order number, so a scene switched between wanted and
            // unwanted is queued behind requests made before the switch.
            sceneData.orderNumber = currentLoadOrderIndex;
            sceneData.hasAnchorPosition = hasAnchorPoint;
            sceneData.anchorPosition = anchorPoint;

            currentLoadOrderIndex += 1;
        }

        /// <summary>
        /// True while a record is in flight, or while any wanted record is notLoaded or any
        /// unwanted record is still loaded. These are the same conditions UpdateNewRequests looks
        /// for, so false means there is nothing left to start.
        /// </summary>
        public bool IsBusy()
        {
            if (currentAsyncSceneIndex != -1)
            {
                return true;
            }

            for (int i = 0; i < scenes.Count; i++)
            {
                SceneData check = scenes[i];
                if (check.wantLoaded)
                {
                    if (check.currentState == eSceneState.notLoaded)
                    {
                        return true;
                    }
                }
                else
                {
                    bool atStableState = (check.currentState == eSceneState.loadedAndReady
                        || check.currentState == eSceneState.EDITOR_LAR
                        );

                    if (atStableState)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A new record starts unwanted and notLoaded; RequestLoadScene creates one only for a
        /// load, so its wish check then sees a change and stamps the order.
        /// </summary>
        private int AddNewSceneData(StreamableScene scene)
        {
            SceneData data = new SceneData();
            data.sceneInfo = scene;
            data.currentState = eSceneState.notLoaded;
            data.wantLoaded = false;
            data.buildIndex = -1;
            scenes.Add(data);

            return scenes.Count - 1;
        }

        /// <summary>
        /// Marks each record of the given type unwanted, and the unloads happen over later frames.
        /// Unwanting never adds a record, so the list is not changed while this loop walks it.
        /// </summary>
        public void RemoveScenes(StreamableScene.eType type)
        {
            foreach (var data in scenes)
            {
                if (data.sceneInfo.type == type)
                {
                    RequestLoadMainScene(data.sceneInfo, false);
                }
            }
        }

        /// <summary>
        /// Returns the live list itself, so callers see later state changes.
        /// </summary>
        public List<SceneData> GetDebugInfo()
        {
            return scenes;
        }

        /// <summary>
        /// For example, with four colours, state value 5 maps to index 1.
        /// </summary>
        private Color GetStateColour(eSceneState state)
        {
            Color colourOut = Color.red;
            if (debugStateColours.Count > 0)
            {
                colourOut = debugStateColours[ (int)(state) % debugStateColours.Count ] ;
            }
            return colourOut;
        }

        const int gui_width = 1024;
        const int gui_width_subgroup = 9;
        /// <summary>
        /// Draws a block two rows high, with the title on top and one numbered cell per scene
        /// coloured by state, or black if the scene has no record. Width is count × 10 + 1 pixels,
        /// at least 81: 3 scenes give 81 and 10 give 101. Returns the x just past the block so
        /// callers can place groups side by side.
        /// </summary>
        private float ShowGroupDebug(string title, Color bgColour, List<StreamableScene> scenesInGroup, float ox, float oy)
        {
            title = title.Replace("subSceneGroup_", "");
            string label ;

            Color colour;
            float margin = 1f;
            float group_width = (scenesInGroup.Count * (gui_width_subgroup + margin)) + margin;
            group_width = Mathf.Max((8 * (gui_width_subgroup + margin)) + margin, group_width);

            DebugManager.OnGUIDrawRect(new Rect(ox, oy, group_width, lineHeight * 2), bgColour, title);
            for (int i = 0; i < scenesInGroup.Count; i++)
            {
                // Cells are right-aligned: they start 10 pixels per scene in from the block's
                // right edge.
                float tx = ox + group_width - scenesInGroup.Count* 10;
                label = string.Format("{0}", i + 1);

                StreamableScene subScene = scenesInGroup[i];
                var data = FindSceneData(subScene);
                if (data != null)
                {
                    colour = GetStateColour(data.currentState);
                }
                else
                {
                    colour = Color.black;
                }

                DebugManager.OnGUIDrawRect(new Rect(i * (gui_width_subgroup + margin) + tx, oy + lineHeight + 1, gui_width_subgroup, lineHeight - 2), colour, label);
            }
            return ox+group_width;

        }

        #region STALLING_PERFORMANCE_STUFF
        const int StallGUIWidth = 512;
        const int TotalWorstStallsToShow = 5;

        // ignore load time values below this
        const float MinimumStallPeriodToReport = 0.18f;

        /// <summary>
        /// Counts the entries whose time is at least the given time.
        /// </summary>
        private int TotalEntriesSameOrWorse(float time)
        {
            int total = 0;
            foreach(var stall in worstSceneStallDictionary)
            {
                if (stall.Value >= time)
                {
                    total++;
                }
            }
            return total;
        }

        /// <summary>
        /// Removes the entry with the smallest time; on ties the first one found goes, and an empty
        /// table is left unchanged.
        /// </summary>
        private void RemoveSmallestStall()
        {
            StreamableScene key = null;
            float keyTime = 0;
            foreach (var stall in worstSceneStallDictionary)
            {
                if (key == null || stall.Value < keyTime)
                {
                    key = stall.Key;
                    keyTime = stall.Value;
                }
            }
            if (key)
            {
                worstSceneStallDictionary.Remove(key);
            }
        }

        /// <summary>
        /// Keeps the five worst activation times, one per scene, and returns true when the table
        /// changed. A new scene enters only if fewer than five entries are at least as slow,
        /// evicting the smallest entry when the table is full; a known scene updates only on a
        /// larger time. For example, with 0.9, 0.8, 0.7, 0.6 and 0.5 recorded, a new 0.65 finds
        /// three entries at least as slow, so it enters and 0.5 is dropped.
        /// </summary>
        private bool DebugProcessLevelLoadingInfo(StreamableScene scene, float loadTime)
        {
            if (!worstSceneStallDictionary.ContainsKey(scene))
            {
                if (TotalEntriesSameOrWorse(loadTime) >= TotalWorstStallsToShow)
                {
                    // too small amongst the biggest entries so ignore
                    return false;
                }

                if (worstSceneStallDictionary.Count >= TotalWorstStallsToShow)
                {
                    // remove last item because we will add a new one below
                    RemoveSmallestStall();
                }

                worstSceneStallDictionary.Add(scene, loadTime);
                return true;
            }

            if (worstSceneStallDictionary[scene] < loadTime)
            {
                worstSceneStallDictionary[scene] = loadTime;
                return true;
            }
            return false;
        }

        private void UpdateLevelStallInfo()
        {
            int totalEntries = worstSceneStallDictionary.Count;
        }

        private void ShowStallingDebug(float ox, float oy)
        {
            if (StallingDebugInfoUpdated)
            {
                StallingDebugInfoUpdated = false;
                UpdateLevelStallInfo();
            }

            if (worstSceneStallDictionary.Count == 0)
            {
                // no stalls
                return;
            }

            // leave space for total stall info
            float tx = ox;
            // The header is placed count + 1 rows above oy, so the last entry row ends just above
            // oy.
            float ty = oy;
            ty -= lineHeight * (worstSceneStallDictionary.Count + 1);

            DebugManager.OnGUIDrawRect(
                    new Rect(tx, ty, StallGUIWidth, lineHeight - 2),
                    new Color(1f, 0f, 0f, 0.25f),
                    string.Format("Top #{0} Worst scene stalls over {1:0.00}s during open play so far", TotalWorstStallsToShow, MinimumStallPeriodToReport)
                    );

            ty += lineHeight;
            int index = 0;
            // Rows follow dictionary enumeration order and are not sorted by time.
            foreach (var item in worstSceneStallDictionary)
            {
                DrawStallInfo(tx, ty, ++index, item.Key.name, item.Value);
                ty += lineHeight;
            }
        }

        /// <summary>
        /// Each row reads as the rank, the seconds to two decimals and then the scene name, for
        /// example "2. 0.45s Forest".
        /// </summary>
        private void DrawStallInfo(float ox, float oy, int index, string name, float time)
        {
            float dx = ox;
            float dy = oy;
            string sceneLine = string.Format("{0}. {1:0.00}s {2}", index, time, name);
            float alpha = Utils.RangeToRange(time, 0.0f, 1f, 0.1f, 0.8f);
            DebugManager.OnGUIDrawRect(
                    new Rect(dx, dy, StallGUIWidth, lineHeight - 2),
                    new Color(0f, 0f, 1f, alpha),
                    sceneLine
                    );
        }
        #endregion STALLING_PERFORMANCE_STUFF

        /// <summary>
        /// Draws one level: a main block holding the main scene file plus the scenes outside any
        /// subgroup, then, after an 8-pixel gap, each subgroup block 3 pixels apart. Returns false
        /// without drawing when the main scene file has no record, so the caller does not advance a
        /// row.
        /// </summary>
        private bool ShowLevelDebug(SceneDefinition mainscene, int mainIndex, float ox, float oy)
        {
            SceneData data = FindSceneData(mainscene.mainSceneFile);
            if (data == null)
            {
                return false;
            }
            Color bgColour = GetStateColour(data.currentState);
            float tx = ox;
            // Blocks are two rows high, so drawing starts one row above the given y.
            float ty = oy - lineHeight;
            float th = lineHeight;

            string label;
            label = string.Format("{0}.{1}", mainIndex + 1, mainscene.name);

            List<StreamableScene> mainGroup = new List<StreamableScene>();
            mainGroup.Add(mainscene.mainSceneFile);
            mainGroup.AddRange(mainscene.FindScenesNotInAnyGroup());
            if (mainGroup.Count > 0)
            {
                tx = ShowGroupDebug(mainscene.mainSceneFile.name.Replace("mainscene_", ""), MainGroupColour, mainGroup, tx, ty);
            }

            tx += 8;
            for (int i = 0; i < mainscene.subSceneGroups.Count; i++)
            {
                SubSceneGroup subSceneGroup = mainscene.subSceneGroups[i];
                tx = ShowGroupDebug(subSceneGroup.name, SubGroupColour, subSceneGroup.subScenes, tx, ty);
                tx += 3;
            }
            return true;
        }

        /// <summary>
        /// Draws one two-row block per level that has a record, stepping down from the top or up
        /// from the bottom according to align. The y reached after the levels goes to the stall
        /// table, which draws upward from it at the right edge.
        /// </summary>
        public void OnGUI()
        {
            if (!ShowDebug || !AppManagerSomerville.MasterGameDefinition)
            {
                return;
            }
            var levels = AppManagerSomerville.MasterGameDefinition.currentSettings.LinearSceneArray;
            float ox = alignOffset.y;
            float oy = alignOffset.y;
            float dt = lineHeight + lineGap;
            float ddy = dt;
            ddy *= 2;// each scene has two lines of debug info
            if (align == eAlign.BottomLeft || align == eAlign.BottomRight)
            {
                // Bottom alignment starts one row step above the bottom margin and walks upward.
                oy = (Screen.height - alignOffset.y - (1 * dt));
                ddy = -ddy;
            }

            ox = alignOffset.x;
            if (align == eAlign.TopRight || align == eAlign.BottomRight)
            {
                // Right alignment reserves the full 1024-pixel overlay width.
                ox = Screen.width - gui_width - alignOffset.x;
            }

            float ty = oy;
            for (int i = 0; i < levels.Count; i++)
            {
                if (ShowLevelDebug(levels[i], i, ox, ty))
                {
                    ty += ddy;
                }
            }

            ox = Screen.width - StallGUIWidth - alignOffset.x;
            ShowStallingDebug(ox, ty);
        }

        /// <summary>
        /// Notifies the game status only when both the singleton and its gameStatus exist.
        /// </summary>
        private void OnLoadComplete(SceneData scene)
        {
            if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.gameStatus)
            {
                AppManagerSomerville.singleton.gameStatus.OnSceneLoad(scene);
            }
        }

        /// <summary>
        /// Linear search by build index; only records that have been activated hold a real build
        /// index.
        /// </summary>
        private StreamableScene FindStreamableSceneFromBuildIndex(int buildIndex)
        {
            for (int i = 0; i < scenes.Count; i++)
            {
                if (scenes[i].buildIndex == buildIndex)
                {
                    return scenes[i].sceneInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns -1 when the scene has no record or has not yet been activated.
        /// </summary>
        private int FindStreamableSceneBuildIndex(StreamableScene scene)
        {
            for (int i = 0; i < scenes.Count; i++)
            {
                if (scenes[i].sceneInfo == scene)
                {
                    return scenes[i].buildIndex;
                }
            }
            return -1;
        }

        //
        // The build scene index and the subscene build index must match or the file is not one of the sceneAsset's list
        public bool IsSubSceneBuildIndex(SceneData masterSceneData, int subSceneIndex)
        {
            // -1 returns false at once; otherwise the result is true when some sub scene of the
            // master's asset has a record with the same build index.
            if (subSceneIndex != -1)
            {
                for (int i = 0; i < masterSceneData.sceneInfo.subScenes.Count; i++)
                {
                    int sceneIndex = FindStreamableSceneBuildIndex(masterSceneData.sceneInfo.subScenes[i]);
                    if (subSceneIndex == sceneIndex)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private SceneData FindSceneData(StreamableScene streamableScene)
        {
            for (int i = 0; i < scenes.Count; i++)
            {
                SceneData check = scenes[i];
                if (check.sceneInfo == streamableScene)
                {
                    return check;
                }
            }

            return null;
        }

        /// <summary>
        /// True when the scene is at a stable loaded state and, if asked, each direct sub scene is
        /// too; sub scenes are checked without their own sub scenes. A scene with no record counts
        /// as not loaded.
        /// </summary>
        public bool IsSceneFullyLoaded(StreamableScene streamableScene, bool includeSubScenes)
        {
            var data = FindSceneData(streamableScene);
            if (data != null)
            {
                if (data.currentState == eSceneState.loadedAndReady
                    || data.currentState == eSceneState.EDITOR_LAR)
                {
                    if (includeSubScenes)
                    {
                        for (int i = 0; i < streamableScene.subScenes.Count; i++)
                        {
                            if (!IsSceneFullyLoaded(streamableScene.subScenes[i], false))
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        public StreamableScene FindStreamableScene(Scene scene)
        {
            return FindStreamableSceneFromBuildIndex(scene.buildIndex);
        }

        /// <summary>
        /// Maps the object's Unity scene to a record by build index; an object in a scene this
        /// manager has no record for gives false.
        /// </summary>
        public bool IsMySceneFullyLoaded(GameObject itemInScene, bool includeSubScenes)
        {
            int buildIndex = itemInScene.scene.buildIndex;
            if (buildIndex == -1)
            {
                // probably spawned in, return true
                return true;
            }
            for (int i = 0; i < scenes.Count; i++)
            {
                if (scenes[i] != null && scenes[i].buildIndex == buildIndex)
                {
                    StreamableScene check = scenes[i].sceneInfo;
                    return IsSceneFullyLoaded(check, includeSubScenes);
                }
            }
            return false;
        }

        private AppLaunchControl FindAppLaunchControl(Scene unityScene)
        {
            var rootGameObjects = unityScene.GetRootGameObjects();
            foreach (var go in rootGameObjects)
            {
                var check = go.GetComponent<AppLaunchControl>();
                if (check)
                {
                    return check;
                }
            }
            return null;
        }

        private void SetActiveScene(SceneData data, Scene unityScene)
        {
            SceneManager.SetActiveScene(unityScene);
        }

        /// <summary>
        /// Set by OnPreRequestDestroyCurrentGame and cleared when the next unload starts.
        /// </summary>
        private bool RequestReleaseUnusedAssets = false;
        public void OnPreRequestDestroyCurrentGame()
        {
            RequestReleaseUnusedAssets = true;
        }
    }


}
