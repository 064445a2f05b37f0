/*
 * Runs an automated soak test as a state machine that OnUpdate advances, with each call given the
 * elapsed time. Once enabled, the test moves between front end and gameplay and requests loads
 * from the SoakTestData reload points. Depending on the style, it ends the game, kills the player,
 * or walks the player through each point's scene using a nested quick-stream machine. Run counts
 * and a real-time start stamp feed an on-screen line showing the state, run count and loops per
 * hour.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace brivatia
{
    [AddComponentMenu("brivatia/Core/SoakTestManager")]
    public class SoakTestManager : MonoBehaviour
    {
        public SoakTestData soakTestData;

        private SoakTestData CurrentSoakData => soakTestData;

        public GameObject debugVisualsParent;
        public Text debugTextUI;

        /// <summary>
        /// The test starts here and leaves only once enableSoakTest is set and the screen has fully
        /// faded in.
        /// </summary>
        private SoakTestData.eState currentState = SoakTestData.eState.SoakTestNotEnabled;

        public bool enableSoakTest = false;
       
        /// <summary>
        /// Seconds spent in currentState. It resets on every transition, so the period checks
        /// measure time since the state was entered.
        /// </summary>
        private float stateTimer = 0.0f;

        /// <summary>
        /// Changes the style on the shared AppManager instance's data. Returns false and changes
        /// nothing when there is no instance.
        /// </summary>
        public static bool SetStyle(SoakTestData.eStyle style)
        {
            if(AppManager.SoakTestManagerInstance)
            { 
                AppManager.SoakTestManagerInstance.soakTestData.soakTestStyle = style;
                return true;
            }
            return false;
        }
        string LastReloadPoint = "";
        int currentReloadPointIndex = 0;

        int runCounter = 0;
        
        float startTime = 0.0f;

        /// <summary>
        /// An out-of-range index gives null, which TriggerNextLoad treats as the end of the list.
        /// </summary>
        GameProgressionReloadPoint GetReloadPoint(int index)
        {
            List<GameProgressionReloadPoint> reloadPoints = CurrentSoakData.reloadPointsToUse;
            if (index >= 0 && index < reloadPoints.Count)
            {
                return reloadPoints[index];
            }
            return null;
        }

        /// <summary>
        /// Restarts the point cycle, the run count and the clock. It also puts the quick-stream
        /// machine back to Idle, so that machine starts again from the first point.
        /// </summary>
        public void OnReset()
        {
            currentReloadPointIndex = 0;
            runCounter = 0;
            startTime = Time.realtimeSinceStartup;
            quickStreamState = eQuickStreamState.Idle;
            quickStreamStateTimer = 0.0f;
        }
        /// <summary>
        /// Uses unscaled real time since OnReset, so it keeps counting while Time.timeScale is 0.
        /// </summary>
        float ElapsedTime()
        {
            return Time.realtimeSinceStartup - startTime;
        }
        /// <summary>
        /// Clears the shared static defib state and logs only when it actually had to change it.
        /// </summary>
        void EnsureDefibRemoved()
        {
            if(DefibSystem.s_State != DefibSystem.DEFIB_SYSTEM_STATE.NONE)
            {
                DefibSystem.s_State = DefibSystem.DEFIB_SYSTEM_STATE.NONE;
                Debug.Log("HACK - autorun - kill the defib state");
            }
        }
        public  void SetFakeInput(Transform owner, PlayerCharacterInput playerCharacterInput)
        {
            playerCharacterInput.Reset();
        }

        /// <summary>
        /// Returns false without counting a run when the index is past the list; with 3 points,
        /// index 3 gives null. Otherwise the run is counted before the restart is requested, so a
        /// refused request is still counted.
        /// </summary>
        bool TriggerNextLoad()
        {
            GameProgressionReloadPoint reloadPoint = GetReloadPoint(currentReloadPointIndex);
            if (reloadPoint == null)
            {
                return false;
            }
            LastReloadPoint = reloadPoint.developerName;
            ++runCounter;  
            Debug.Log(string.Format("{0} #{1} {2} @{3:0}s", CurrentSoakData.soakTestStyle.ToString(), runCounter, reloadPoint.developerName, ElapsedTime()));
            bool requestedLoadStarted = AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint(reloadPoint.developerName);
            return requestedLoadStarted;
        }

        public void OnUpdate(float elapsed)
        {
            string debugText = null;

            // None means stay in the current state; at most one transition happens per call.
            SoakTestData.eState newState = SoakTestData.eState.None;

            switch(currentState)
            {
                case SoakTestData.eState.SoakTestNotEnabled:
                    // Entering the test runs OnReset. If a game is already running, the test skips
                    // the front end and starts timing gameplay at once.
                    if (IsSoakTestEnabled && AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn())
                    {
                        brivatia.Utils.EnsureActive(gameObject, true);
                        OnReset();
                        if(AppManagerSomerville.IsGameReady)
                        {
                            newState = SoakTestData.eState.GameInProgress;
                        }
                        else
                        {
                            newState = SoakTestData.eState.InFrontEnd;
                        }
                    }
                    break;
                case SoakTestData.eState.InFrontEnd:
                    debugText = BuildDebugText("FrontEnd", -1.0f, 8);
                    if (AppManagerSomerville.singleton)
                    {
                        bool canTriggerLoad = true;
                        if(CurrentSoakData.waitForFrontEndVisible)
                        {
                            canTriggerLoad = AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn();
                        }
                        // Both the optional fade check and inFrontEndPeriod seconds in this state
                        // must hold before a load is requested.
                        if (canTriggerLoad && stateTimer >= CurrentSoakData.inFrontEndPeriod)
                        {
                            brivatia.Utils.EnsureActive(debugVisualsParent, true);
                            if (TriggerNextLoad())
                            {
                                ++currentReloadPointIndex;
                                newState = SoakTestData.eState.WaitingForGameReady;
                            }
                            else
                            {
                                // On failure the index wraps to 0 and the state stays. The timer
                                // is already past the period, so the next call retries from the
                                // first point, which restarts the cycle after the last point.
                                currentReloadPointIndex = 0;
                            }
                        }
                    }
                    break;
                case SoakTestData.eState.WaitingForGameReady:
                    debugText = BuildDebugText("WaitingForGameReady", -1.0f, 8);
                    if(AppManagerSomerville.IsGameReady)
                    {
                        bool canContinue = true;
                        if (CurrentSoakData.waitForGameVisible)
                        {
                            canContinue = AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn();
                        }
                        if (canContinue)
                        {
                            newState = SoakTestData.eState.GameInProgress;
                        }
                    }
                    break;
                case SoakTestData.eState.GameInProgress:
                    // The quick-stream style runs its own machine on every call and ignores
                    // inGamePeriod here. The other styles act once inGamePeriod has elapsed, and
                    // both RepeatedDeathReloading and None take the kill-player path.
                    if (CurrentSoakData.soakTestStyle == SoakTestData.eStyle.SoakTestQuickStreamThroughLevels)
                    {
                        UpdateSoakTestQuickStreamThroughLevels(elapsed);
                    }
                    else if (stateTimer >= CurrentSoakData.inGamePeriod && AppManagerSomerville.singleton)
                    {
                        if (CurrentSoakData.soakTestStyle == SoakTestData.eStyle.SoakTestReloadPoints)
                        {
                            AppManagerSomerville.singleton.RequestEndGame(true);
                            newState = SoakTestData.eState.ExitGameToFrontEnd;
                        }
                        else
                        {
                            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
                            newState = SoakTestData.eState.PlayerKilled;
                        }
                    }
                    // This check runs after the style logic, so it overrides any transition chosen
                    // this call. When the quick-stream machine finishes, it clears enableSoakTest,
                    // which leads here in the same call.
                    if (!IsSoakTestEnabled)
                    {
                        newState = SoakTestData.eState.EndSoakTest;
                    }
                    break;
                case SoakTestData.eState.ExitGameToFrontEnd:
                    if (!AppManagerSomerville.IsGameReady)
                    {
                        newState = SoakTestData.eState.InFrontEnd;
                    }
                    break;
                case SoakTestData.eState.PlayerKilled:
                    if (!AppManagerSomerville.IsGameReady)
                    {
                        // Counts the death as a run. No load is requested here; the next state
                        // only waits for the game to be ready again.
                        ++runCounter;
                        newState = SoakTestData.eState.WaitingForGameReady;
                    }
                    break;
                case SoakTestData.eState.EndSoakTest:
                    debugText = BuildDebugText("EndSoakTest", -1.0f, 8);
                    // Once back in SoakTestNotEnabled with enableSoakTest false, the test stays
                    // idle until it is re-enabled.
                    if (AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn())
                    {
                        newState = SoakTestData.eState.SoakTestNotEnabled;
                    }
                    break;
            }
            if(newState != SoakTestData.eState.None)
            {
                currentState = newState;
                stateTimer = 0.0f;
            }
            else
            {
                stateTimer += elapsed;
            }

            
            if (IsSoakTestEnabled)
            {
                // States that set no text leave debugText null, which formats as empty, so
                // GameInProgress after 3 runs shows ":x3:[point]".
                debugText = string.Format("{0}:x{1}:[{2}]", debugText, runCounter, UnityUtils.AddRichTextColourTag(LastReloadPoint, Color.green));
                UpdateText(elapsed, debugText);
            }
            
        }

        public bool IsSoakTestEnabled {  get { return enableSoakTest; } }
        


        /// <summary>
        /// Does nothing without a text component. Loops per hour is runCounter divided by elapsed
        /// hours: 12 runs after 1800 s gives 12 / 0.5 = 24.
        /// </summary>
        void UpdateText(float elapsed, string info)
        {
            if (!debugTextUI)
            {
                return;
            }
            float elapsedTime = ElapsedTime();
            string text = string.Format("{0} @{1:0}\n{2}",
                CurrentSoakData.soakTestStyle.ToString(),
                Utils.MakeTimeString((int)elapsedTime),
                string.IsNullOrEmpty(info) ? "" : info);

            if (runCounter > 0)
            {
                float hours = (elapsedTime / 3600);
                text +=  string.Format("\n~{0:0} loops per hour", (runCounter/hours));
            }

            debugTextUI.text = text;
        }
        /// <summary>
        /// An anim of -1 means no bar; otherwise anim in 0..1 fills the cells. For example, anim
        /// 0.5 with 8 digits gives count (int)(0.5 * 7) = 3, filling cells 0 to 3: "####____".
        /// </summary>
        string BuildDebugText(string text, float anim = -1.0f, int digits = 8)
        {
            text = string.Format("{0}", text);
            if (anim != -1.0f)
            {
                int count = (int)(anim * (digits - 1));
                string animString = "";
                for (int i = 0; i < digits; ++i)
                {
                    animString += (i <= count ? '#' : '_');
                }
                text += string.Format(" [{0}]", animString);
            }
            return text;
        }

        void LoadNextScene(bool hideBehindScreenFade)
        {
            
        }

        void DebugOutputSOAK(string text)
        {
            DebugManager.PostMessage(string.Format("{0}{1}", UnityUtils.AddRichTextColourTag("SOAK:", Color.yellow), text));
        }

        enum eQuickStreamState
        {
            None,
            Idle,
            EnsureSceneLoaded,
            FindSpawnPointInScene,
            WaitingAtPoint,
            NextReloadPoint,
            EnsureNextSceneLoaded,
            Finished
        }
        /// <summary>
        /// OnReset puts this back to Idle. Finished has no case below, so the machine stays there
        /// until the next reset.
        /// </summary>
        eQuickStreamState quickStreamState = eQuickStreamState.Idle;
        float quickStreamStateTimer = 0;
        /// <summary>
        /// Seconds of continuous quiet, meaning no streaming and a complete fade. Any busy or
        /// fading call resets it to 0.
        /// </summary>
        float timeSinceLoadingOrScreenFaded = 0.0f;
            
        void UpdateSoakTestQuickStreamThroughLevels(float elapsed)
        {
            if(AppManagerSomerville.singleton.streamManager.IsBusy() || !AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn())
            {
                timeSinceLoadingOrScreenFaded = 0.0f;
            }
            else
            {
                timeSinceLoadingOrScreenFaded += elapsed;
            }
            
            // Steps that load scenes or move the player wait for more than two quiet seconds.
            bool okToMove = timeSinceLoadingOrScreenFaded > 2.0f;
            eQuickStreamState nextState = eQuickStreamState.None;

            // This is applied on every call of the machine, not only on entry.
            if (AppManagerSomerville.Helper_PlayerEntity)
            {
                AppManagerSomerville.Helper_PlayerEntity.SetGravityWanted(false);
            }
            switch (quickStreamState)
            {
                case eQuickStreamState.Idle:
                {
                    DebugOutputSOAK(string.Format("Starting {0} ...", UnityUtils.AddRichTextColourTag(CurrentSoakData.name, Color.cyan)));
                    // Each quick-stream run starts from the first point, wherever the outer cycle
                    // left the index.
                    currentReloadPointIndex = 0;
                    nextState = eQuickStreamState.EnsureSceneLoaded;
                }
                    break;
                case eQuickStreamState.EnsureSceneLoaded:
                    {
                        if (okToMove)
                        {
                            GameProgressionReloadPoint reloadPoint = CurrentSoakData.reloadPointsToUse[currentReloadPointIndex];
                            // While the scene is not loaded, the load is requested again on each
                            // call that has okToMove. If the request makes the stream manager
                            // busy, okToMove stays false until two quiet seconds follow.
                            if(AppManagerSomerville.singleton.streamManager.IsSceneFullyLoaded(reloadPoint.mainScene, false))
                            {
                                nextState = eQuickStreamState.FindSpawnPointInScene;
                            }
                            else
                            {
                                AppManagerSomerville.singleton.streamManager.RequestLoadMainScene(reloadPoint.mainScene, true);
                            }
                        }
                        break;
                    }
                case eQuickStreamState.FindSpawnPointInScene:
                    {
                        if (okToMove)
                        {
                            GameProgressionReloadPoint reloadPoint = CurrentSoakData.reloadPointsToUse[currentReloadPointIndex];
                            // The machine moves on whether or not a spawner is found, so a missing
                            // spawner only costs a log line and a wait at the current position.
                            SpawnerProgressOptions spawner = RuntimeDebugScriptDoGameCommand.FindPlayerSpawner(reloadPoint);
                            if(spawner)
                            {
                                DebugOutputSOAK(string.Format("Teleport {0} {1}", reloadPoint.name, UnityUtils.AddRichTextColourTag(spawner.name, Color.yellow)));
                                AppManagerSomerville.Helper_PlayerEntity.OnTeleport(spawner.transform, true);
                                nextState = eQuickStreamState.WaitingAtPoint;
                            }
                            else
                            {
                                DebugOutputSOAK(string.Format("No reload point found for {0}", reloadPoint.name));
                                nextState = eQuickStreamState.WaitingAtPoint;
                            }
                        }
                        break;
                    }
                case eQuickStreamState.WaitingAtPoint:
                    {
                        // Uses & rather than &&, which for bools evaluates both sides with the
                        // same result. With 3 points, index 2 reaches Count - 1, so the test
                        // disables itself and finishes.
                        if(quickStreamStateTimer >= CurrentSoakData.inGamePeriod & okToMove)
                        {
                            if(currentReloadPointIndex >= CurrentSoakData.reloadPointsToUse.Count - 1)
                            {
                                enableSoakTest = false;
                                nextState = eQuickStreamState.Finished;
                            }
                            else
                            {
                                nextState = eQuickStreamState.NextReloadPoint;
                            }
                        }
                        break;
                    }
                case eQuickStreamState.NextReloadPoint:
                    {
                        ++currentReloadPointIndex;

                        // A null entry stands for a hop through the next-stream control instead of
                        // a direct load. With [A, null, B], leaving A reaches index 1 (null) and
                        // teleports to the control's zone centre. It then skips to index 2, and
                        // after EnsureNextSceneLoaded it loads B.
                        if (CurrentSoakData.reloadPointsToUse[currentReloadPointIndex] == null)
                        {
                            NextSceneStreamControl nextSceneStreamControl = RuntimeDebugScriptDoGameCommand.FindBestNextSceneStreamControl();
                            if(nextSceneStreamControl)
                            {
                                Utils.EnsureActive(nextSceneStreamControl.gameObject, true);
                                if(nextSceneStreamControl.zone)
                                {
                                    Vector3 centre = nextSceneStreamControl.zone.Center();
                                    if (AppManagerSomerville.Helper_PlayerEntity)
                                    {
                                        AppManagerSomerville.Helper_PlayerEntity.OnTeleport(centre, Quaternion.identity, false, false);
                                        DebugOutputSOAK(string.Format("NextSceneStreamControl - Teleport {0}", UnityUtils.AddRichTextColourTag(nextSceneStreamControl.gameObject.scene.name, Color.yellow)));
                                    }
                                }
                                else
                                {
                                    DebugOutputSOAK(string.Format("NextSceneStreamControl {0} (no zone)", UnityUtils.AddRichTextColourTag(nextSceneStreamControl.gameObject.scene.name, Color.yellow)));
                                }

                                ++currentReloadPointIndex;
                                nextState = eQuickStreamState.EnsureNextSceneLoaded;
                            }
                        }
                        else
                        {
                            nextState = eQuickStreamState.EnsureSceneLoaded;
                        }
                        break;
                    }
                case eQuickStreamState.EnsureNextSceneLoaded:
                    {
                        // Requires more than two seconds in this state and two quiet seconds
                        // before the next point's scene is checked.
                        if(quickStreamStateTimer > 2.0f & okToMove)
                        {
                            nextState = eQuickStreamState.EnsureSceneLoaded;
                        }
                        break;
                    }
            }

            // Same timer pattern as the outer machine: a transition resets quickStreamStateTimer,
            // and otherwise it accumulates.
            if (nextState != eQuickStreamState.None)
            {
                quickStreamState = nextState;
                quickStreamStateTimer = 0.0f;
            }
            else
            {
                quickStreamStateTimer += elapsed;
            }
        }

    }
}
