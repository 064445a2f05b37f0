using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class DebugSceneControl : MonoBehaviour
    {
        //Old keyboard approach
        /// <summary>
        /// singleton is set in Start, so OnNewSceneLoaded does nothing until one instance has started.
        /// </summary>
        private static DebugSceneControl singleton;
        private List<DebugSceneStartPoint> sceneStartPoints;
        KeyCode resetEverythingKeyCode = KeyCode.Home;
        List<KeyCode> availableHotKeys = new List<KeyCode>();
        public Rect debugRect = new Rect(0, 0, 256, 21);
        bool initialisationRequired = true;

        void Start()
        {
            singleton = this;
        }

        public static void OnNewSceneLoaded()
        {
            if (singleton)
                singleton.Reset();
        }

        /// <summary>
        /// Called on first ready Update and from OnNewSceneLoaded to ensure we reset
        /// as the current game manager (AppManagerSomerville) can re-initialize when kicked back to main menu
        /// </summary>
        public void Reset()
        {
            //Remove all nulled start points and find hot keys already assigned
            // Start points are collected only when Reset runs, so points added later get no hot key until the
            // next reset.
            sceneStartPoints = new List<DebugSceneStartPoint>();
            sceneStartPoints.AddRange(FindObjectsOfType<DebugSceneStartPoint>()); //We don't do a live find every time, as we don't want them to mess with the initialization order
            availableHotKeys.Clear();
            availableHotKeys.Add(KeyCode.F1);
            availableHotKeys.Add(KeyCode.F2);
            availableHotKeys.Add(KeyCode.F3);
            availableHotKeys.Add(KeyCode.F4);
            availableHotKeys.Add(KeyCode.F5);
            availableHotKeys.Add(KeyCode.F6);
            availableHotKeys.Add(KeyCode.F7);
            availableHotKeys.Add(KeyCode.F8);
            availableHotKeys.Add(KeyCode.F9);
            availableHotKeys.Add(KeyCode.F10);
            availableHotKeys.Add(KeyCode.F11);
            availableHotKeys.Add(KeyCode.F12); //Assign later
            // Pass 0 removes every manually set key before pass 1 hands out the rest, so a free key never
            // duplicates a manual one no matter the list order.
            for (int pass = 0; pass < 2; pass++)
            {
                int nextAvailable = 0;
                for (int i = 0; i < sceneStartPoints.Count; i++)
                {
                    DebugSceneStartPoint debugPoint = sceneStartPoints[i];
                    if (debugPoint) //Check its still there (its gameobject is destroyed when you go back to main menu)
                    {
                        if (pass == 0)
                        {
                            //Remove any already taken from available list
                            if (debugPoint.hotKey != KeyCode.None && availableHotKeys.Contains(debugPoint.hotKey))
                                availableHotKeys.Remove(debugPoint.hotKey);
                        }
                        else
                        {
                            //Cache to dynamic hot key - which may be their own assigned one
                            debugPoint.assignedHotKey = debugPoint.hotKey; //Assign any available ones onto start points that dont have their own
                            // Only F1 to F12 are handed out, so once those run out the remaining points keep None and no key
                            // triggers them.
                            if (debugPoint.assignedHotKey == KeyCode.None && nextAvailable < availableHotKeys.Count)
                                debugPoint.assignedHotKey = availableHotKeys[nextAvailable++];
                        }
                    }
                }
            }
        }

        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;
            if (initialisationRequired)
            {
                initialisationRequired = false;
                Reset();
            }
            //Can use raw input - its a debug system anyway
            // Reset waits for the first frame on which the game and player are ready, because start points may
            // not exist before then.
            for (int i = 0; i < sceneStartPoints.Count; i++)
            {
                DebugSceneStartPoint debugPoint = sceneStartPoints[i];
                if (debugPoint)
                {
                    KeyCode key = debugPoint.assignedHotKey;
                    if (key != KeyCode.None && Input.GetKeyDown(key))
                        TriggerStartPoint(debugPoint);
                }
            }
            if (Input.GetKeyDown(resetEverythingKeyCode))
                DoRestart(true);
        }

        /// <summary>
        /// Add text helper, adds and moves next rect
        /// </summary>
        void HelperAddText(string text, Color bgColour, Color fgColour, ref Rect rect)
        {
            Utils.OnGUI_DebugDrawTextBox(rect, text, bgColour, fgColour);
            rect.y += rect.height + 1;
        }

        void OnGUI()
        {
            if (!HelperEditorSettings.DebugShowHotKeyMenu)
                return;
            Rect r = new Rect(debugRect); //Starting location of draw, cached to rect for each item
            HelperAddText("[Debug Scene Control]", Color.gray, Color.white, ref r);
            HelperAddText($"{resetEverythingKeyCode.ToString()} : Reset to initial positions", Color.green, Color.white, ref r);
            if (sceneStartPoints != null)
            {
                for (int i = 0; i < sceneStartPoints.Count; i++)
                {
                    DebugSceneStartPoint debugPoint = sceneStartPoints[i];
                    if (debugPoint)
                        HelperAddText($"{debugPoint.assignedHotKey.ToString()} : {debugPoint.DebugName}", Color.blue, Color.white, ref r);
                }
            }
        }

        void DoRestart(bool resetEverything)
        {
            //Get entities to clean up
            // When not resetting everything, only the player is reset; a null result is skipped by the check
            // below.
            List<SpawnableItem> toReset = new List<SpawnableItem>();
            if (resetEverything)
                toReset.AddRange(FindObjectsOfType<SpawnableItem>());
            else
                toReset.Add(AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity()); //Just the player
            foreach (SpawnableItem item in toReset)
                if (item)
                    item.ResetToSpawnedState();
        }

        void TriggerStartPoint(DebugSceneStartPoint debugSceneStartPoint)
        {
            bool didTeleport = false;
            DoRestart(debugSceneStartPoint.resetEntities); //Apply reset
            // The reset runs before the teleport, so the teleport is not undone by ResetToSpawnedState.
            EntityPlayer player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();
            if (player && debugSceneStartPoint.setPlayerPosition)
            {
                player.OnTeleport(debugSceneStartPoint.transform, debugSceneStartPoint.setPlayerRotation);
                didTeleport = true;
            }
            if (debugSceneStartPoint.playerEnvironment != PlayerStatus.ePlayerEnvironment.None)
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerEnvironment = debugSceneStartPoint.playerEnvironment; //Trigger entities that want a restart
            debugSceneStartPoint.OnTrigger();
            Debug.Log($"DebugRestart - {debugSceneStartPoint.name} - {(didTeleport ? "[Teleported Player] " : "-")} {(debugSceneStartPoint.resetEntities ? "[Reset Entities] " : "-")} [{(debugSceneStartPoint.playerEnvironment != PlayerStatus.ePlayerEnvironment.None ? debugSceneStartPoint.playerEnvironment.ToString() : "-")}] ");
        }
    }

    public class DebugSceneStartPoint : MonoBehaviour
    {
        [Header("Give me a name if you want")] public string DebugName;
        [Header("Does this have a special key to trigger - leave none to get auto assigned")] public KeyCode hotKey;
        [Header("Optionally enable spawners etc when skipping to this point")] public GameObject enabledWhenWeSkipToHere;
        public KeyCode assignedHotKey { get; set; }

        private void OnValidate()
        {
            name = "DebugSceneStartPoint_" + (string.IsNullOrEmpty(DebugName) ? "XXX" : DebugName);
        }

        [Header("Environment")] public PlayerStatus.ePlayerEnvironment playerEnvironment = PlayerStatus.ePlayerEnvironment.Outside;
        [Header("Set this to reset current entities back to original locations")] public bool resetEntities = true;
        [Header("Should the player teleport to this location too?")] public bool setPlayerPosition = true;
        public bool setPlayerRotation = true;

        public virtual void OnTrigger()
        {
            Utils.EnsureActive(enabledWhenWeSkipToHere, true);
        }
    }
}
