/*
 * Runs an in-game debug layer around one component that Initialise stores as the static instance.
 * Each frame, Update creates or destroys debug UI panels from editor toggles, sends queued text to
 * log windows and paces animated popups. It also handles hotkeys for the level and script menus,
 * game speed and debug movement, and samples tracked transform trails. Static helpers go through
 * that instance, so most of them return early or fall back until Initialise has run. Shape helpers
 * turn arcs, circles, boxes, arrows and cones into edges passed to DrawLine, while capsule,
 * sphere-cast and sphere helpers submit meshes through Graphics.DrawMesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace brivatia
{
    /// <summary>
    /// Static members read _instance, which Initialise sets to whichever component called it last.
    /// Until then it is null and the static helpers that check it do nothing.
    /// </summary>
    public class DebugManager : MonoBehaviour
    {
        private static DebugManager _instance;
        /// <summary>
        /// Each of the four prefab fields pairs with a private instance field. The matching
        /// Update*Debug method creates that instance under DebugMessagesParent while its editor
        /// toggle is on, and destroys it when the toggle is off.
        /// </summary>
        public DebugEntityUI debugEntityUIPrefab;
        private DebugEntityUI debugEntityUIInstance;
        public DebugRopeUI debugRopeUIPrefab;
        private DebugRopeUI debugRopeUIInstance;
        public DebugCameraUI debugCameraUIPrefab;
        private DebugCameraUI debugCameraUIInstance;
        public DebugSedimentUI debugSedimentUIPrefab;
        private DebugSedimentUI debugSedimentUIInstance;

        /// <summary>
        /// One material per exact colour, filled by RenderDebugSphere so that repeated calls with
        /// the same colour reuse one material. Keys compare whole Color values, so colours that
        /// differ only in alpha get separate entries. Nothing here ever removes an entry.
        /// </summary>
        private Dictionary<Color, Material> instancedMaterials = new Dictionary<Color, Material>();

        [Header("Meshes/Materials used for debug visualisations")]
        public Material baseDebugUnlitMaterial;
        public Mesh sphereMesh;

        [Header("Show fancy messages with animating UI?")]
        public bool debugPostMessageEnabled = false;

        [Header("Allow the debug level select in game")]
        public bool debugAllowLevelSelect = true;
        public KeyCode debugLevelSelectMenu = KeyCode.L;
        /// <summary>
        /// Update uses the items of runtimeDebugScripts when AppManagerSomerville.IsGameReady is
        /// true, and the items of runtimeDebugScriptsNoGame otherwise.
        /// </summary>
        public RuntimeDebugScripts runtimeDebugScripts;
        public RuntimeDebugScripts runtimeDebugScriptsNoGame;
        [Header("Allow debug scripts menu access in game")]
        public bool debugAllowScriptSelect = true;
        public KeyCode debugScriptSelectMenu = KeyCode.K;
        public InputControllerSomerville.eControlType debugScriptMenuToggle = InputControllerSomerville.eControlType.DebugScriptMenuToggle;
        [Header("Audio Debug Settings")]
        public bool audioDebugEnabled = false;
        public bool audioDebugShowRTPC = false;
        public bool audioDebugShowSwitches = false;

        [Header("Debug animation events by monitoring a certain event")]
        public bool monitorAudioEventEnabled = false;
        public string monitorAudioEvent = "footstep";

        [Header("Debug Messages")]
        public Transform DebugMessagesParent;
        public DebugMessageBase DebugMessagePrefab;
        public DebugMessageBase ErrorMessagePrefab;
        public DebugDialog debugDialogPrefab;
        public DebugMessageDialog generalMessageDialogPrefab;
        public DebugMessageDialog errorMessageDialogPrefab;

        [Header("Game Speed debug controls")]
        public KeyCode debugGameSpeedDecrease = KeyCode.DownArrow;
        public KeyCode debugGameSpeedIncrease = KeyCode.UpArrow;
        public InputControllerSomerville.eControlType debugGameSpeedDecreaseControl = InputControllerSomerville.eControlType.DebugHotKeyDecrease;
        public InputControllerSomerville.eControlType debugGameSpeedIncreaseControl = InputControllerSomerville.eControlType.DebugHotKeyIncrease;
        public KeyCode debugGameSpeedReset = KeyCode.Alpha1;
        public KeyCode debugGameZeroSpeed = KeyCode.Alpha0;
        public KeyCode debugGameSpeedPresetA = KeyCode.Alpha2;
        public KeyCode debugGameSpeedPresetB = KeyCode.Alpha3;
        /// <summary>
        /// The preset keys set the time scale straight to these values. They are also shown in the
        /// time scale legend, formatted to two decimals.
        /// </summary>
        public float presetDebugGameSpeedA = 2.0f;
        public float presetDebugGameSpeedB = 0.25f;
        /// <summary>
        /// x is the smallest non-zero speed the increase and decrease controls step to. y is where
        /// doubling stops: any value below y still doubles, so 6 goes to 12, while 8 or more stays
        /// put.
        /// </summary>
        public Vector2 maxDebugGameSpeedRange = new Vector2(0.125f, 8.0f);
        [Header("Debug Main Character Movement")]
        public InputControllerSomerville.eControlType debugMovementToggleHold = InputControllerSomerville.eControlType.DebugMenuToggleOnOffHold;
        public InputControllerSomerville.eControlType debugMovementTogglePress = InputControllerSomerville.eControlType.DebugHotKeyToggle;

        public static DebugManager singleton => _instance;

        /// <summary>
        /// Master switch behind IsDebugEnabled. This class reads it but never sets it.
        /// </summary>
        public bool DebugOutputEnabled
        {
            get;
            set;
        }

        public DebugEntityUI DebugEntityUIInstance => debugEntityUIInstance;
        
        public bool DebugErrorMessagesEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// One of the conditions in ShowDebugLoggingWindow that decides whether the log window
        /// instances are active.
        /// </summary>
        public bool DebugLoggingVisibleToggle
        {
            get;
            set;
        }

        public bool DebugLogicLoggingEnabled
        {
            get;
            set;
        }

        public bool DebugShowFPS
        {
            get;
            set;
        }

        /// <summary>
        /// Constant true, so ShowDebugLoggingWindow depends only on its other three conditions.
        /// </summary>
        public bool DebugLogToWindow => true;

        /// <summary>
        /// One-frame request for the level select menu. When debug menus are allowed in the build,
        /// Update clears it every frame, whether or not the menu opened.
        /// </summary>
        public bool RequestDebugLevelMenu
        {
            get;
            set;
        }

        /// <summary>
        /// Number of open dialogs. PostDebugMessageDialog uses it to cascade each new dialog's
        /// position.
        /// </summary>
        private static int debugMessageDialogsInUse => dialogsInUse.Count;
        /// <summary>
        /// Counter handed out by AllocateDebugUI. This class never decrements or resets it.
        /// </summary>
        private static int g_LastUILineHandedOut = 0;

        /// <summary>
        /// -1 means no temporary text has been shown. ShowTemporaryDebugText sets it to 0, and
        /// UpdateDebugTempText then adds unscaled time to it.
        /// </summary>
        private float debugTempTextAge = -1.0f;

        [Header("Is there a UI to show during smoke tests?")] public GameObject smokeTestUI;
        public Text smokeTestUIText;

        [Header("Editor Error UI")] public GameObject editorErrorUI;
        public Text editorErrorUIText;

        public List<DebugLogWindow> debugLogWindows;
        /// <summary>
        /// Built once by CreateDebugLogs. Update loops over it without a null check, so Initialise
        /// has to run before the first Update.
        /// </summary>
        private List<DebugLogWindow> debugLogWindowInstances;

        public GameObject fpsUI;
        
        [Header("Temporary Debug Message UI")] public GameObject debugTempTextParent;
        public Text debugTempText;
        /// <summary>
        /// Seconds that temporary text stays visible after ShowTemporaryDebugText.
        /// </summary>
        private const float DebugTempTextPeriod = 2.0f;

        [Header("Pause / Timescale debug UI")]
        public Transform debugTimeScaleParent;
        public Text debugTimeScaleUI;
        public string onPauseText = "Paused";

        public GUIStyle debugGUIStyle;

        /// <summary>
        /// Base rect for OnGUILabel. Its x and y are added to the projected screen position as an
        /// extra offset, and its width and height size every label.
        /// </summary>
        [Header("Debug World Text")] public Rect debugRect = new Rect(0.0f, 0.0f, 500.0f, 32.0f);

        public bool forceTriggerZoneSize;

        /// <summary>
        /// Returns 0, 1, 2 and so on, one number per call. Callers pass the number as the line
        /// index to PrintNextGUILine.
        /// </summary>
        public static int AllocateDebugUI()
        {
            return g_LastUILineHandedOut++;
        }

        public static void PrintNextGUILine(string text, int line)
        {
            if (singleton)
            {
                GUIStyle style = singleton.debugGUIStyle;
                GUI.Label(new Rect(10.0f, line * 20 + 60.0f, 1024.0f, 128.0f), text, style);
            }
        }

        /// <summary>
        /// Only removes destroyed dialogs from the front of the list and stops at the first live
        /// one. A destroyed dialog behind a live one stays counted by AnyDebugDialogActive until
        /// everything before it has gone. The null test relies on Unity's object comparison, which
        /// treats destroyed objects as null.
        /// </summary>
        private void PurgeNullDialogs()
        {
            if (dialogsInUse != null)
            {
                while (dialogsInUse.Count > 0 && dialogsInUse[0] == null)
                {
                    dialogsInUse.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Replaces any open menu. Update and OnGUI then forward each frame to it, and passing null
        /// closes it.
        /// </summary>
        public void SetActiveRuntimeDebugListMenu(RuntimeDebugListMenu menu)
        {
            activeRuntimeDebugListMenu = menu;
        }

        /// <summary>
        /// True whenever debug is off, so allowSnap only has an effect while IsDebugEnabled.
        /// IsDebugEnabled also guarantees that singleton is non-null when the field is read.
        /// </summary>
        public static bool AllowSnap
        {
            get
            {
                return !IsDebugEnabled || singleton.allowSnap;
            }
        }

        /// <summary>
        /// Same rule as AllowSnap, applied to the allowZonePullEffect switch.
        /// </summary>
        public static bool AllowZonePullEffect
        {
            get
            {
                return !IsDebugEnabled || singleton.allowZonePullEffect;
            }
        }
        
        public static bool contextActionBreakPointEnabled = false;
        public static string contextActionBreakPointNamePattern = "";
        public static eBreakpointType contextActionBreakpointType = eBreakpointType.FreezeSpeedOnNextContextActionPlayer;
        [Header("Context Action")]
        public bool allowSnap = true;

        public bool allowZonePullEffect = true;
        public float forcedTriggerZoneRadius = 0.2f;

        /// <summary>
        /// Must run before the first Update. It sets the instance the static helpers read and
        /// builds the log windows that Update loops over. It also creates the property block
        /// DrawCapsule writes into, and sets the popup timer to the full period so the first queued
        /// popup can show at once.
        /// </summary>
        public void Initialise()
        {
            _instance = this;
            timeSinceLastPostMessage = minimumPeriodTwixtPostMessages;
            CreateDebugLogs();
            capsulePropertyBlock = new MaterialPropertyBlock();
        }

        /// <summary>
        /// Returns before resetting the timer when popups are off. Update then finds the timer
        /// still past the period and drains one queued message per frame without showing anything.
        /// </summary>
        private void SpawnFancyMessage(bool isError, string text)
        {
            if(!debugPostMessageEnabled)
                return;

            timeSinceLastPostMessage = 0.0f;

            DebugMessageBase prefab = isError ? _instance.ErrorMessagePrefab : _instance.DebugMessagePrefab;
            // The new popup is appended before renumbering, so it gets the highest order index.
            DebugMessageBase newGo = Instantiate(prefab, _instance.DebugMessagesParent);
            currentMessages.Add(newGo);
            newGo.SetText(text);
            _instance.OnMessageOrderUpdated();
        }

        /// <summary>
        /// All conditions must hold; turning off the game's debug output hides every log window
        /// even when the toggle is on.
        /// </summary>
        bool ShowDebugLoggingWindow
        {
            get
            {
                return IsDebugEnabled && debugPostMessageEnabled && DebugLogToWindow && DebugLoggingVisibleToggle;
            }
        }

        /// <summary>
        /// Hack to ensure we dont spam lines when debug menu's are active
        /// </summary>
        private bool IsHDRPDebugMenuInActive()
        {
            // True when the render pipeline's runtime debug panel exists and is showing. Update
            // skips the script menu toggle while it is.
            return UnityEngine.Rendering.DebugManager.instance != null && UnityEngine.Rendering.DebugManager.instance.displayRuntimeUI;
        }

        /// <summary>
        /// PostMessage can queue text before any instance exists. The text waits here until an
        /// instance is running, then every message goes to each live log window and the queue is
        /// cleared.
        /// </summary>
        private void UpdateDebugMessagePosts()
        {
            if (s_PendingDebugMessages == null ||
                s_PendingDebugMessages.Count == 0)
            {
                return;
            }

            if (_instance)
            {
                int count = s_PendingDebugMessages.Count;
                for (int i = 0; i < count; ++i)
                {
                    string s = s_PendingDebugMessages[i];
                    _instance.OnPostMessageToActiveLogWindows(s);
                }

                s_PendingDebugMessages.Clear();
            }
        }

        void Update()
        {
            // Unscaled delta, unaffected by Time.timeScale, drives all the timers below.
            float deltaTime = Time.unscaledDeltaTime;

            UpdateEntityDebug();
            UpdateRopeDebug();
            UpdateCameraDebug();
            UpdateSedimentDebug();
            UpdateDebugMessagePosts();

            // While any dialog is open, the cursor is forced visible every frame and destroyed
            // dialogs at the head of the list are pruned.
            if (dialogsInUse.Count > 0)
            {
                Cursor.visible = true;
                PurgeNullDialogs();
            }

            UpdateDebugTimeScaleVisuals(deltaTime);
            DrawPersistantLines();
            timeSinceLastPostMessage += deltaTime;

            // Errors take priority and only one popup spawns per period (0.5 s by default). With
            // three errors and one debug message queued, the errors appear at 0, 0.5 and 1.0 s and
            // the debug message at 1.5 s.
            if (pendingDebugMessages.Count > 0 || pendingErrorMessages.Count > 0)
            {
                if (timeSinceLastPostMessage >= minimumPeriodTwixtPostMessages)
                {
                    if (pendingErrorMessages.Count > 0)
                    {
                        SpawnFancyMessage(true, pendingErrorMessages[0]);
                        pendingErrorMessages.RemoveAt(0);
                    }
                    else
                    {
                        SpawnFancyMessage(false, pendingDebugMessages[0]);
                        pendingDebugMessages.RemoveAt(0);
                    }
                }
            }

            // SetActive is only called when a window's state differs from the wanted state, not on
            // every frame.
            bool active = ShowDebugLoggingWindow;
            for (int i = 0; i < debugLogWindowInstances.Count; ++i)
            {
                if (debugLogWindowInstances[i].gameObject.activeSelf != active)
                {
                    debugLogWindowInstances[i].gameObject.SetActive(active);
                }
            }

            // All the hotkey handling below needs the app manager singleton and the build setting
            // that allows debug menu access.
            if (AppManagerSomerville.singleton)
            {
                if (AppManagerSomerville.singleton.appBuildSettings.allowDebugMenuAccessInBuild)
                {
                    if (debugAllowLevelSelect)
                    {
                        if (Input.GetKeyDown(debugLevelSelectMenu) || RequestDebugLevelMenu)
                        {
                            OpenDebugLevelSelectMenu();
                        }
                    }

                    RequestDebugLevelMenu = false;

                    if (!IsHDRPDebugMenuInActive())
                    {
                        // The script menu control is a toggle. If any list menu is open, including
                        // level select, it closes; otherwise a script menu opens with the item
                        // list chosen by whether the game is ready.
                        bool useLegacy = Input.GetKeyDown(debugScriptSelectMenu);
                        bool shouldOpen = debugAllowScriptSelect &&
                                          (useLegacy ||
                                          AppManagerSomerville.singleton.inputControllerManager.
                                              currentInputController.GetInput(debugScriptMenuToggle,
                                                  InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly));
                        if (shouldOpen)
                        {
                            if (!CloseDebugListMenuIfOpen())
                            {
                                OpenDebugScriptSelectMenu(AppManagerSomerville.IsGameReady
                                    ? runtimeDebugScripts.items
                                    : runtimeDebugScriptsNoGame.items);
                            }
                        }
                    }
                }

                if (AppManagerSomerville.singleton.appBuildSettings.allowDebugMenuAccessInBuild)
                {
                    if (Input.GetKeyDown(KeyCode.M))
                    {
                        AppManager.SetMouseVisibility(!Cursor.visible);
                    }

                    // Speed and movement hotkeys are ignored while a list menu or dialog is open,
                    // or while the menu manager is pausing game control.
                    bool hasFocus = !IsDebugRuntimeMenuActive && !AnyDebugDialogActive &&
                                    !AppManagerSomerville.singleton.unityMenuManager.IsPausingGameControl;

                    if (hasFocus)
                    {
                        // The else-if chain applies at most one change per frame. Priority runs
                        // reset, zero, preset A, preset B, increase, then decrease.
                        float t = AppManagerSomerville.singleton.GetFrameTimeScale();

                        if (Input.GetKeyDown(debugGameSpeedReset))
                        {
                            t = 1.0f;
                        }
                        else if (Input.GetKeyDown(debugGameZeroSpeed))
                        {
                            t = 0.0f;
                        }
                        else if (Input.GetKeyDown(debugGameSpeedPresetA))
                        {
                            t = presetDebugGameSpeedA;
                        }
                        else if (Input.GetKeyDown(debugGameSpeedPresetB))
                        {
                            t = presetDebugGameSpeedB;
                        }
                        else if (Input.GetKeyDown(debugGameSpeedIncrease) ||
                                 AppManagerSomerville.singleton.inputControllerManager.currentInputController
                                     .GetInput(debugGameSpeedIncreaseControl,
                                         InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                        {
                            // From zero, increase jumps to the minimum step, 0.125 by default.
                            // After that it doubles: 0.25, 0.5, up to 4 and then 8, and at 8 or
                            // above nothing changes.
                            if (t <= 0.0f)
                            {
                                t = maxDebugGameSpeedRange.x;
                            }
                            else if (t < maxDebugGameSpeedRange.y)
                            {
                                t *= 2.0f;
                            }
                        }
                        else if (Input.GetKeyDown(debugGameSpeedDecrease) ||
                                 AppManagerSomerville.singleton.inputControllerManager.currentInputController
                                     .GetInput(debugGameSpeedDecreaseControl,
                                         InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                        {
                            // Decrease halves while the speed is above the minimum; at or below
                            // the minimum the next press pauses. With the default range, 0.25 goes
                            // to 0.125 and then to 0.
                            if (t > maxDebugGameSpeedRange.x)
                            {
                                t *= 0.5f;
                            }
                            else
                            {
                                t = 0.0f;
                            }
                        }

                        // Only a real change is applied and announced, so pressing reset at speed
                        // 1 does nothing. The text reads Restored when the result is exactly 1,
                        // and otherwise, for example, Set Game Speed x0.5.
                        if (t != AppManagerSomerville.singleton.GetFrameTimeScale())
                        {
                            AppManagerSomerville.singleton.SetFrameTimeScale(t);
                            ShowTemporaryDebugText((t == 1.0
                                ? "Restored Game Speed"
                                : string.Format("Set Game Speed x{0}", t)));
                        }
                    }

                    if (hasFocus)
                    {
                        // With the hold control set to None, a press alone cycles the debug
                        // movement mode. Otherwise the hold control must be held while the toggle
                        // is pressed.
                        if (debugMovementToggleHold == InputControllerSomerville.eControlType.None ||
                            AppManagerSomerville.singleton.inputControllerManager.currentInputController.
                                GetInput(debugMovementToggleHold, InputControllerSomerville.eTrigger.OnHeld))
                        {
                            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.
                                    GetInput(debugMovementTogglePress,
                                        InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                            {
                                // Cycling needs a current player entity that carries the debug
                                // movement component; otherwise the press is ignored.
                                if (AppManagerSomerville.singleton.gameSettings &&
                                    AppManagerSomerville.singleton.gameSettings.currentPlayerEntity)
                                {
                                    EntityComponentDebugMovement movementComponent =
                                        AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.
                                            GetEntityComponent<EntityComponentDebugMovement>();
                                    if (movementComponent)
                                    {
                                        movementComponent.SetNextDebugMode();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs whatever the build setting, so a menu opened through
            // SetActiveRuntimeDebugListMenu still gets its frame update.
            if(activeRuntimeDebugListMenu != null)
            {
                activeRuntimeDebugListMenu.OnUpdate(deltaTime);
            }

            if (fpsUI)
            {
                // The FPS object is shown only while debug is enabled and DebugShowFPS is set, and
                // it is toggled only when its state differs.
                bool fpsActive = IsDebugEnabled && DebugShowFPS;

                if (fpsUI.activeSelf != fpsActive)
                {
                    fpsUI.SetActive(fpsActive);
                }
            }

            UpdateDebugTempText(deltaTime);

            // A tracked transform gets a new sample only when it has moved since the last one, so
            // a still object does not grow its list. Records whose transform was destroyed are
            // removed, and the index steps back so the next record is not skipped.
            for (int tIndex = 0; tIndex < trackedTransforms.Count; ++tIndex)
            {
                TrackedTransform trackedTransform = trackedTransforms[tIndex];
                if (trackedTransform.transform)
                {
                    if (trackedTransform.positions.Count == 0 ||
                        trackedTransform.positions[trackedTransform.positions.Count-1] != trackedTransform.transform.position)
                    {
                        trackedTransform.positions.Add(trackedTransform.transform.position);
                    }
                }
                else
                {
                    trackedTransforms.RemoveAt(tIndex);
                    --tIndex;
                }
            }
        }

        /// <summary>
        /// Draws each trail as an open polyline plus a short upright tick at every sample. The tick
        /// is 0.2 tall on samples 0, 5, 10 and so on and 0.1 tall otherwise, and its colour is the
        /// trail colour scaled by 0.5, passed to Utils.MakeColor with 1.
        /// </summary>
        void OnDrawGizmos()
        {
            if (HelperEditorSettings.DebugShowTransformLogging)
            {
                for (int tIndex = 0; tIndex < trackedTransforms.Count; ++tIndex)
                {
                    TrackedTransform trackedTransform = trackedTransforms[tIndex];
                    if (trackedTransform.transform)
                    {
                        // Zero position, identity rotation and scale 1 make DoLineDrawing use the
                        // stored world positions as they are.
                        DoLineDrawing(Vector3.zero, Quaternion.identity, trackedTransform.positions, 1.0f, trackedTransform.color, false, true);

                        for (int posIndex = 0; posIndex < trackedTransform.positions.Count; ++posIndex)
                        {
                            Vector3 pos = trackedTransform.positions[posIndex];
                            Vector3 newPos = pos + Vector3.up * (posIndex % 5 == 0 ? 0.2f : 0.1f);
                            DrawLine(pos, newPos, Utils.MakeColor(trackedTransform.color*0.5f, 1.0f));
                        }
                    }
                }
            }
        }

        void OnGUI()
        {
            if (activeRuntimeDebugListMenu != null)
            {
                activeRuntimeDebugListMenu.OnGUI();
            }
        }

        /// <summary>
        /// Returns false while ScreenShotManager wants the HUD hidden, even when debug output is
        /// on. That also hides the FPS UI and the log windows, and makes AllowSnap and
        /// AllowZonePullEffect return true.
        /// </summary>
        public static bool IsDebugEnabled
        {
            get
            {
                if (ScreenShotManager.WantsHUDHidden)
                    return false;

                return _instance && _instance.DebugOutputEnabled;
            }
        }

        public static bool IsDebugRuntimeMenuActive => _instance && _instance.activeRuntimeDebugListMenu != null;

        /// <summary>
        /// Static and created on the first post, so PostMessage works before any DebugManager
        /// exists.
        /// </summary>
        private static List<string> s_PendingDebugMessages = null;

        /// <summary>
        /// Only queues the text, which reaches the log windows on a later Update of an instance.
        /// Unlike PostError, it checks no enable flag and filters no duplicates.
        /// </summary>
        public static void PostMessage(string text)
        {
            if (s_PendingDebugMessages == null)
                s_PendingDebugMessages = new List<string>();

            s_PendingDebugMessages.Add(text);
        }
        
        /// <summary>
        /// Dropped entirely when there is no instance or error messages are off. With
        /// onlyShowFirstTime, the exact text is remembered for the session and later identical
        /// calls return early; calls without the flag always post and record nothing. Each posted
        /// error is queued as a popup, written at once to the log windows in red tags, and logged
        /// as a console warning.
        /// </summary>
        public static void PostError(string text, bool onlyShowFirstTime = false)
        {
            if( _instance == null || !_instance.DebugErrorMessagesEnabled)
                return;

            if (_instance)
            {
                if(onlyShowFirstTime)
                {
                    if(singleton.singleErrors.Contains(text))
                        return;

                    _instance.singleErrors.Add(text);
                }

                _instance.pendingErrorMessages.Add(text);
                _instance.OnPostMessageToActiveLogWindows($"<color=red> ERROR: {text}</color>");
                Debug.LogWarning(text);
            }
        }

        /// <summary>
        /// Called when a popup ends. Removing it renumbers the remaining popups so they close the
        /// gap, and items not in the list are ignored.
        /// </summary>
        public static void OnMessageEnd(DebugMessageBase item)
        {
            if (_instance)
            {
                if (_instance.currentMessages.Contains(item))
                {
                    _instance.currentMessages.Remove(item);
                    _instance.OnMessageOrderUpdated();
                }
            }
        }

        /// <summary>
        /// Gives live popups consecutive indices in list order and skips destroyed ones without
        /// leaving a gap. For A, a destroyed entry and C, A gets 0 and C gets 1.
        /// </summary>
        void OnMessageOrderUpdated()
        {
            int index = 0;
            foreach (DebugMessageBase msg in currentMessages)
            {
                if (msg)
                {
                    msg.SetMessageOrderIndex(index++);
                }
            }
        }
        
        /// <summary>
        /// WorldToScreenPoint measures y from the bottom while GUI rects measure from the top, so y
        /// is flipped. At a screen height of 1080, a point at screen y 1000 lands at label y 80
        /// plus debugRect.y and the offset. The shared style's text colour is changed and stays
        /// that way for later users of debugGUIStyle.
        /// </summary>
        public static void OnGUILabel(string text, Vector3 worldPosition, Vector2 screenOffset, Color colour)
        {
            if (singleton && AppManager.MainCamera)
            {
                Vector3 screenPosition = AppManager.MainCamera.WorldToScreenPoint(worldPosition);
                Rect labelRect = singleton.debugRect;
                labelRect.x += screenPosition.x + screenOffset.x;
                labelRect.y += (Screen.height - screenPosition.y) + screenOffset.y;

                singleton.debugGUIStyle.normal.textColor = colour;
                GUI.Label(labelRect, text, singleton.debugGUIStyle);
            }
        }

        /// <summary>
        /// Stretches plainWhiteTexture over the rect, tinted by colour through DrawTexture's colour
        /// argument, and draws any text with the default label style on top. It must be called
        /// during OnGUI.
        /// </summary>
        public static void OnGUIDrawRect(Rect rect, Color colour, string text = null)
        {
            Texture rectTexture = singleton ? singleton.plainWhiteTexture : null;
            GUI.DrawTexture(rect, rectTexture, ScaleMode.StretchToFill, true, 0, colour, 0, 0);

            if (!string.IsNullOrEmpty(text))
            {
                GUI.Label(rect, text);
            }
        }

        public static void DrawLine2d(float x1, float y1, float x2, float y2, Color colour, bool inPixels = false)
        {
            DrawLine2d(new Vector2(x1, y1), new Vector2(x2, y2), colour, inPixels);
        }

        public static void DrawLine2d(Vector2 start, Vector2 end, Color colour, bool inPixels = false)
        {
        }

        public static Vector2 CalcScreenPosition(Vector3 world)
        {
            return Vector2.zero;
        }

        /// <summary>
        /// Centres an outer box of width by height on the position. A green inner box is inset by
        /// one unit, with its width scaled by value, which is not clamped: width 100 and value 0.5
        /// give an inner width of 49.
        /// </summary>
        public static void Draw2dBar(Vector2 centredScreenPosition, float value, float width, float height)
        {
            Vector2 start = centredScreenPosition - new Vector2(width, height)*0.5f;
            DrawBox2d(start, width, height, Color.black, true);
            DrawBox2d(start + new Vector2(1,1), (width-2.0f) * value , (height-2.0f), Color.green, true);
        }

        public static void Draw2dBarAtWorldPosition(Vector3 centreWorld, float value)
        {
        }
        
        public static void Draw2dBarsAtWorldPosition(Vector3 centreWorld, List<float> values)
        {
        }

        /// <summary>
        /// Traces the four edges from topLeft, adding owidth along x and oheight along y, round to
        /// the bottom-left and back to the start. inPixels is passed through to every edge.
        /// </summary>
        public static void DrawBox2d(Vector2 topLeft, float owidth, float oheight, Color colour, bool inPixels = false)
        {
            Vector2 width = new Vector2(owidth, 0.0f);
            Vector2 height = new Vector2(0.0f, oheight);

            DrawLine2d(topLeft, topLeft+width, colour, inPixels);
            DrawLine2d(topLeft+width, topLeft+width+height, colour, inPixels);
            DrawLine2d(topLeft+width+height, topLeft+height, colour, inPixels);
            DrawLine2d(topLeft+height, topLeft, colour, inPixels);
        }

        /// <summary>
        /// Width takes the x and z differences and height takes the y and z differences. For
        /// corners in one x-y plane, topLeft (0,2,0) and bottomRight (3,0,0) give width (3,0,0) and
        /// height (0,-2,0). The corners are then (0,2,0), (3,2,0), (3,0,0) and (0,0,0).
        /// </summary>
        public static void DrawBox(Vector3 topLeft, Vector3 bottomRight, Color colour, float duration, bool depthTest)
        {
            Vector3 width = new Vector3(bottomRight.x - topLeft.x, 0, bottomRight.z - topLeft.z);
            Vector3 height = new Vector3(0, bottomRight.y - topLeft.y, bottomRight.z - topLeft.z);

            DrawLine(topLeft, topLeft+width, colour, duration, depthTest);
            DrawLine(topLeft+width, topLeft+width+height, colour, duration, depthTest);
            DrawLine(topLeft+width+height, topLeft+height, colour, duration, depthTest);
            DrawLine(topLeft+height, topLeft, colour, duration, depthTest);
        }
        
        public static void DrawLine(Vector3 start, Vector3 end, Color colour, float duration, bool depthTest, bool dottedLine = false)
        {
        }

        /// <summary>
        /// Shorthand that forwards with zero duration and depth testing off.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color colour, bool dottedLine = false)
        {
            DrawLine(start, end, colour, 0.0f, false, dottedLine);
        }

        /// <summary>
        /// Two diagonals in the x-y plane only. Size 0.1 at the origin joins (0.1,0.1,0) to
        /// (-0.1,-0.1,0) and (-0.1,0.1,0) to (0.1,-0.1,0).
        /// </summary>
        public static void DrawCross(Vector3 position, float size, Color colour)
        {
            Vector3 pos = position;
            DrawLine(pos + new Vector3(size, size, 0), pos - new Vector3(size, size, 0), colour);
            DrawLine(pos + new Vector3(-size, size, 0), pos - new Vector3(-size, size, 0), colour);
        }

        /// <summary>
        /// Draws an edge as a strip. Two parallel lines are offset half the width either side along
        /// surfaceNormal, with a cap across the start. With width 0, only the centre line is drawn.
        /// </summary>
        private static void DrawLinePair(Vector3 surfaceNormal, Vector3 origin, Vector3 offset, float width, Color colour, bool depthTest, bool dottedLine = false)
        {
            Vector3 halfWidth = surfaceNormal * width * 0.5f;
            DrawLine(origin - halfWidth, origin + offset - halfWidth, colour, 0.0f, depthTest, dottedLine);

            if (width == 0.0f)
                return;

            DrawLine(origin + halfWidth, origin + offset + halfWidth, colour, 0.0f, depthTest, dottedLine);
            DrawLine(origin - halfWidth, origin + halfWidth, colour, 0.0f, depthTest, dottedLine);
        }

        /// <summary>
        /// Takes a vector of length radius along z and tilts it with the rotation that maps up onto
        /// surfaceNormal, so it lies in the plane square to the normal. It then spins it by angle
        /// degrees about the normal. With an up normal, radius 1 and angle 90, the point is origin
        /// plus (1,0,0).
        /// </summary>
        private static Vector3 CalcSurfacePoint(float angle, Vector3 surfaceNormal, Vector3 origin, float radius)
        {
            Vector3 cross = Quaternion.FromToRotation(Vector3.up, surfaceNormal) * new Vector3(0, 0, radius);
            cross = Quaternion.AngleAxis(angle, surfaceNormal) * cross;
            return cross + origin;
        }

        /// <summary>
        /// Spreads the points evenly over a full turn; with 8 segments, index 2 sits at 90 degrees.
        /// </summary>
        private static Vector3 CalcSurfacePoint(int segmentIndex, Vector3 surfaceNormal, Vector3 origin, float radius, int segments)
        {
            return CalcSurfacePoint(360.0f * segmentIndex / segments, surfaceNormal, origin, radius);
        }

        /// <summary>
        /// A zero normal means face the game camera, so it becomes the reverse of the in-game
        /// camera's forward. If there is no app manager or camera, the zero vector is returned
        /// unchanged.
        /// </summary>
        public static Vector3 HelperGetSurfaceNormal(Vector3 surfaceNormal)
        {
            if (surfaceNormal == Vector3.zero && AppManagerSomerville.singleton && AppManagerSomerville.singleton.inGameCamera)
            {
                return -AppManagerSomerville.singleton.inGameCamera.transform.forward;
            }

            return surfaceNormal;
        }

        /// <summary>
        /// Draws a pie slice. The points run from startAngle to startAngle + arcAngle inclusive,
        /// because index is divided by segments - 1, so the end points sit exactly on the ends.
        /// After the last edge, two more edges pass through origin to close the wedge. Segments 3,
        /// start 0 and arc 90 give points at 0, 45 and 90 degrees; fewer than two segments draw no
        /// lines.
        /// </summary>
        public static void DrawArc(Vector3 surfaceNormal, Vector3 origin, float radius, int segments, Color colour, float startAngle, float arcAngle, float width = 0.0f, bool depthTest = true, bool dottedLine = false)
        {
            surfaceNormal = HelperGetSurfaceNormal(surfaceNormal);

            Vector3 firstPoint = Vector3.zero;
            Vector3 previousPoint = Vector3.zero;
            for (int index = 0; index < segments; ++index)
            {
                Vector3 currentPoint;
                currentPoint = CalcSurfacePoint((((float)index) / (segments - 1)) * arcAngle + startAngle, surfaceNormal, origin, radius);
                if (index == 0)
                {
                    firstPoint = currentPoint;
                }
                else
                {
                    DrawLinePair(surfaceNormal, previousPoint, currentPoint-previousPoint, width, colour, depthTest, dottedLine);
                    if (index == segments - 1)
                    {
                        DrawLinePair(surfaceNormal, currentPoint, origin - currentPoint, width, colour, depthTest, dottedLine);
                        DrawLinePair(surfaceNormal, origin, firstPoint - origin, width, colour, depthTest, dottedLine);
                    }
                }

                previousPoint = currentPoint;
            }
        }

        /// <summary>
        /// Finds the signed angle about the normal from CalcSurfacePoint's zero direction to
        /// startSide, so the arc begins along startSide.
        /// </summary>
        public static void DrawArc(Vector3 surfaceNormal, Vector3 origin, float radius, Vector3 startSide, float arcAngle, int segments, Color colour, float width = 0.0f, bool depthTest = true, bool dottedLine = false)
        {
            float startAngle = Vector3.SignedAngle(Quaternion.FromToRotation(Vector3.up, surfaceNormal) * new Vector3(0.0f, 0, radius),
                startSide, surfaceNormal);

            DrawArc(surfaceNormal, origin, radius, segments, colour, startAngle, arcAngle, width, depthTest, dottedLine);
        }

        /// <summary>
        /// Points are 360/segments degrees apart with none repeated at 360, and the last edge joins
        /// back to the first point. Four segments give a square with corners at 0, 90, 180 and 270
        /// degrees.
        /// </summary>
        public static void DrawCircle(Vector3 surfaceNormal, Vector3 origin, float radius, int segments, Color colour, float width = 0.0f, bool depthTest = true, bool dottedLine = false)
        {
            surfaceNormal = HelperGetSurfaceNormal(surfaceNormal);

            Vector3 firstPoint = Vector3.zero;
            Vector3 previousPoint = Vector3.zero;
            for (int index = 0; index < segments; ++index)
            {
                Vector3 currentPoint;
                currentPoint = CalcSurfacePoint(index, surfaceNormal, origin, radius, segments);
                if (index == 0)
                {
                    firstPoint = currentPoint;
                }
                else
                {
                    DrawLinePair(surfaceNormal, previousPoint, currentPoint-previousPoint, width, colour, depthTest, dottedLine);
                    if (index == segments - 1)
                    {
                        DrawLinePair(surfaceNormal, currentPoint, firstPoint - currentPoint, width, colour, depthTest, dottedLine);
                    }
                }

                previousPoint = currentPoint;
            }
        }

        /// <summary>
        /// Builds top and bottom rings around local y, raised and lowered by half the length, then
        /// rotates them and moves them to centre. Each index draws one upright edge and one edge on
        /// each ring, and the last index wraps to 0. Different radii give a tapered shape.
        /// </summary>
        public static void DrawCylinder(Vector3 centre, Quaternion rotation, float length, float topRadius, float bottomRadius, int segments, Color colour)
        {
            Vector3[] topCorners = new Vector3[segments];
            Vector3[] bottomCorners = new Vector3[segments];

            for (int index = 0; index < segments; ++index)
            {
                topCorners[index] = CalcSurfacePoint(index, Vector3.up, Vector3.zero, topRadius, segments) + new Vector3(0, length * 0.5f, 0);
                bottomCorners[index] = CalcSurfacePoint(index, Vector3.up, Vector3.zero, bottomRadius, segments) +
                                       new Vector3(0, length * -0.5f, 0);

                topCorners[index] = (rotation * topCorners[index]) + centre;
                bottomCorners[index] = (rotation * bottomCorners[index]) + centre;
            }

            for (int index = 0; index < segments; ++index)
            {
                DrawLine(topCorners[index], bottomCorners[index], colour);

                int nextPoint = ((index < segments - 1) ? (index + 1) : 0);
                DrawLine(topCorners[index], topCorners[nextPoint], colour);
                DrawLine(bottomCorners[index], bottomCorners[nextPoint], colour);
            }
        }

        /// <summary>
        /// Alternates the outer radius on even indices and innerRadius on odd ones, so 10 segments
        /// give 5 spikes: outer points at 0, 72, 144 degrees and so on, inner ones at 36, 108 and
        /// so on. surfaceNormal is used as given, without HelperGetSurfaceNormal.
        /// </summary>
        public static void DrawStar(Vector3 surfaceNormal, Vector3 origin, float radius, float innerRadius, int segments, Color colour, float width = 0.0f,
            bool depthTest = true)
        {
            Vector3 firstPoint = Vector3.zero;
            Vector3 previousPoint = Vector3.zero;
            for (int index = 0; index < segments; ++index)
            {
                Vector3 currentPoint;
                float chosenRadius = (index % 2 == 0) ? radius : innerRadius;
                currentPoint = CalcSurfacePoint(index, surfaceNormal, origin, chosenRadius, segments);
                if (index == 0)
                {
                    firstPoint = currentPoint;
                }
                else
                {
                    DrawLinePair(surfaceNormal, previousPoint, currentPoint-previousPoint, width, colour, depthTest);
                    if (index == segments - 1)
                    {
                        DrawLinePair(surfaceNormal, currentPoint, firstPoint - currentPoint, width, colour, depthTest);
                    }
                }

                previousPoint = currentPoint;
            }
        }

        /// <summary>
        /// Five-pointed star in the horizontal plane, with an inner radius half the outer radius.
        /// </summary>
        public static void DrawFlatStar(Vector3 origin, float radius, Color colour)
        {
            DrawStar(Vector3.up, origin, radius, radius*0.5f, 10, colour);
        }

        /// <summary>
        /// size is the full extent, so the corners sit at centre plus or minus size/2 on each axis.
        /// It draws the +z face, then the -z face, then the four edges joining them: twelve lines
        /// in all.
        /// </summary>
        public static void DrawAxisAlignedWireCube(Vector3 centre, Vector3 size, Color colour)
        {
            Vector3 topLeftBackCorner = (new Vector3(-size.x, size.y, size.z) * 0.5f) + centre;
            Vector3 topRightBackCorner = (new Vector3(size.x, size.y, size.z) * 0.5f) + centre;
            Vector3 bottomLeftBackCorner = (new Vector3(-size.x, -size.y, size.z) * 0.5f) + centre;
            Vector3 bottomRightBackCorner = (new Vector3(size.x, -size.y, size.z) * 0.5f) + centre;
            DrawLine(topLeftBackCorner, topRightBackCorner, colour);
            DrawLine(topRightBackCorner, bottomRightBackCorner, colour);
            DrawLine(bottomRightBackCorner, bottomLeftBackCorner, colour);
            DrawLine(bottomLeftBackCorner, topLeftBackCorner, colour);

            Vector3 topLeftFrontCorner = (new Vector3(-size.x, size.y, -size.z) * 0.5f) + centre;
            Vector3 topRightFrontCorner = (new Vector3(size.x, size.y, -size.z) * 0.5f) + centre;
            Vector3 bottomLeftFrontCorner = (new Vector3(-size.x, -size.y, -size.z) * 0.5f) + centre;
            Vector3 bottomRightFrontCorner = (new Vector3(size.x, -size.y, -size.z) * 0.5f) + centre;
            DrawLine(topLeftFrontCorner, topRightFrontCorner, colour);
            DrawLine(topRightFrontCorner, bottomRightFrontCorner, colour);
            DrawLine(bottomRightFrontCorner, bottomLeftFrontCorner, colour);
            DrawLine(bottomLeftFrontCorner, topLeftFrontCorner, colour);

            DrawLine(topLeftBackCorner, topLeftFrontCorner, colour);
            DrawLine(topRightBackCorner, topRightFrontCorner, colour);
            DrawLine(bottomRightBackCorner, bottomRightFrontCorner, colour);
            DrawLine(bottomLeftBackCorner, bottomLeftFrontCorner, colour);
        }

        /// <summary>
        /// Draws the same twelve edges as DrawAxisAlignedWireCube, but the corners are built about
        /// the local origin and rotated before being moved to centre, so the box turns about its
        /// own centre.
        /// </summary>
        public static void DrawWireFrameCubeboid(Vector3 centre, Quaternion rotation, Vector3 size, Color colour, bool dottedLine = false)
        {
            Vector3 localTopLeftBackCorner = (new Vector3(-size.x, size.y, size.z) * 0.5f);
            Vector3 localTopRightBackCorner = (new Vector3(size.x, size.y, size.z) * 0.5f);
            Vector3 localBottomLeftBackCorner = (new Vector3(-size.x, -size.y, size.z) * 0.5f);
            Vector3 localBottomRightBackCorner = (new Vector3(size.x, -size.y, size.z) * 0.5f);

            Vector3 localTopLeftFrontCorner = (new Vector3(-size.x, size.y, -size.z) * 0.5f);
            Vector3 localTopRightFrontCorner = (new Vector3(size.x, size.y, -size.z) * 0.5f);
            Vector3 localBottomLeftFrontCorner = (new Vector3(-size.x, -size.y, -size.z) * 0.5f);
            Vector3 localBottomRightFrontCorner = (new Vector3(size.x, -size.y, -size.z) * 0.5f);

            Vector3 topLeftBackCorner = rotation * localTopLeftBackCorner + centre;
            Vector3 topRightBackCorner = rotation * localTopRightBackCorner + centre;
            Vector3 bottomLeftBackCorner = rotation * localBottomLeftBackCorner + centre;
            Vector3 bottomRightBackCorner = rotation * localBottomRightBackCorner + centre;
            Vector3 topLeftFrontCorner = rotation * localTopLeftFrontCorner + centre;
            Vector3 topRightFrontCorner = rotation * localTopRightFrontCorner + centre;
            Vector3 bottomLeftFrontCorner = rotation * localBottomLeftFrontCorner + centre;
            Vector3 bottomRightFrontCorner = rotation * localBottomRightFrontCorner + centre;

            DrawLine(topLeftBackCorner, topRightBackCorner, colour, dottedLine);
            DrawLine(topRightBackCorner, bottomRightBackCorner, colour, dottedLine);
            DrawLine(bottomRightBackCorner, bottomLeftBackCorner, colour, dottedLine);
            DrawLine(bottomLeftBackCorner, topLeftBackCorner, colour, dottedLine);
            DrawLine(topLeftFrontCorner, topRightFrontCorner, colour, dottedLine);
            DrawLine(topRightFrontCorner, bottomRightFrontCorner, colour, dottedLine);
            DrawLine(bottomRightFrontCorner, bottomLeftFrontCorner, colour, dottedLine);
            DrawLine(bottomLeftFrontCorner, topLeftFrontCorner, colour, dottedLine);
            DrawLine(topLeftBackCorner, topLeftFrontCorner, colour, dottedLine);
            DrawLine(topRightBackCorner, topRightFrontCorner, colour, dottedLine);
            DrawLine(bottomRightBackCorner, bottomRightFrontCorner, colour, dottedLine);
            DrawLine(bottomLeftBackCorner, bottomLeftFrontCorner, colour, dottedLine);
        }

        /// <summary>
        /// Builds one shared three-point chevron on first use, with its tip at the origin pointing
        /// along +y, 4 units long and 2 wide. Every caller gets the same list, so changing it would
        /// alter every arrowhead.
        /// </summary>
        public static List<Vector3> GetLineDrawing_ArrowHead()
        {
            if (arrow_head_up == null)
            {
                arrow_head_up = new List<Vector3>();
                arrow_head_up.Add(new Vector3(-1, -4, 0));
                arrow_head_up.Add(new Vector3(0, 0, 0));
                arrow_head_up.Add(new Vector3(1, -4, 0));
            }
            return arrow_head_up;
        }
        private static List<Vector3> arrow_head_up = null;

        /// <summary>
        /// The direction is rotationFromUp applied to up; identity with length 2 ends 2 units above
        /// start.
        /// </summary>
        public static void DrawArrow(Vector3 start, Quaternion rotationFromUp, float length, Color colour, float arrowHeadSize = 0.0f,
            bool depthTest = true, bool dottedLine = false)
        {
            Vector3 end = (rotationFromUp * Vector3.up * length) + start;
            DrawArrow(start, end, colour, arrowHeadSize, depthTest, dottedLine);
        }

        /// <summary>
        /// Turns the chevron so its tip follows the shaft and places the tip at end. Size 0 means
        /// automatic: 0.2 × 0.25 of the shaft length per chevron unit, so a 4-unit arrow scales the
        /// chevron by 0.2 and the head is 0.8 long.
        /// </summary>
        public static void DrawArrow(Vector3 start, Vector3 end, Color colour, float arrowHeadSize = 0.0f, bool depthTest = true, bool dottedLine = false)
        {
            DrawLine(start, end, colour, 0.0f, depthTest, dottedLine);
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, (end - start).normalized);
            if (arrowHeadSize == 0.0f)
            {
                arrowHeadSize = (end - start).magnitude * 0.2f;
                arrowHeadSize *= 0.25f;
            }

            DoLineDrawing(end, rot, GetLineDrawing_ArrowHead(), arrowHeadSize, colour, false, depthTest);
        }

        /// <summary>
        /// Always one unit long in the horizontal plane; yaw 0 points along +z and yaw 90 along +x.
        /// </summary>
        public static void DrawArrowWithYaw(Vector3 start, float yaw, Color colour, float arrowHeadSize = 0.0f, bool depthTest = true)
        {
            Vector3 direction = Quaternion.AngleAxis(yaw, Vector3.up) * Vector3.forward;
            Vector3 end = direction + start;

            DrawArrow(start, end, colour, arrowHeadSize, depthTest);
        }

        /// <summary>
        /// Created in Initialise, and DrawCapsule writes into it on each call, so DrawCapsule
        /// depends on Initialise having run.
        /// </summary>
        private static MaterialPropertyBlock capsulePropertyBlock;

        /// <summary>
        /// Puts the capsule mesh at the midpoint, rotated so its up axis follows start to end. The
        /// x and z scale equal the diameter and the y scale is half the length plus the diameter:
        /// ends 2 apart with radius 0.5 give (1, 2, 1). The colour goes through the property block
        /// under both _Color and _UnlitColor.
        /// </summary>
        public static void DrawCapsule(Vector3 start, Vector3 end, float radius, Color colour)
        {
            float diameter = radius * 2.0f;
            Vector3 centre = Vector3.Lerp(start, end, 0.5f);
            float length = (end - start).magnitude;
            Vector3 dir = (end - start).normalized;
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, dir);
            Vector3 scale = new Vector3(diameter, length * 0.5f + diameter, diameter);

            Matrix4x4 mat = Matrix4x4.TRS(centre, rot, scale);
            capsulePropertyBlock.SetColor("_Color", colour);
            capsulePropertyBlock.SetColor("_UnlitColor", colour);
            Graphics.DrawMesh(GlobalEditorSettings.CapsuleMesh, mat, GlobalEditorSettings.SphereCastMaterial, 0, null, 0, capsulePropertyBlock, false);
        }

        /// <summary>
        /// On a hit, the drawn distance is cut to the start-to-hit distance and red is forced to 1;
        /// otherwise green is forced to 1. It draws spheres at both ends, a stretched mesh with y
        /// scale equal to the distance between them, a 0.1 arrow along direction and a red cross on
        /// the hit. The end lies at direction × distance, so a non-unit direction stretches the
        /// cast.
        /// </summary>
        public static void DrawSphereCast(Vector3 start, Vector3 direction, float radius, float distance, Color colour, Vector3 hitPoint, bool showHit)
        {
            if (showHit)
            {
                float d = (hitPoint - start).magnitude;
                distance = Mathf.Min(distance,d);
                colour.r = 1.0f;
            }
            else
            {
                colour.g = 1.0f;
            }

            Quaternion rot = Quaternion.FromToRotation(Vector3.up, direction);
            Quaternion rotInv = Quaternion.FromToRotation(Vector3.up, -direction);
            float diameter = radius * 2.0f;
            Material material = showHit ? GlobalEditorSettings.SphereCastHitMaterial : GlobalEditorSettings.SphereCastMaterial;
            Vector3 scale = new Vector3(diameter, diameter, diameter);

            Matrix4x4 mat = Matrix4x4.TRS(start, rotInv, scale);
            Graphics.DrawMesh(GlobalEditorSettings.SphereMesh, mat, material, 0);

            mat = Matrix4x4.TRS(direction * distance + start, rot, scale);
            Graphics.DrawMesh(GlobalEditorSettings.SphereMesh, mat, material, 0);

            Vector3 centre = direction * distance * 0.5f + start;
            scale = new Vector3(diameter, distance, diameter);
            mat = Matrix4x4.TRS(centre, rot, scale);
            Graphics.DrawMesh(GlobalEditorSettings.SphereCastMesh, mat, material, 0);

            DrawArrow(start, direction * 0.1f + start, colour);
            if (showHit)
            {
                DrawCross(hitPoint, 0.1f, Color.red);
            }
        }

        /// <summary>
        /// Five-pointed star of radius 0.1 in the x-y plane, facing along z.
        /// </summary>
        public static void DrawNavNode(Vector3 position, Color colour)
        {
            DrawStar(Vector3.forward, position, 0.1f, 0.05f, 10, colour, 0.0f, true);
        }

        public static void DrawNavConnector(Vector3 start, Vector3 end, Color colour)
        {
            DrawArrow(start, end, colour, 0.1f);
        }

        /// <summary>
        /// Each point is scaled, then rotated, then offset by position, and consecutive points are
        /// joined. closeLoop adds a final edge back to the first point. With fewer than two points,
        /// no edge is drawn between points.
        /// </summary>
        public static void DoLineDrawing(Vector3 position, Quaternion rotation, List<Vector3> points, float scale, Color colour, bool closeLoop = false, bool depthTest = true, bool dottedLine = false)
        {
            Vector3 firstPoint = Vector3.zero;
            Vector3 previousPoint = firstPoint;

            for (int index = 0; index < points.Count; ++index)
            {
                Vector3 newPos = (rotation * (points[index] * scale)) + position;
                if (index == 0)
                    firstPoint = newPos;
                else
                    DrawLine(previousPoint, newPos, colour, 0.0f, depthTest, dottedLine);
                previousPoint = newPos;
            }

            if (closeLoop)
            {
                DrawLine(previousPoint, firstPoint, colour, 0.0f, depthTest, dottedLine);
            }
        }

        /// <summary>
        /// beamAngle is the full opening in degrees, so the rim radius is tan(beamAngle/2) ×
        /// beamDistance: 90 degrees at distance 2 gives a rim radius of 2. edgeTotal rim points are
        /// spread about forward, turned to follow direction and pushed out by direction ×
        /// beamDistance. Each rim point joins the apex at position and the next rim point, wrapping
        /// at the end.
        /// </summary>
        public static void DrawWireFrameCone(int edgeTotal, Vector3 position, Vector3 direction, float beamAngle, float beamDistance, Color colour, bool dottedLine = false)
        {
            Quaternion startRot = Quaternion.FromToRotation(Vector3.forward, direction);
            float beamSize = Mathf.Tan(beamAngle * 0.5f * Mathf.Deg2Rad) * beamDistance;
            List<Vector3> points = new List<Vector3>();

            for (int edgeIndex = 0; edgeIndex < edgeTotal; ++edgeIndex)
            {
                Vector3 edgeVector = new Vector3(0.0f, beamSize, 0.0f);
                edgeVector = Quaternion.AngleAxis(edgeIndex * 360.0f / edgeTotal, Vector3.forward) * edgeVector;
                edgeVector = startRot * edgeVector;
                edgeVector += direction * beamDistance;
                points.Add(edgeVector);
            }

            for (int edgeIndex = 0; edgeIndex < points.Count; ++edgeIndex)
            {
                DrawLine(position, points[edgeIndex] + position, colour, 0.0f, true, dottedLine);
                DrawLine(points[edgeIndex] + position, points[(edgeIndex + 1) % points.Count] + position, colour, 0.0f, true, dottedLine);
            }
        }

        [Header("Debug gizmos to use")]
        public GizmoDrawing gizmoPOISelector;
        public GizmoDrawing gizmoPOIEyeBall;
        public GizmoDrawing gizmoPOIAimAndLookAt;
        public GizmoDrawing gizmoPOIReachFor;

        public GizmoDrawing gizmoBipedBase;
        public GizmoDrawing gizmoBipedBase2;
        public GizmoDrawing gizmoAssetWarning;
        public GizmoDrawing gizmoFlatForwardArrow;
        public GizmoDrawing gizmoLock;

        /// <summary>
        /// Holds at most one open list menu, null when none. IsDebugRuntimeMenuActive and Update's
        /// focus check read it.
        /// </summary>
        private RuntimeDebugListMenu activeRuntimeDebugListMenu;

        /// <summary>
        /// Shows the panel only while the scale is not exactly 1; it also needs the app manager
        /// singleton whenever the parent is set. The text is the pause caption when paused,
        /// otherwise a truncated percentage such as x12% for 0.125, followed by a key legend.
        /// </summary>
        private void UpdateDebugTimeScaleVisuals(float elapsed)
        {
            if (debugTimeScaleParent)
            {
                float t = AppManagerSomerville.singleton.GetFrameTimeScale();
                bool isPaused = AppManagerSomerville.singleton.IsGamePlayPaused;
                bool timeModified = t != 1.0f;

                if (debugTimeScaleParent.gameObject.activeSelf != timeModified)
                {
                    debugTimeScaleParent.gameObject.SetActive(timeModified);
                }

                if (timeModified)
                {
                    if (isPaused)
                    {
                        debugTimeScaleUI.text = string.Format(onPauseText);
                    }
                    else
                    {
                        debugTimeScaleUI.text = string.Format("x{0}%", (int)(t * 100.0f));
                    }

                    debugTimeScaleUI.text += string.Format("\n1 = Normal\n2 = {0:0.00}x\n3 = {1:0.00}\n0 = Pause",
                        presetDebugGameSpeedA, presetDebugGameSpeedB);
                }
            }
        }

        public class LineSegment
        {
            public Vector3 start;
            public Vector3 end;
            public Color colour;
        }

        /// <summary>
        /// Newest 100 lines, redrawn every frame by Update.
        /// </summary>
        private List<LineSegment> persistantLines = new List<LineSegment>();

        /// <summary>
        /// Adding a 101st line removes the oldest one, so the list keeps the newest 100.
        /// </summary>
        public static void AddPersistantLine(Vector3 start, Vector3 end, Color colour)
        {
            if (singleton)
            {
                LineSegment line = new LineSegment();
                {
                    line.start = start;
                    line.end = end;
                    line.colour = colour;
                }

                singleton.persistantLines.Add(line);
                if (singleton.persistantLines.Count > 100)
                {
                    singleton.persistantLines.RemoveAt(0);
                }
            }
        }

        private void DrawPersistantLines()
        {
            for (int index = 0; index < persistantLines.Count; ++index)
            {
                LineSegment segment = persistantLines[index];
                DrawLine(segment.start, segment.end, segment.colour);
            }
        }

        /// <summary>
        /// Builds the windows if Initialise has not, then adds the text to each live window. It
        /// returns how many windows received the text, not counting destroyed ones.
        /// </summary>
        private int OnPostMessageToActiveLogWindows(string text)
        {
            if (debugLogWindowInstances == null)
            {
                CreateDebugLogs();
            }

            int printCount = 0;
            foreach(DebugLogWindow window in debugLogWindowInstances)
            {
                if (window)
                {
                    window.AddNewLine(text);
                    ++printCount;
                }
            }

            return printCount;
        }

        /// <summary>
        /// Returns at once once the list exists, so calls from Initialise and from posting never
        /// duplicate windows. One instance per prefab is parented to this object.
        /// </summary>
        private void CreateDebugLogs()
        {
            if (debugLogWindowInstances != null)
                return;

            debugLogWindowInstances = new List<DebugLogWindow>();
            for (int index = 0; index < debugLogWindows.Count; ++index)
            {
                DebugLogWindow newWindow = Instantiate(debugLogWindows[index], transform);
                debugLogWindowInstances.Add(newWindow);
            }
        }

        /// <summary>
        /// Seconds since the last popup spawned; Update adds unscaled time to it and
        /// SpawnFancyMessage resets it.
        /// </summary>
        float timeSinceLastPostMessage;
        public float minimumPeriodTwixtPostMessages = 0.5f;
        List<string> pendingDebugMessages = new List<string>();
        List<string> pendingErrorMessages = new List<string>();
        List<DebugMessageBase> currentMessages = new List<DebugMessageBase>();
        /// <summary>
        /// Error texts already posted with onlyShowFirstTime; the list grows for the whole session.
        /// </summary>
        private List<string> singleErrors = new List<string>();
        /// <summary>
        /// Keys used by PostErrorDialog: title plus body, and the same key with a marker suffix
        /// once the repeat notice has been shown.
        /// </summary>
        private List<string> errorDialogTitlesUsed = new List<string>();
        
        [Header("Debug Messages")]
        public Vector3 messageGapOffset = Vector3.zero;

        [Header("Debug Assets")]
        public Texture plainWhiteTexture;

        /// <summary>
        /// The phase, (real time mod period)/period, runs from 0 to 1 and repeats;
        /// Utils.RangeToRange remaps it to minAnim..maxAnim. With period 2 at 3.5 s the phase is
        /// 0.75, and period must be non-zero.
        /// </summary>
        public static float GetDebugAnimationValue(float period, float minAnim, float maxAnim)
        {
            return Utils.RangeToRange((Time.realtimeSinceStartup % period) / period, 0.0f, 1.0f, minAnim, maxAnim);
        }

        /// <summary>
        /// With showFirstTimeOnly, the first call shows the dialog and records the key. The second
        /// appends a notice to the body and records the marked key, and later calls return null.
        /// Without the flag every call shows. Keys are plain concatenations, so title ab with body
        /// c matches title a with body bc.
        /// </summary>
        public static DebugMessageDialog PostErrorDialog(string title, string body, string ok = "ok", bool showFirstTimeOnly = true)
        {
            if (!singleton)
                return null;

            const string codeForShownMultipleTimes = "<*M!>";
            string key = title + body;
            string modifiedKey = title + body + codeForShownMultipleTimes;

            if (showFirstTimeOnly)
            {
                if (singleton.errorDialogTitlesUsed.Contains(modifiedKey))
                {
                    return null;
                }
                if (singleton.errorDialogTitlesUsed.Contains(key))
                {
                    singleton.errorDialogTitlesUsed.Add(modifiedKey);
                    body += string.Format("\n(This error has occurred multiple times - to save spamming user this error will no longer be reported this session)");
                }
            }

            singleton.errorDialogTitlesUsed.Add(key);
            Debug.LogError(title + " : " + body);
            return PostDebugMessageDialog(title, body, ok, singleton.errorMessageDialogPrefab);
        }

        /// <summary>
        /// Goes through PostErrorDialog's first-time throttling, with the type formatted by its
        /// ToString.
        /// </summary>
        public static void PostDeprecatedScriptDialog(System.Type type)
        {
            PostErrorDialog("Deprecated Script In Use", string.Format("{0} has been deprecated and may no longer function", type), "ok");
        }
        
        /// <summary>
        /// Each new dialog shifts by 16 units right, 16 down and 1 in z for every dialog already
        /// open, so with two open the shift is (32, -32, 2). SetParent with false keeps the
        /// prefab's local placement before the shift is added. Unlike PostErrorDialog, it does not
        /// check for an instance first.
        /// </summary>
        public static DebugMessageDialog PostDebugMessageDialog(string title, string body, string ok = "ok", DebugMessageDialog prefab = null)
        {
            Vector3 dialogOffset = new Vector3(16 * debugMessageDialogsInUse, -16 * debugMessageDialogsInUse, 1 * debugMessageDialogsInUse);
            DebugMessageDialog newDialog = Instantiate(prefab ? prefab : singleton.generalMessageDialogPrefab);
            newDialog.Initialise(title, body, ok);
            newDialog.transform.SetParent(singleton.DebugMessagesParent, false);
            newDialog.transform.position += dialogOffset;
            dialogsInUse.Add(newDialog);

            return newDialog;
        }

        /// <summary>
        /// Removes the dialog from the list first, so AnyDebugDialogActive and the cascade count
        /// update at once. It then immediately destroys the object held in the dialog's parent
        /// member.
        /// </summary>
        public static void KillDialog(DebugMessageDialog dialog)
        {
            dialogsInUse.Remove(dialog);
            DestroyImmediate(dialog.parent);
        }

        public static bool AnyDebugDialogActive => dialogsInUse.Count > 0;

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Static, so static methods and the derived counts can use it. Entries become null when a
        /// dialog is destroyed without KillDialog, and PurgeNullDialogs tidies those from the
        /// front.
        /// </summary>
        private static List<DebugMessageDialog> dialogsInUse = new List<DebugMessageDialog>();
#pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// Drops the open menu and reports whether there was one; Update uses the result to make
        /// the script key a toggle.
        /// </summary>
        bool CloseDebugListMenuIfOpen()
        {
            if(IsDebugRuntimeMenuActive)
            {
                activeRuntimeDebugListMenu = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces any open menu, including a script menu, with a new level select menu.
        /// </summary>
        public void OpenDebugLevelSelectMenu()
        {
            RuntimeDebugListMenu selectMenu = new RuntimeDebugListMenuLevelSelect();
            SetActiveRuntimeDebugListMenu(selectMenu);
        }

        public void OpenDebugScriptSelectMenu(List<RuntimeDebugScriptBase> items)
        {
            RuntimeDebugListMenu selectMenu = new RuntimeDebugListMenuRunScript(items);
            SetActiveRuntimeDebugListMenu(selectMenu);
        }

        private List<TrackedTransform> trackedTransforms = new List<TrackedTransform>();

        /// <summary>
        /// Trail record: positions starts with the position at the moment tracking began, and
        /// Update appends later samples while the transform moves.
        /// </summary>
        private class TrackedTransform
        {
            public Transform transform;
            public Color color;
            public List<Vector3> positions = new List<Vector3>();
        }

        /// <summary>
        /// Does nothing if the transform is already tracked, so the first colour and trail are
        /// kept. Tracking again after StopTrackingTransform starts a fresh trail.
        /// </summary>
        public static void StartTrackingTransform(Transform transformToTrack, Color debugColor)
        {
            if (_instance)
            {
                var trackedInstance = _instance.trackedTransforms.Find(tt => tt.transform == transformToTrack);
                if(trackedInstance == null)
                {
                    TrackedTransform trackedTransform = new TrackedTransform()
                    {
                        transform = transformToTrack,
                        color = debugColor
                    };
                    trackedTransform.positions.Add(transformToTrack.position);

                    _instance.trackedTransforms.Add(trackedTransform);
                }
            }
        }

        /// <summary>
        /// Removes every record for the transform and discards its trail.
        /// </summary>
        public static void StopTrackingTransform(Transform transformToStopTracking)
        {
            if (_instance)
            {
                _instance.trackedTransforms.RemoveAll(tt => tt.transform == transformToStopTracking);
            }
        }
        
        public enum eBreakpointType
        {
            None,
            BreakpointNextContextActionPlayer,
            FreezeSpeedOnNextContextActionPlayer,
        }

        public enum eGizmoDebug
        {
            ShowOnlySelected,
            ShowAll,
            Off,
            Total,
        }

        /// <summary>
        /// Visible while the age is set and at most DebugTempTextPeriod. The age keeps growing
        /// afterwards, so text shown at age 0 hides once more than 2 s of unscaled time have
        /// passed.
        /// </summary>
        void UpdateDebugTempText(float elapsed)
        {
            if (!debugTempTextParent)
                return;

            bool visible = debugTempTextAge != -1.0f && debugTempTextAge <= DebugTempTextPeriod;
            Utils.EnsureActive(debugTempTextParent, visible);
            if (debugTempTextAge != -1.0f)
            {
                debugTempTextAge += elapsed;
            }
        }

        /// <summary>
        /// Restarts the display window with the new text and replaces any message still showing.
        /// </summary>
        public static void ShowTemporaryDebugText(string text)
        {
            if (!singleton)
                return;

            singleton.debugTempTextAge = 0.0f;
            singleton.debugTempText.text = text;
        }

        /// <summary>
        /// Replaces the colour's alpha with the given one, so the cached material is keyed on the
        /// combined colour.
        /// </summary>
        public static void RenderDebugSphere(Vector3 world, float radius, Color colour, float alpha, Camera camera = null)
        {
            Color newColour = new Color(colour.r, colour.g, colour.b, alpha);
            RenderDebugSphere(world, radius, newColour, camera);
        }

        /// <summary>
        /// Draws the sphere mesh for one camera, Camera.main by default, with uniform scale 2 ×
        /// radius, so radius 0.5 gives scale 1. The material is the cached one for this exact
        /// colour, created from baseDebugUnlitMaterial the first time that colour appears.
        /// </summary>
        public static void RenderDebugSphere(Vector3 world, float radius, Color colour, Camera camera = null)
        {
            if (_instance)
            {
                if (!camera)
                {
                    camera = Camera.main;
                }

                Material material = null;
                if (_instance.instancedMaterials.ContainsKey(colour))
                {
                    material = _instance.instancedMaterials[colour];
                }
                else
                {
                    material = new Material(_instance.baseDebugUnlitMaterial);
                    material.color = colour;
                    _instance.instancedMaterials.Add(colour, material);
                }

                Mesh mesh = _instance.sphereMesh;
                Vector3 scale = new Vector3(radius, radius, radius) * 2.0f;
                Matrix4x4 matrix = Matrix4x4.TRS(world, Quaternion.identity, scale);
                Graphics.DrawMesh(mesh, matrix, material, 0, camera);
            }
        }

        /// <summary>
        /// Keeps the rope panel in step with its editor toggle. Off destroys any panel; on creates
        /// one under DebugMessagesParent if a prefab is set and none exists. The entity, camera and
        /// sediment methods below follow the same pattern.
        /// </summary>
        private void UpdateRopeDebug()
        {
            if (HelperEditorSettings.ShowObiRopeDebug == false)
            {
                if (debugRopeUIInstance)
                {
                    // Destroy takes effect at the end of the frame, so the field is cleared now so
                    // the next check sees no panel.
                    Destroy(debugRopeUIInstance.gameObject);
                    debugRopeUIInstance = null;
                }

                return;
            }

            if (debugRopeUIPrefab == null)
            {
                return;
            }

            if (debugRopeUIInstance == null)
            {
                debugRopeUIInstance = Instantiate(debugRopeUIPrefab, _instance.DebugMessagesParent);
            }
        }

        /// <summary>
        /// DebugEntityUIInstance exposes the panel made here, so readers get null while the toggle
        /// is off or no prefab is assigned.
        /// </summary>
        private void UpdateEntityDebug()
        {
            if (HelperEditorSettings.DebugShowEntityDebug == false)
            {
                if (debugEntityUIInstance)
                {
                    Destroy(debugEntityUIInstance.gameObject);
                    debugEntityUIInstance = null;
                }

                return;
            }

            if (debugEntityUIPrefab == null)
            {
                return;
            }

            if (debugEntityUIInstance == null)
            {
                debugEntityUIInstance = Instantiate(debugEntityUIPrefab, _instance.DebugMessagesParent);
            }
        }

        private void UpdateCameraDebug()
        {
            if (HelperEditorSettings.DebugShowCameraDebug == false)
            {
                if (debugCameraUIInstance)
                {
                    Destroy(debugCameraUIInstance.gameObject);
                    debugCameraUIInstance = null;
                }

                return;
            }

            if (debugCameraUIPrefab == null)
            {
                return;
            }

            if (debugCameraUIInstance == null)
            {
                debugCameraUIInstance = Instantiate(debugCameraUIPrefab, _instance.DebugMessagesParent);
            }
        }

        private void UpdateSedimentDebug()
        {
            if (HelperEditorSettings.DebugShowSedimentDebug == false)
            {
                if (debugSedimentUIInstance)
                {
                    Destroy(debugSedimentUIInstance.gameObject);
                    debugSedimentUIInstance = null;
                }
                return;
            }

            if (debugSedimentUIPrefab == null)
            {
                return;
            }

            if (debugSedimentUIInstance == null)
            {
                debugSedimentUIInstance = Instantiate(debugSedimentUIPrefab, _instance.DebugMessagesParent);
            }
        }
    }
}
