/*
 * Runs one chosen debug-menu command against the live game, and builds the menu label that shows
 * that command's current state. Each instance holds a single eCommand value. DoValidate fills an
 * empty label from it, the ShortDescription getter asks GetExtraInfo for an ON/OFF or mode suffix,
 * and OnSelect dispatches the command through one switch. Most commands flip a flag held by
 * DebugManager, HelperEditorSettings.UserSettings, RuntimeRopeCreator or another game singleton,
 * so the label and the action must read and write the same flag to stay in step. The private and
 * static helpers below do the longer jobs: scene-wide component searches, stream-control
 * triggering and reload-point teleporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivatia;
using Obi;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
	//
    // This class allows us to send commands to the game at runtime via the debug menu. Its a generic class which covers all sorts of needs.
    //
    public class RuntimeDebugScriptDoGameCommand : RuntimeDebugScriptBase
    {
        /// <summary>
        /// The command this menu entry runs. None is the only value with no case in OnSelect, so it
        /// does nothing there, and it also stops DoValidate from writing a label.
        /// </summary>
        public eCommand command = eCommand.None;
        /// <summary>
        /// Unity stores a serialized enum field as its integer value, so inserting or reordering
        /// members here changes which command already configured entries run. The attribute on
        /// useDeathAnimation also depends on the integer value of KillPlayer.
        /// </summary>
        public enum eCommand
        {
            None,
            ToggleDebugLog,
            ToggleGameLighting,
            TriggerNextSceneLoad,
            GivePlayerThePowers,
            ShowFPS,
            ToggleCharacterMovementMode,
            BringUpDebugLevelMenu,
            ExitCurrentGame,
            ToggleStreamingDebug,
            DebugGameLighting,
            ToggleBreathingUnderwater,
            ToggleSoakTest,
            KillPlayer,
            ToggleDebugLogicLogging,
            ShowGUIDDebug,
            ToggleObiRopeBackEnd,
            ToggleObiRopesActive,
            ToggleEntityUpdate,
            ToggleIKActive,
            ToggleEnvBoundaryVisual,
            TogglePlayerImmortality,
            RunBespokeDebug,
            EntityDebugToggle,
            EntityDebugNext,
            EntityDebugPrevious,
            EntityDebugCameraToggle,
            TogglePadRumble,
            ToggleRopeDebug,
            ToggleCommunicationsDebug,
            ToggleNewStreaming,
            ToggleObiRopeMode,
            UnloadUnusedAssets,
            DisableAllActiveParticleSystems,
            HideStalkers,
            ShowStalkers,
            CameraDebugToggle,
            UnlockNextReloadPointProgress,
            ResetProgress,
            ToggleCameraSleepers,
            ToggleAnimationDebug,
            ToggleSoakTest_DeathRepeat,
            TeleportToNextReloadPoint,
            SlideToNextReloadPoint,
            ToggleAutoPlay,
            TeleportToLastReloadPoint,
            SedimentDebugToggle,
            ToggleSurfaceOptimisation,
            DisableAllDebug
        };

        /// <summary>
        /// The attribute receives the field name "command" and the integer value of KillPlayer.
        /// This value is read only by the KillPlayer branch of OnSelect: None means a damage kill,
        /// and any other animation means a delayed death through an animation trigger.
        /// </summary>
        [ConditionalHideAttribute("command", (Int32)eCommand.KillPlayer)]
        public PlayerStatus.ePlayerDeathAnimation useDeathAnimation = PlayerStatus.ePlayerDeathAnimation.None;

        /// <summary>
        /// Static, so one helper is shared by every command instance. It is found or created the
        /// first time ToggleGameLighting runs and then kept. GetExtraInfo shows ToggleGameLighting
        /// as ON whenever this reference is set, whatever the helper's enabled state.
        /// </summary>
        public static DebugLightingHelper debugLightingHelper;

        // Short description of the task (appears in menu so keep it brief)
        public override string ShortDescription
        {
            // Example: a ShowFPS entry labelled "ShowFPS" reads "ShowFPS : ON" while the FPS
            // display is on, with the suffix wrapped in a green colour tag. Commands that have no
            // state suffix return the base label unchanged.
            get
            {
                string strExtra;
                if (GetExtraInfo(out strExtra))
                {
                    return string.Format("{0}{1}", base.ShortDescription, strExtra);
                }
                return base.ShortDescription;
            }
        }

        // This is a callback method which is called whenever the inspector for this object is refreshed. Its a great time to help build Shortcut descriptions.
        public override void DoValidate()
        {
            // Base validation runs first. The label is replaced only when it is empty or contains
            // '<', so a hand-written label without '<' is kept. Example: command ShowFPS with an
            // empty label gets the label "ShowFPS".
            base.DoValidate();
            if (command != eCommand.None)
            {
                if (string.IsNullOrEmpty(shortDescription) || shortDescription.Contains("<"))
                {
                    shortDescription = string.Format("{0}", command.ToString());
                }
            }
        }

        // Called whenever the debug menu is opened
        public override void OnMenuOpen()
        {
        }

        /// <summary>
        /// Produces the state suffix for the label and returns whether one was made; extra is null
        /// when it returns false. The two Obi rope commands return early with the current enum name
        /// in angle brackets, for example " &lt;Burst&gt;", coloured green. Every other listed
        /// command only records a boolean, and the shared tail turns it into " : ON" in green or "
        /// : OFF" in red. Commands not listed get no suffix.
        /// </summary>
        private bool GetExtraInfo(out string extra)
        {
            bool toggled = false, value = false;
            switch (command)
            {
                case eCommand.ToggleObiRopeBackEnd:
                    extra = string.Format(" <{0}>", RuntimeRopeCreator.DefaultObiRopeBackEnd.ToString());
                    extra = UnityUtils.AddRichTextColourTag(extra, Color.green);
                    return true;
                case eCommand.ToggleObiRopeMode:
                    extra = string.Format(" <{0}>", RuntimeRopeCreator.ObiRopeMode.ToString());
                    extra = UnityUtils.AddRichTextColourTag(extra, Color.green);
                    return true;
                case eCommand.ToggleDebugLog:
                    toggled = true;
                    value = DebugManager.singleton.DebugLoggingVisibleToggle;
                    break;
                case eCommand.ToggleGameLighting:
                    toggled = true;
                    value = debugLightingHelper != null;
                    break;
                case eCommand.ToggleBreathingUnderwater:
                    toggled = true;
                    // Read through the game status chain each time the label is built, so it
                    // reflects whichever player status object is current at that moment.
                    value = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerCannotDrown;
                    break;
                case eCommand.ShowFPS:
                    toggled = true;
                    value = DebugManager.singleton.DebugShowFPS;
                    break;
                case eCommand.ToggleStreamingDebug:
                    // The settings object is tested with Unity's object truth test. When it is
                    // absent, toggled stays false and the label gets no suffix at all rather than
                    // OFF. The same guard applies to every UserSettings case below.
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugShowStreamingDebug;
                    }
                    break;
                case eCommand.ToggleDebugLogicLogging:
                    toggled = true;
                    value = DebugManager.singleton.DebugLogicLoggingEnabled;
                    break;
                case eCommand.ToggleSoakTest:
                    toggled = true;
                    value = AppManager.SoakTestManagerInstance.enableSoakTest;
                    break;
                case eCommand.ToggleObiRopesActive:
                    if (HelperEditorSettings.UserSettings)
                    {
                        // Inverted: the setting stores "disable all ropes" while the label reports
                        // whether ropes are active, so a false setting shows ON. Entity updates
                        // and IK below follow the same pattern.
                        toggled = true;
                        value = !HelperEditorSettings.UserSettings._debugDisableAllRopes;
                    }
                    break;
                case eCommand.ToggleEntityUpdate:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = !HelperEditorSettings.UserSettings._debugDisableAllEntityUpdates;
                    }
                    break;
                case eCommand.ToggleIKActive:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = !HelperEditorSettings.UserSettings._debugDisableAllIK;
                    }
                    break;
                case eCommand.ToggleEnvBoundaryVisual:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugShowEnvBoundaryVisual;
                    }
                    break;
                case eCommand.TogglePlayerImmortality:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugPlayerIsImmortal;
                    }
                    break;
                case eCommand.EntityDebugToggle:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugShowEntityDebug;
                    }
                    break;
                case eCommand.TogglePadRumble:
                    toggled = true;
                    // With no audio manager instance the suffix still appears, and it reads OFF.
                    value = GameAudioManager.instance ? GameAudioManager.instance.isPadRumbleEnabled : false;
                    break;
                case eCommand.ToggleRopeDebug:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugShowObiRopeDebug;
                    }
                    break;
                case eCommand.ToggleCommunicationsDebug:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugShowCommunications;
                    }
                    break;
                case eCommand.ToggleNewStreaming:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugEnableNewStreaming;
                    }
                    break;
                case eCommand.CameraDebugToggle:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugShowCameraDebug;
                    }
                    break;
                case eCommand.ToggleAnimationDebug:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugShowAnimationDebug;
                    }
                    break;
                case eCommand.ToggleAutoPlay:
                    toggled = true;
                    // The label reads the static DebugForceAutoPlayMode property, while the
                    // ToggleAutoPlay branch of OnSelect writes
                    // UserSettings._debugForceAutoPlayMode.
                    value = HelperEditorSettings.DebugForceAutoPlayMode;
                    break;
                case eCommand.SedimentDebugToggle:
                    if (HelperEditorSettings.UserSettings)
                    {
                        toggled = true;
                        value = HelperEditorSettings.UserSettings._debugShowSedimentDebug;
                    }
                    break;
                case eCommand.ToggleSurfaceOptimisation:
                    toggled = true;
                    value = StalkerSurfaceManager._OptimisationEnabled;
                    break;
            }

            // Shared tail for every boolean command: toggled marks that a state was read, and
            // value chooses the text and colour.
            if (toggled)
            {
                extra = value ? " : ON" : " : OFF";
                extra = UnityUtils.AddRichTextColourTag(extra, value ? Color.green : Color.red);
            }
            else
            {
                extra = null;
            }

            return toggled;
        }

        /// <summary>
        /// Single write point for log visibility. ToggleDebugLog uses it, and so do the commands
        /// that need the log shown before they post messages.
        /// </summary>
        private void SetDebugLog(bool visible)
        {
            DebugManager.singleton.DebugLoggingVisibleToggle = visible;
        }

        // This method is called when we want to "do" something.
        public override void OnSelect()
        {
            // Dispatches the configured command. Toggle commands flip their flag and then report
            // it, either to the debug log through PostMessage or as temporary on-screen text. They
            // read the flag back after the write, so the message shows the resulting value.
            switch (command)
            {
                case eCommand.ToggleDebugLog:
                    SetDebugLog(!DebugManager.singleton.DebugLoggingVisibleToggle);
                    break;
                case eCommand.ToggleGameLighting:
                    {
                        bool newState;
                        // First use: look for an existing helper in all loaded scenes and the app
                        // manager, and otherwise create one on a new GameObject. This branch does
                        // not flip enabled. A newly added component starts enabled, so the first
                        // press on a freshly created helper turns scene lights off.
                        if (debugLightingHelper == null)
                        {
                            // attempt to find
                            List<DebugLightingHelper> debugLightingHelpers = SomervilleUtils.FindComponentsInAllScenesAndAppManagerSomerville<DebugLightingHelper>(true);
                            if (debugLightingHelpers.Count > 0)
                            {
                                debugLightingHelper = debugLightingHelpers[0];
                            }

                            if (debugLightingHelper == null)
                            {
                                GameObject go = new GameObject("DEBUG_MENU_DebugLightingHelper");
                                debugLightingHelper = go.AddComponent<DebugLightingHelper>();
                            }
                        }
                        else
                        {
                            // After a helper is known, each press flips it on or off.
                            debugLightingHelper.enabled = !debugLightingHelper.enabled;
                        }

                        // Scene lights take the inverse of the helper's state: an enabled helper
                        // means disabled lights. Example: press 1 creates the helper enabled and
                        // the lights go off; press 2 disables the helper and the lights come back
                        // on.
                        newState = !debugLightingHelper.enabled;
                        // Lights are gathered fresh on every press, so lights loaded since the
                        // last press are included.
                        List<Light> lights = UnityUtils.FindAllComponentsInScene<Light>();
                        foreach (Light light in lights)
                        {
                            // Lights on objects that carry a ChargeLight are skipped and keep
                            // whatever state they had.
                            if (light.gameObject.GetComponent<ChargeLight>() == null)
                            {
                                light.enabled = newState;
                            }
                        }
                    }
                    break;
                case eCommand.TriggerNextSceneLoad:
                    TriggerNextSceneLoad();
                    break;
                // The three reload-point commands share one routine. Its first flag chooses
                // sliding over an instant teleport, and its second targets the final reload point
                // instead of the next one.
                case eCommand.TeleportToNextReloadPoint:
                    TeleportToNextReloadPoint(false, false);
                    break;
                case eCommand.TeleportToLastReloadPoint:
                    TeleportToNextReloadPoint(false, true);
                    break;
                case eCommand.SlideToNextReloadPoint:
                    TeleportToNextReloadPoint(true, false);
                    break;
                case eCommand.GivePlayerThePowers:
                    GivePlayerThePowers();
                    break;
                case eCommand.ShowFPS:
                    DebugManager.singleton.DebugShowFPS = !DebugManager.singleton.DebugShowFPS;
                    break;
                case eCommand.ToggleCharacterMovementMode:
                    // Skipped without a message when no player entity exists.
                    if (AppManagerSomerville.Helper_PlayerEntity)
                    {
                        AppManagerSomerville.Helper_PlayerEntity.OnDebugToggleMovementMode();
                    }
                    break;
                case eCommand.BringUpDebugLevelMenu:
                    // Only sets a request flag on DebugManager; the menu itself is not opened
                    // here.
                    DebugManager.singleton.RequestDebugLevelMenu = true;
                    break;
                case eCommand.ExitCurrentGame:
                    AppManagerSomerville.singleton.RequestEndGame(true);
                    break;
                case eCommand.ToggleStreamingDebug:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugShowStreamingDebug = !HelperEditorSettings.UserSettings._debugShowStreamingDebug;
                        DebugManager.PostMessage(string.Format("_debugShowStreamingDebug => {0}", HelperEditorSettings.UserSettings._debugShowStreamingDebug.ToString()));
                    }
                    break;
                case eCommand.ToggleNewStreaming:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugEnableNewStreaming = !HelperEditorSettings.UserSettings._debugEnableNewStreaming;
                        DebugManager.PostMessage(string.Format("_debugEnableNewStreaming => {0}", HelperEditorSettings.UserSettings._debugEnableNewStreaming.ToString()));
                        // Turning new streaming on also switches streaming debug on. Turning it
                        // off leaves streaming debug as it was.
                        if (HelperEditorSettings.UserSettings._debugEnableNewStreaming)
                        {
                            HelperEditorSettings.UserSettings._debugShowStreamingDebug = true;
                        }
                    }
                    break;
                case eCommand.DebugGameLighting:
                    DebugGameLights();
                    break;
                case eCommand.ToggleBreathingUnderwater:
                    // Flips the drown flag on the current player status, which is the same field
                    // the label reads.
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerCannotDrown = !AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerCannotDrown;
                    DebugManager.PostMessage(AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerCannotDrown ? "Player Will Not Drown" : "Player Can Drown");
                    break;
                case eCommand.ToggleSoakTest:
                    AppManager.SoakTestManagerInstance.enableSoakTest = !AppManager.SoakTestManagerInstance.enableSoakTest;
                    DebugManager.PostMessage(AppManager.SoakTestManagerInstance.enableSoakTest ? "Soak Test Enabled" : "Soak Test Disabled");
                    break;
                case eCommand.ToggleSoakTest_DeathRepeat:
                    // Flips the same enableSoakTest flag as ToggleSoakTest; only the message
                    // differs. Pressing either entry therefore changes the state both entries
                    // show.
                    AppManager.SoakTestManagerInstance.enableSoakTest = !AppManager.SoakTestManagerInstance.enableSoakTest;
                    DebugManager.PostMessage(AppManager.SoakTestManagerInstance.enableSoakTest ? "Soak Test Enabled - Death Repeat" : "Soak Test Disabled");
                    break;
                case eCommand.KillPlayer:
                    {
                        string extraInfo = "";
                        // With no animation chosen, the player is killed through
                        // KillPlayerWithDamage and extraInfo stays empty, so the message ends
                        // after "Killing player - ".
                        if (useDeathAnimation == PlayerStatus.ePlayerDeathAnimation.None)
                        {
                            // new way is to simulate a player hit of infinite damage
                            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
                        }
                        else
                        {
                            // A random yaw from 0 up to 360 degrees places the follow position 4
                            // units from the player on the horizontal plane. Example: an angle of
                            // 90 rotates Vector3.forward about the up axis to (1,0,0), so the
                            // point lies 4 units along +x. The message prints the yaw cast to an
                            // int, here 90.
                            float angle = UnityEngine.Random.value * 360.0f;
                            Vector3 followPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                            followPosition += Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * 4.0f;
                            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.DelayPlayerDeathViaAnimationTrigger(useDeathAnimation, true, followPosition);
                            extraInfo = string.Format(" - Use anim trigger {0} yaw {1}", useDeathAnimation.ToString(), (int)angle);
                        }
                        DebugManager.ShowTemporaryDebugText(string.Format("Killing player - {0}", extraInfo));
                    }
                    break;
                case eCommand.ToggleDebugLogicLogging:
                    DebugManager.singleton.DebugLogicLoggingEnabled = !DebugManager.singleton.DebugLogicLoggingEnabled;
                    DebugManager.PostMessage(string.Format("Logic Logging {0}", DebugManager.singleton.DebugLogicLoggingEnabled ? "Enabled" : "Disabled"));
                    // Enabling logic logging also makes the log visible. Disabling it leaves log
                    // visibility alone.
                    if (DebugManager.singleton.DebugLogicLoggingEnabled)
                    {
                        SetDebugLog(true);
                    }
                    break;
                case eCommand.ShowGUIDDebug:
                    // The log is made visible before anything is posted. When GuidManager.GetDebug
                    // returns null, nothing is posted, including the scene component lines.
                    // Otherwise the lines from GetAllGuidComponentInfo follow GuidManager's own
                    // lines, and each line is posted as a separate message.
                    SetDebugLog(true);
                    List<string> strList = GuidManager.GetDebug();
                    if (strList is not null)
                    {
                        strList.AddRange(GetAllGuidComponentInfo());
                        for (Int32 i = 0; i < strList.Count; ++i)
                        {
                            DebugManager.PostMessage(string.Format("{0}", strList[i]));
                        }
                    }
                    break;
                case eCommand.ToggleObiRopeBackEnd:
                    // Any backend other than Compute switches to Compute, and Compute switches to
                    // Burst. After the first press the command therefore alternates between
                    // Compute and Burst.
                    if (RuntimeRopeCreator.DefaultObiRopeBackEnd != Obi.ObiSolver.BackendType.Compute)
                    {
                        RuntimeRopeCreator.DefaultObiRopeBackEnd = Obi.ObiSolver.BackendType.Compute;
                    }
                    else
                    {
                        RuntimeRopeCreator.DefaultObiRopeBackEnd = Obi.ObiSolver.BackendType.Burst;
                    }
                    DebugManager.PostMessage(string.Format("Obi set to {0}", RuntimeRopeCreator.DefaultObiRopeBackEnd.ToString()));
                    break;
                case eCommand.ToggleObiRopeMode:
                    // Same two-way pattern: anything other than UseFixedUpdate becomes
                    // UseFixedUpdate, and UseFixedUpdate becomes UseLateUpdate.
                    if (RuntimeRopeCreator.ObiRopeMode != RuntimeRopeCreator.eRopeMode.UseFixedUpdate)
                    {
                        RuntimeRopeCreator.ObiRopeMode = RuntimeRopeCreator.eRopeMode.UseFixedUpdate;
                    }
                    else
                    {
                        RuntimeRopeCreator.ObiRopeMode = RuntimeRopeCreator.eRopeMode.UseLateUpdate;
                    }
                    DebugManager.PostMessage(string.Format("Obi set to {0}", RuntimeRopeCreator.ObiRopeMode.ToString()));
                    break;
                case eCommand.ToggleObiRopesActive:
                    if (HelperEditorSettings.UserSettings)
                    {
                        // The stored flags here disable ropes, entities or IK. The message
                        // therefore reads "Disabled" when the flag is true and "Active" when it is
                        // false.
                        HelperEditorSettings.UserSettings._debugDisableAllRopes = !HelperEditorSettings.UserSettings._debugDisableAllRopes;
                        DebugManager.PostMessage(string.Format("Obi {0}", HelperEditorSettings.UserSettings._debugDisableAllRopes ? "Disabled" : "Active"));
                    }
                    break;
                case eCommand.ToggleEntityUpdate:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugDisableAllEntityUpdates = !HelperEditorSettings.UserSettings._debugDisableAllEntityUpdates;
                        DebugManager.PostMessage(string.Format("Entitys {0}", HelperEditorSettings.UserSettings._debugDisableAllEntityUpdates ? "Disabled" : "Active"));
                    }
                    break;
                case eCommand.ToggleIKActive:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugDisableAllIK = !HelperEditorSettings.UserSettings._debugDisableAllIK;
                        DebugManager.PostMessage(string.Format("IK {0}", HelperEditorSettings.UserSettings._debugDisableAllIK ? "Disabled" : "Active"));
                    }
                    break;
                case eCommand.ToggleEnvBoundaryVisual:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugShowEnvBoundaryVisual = !HelperEditorSettings.UserSettings._debugShowEnvBoundaryVisual;
                        DebugManager.PostMessage(string.Format("Show Env Boundary Visual {0}", HelperEditorSettings.UserSettings._debugShowEnvBoundaryVisual ? "On" : "Off"));
                    }
                    break;
                case eCommand.TogglePlayerImmortality:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugPlayerIsImmortal = !HelperEditorSettings.UserSettings._debugPlayerIsImmortal;
                        DebugManager.PostMessage(string.Format("{0}", HelperEditorSettings.UserSettings._debugPlayerIsImmortal ? "Player Cannot Die" : "Player is Mortal"));
                    }
                    break;
                case eCommand.RunBespokeDebug:
                    // Negates the static camera-update flag through SetGameCameraMode, then reads
                    // the flag back for the message.
                    AppManagerSomerville.singleton.SetGameCameraMode(!AppManagerSomerville.__UpdateGameCameraAfterPlayerUpdate);
                    DebugManager.ShowTemporaryDebugText("UpdateGameCameraAfterPlayerUpdate : " + AppManagerSomerville.__UpdateGameCameraAfterPlayerUpdate);
                    break;
                case eCommand.EntityDebugToggle:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugShowEntityDebug = !HelperEditorSettings.UserSettings._debugShowEntityDebug;
                        DebugManager.PostMessage(string.Format("Entity Debug {0}", HelperEditorSettings.UserSettings._debugShowEntityDebug ? "Active" : "Disabled"));
                    }
                    break;
                case eCommand.EntityDebugNext:
                    // These three commands forward to the entity debug UI. They do nothing unless
                    // both the DebugManager and its entity UI instance exist.
                    if (DebugManager.singleton && DebugManager.singleton.DebugEntityUIInstance)
                    {
                        DebugManager.singleton.DebugEntityUIInstance.OnClickNext();
                    }
                    break;
                case eCommand.EntityDebugPrevious:
                    if (DebugManager.singleton && DebugManager.singleton.DebugEntityUIInstance)
                    {
                        DebugManager.singleton.DebugEntityUIInstance.OnClickPrevious();
                    }
                    break;
                case eCommand.EntityDebugCameraToggle:
                    if (DebugManager.singleton && DebugManager.singleton.DebugEntityUIInstance)
                    {
                        DebugManager.singleton.DebugEntityUIInstance.OnClickToggleCameraOn();
                    }
                    break;
                case eCommand.TogglePadRumble:
                    // Ignored when no audio manager instance exists, and no message is posted in
                    // either case.
                    if (GameAudioManager.instance)
                    {
                        GameAudioManager.instance.isPadRumbleEnabled = !GameAudioManager.instance.isPadRumbleEnabled;
                    }
                    break;
                case eCommand.ToggleRopeDebug:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugShowObiRopeDebug = !HelperEditorSettings.UserSettings._debugShowObiRopeDebug;
                        DebugManager.ShowTemporaryDebugText(string.Format("Show Rope Debug {0}", HelperEditorSettings.UserSettings._debugShowObiRopeDebug ? "On" : "Off"));
                    }
                    break;
                case eCommand.ToggleCommunicationsDebug:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugShowCommunications = !HelperEditorSettings.UserSettings._debugShowCommunications;
                        DebugManager.ShowTemporaryDebugText(string.Format("Show Comms Debug {0}", HelperEditorSettings.UserSettings._debugShowCommunications ? "On" : "Off"));
                    }
                    break;
                case eCommand.UnloadUnusedAssets:
                    // Resources.UnloadUnusedAssets starts an asynchronous unload, so the message
                    // can appear before the unload has finished.
                    Resources.UnloadUnusedAssets();
                    DebugManager.ShowTemporaryDebugText(string.Format("Resources.UnloadUnusedAssets"));
                    break;
                case eCommand.DisableAllActiveParticleSystems:
                    DisableAllActiveParticleSystems();
                    break;
                case eCommand.ShowStalkers:
                    ShowStalkers(true);
                    break;
                case RuntimeDebugScriptDoGameCommand.eCommand.HideStalkers:
                    ShowStalkers(false);
                    break;
                case RuntimeDebugScriptDoGameCommand.eCommand.CameraDebugToggle:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugShowCameraDebug = !HelperEditorSettings.UserSettings._debugShowCameraDebug;
                        DebugManager.ShowTemporaryDebugText(string.Format("Camera Debug {0}", HelperEditorSettings.UserSettings._debugShowCameraDebug ? "Active" : "Disabled"));
                    }
                    break;
                case RuntimeDebugScriptDoGameCommand.eCommand.UnlockNextReloadPointProgress:
                    // Both progress commands call the same save-manager routine, one with Advance
                    // and one with Reset, and display the outcome text it returns through its out
                    // parameter.
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().DebugAdvanceSaveToNextReloadPoint(PlatformSaveManager.eDebugOperation.Advance, out string debugOutcome);
                    DebugManager.ShowTemporaryDebugText(debugOutcome);
                    break;
                case RuntimeDebugScriptDoGameCommand.eCommand.ResetProgress:
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().DebugAdvanceSaveToNextReloadPoint(PlatformSaveManager.eDebugOperation.Reset, out string debugOutcome2);
                    DebugManager.ShowTemporaryDebugText(debugOutcome2);
                    break;
                case RuntimeDebugScriptDoGameCommand.eCommand.ToggleCameraSleepers:
                    DebugManager.ShowTemporaryDebugText(ToggleCameraSleepers());
                    break;
                case RuntimeDebugScriptDoGameCommand.eCommand.ToggleAnimationDebug:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugShowAnimationDebug = !HelperEditorSettings.UserSettings._debugShowAnimationDebug;
                        DebugManager.ShowTemporaryDebugText(string.Format("Show Animation Debug {0}", HelperEditorSettings.UserSettings._debugShowAnimationDebug ? "On" : "Off"));
                    }
                    break;
                case RuntimeDebugScriptDoGameCommand.eCommand.ToggleAutoPlay:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugForceAutoPlayMode = !HelperEditorSettings.UserSettings._debugForceAutoPlayMode;
                        DebugManager.ShowTemporaryDebugText(string.Format("AutoPlay {0}", HelperEditorSettings.UserSettings._debugForceAutoPlayMode ? "On" : "Off"));
                    }
                    break;
                case eCommand.SedimentDebugToggle:
                    if (HelperEditorSettings.UserSettings)
                    {
                        HelperEditorSettings.UserSettings._debugShowSedimentDebug = !HelperEditorSettings.UserSettings._debugShowSedimentDebug;
                        DebugManager.ShowTemporaryDebugText(string.Format("Sediment Debug {0}", HelperEditorSettings.UserSettings._debugShowSedimentDebug ? "Active" : "Disabled"));
                    }
                    break;
                case eCommand.ToggleSurfaceOptimisation:
                    // A static flag on StalkerSurfaceManager. No settings object is involved, so
                    // this command works even when UserSettings is absent.
                    StalkerSurfaceManager._OptimisationEnabled = !StalkerSurfaceManager._OptimisationEnabled;
                    DebugManager.ShowTemporaryDebugText(string.Format("Stalker Surface Optimisation {0}", StalkerSurfaceManager._OptimisationEnabled ? "Active" : "Disabled"));
                    break;
                case eCommand.DisableAllDebug:
                    // Turns off both debug-menu access and debug output in the app build settings;
                    // nothing in this class turns them back on. Skipped when the singleton or its
                    // build settings are missing.
                    if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.appBuildSettings)
                    {
                        AppManagerSomerville.singleton.appBuildSettings.allowDebugMenuAccessInBuild = false;
                        AppManagerSomerville.singleton.appBuildSettings.allowDebugOutputInBuild = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Flips every CameraSleeper in the scene and returns a report for on-screen display. When
        /// a sleeper becomes disabled, its camera is forced on so the camera stays active; when a
        /// sleeper is re-enabled, its camera is left as it is. The report starts with the count and
        /// adds one entry per sleeper, numbered from 1.
        /// </summary>
        private string ToggleCameraSleepers()
        {
            List<CameraSleeper> li = UnityUtils.FindAllComponentsInScene<CameraSleeper>();
            string str = string.Format("Found x{0} items ...", li.Count);
            for (int i = 0; i < li.Count; ++i)
            {
                CameraSleeper cs = li[i];
                cs.enabled = !cs.enabled;
                if (cs.unityCamera && !cs.enabled)
                {
                    cs.unityCamera.enabled = true;
                }
                str += string.Format("{0}.{1} -> {2}", (i + 1), cs.name, cs.enabled ? "Enabled" : "Disabled - Camera active all the time");
            }

            return str;
        }

        /// <summary>
        /// Lists every GuidComponent in the scene as text lines. A header line gives the count,
        /// then each component gets one line with its one-based position, its GameObject name in
        /// green and its GetDebugInfo text.
        /// </summary>
        private List<string> GetAllGuidComponentInfo()
        {
            List<GuidComponent> components = UnityUtils.FindAllComponentsInScene<GuidComponent>();
            List<string> strList = new List<string>();
            strList.Add(string.Format("x{0} GuidComponents found ...", components.Count));
            for (Int32 i = 0; i < components.Count; ++i)
            {
                string combined = string.Format("{0}. {1} {2}", (i + 1), UnityUtils.AddRichTextColourTag(components[i].gameObject.name, Color.green), components[i].GetDebugInfo(), components[i].GetGuid().ToString());
                strList.Add(combined);
            }

            return strList;
        }

        /// <summary>
        /// Adds the primary, secondary and combo power items, by their item ids, to the current
        /// player character's inventory, in that order.
        /// </summary>
        public void GivePlayerThePowers()
        {
            GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
            GameItemManager itemManager = AppManagerSomerville.singleton.gameItemManager;
            inventory.AddItem(itemManager.primaryPowerItem.itemID);
            inventory.AddItem(itemManager.secondaryPowerItem.itemID);
            inventory.AddItem(itemManager.comboPowerItem.itemID);
        }

        /// <summary>
        /// Posts one numbered line per directional light in the scene. Numbering starts at 0 and
        /// counts only directional lights; other light types are skipped. "[ON]" marks lights whose
        /// GameObject is active in the hierarchy, which is a separate thing from the Light
        /// component being enabled.
        /// </summary>
        private void DebugGameLights()
        {
            List<Light> lights = UnityUtils.FindAllComponentsInScene<Light>();
            int i = 0;
            foreach (Light light in lights)
            {
                if (light.type == LightType.Directional)
                {
                    DebugManager.PostMessage(string.Format("{0}. {1} {2}{3}", i++, light.type.ToString(), light.name, light.gameObject.activeInHierarchy ? " [ON]" : ""));
                }
            }
        }

        /// <summary>
        /// Destroys the ParticleSystem components themselves and leaves their GameObjects in place.
        /// i counts every entry returned by the search, while destroyed counts only those that
        /// still pass Unity's object check. Example: 5 found, with 1 already destroyed, posts
        /// "found 5 items and disabled 4".
        /// </summary>
        private void DisableAllActiveParticleSystems()
        {
            List<ParticleSystem> particleSystems = UnityUtils.FindAllComponentsInScene<ParticleSystem>();
            int i = 0;
            int destroyed = 0;
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                ++i;
                if (particleSystem)
                {
                    ++destroyed;
                    UnityEngine.Object.Destroy(particleSystem);
                }
            }

            DebugManager.PostMessage(string.Format("DisableAllActiveParticleSystems found {0} items and disabled {1}", i, destroyed));
        }

        /// <summary>
        /// Walks every entity from the entity manager and changes visibility only on those with a
        /// stalker brain component. The posted count is how many entities were changed.
        /// </summary>
        private void ShowStalkers(bool show)
        {
            Int32 count = 0;
            List<EntityBase> all = AppManagerSomerville.singleton.gameStatus.entityManager.GetAll();
            for (Int32 i = 0; i < all.Count; ++i)
            {
                EntityComponentAIStalkerBrain stalkerBrain = all[i].GetEntityComponent<EntityComponentAIStalkerBrain>();
                if (stalkerBrain)
                {
                    stalkerBrain.OnSetVisibility(show);
                    ++count;
                }
            }

            DebugManager.PostMessage(string.Format("{0} stalker {1}", count, show ? "set visible" : "hidden"));
        }

        /// <summary>
        /// Toggles the "gid_bala_helmet" item in each inventory whose key contains "bala" in any
        /// letter case. It adds the item through AttemptTransfer, with a null second argument, when
        /// the inventory has none, and removes it when present. Returns early outside play mode,
        /// before the game and main player are ready, or when there are no inventories. A message
        /// is posted only when the add or remove reports success.
        /// </summary>
        private void Special_ToggleBalaHelmetInInventory()
        {

            if (!Application.isPlaying || !AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            Dictionary<string, GameItemInventory> inventoryDic = AppManagerSomerville.singleton.gameItemManager.GetInventoryDictionary();
            if (inventoryDic is null || inventoryDic.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, GameItemInventory> inventoryPair in inventoryDic)
            {
                GameItemInventory inventory = inventoryPair.Value;
                if (inventoryPair.Key.ToLower().Contains("bala"))
                {
                    if (inventory.CountItems("gid_bala_helmet") == 0)
                    {
                        if (inventory.AttemptTransfer("gid_bala_helmet", null))
                        {
                            DebugManager.PostMessage(string.Format("{0} added", "gid_bala_helmet"));
                        }
                    }
                    else
                    {
                        if (inventory.TryRemoveItem("gid_bala_helmet"))
                        {
                            DebugManager.PostMessage(string.Format("{0} removed", "gid_bala_helmet"));
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Finds the first PlatformEnabler in the scene named exactly "PLATFORM TESTER_#3_Both" and
        /// flips every object in its disable list. The new state is the opposite of the first
        /// entry's activeSelf and is applied to all entries, so mixed states end up matching.
        /// Example: entries that are active and inactive give newState false, and both end
        /// inactive. A missing enabler or an empty list only shows a failure message.
        /// </summary>
        private void Special_ToggleBertramTesterObject()
        {
            PlatformEnabler targetPE = null;
            List<PlatformEnabler> platformEnablerList = UnityUtils.FindAllComponentsInScene<PlatformEnabler>();
            for (int i = 0; i < platformEnablerList.Count; ++i)
            {
                if (platformEnablerList[i].name.Equals("PLATFORM TESTER_#3_Both"))
                {
                    targetPE = platformEnablerList[i];
                    break;
                }
            }

            if (targetPE && targetPE.disable.Count > 0)
            {
                bool newState = !targetPE.disable[0].activeSelf;
                for (int i = 0; i < targetPE.disable.Count; ++i)
                {
                    Utils.EnsureActive(targetPE.disable[i], newState);
                }
                DebugManager.ShowTemporaryDebugText(string.Format("Found {0} Set {1} items to {2}", targetPE.name, targetPE.disable.Count, newState));
            }
            else
            {
                DebugManager.ShowTemporaryDebugText(string.Format("Failed to find {0} with items", "PLATFORM TESTER_#3_Both"));
            }
        }

        #region NextScene Trigger

        // Stream control points
        private static List<NextSceneStreamControl> FindValidStreamControls(bool includeDisabled)
        {
            // includeDisabled is passed straight to the scene search, and the filtered list keeps
            // the order that search returns.
            List<NextSceneStreamControl> controls = UnityUtils.FindAllComponentsInScene<NextSceneStreamControl>(true, includeDisabled);

            // The exclusion list holds one control name, which is matched exactly against each
            // control's GameObject name. Controls that have already executed are dropped as well.
            List<string> invalidNextSceneStreamControlNames = new List<string>()
            { "Logic_UnloadSupermarket" };

            List<NextSceneStreamControl> filtered = new List<NextSceneStreamControl>();
            foreach (NextSceneStreamControl control in controls)
            {
                // make sure its valid
                if (!control.HasBeenExecuted && !invalidNextSceneStreamControlNames.Contains(control.name))
                {
                    filtered.Add(control);
                }
            }

            return filtered;
        }

        /// <summary>
        /// Same lookup as TriggerNextSceneLoad, but without executing anything. Active controls are
        /// searched first, and the search that includes disabled ones runs only when none qualify.
        /// Returns the first candidate, or null when both searches come up empty.
        /// </summary>
        public static NextSceneStreamControl FindBestNextSceneStreamControl()
        {
            // First check non-disabled items
            List<NextSceneStreamControl> candidates = FindValidStreamControls(false);

            // Failed, meaning these probably have been disabled with DEBUG version, so look for them instead
            if (candidates.Count == 0)
            {
                candidates = FindValidStreamControls(true);
            }

            // Success
            return candidates.Count > 0 ? candidates[0] : null;
        }

        /// <summary>
        /// Forces only the first candidate to execute, then reports its debug text along with the
        /// total number of candidates. When both searches come up empty it posts a failure message
        /// instead.
        /// </summary>
        public static void TriggerNextSceneLoad()
        {
            // First check non-disabled items
            List<NextSceneStreamControl> candidates = FindValidStreamControls(false);

            // Failed, meaning these probably have been disabled with DEBUG version, so look for them instead
            if (candidates.Count == 0)
            {
                candidates = FindValidStreamControls(true);
            }

            // Success
            if (candidates.Count > 0)
            {
                // Execute the first one
                NextSceneStreamControl control = candidates[0];
                control.OnDebugForceExecute();
                DebugManager.PostMessage(string.Format("Trigger {0} [total = {1}]", control.GetDebug(), candidates.Count));
                return;
            }

            // Failed
            DebugManager.PostMessage(string.Format("No NextSceneStreamControl found to trigger."));
        }
        #endregion

        #region Player Teleportation

        /// <summary>
        /// Returns the first spawner in scene order whose reloadPoint matches and whose direct
        /// parent object has a PlayerMasterSpawner component. Spawners under any other parent are
        /// ignored, and null is returned when nothing matches.
        /// </summary>
        public static SpawnerProgressOptions FindPlayerSpawner(GameProgressionReloadPoint reloadPoint)
        {
            List<SpawnerProgressOptions> spawners = UnityUtils.FindAllComponentsInScene<SpawnerProgressOptions>();

            for (int i = 0; i < spawners.Count; i++)
            {
                SpawnerProgressOptions spawner = spawners[i];

                if (spawner.reloadPoint == reloadPoint)
                {
                    // check and make sure its the player spawner
                    if (spawner.transform.parent.gameObject.GetComponent<PlayerMasterSpawner>())
                    {
                        return spawner;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the player to the player spawner of a reload point: either the one after the
        /// active point or the last one in the gathered list. Each chosen index is forced above
        /// AppManagerSomerville.DebugLastTeleportIndexUsed, so repeated presses keep stepping
        /// forward even while the active reload point has not yet changed. Nothing happens while
        /// streaming is busy.
        /// </summary>
        private void TeleportToNextReloadPoint(bool slidePlayer, bool useLastReloadPoint)
        {
            // Must not be busy streaming
            if (AppManagerSomerville.singleton.streamManager.IsBusy())
            {
                DebugManager.ShowTemporaryDebugText(string.Format("Teleport ignored whilst streaming in progress ..."));
                return;
            }

            // Targetting?
            GameObject targetPoint = null;

            // Scenes
            List<GameProgressionReloadPoint> reloads = AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster.GatherAllReloadPoints();
            int index = -1;

            if (useLastReloadPoint)
            {
                // For the last point with 5 reload points, index is 4. An empty list gives -1,
                // which skips all of the targeting below.
                index = reloads.Count - 1;
            }
            else
            {
                // Current point
                GameProgressionReloadPoint currentRP = AppManagerSomerville.singleton.GetActiveReloadPoint();
                // IndexOf returns -1 when the active point is not in the gathered list.
                index = reloads.IndexOf(currentRP);

                // With no earlier debug teleport there is nothing to step from, so the command
                // stops. Otherwise it continues from one past the last index used.
                if (index == -1)
                {
                    // Invalid reload point, can happen for new game or reloading a save that has an invalid point
                    // Check and see if we have a valid use point
                    if (AppManagerSomerville.singleton.DebugLastTeleportIndexUsed == -1)
                    {
                        DebugManager.PostMessage(string.Format("Failed to find active reload point index for {0}", currentRP.developerName));
                        return;
                    }
                    else
                    {
                        index = AppManagerSomerville.singleton.DebugLastTeleportIndexUsed + 1;
                        DebugManager.PostMessage(string.Format("Failed to find active reload point index for {0} trying #{1}", currentRP.developerName, index));
                    }
                }
                else
                {
                    // teleport to next index
                    ++index;
                }
            }

            // targeting reload point?
            if (index >= 0)
            {
                // Index history for use if required
                if (index <= AppManagerSomerville.singleton.DebugLastTeleportIndexUsed)
                {
                    index = AppManagerSomerville.singleton.DebugLastTeleportIndexUsed + 1;
                }
                // Trace: 5 points, active point at 2, last used -1 gives index 3, which is stored,
                // and reloads[3] is targeted. Pressed again before the active point updates, index
                // is 3 again; that is not above 3, so it becomes 4. The stored value updates even
                // when the index runs past the list. Once beyond the end, every later press also
                // lands out of range while the list keeps its size.
                AppManagerSomerville.singleton.DebugLastTeleportIndexUsed = index;

                // Valid?
                if (index < reloads.Count)
                {
                    // Indexes at or past the end of the list select no target, and no message is
                    // posted for that case.
                    GameProgressionReloadPoint useReloadPoint = reloads[index];

                    SpawnerProgressOptions useSpawner = FindPlayerSpawner(useReloadPoint);
                    // A reload point with no matching player spawner posts a failure and leaves
                    // the player in place. The index is still recorded as used.
                    if (useSpawner)
                    {
                        DebugManager.ShowTemporaryDebugText(string.Format("Teleport to #{0} {1} {2}", index, useReloadPoint.developerName, useSpawner.name));
                        targetPoint = useSpawner.gameObject;
                    }
                    else
                    {
                        DebugManager.PostMessage(string.Format("Failed to find player spawner for {0} {1}", index, useReloadPoint.developerName));
                    }
                }
            }

            // Targetting?
            if (targetPoint)
            {
                // slide?
                if (slidePlayer)
                {
                    // Sliding goes through OnDebugSlideTeleport and an instant move goes through
                    // OnTeleport. Both are given the spawner's transform.
                    AppManagerSomerville.Helper_PlayerEntity.OnDebugSlideTeleport(targetPoint.transform);
                }
                else
                {
                    AppManagerSomerville.Helper_PlayerEntity.OnTeleport(targetPoint.transform);
                }
            }
        }

        #endregion
    }
}
