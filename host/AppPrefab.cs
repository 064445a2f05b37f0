// The app-manager prefab the boot scene's AppLaunchControl instantiates, and the prefabs and assets it points at (the
// game status, the debug-settings holder, the player settings), as their serialized data would have them: the game's
// real classes, with the references between them set. References inside a prefab are remapped to the clone by
// Instantiate.
using System.Collections.Generic;
using brivatia;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Command = brivatia.RuntimeDebugScriptDoGameCommand.eCommand;

namespace Host
{
    public static class AppPrefab
    {
        public static AppManagerSomerville Build(BootAssets assets)
        {
            GameObject root = PrefabAssets.Create("AppManagerSomerville");
            AppManagerSomerville app = root.AddComponent<AppManagerSomerville>();
            app.appBuildSettings = assets.buildSettings;
            app.masterGameDefinition = assets.gameDefinition;
            app.buildHelperEditorSettings = NewHelperEditorSettings();
            app.masterGameStatusPrefab = NewMasterGameStatus();
            app.masterGameStatusPrefab.entityManager.versionedEntities = assets.gameDefinition.versionedEntities;
            AddCarriedItems(app.masterGameStatusPrefab.gameItemManager, assets.playerPrefab);
            app.globalPlayerSettings = NewPlayerSettings();

            app.gameSettings = root.AddComponent<SomervilleGameSettings>();
            app.gameSettings.defaultDroneFormationData = PrefabAssets.Create("DroneFormationManager").AddComponent<DroneFormationManager>();
            app.platformSettings = root.AddComponent<PlatformSettings>();
            app.graphicsManager = root.AddComponent<GraphicsManager>();
            app.curveManagerPrefab = NewCurveManager();
            GameProgressionReloadPoint start = System.Array.Find(assets.gameDefinition.gameProgressionDefinitionMaster.GetComponentsInChildren<GameProgressionReloadPoint>(),
                p => p.developerName == BootAssets.StartReloadPoint);
            app.autoPlayManagerPrefab = NewAutoPlayManager(start);
            app.soakTestManager = NewSoakTestManager(start);
            NewDebugManager(root);

            app.platformManager = BootAssets.Child(root, "PlatformManager").AddComponent<PlatformManager>();
            app.platformManager._gameAchievementSet = NewAchievementSet();
            app.screenFadeManager = NewScreenFade(root);
            app.streamManager = BootAssets.Child(root, "StreamManager").AddComponent<StreamManager>();
            app.unityMenuManager = Menus.NewMenuManager(root);
            app.appFrontEndPrefab = Menus.NewFrontEnd();
            app.inputControllerManager = NewInputManager(root);
            app.audioManager = NewAudioManager(root);

            GameObject world = BootAssets.Child(root, "WorldManager");
            WorldManager worldManager = world.AddComponent<WorldManager>();
            worldManager.poiManager = world.AddComponent<POIManager>();
            app.gameSettings.worldManager = worldManager;

            app.appOnlyCamera = BootAssets.Child(root, "AppOnlyCamera").AddComponent<Camera>();
            GameObject gameCamera = BootAssets.Child(root, "InGameCamera");
            gameCamera.tag = "MainCamera";
            app.inGameCamera = gameCamera.AddComponent<Camera>();
            gameCamera.AddComponent<CinemachineBrain>().m_CustomBlends = NewCameraBlends();
            Brivatia.AudioListenerAsset ears = ScriptableObject.CreateInstance<Brivatia.AudioListenerAsset>();
            ears.name = "CameraListener";
            BootAssets.SetSerialized(ears, "_isDefaultListener", true);
            BootAssets.SetSerialized(gameCamera.AddComponent<CameraAudioListener>(), "_listenerAsset", ears);
            return app;
        }

        /// <summary>The name the game's code gives its default camera (GlobalCameraMixer's blends to and from it): the
        /// side-on camera's.</summary>
        const string DefaultCameraName = "CM_2dPathFollowingCamera";

        /// <summary>The in-game brain's custom blends, both ways between the global camera mixer and the default camera,
        /// at their defaults: GlobalCameraMixer sets their style and time itself, and again as the player enters and
        /// leaves its zones.</summary>
        static CinemachineBlenderSettings NewCameraBlends()
        {
            CinemachineBlenderSettings blends = ScriptableObject.CreateInstance<CinemachineBlenderSettings>();
            blends.name = "CameraBlends";
            blends.m_CustomBlends = new[]
            {
                new CinemachineBlenderSettings.CustomBlend { m_From = "GlobalCameraMixer", m_To = DefaultCameraName },
                new CinemachineBlenderSettings.CustomBlend { m_From = DefaultCameraName, m_To = "GlobalCameraMixer" },
            };
            return blends;
        }

        /// <summary>The curve manager prefab: a CurveAnimation per CurveBase.eType, on a child named for the type (as
        /// CurveManager.OnStart finds them), each the curve its name says.</summary>
        static CurveManager NewCurveManager()
        {
            GameObject root = PrefabAssets.Create("CurveManager");
            CurveManager manager = root.AddComponent<CurveManager>();
            AnimationCurve[] curves =
            {
                AnimationCurve.Linear(0f, 0f, 1f, 1f),
                new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, Mathf.PI / 2f, Mathf.PI / 2f)),
                new AnimationCurve(new Keyframe(0f, 0f, Mathf.PI / 2f, Mathf.PI / 2f), new Keyframe(1f, 1f, 0f, 0f)),
                AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
            };
            for (int i = 0; i < curves.Length; i++)
            {
                BootAssets.Child(root, ((CurveBase.eType)i).ToString()).AddComponent<CurveAnimation>().curve = curves[i];
            }
            return manager;
        }

        /// <summary>The auto-play manager prefab (made when the debug settings force auto-play): one content, whose one
        /// section starts at the new game's reload point with one step, a wait.</summary>
        static AutoPlayManager NewAutoPlayManager(GameProgressionReloadPoint start)
        {
            AutoPlayContent content = PrefabAssets.Create("AutoPlayContent").AddComponent<AutoPlayContent>();
            GameObject section = BootAssets.Child(content.gameObject, start.developerName);
            section.AddComponent<AutoPlaySection>().reloadPoint = start;
            BootAssets.Child(section, "AutoPlay_Delay").AddComponent<AutoPlayCommand>().action = AutoPlayCommand.eAction.Delay;

            AutoPlayManager manager = PrefabAssets.Create("AutoPlayManager").AddComponent<AutoPlayManager>();
            manager.contents = new List<AutoPlayContent> { content };
            return manager;
        }

        /// <summary>The soak-test manager prefab, off until the debug menu turns it on, with its data: reloads of the new
        /// game's reload point.</summary>
        static SoakTestManager NewSoakTestManager(GameProgressionReloadPoint start)
        {
            GameObject root = PrefabAssets.Create("SoakTestManager");
            SoakTestManager manager = root.AddComponent<SoakTestManager>();
            manager.soakTestData = BootAssets.Child(root, "SoakTestData").AddComponent<SoakTestData>();
            manager.soakTestData.reloadPointsToUse = new List<GameProgressionReloadPoint> { start };
            return manager;
        }

        /// <summary>The commands of the debug menu's scripts that need a running game (the player, its status or the
        /// level): left out of the list offered before the game is ready.</summary>
        static readonly Command[] s_GameOnlyCommands =
        {
            Command.GivePlayerThePowers, Command.ExitCurrentGame, Command.ToggleBreathingUnderwater, Command.KillPlayer,
            Command.ShowStalkers, Command.HideStalkers, Command.TeleportToNextReloadPoint, Command.SlideToNextReloadPoint,
            Command.TeleportToLastReloadPoint,
        };

        /// <summary>The app manager's DebugManager child (AppManager.SetupDebugManager): the fps and temporary-text UI, the
        /// parent of its dialogs, the message-dialog and entity-panel prefabs, one log window, and the script menus it
        /// opens: one script per game command (RuntimeDebugScriptDoGameCommand.eCommand, in its order), those that need no
        /// game also in the list offered before the game is ready.</summary>
        static void NewDebugManager(GameObject root)
        {
            GameObject go = BootAssets.Child(root, "DebugManager");
            DebugManager debug = go.AddComponent<DebugManager>();
            debug.fpsUI = BootAssets.Child(go, "FPS");
            debug.fpsUI.SetActive(false);
            debug.debugTempTextParent = BootAssets.Child(go, "TempText");
            debug.debugTempText = debug.debugTempTextParent.AddComponent<Text>();
            debug.DebugMessagesParent = BootAssets.Child(go, "Messages").transform;
            debug.plainWhiteTexture = new Texture2D(1, 1);
            debug.generalMessageDialogPrefab = NewDialogPrefab();
            debug.debugDialogPrefab = NewEntityDialogPrefab();
            DebugLogWindow log = PrefabAssets.Create("DebugLogWindow").AddComponent<DebugLogWindow>();
            log.textUI = BootAssets.Child(log.gameObject, "Text").AddComponent<Text>();
            debug.debugLogWindows = new List<DebugLogWindow> { log };

            debug.runtimeDebugScripts = BootAssets.Child(go, "RuntimeDebugScripts").AddComponent<RuntimeDebugScripts>();
            debug.runtimeDebugScripts.items = new List<RuntimeDebugScriptBase>();
            debug.runtimeDebugScriptsNoGame = BootAssets.Child(go, "RuntimeDebugScriptsNoGame").AddComponent<RuntimeDebugScripts>();
            debug.runtimeDebugScriptsNoGame.items = new List<RuntimeDebugScriptBase>();
            foreach (Command command in System.Enum.GetValues(typeof(Command)))
            {
                if (command == Command.None)
                {
                    continue;
                }
                RuntimeDebugScriptDoGameCommand script = BootAssets.Child(debug.runtimeDebugScripts.gameObject, command.ToString()).AddComponent<RuntimeDebugScriptDoGameCommand>();
                script.command = command;
                script.DoValidate();
                debug.runtimeDebugScripts.items.Add(script);
                if (System.Array.IndexOf(s_GameOnlyCommands, command) < 0)
                {
                    debug.runtimeDebugScriptsNoGame.items.Add(script);
                }
            }
        }

        /// <summary>The debug message dialog prefab: title, body and ok texts; the whole prefab goes when it closes.</summary>
        static DebugMessageDialog NewDialogPrefab()
        {
            GameObject root = PrefabAssets.Create("DebugMessageDialog");
            DebugMessageDialog dialog = root.AddComponent<DebugMessageDialog>();
            dialog.parent = root;
            dialog.titleTextUI = BootAssets.Child(root, "Title").AddComponent<Text>();
            dialog.bodyTextUI = BootAssets.Child(root, "Body").AddComponent<Text>();
            dialog.okButtonTextUI = BootAssets.Child(root, "Ok").AddComponent<Text>();
            return dialog;
        }

        /// <summary>The debug panel each spawned entity gets (EntityBase.useDebugDialog): shown with the entity debug, its
        /// details while its toggle is on.</summary>
        static DebugDialog NewEntityDialogPrefab()
        {
            GameObject root = PrefabAssets.Create("DebugDialog");
            DebugDialog dialog = root.AddComponent<DebugDialog>();
            dialog.visualParent = BootAssets.Child(root, "Visual");
            dialog.toggleButton = dialog.visualParent.AddComponent<Toggle>();
            dialog.toggleParent = BootAssets.Child(dialog.visualParent, "Details");
            dialog.textUI = dialog.toggleParent.AddComponent<Text>();
            return dialog;
        }

        /// <summary>The achievement set, in its plainest form: one accumulated stat, and one achievement unlocked once the
        /// stat reaches 1.</summary>
        static AchievementSet NewAchievementSet()
        {
            AchievementSet set = ScriptableObject.CreateInstance<AchievementSet>();
            set.name = "AchievementSet";
            Stat stat = new Stat();
            stat._name = "Stat1";
            stat._id = "STAT_1";
            stat._statType = Stat.StatType.eAccumulate;
            AchievementCondition condition = new AchievementCondition();
            condition._statName = stat._name;
            condition._achievementConditionType = AchievementCondition.AchievementConditionType.eGreaterThanEqual;
            condition._conditionTarget = 1f;
            Achievement achievement = new Achievement();
            achievement._name = "Achievement1";
            achievement._id = "ACH_1";
            achievement._gdkID = "1";
            achievement._conditions = new List<AchievementCondition> { condition };
            set._stats = new List<Stat> { stat };
            set._achievements = new List<Achievement> { achievement };
            return set;
        }

        /// <summary>The game-session prefab: the managers a game needs, all on one object (with the managers the
        /// characters and the level's content query: interactions, the tagged zone shapes, physics props, paths and
        /// ropes).</summary>
        static MasterGameStatus NewMasterGameStatus()
        {
            GameObject root = PrefabAssets.Create("MasterGameStatus");
            MasterGameStatus status = root.AddComponent<MasterGameStatus>();
            status.cameraManager = root.AddComponent<CameraManager>();
            status.cameraManager.cameras.Add(NewSideOnCamera(root, status.cameraManager));
            status.currentPlayerStatus = root.AddComponent<PlayerStatus>();
            status.currentPlayerStatus.allowedActions = new List<PlayerStatus.ePlayerAction>
            {
                PlayerStatus.ePlayerAction.MoveAround,
                PlayerStatus.ePlayerAction.PlayerInput,
                PlayerStatus.ePlayerAction.RunWhenOutside,
                PlayerStatus.ePlayerAction.CrouchOrCrawl,
                PlayerStatus.ePlayerAction.Jump,
            };
            status.entityManager = root.AddComponent<EntityManager>();
            status.gameItemManager = NewItemManager(root);
            status.rigidBodyManager = root.AddComponent<RigidBodyManager>();
            root.AddComponent<CharacterItemInteractionManager>();
            root.AddComponent<ShapeManager>();
            root.AddComponent<PathManager>();
            root.AddComponent<JSObiManager>();
            root.AddComponent<IKTouchableManager>();
            root.AddComponent<VoxelFluidsManager>();
            root.AddComponent<StickyCubeManager>();
            AddLevelContentManagers(root, status);
            return status;
        }

        /// <summary>The side-on camera the camera manager follows the player with: its CameraDetails (the side-on
        /// path-following mode and style, at the manager's side-on offset) with the follow and look-at points it moves
        /// to the player each frame, and its virtual camera, which sits on the follow point (a transposer body, in
        /// world space with no offset) and turns to the look-at point (a composer aim).</summary>
        static CameraDetails NewSideOnCamera(GameObject root, CameraManager manager)
        {
            GameObject go = BootAssets.Child(root, "CameraDetails_SideOn");
            CameraDetails details = go.AddComponent<CameraDetails>();
            details.mode = CameraManager.eMode.SideOnPathFollowingMode;
            details.style = CameraManager.eStyle.SideOn;
            details.followOffset = manager.cameraOffsetSideOnPath;
            details.cinemachineFollowTransform = BootAssets.Child(go, "SideOn_Follow").transform;
            details.cinemachineLookAtTransform = BootAssets.Child(go, "SideOn_LookAt").transform;

            CinemachineVirtualCamera camera = BootAssets.Child(go, DefaultCameraName).AddComponent<CinemachineVirtualCamera>();
            camera.Follow = details.cinemachineFollowTransform;
            camera.LookAt = details.cinemachineLookAtTransform;
            CinemachineTransposer body = camera.AddCinemachineComponent<CinemachineTransposer>();
            body.m_BindingMode = CinemachineTransposer.BindingMode.WorldSpace;
            body.m_FollowOffset = Vector3.zero;
            camera.AddCinemachineComponent<CinemachineComposer>();
            details.cinemachineCamera = camera;
            return details;
        }

        /// <summary>The registries and monitors the level's content joins or asks, at their defaults: the spawn records
        /// (which run the spawners' loadouts and let references resolve a spawner to what it spawned), fire spread,
        /// id signals, placement goals, stalker surfaces, zones, targets, timeline signals, in-game prompts, camera
        /// occlusion and the HiveMind group monitor.</summary>
        static void AddLevelContentManagers(GameObject root, MasterGameStatus status)
        {
            root.AddComponent<SpawnDatabase>();
            root.AddComponent<CombustableManager>();
            root.AddComponent<SceneCommunicatorManager>();
            root.AddComponent<PlacementGoalManager>();
            root.AddComponent<StalkerSurfaceManager>();
            status.zoneManager = root.AddComponent<ZoneManager>();
            status.targetManager = root.AddComponent<TargetManager>();
            status.timelineSignalManager = root.AddComponent<TimelineSignalManager>();
            status.promptManager = root.AddComponent<InGamePromptManager>();
            status.occlusionManager = root.AddComponent<GameOcclusionManager>();
            status.hiveMindGroupMonitor = root.AddComponent<HiveMindGroupMonitor>();
        }

        /// <summary>The item manager, its catalogue holding the three items that give the player its powers (blue, red,
        /// and purple from both), item definitions as prefab assets whose names are their item IDs.</summary>
        static GameItemManager NewItemManager(GameObject root)
        {
            GameItemManager items = root.AddComponent<GameItemManager>();
            items.primaryPowerItem = PrefabAssets.Create("BluePower").AddComponent<GameItemDefinition>();
            items.secondaryPowerItem = PrefabAssets.Create("RedPower").AddComponent<GameItemDefinition>();
            items.comboPowerItem = PrefabAssets.Create("PurplePower").AddComponent<GameItemDefinition>();
            items.itemCatalogue.AddRange(new[] { items.primaryPowerItem, items.secondaryPowerItem, items.comboPowerItem });
            return items;
        }

        /// <summary>The catalogue also holds the definitions of the items the player's item manager carries; a new game
        /// owns none of them.</summary>
        static void AddCarriedItems(GameItemManager items, EntityPlayer player)
        {
            foreach (CharacterItemBase item in player.GetComponentInChildren<EntityComponentItemController>().characterItemManagerPrefab.itemPrefabs)
            {
                items.itemCatalogue.Add(item.itemDefinition);
            }
        }

        /// <summary>The player settings asset, at its defaults, with what the game indexes unguarded: the look
        /// settings per POI priority (POISettings on a prefab, one per POIBase.ePriority, by its value), at their
        /// defaults (their lookSettings keep the data class's defaults, the same ranges).</summary>
        static GlobalPlayerSettings NewPlayerSettings()
        {
            GlobalPlayerSettings settings = ScriptableObject.CreateInstance<GlobalPlayerSettings>();
            settings.name = "GlobalPlayerSettings";
            GameObject root = PrefabAssets.Create("POISettings");
            for (int i = 0; i < settings.poiSettingsArray.Length; i++)
            {
                string priority = ((POIBase.ePriority)i).ToString();
                settings.poiSettingsArray[i] = BootAssets.Child(root, priority).AddComponent<POISettings>();
            }
            return settings;
        }

        /// <summary>The debug-settings holder the build reads (HelperEditorSettings.UserSettings): its defaults.</summary>
        static HelperEditorSettings NewHelperEditorSettings()
        {
            GameObject root = PrefabAssets.Create("HelperEditorSettings");
            return root.AddComponent<HelperEditorSettings>();
        }

        /// <summary>The fade: a full-screen overlay image, faded along straight alpha curves.</summary>
        static ScreenFadeManager NewScreenFade(GameObject root)
        {
            GameObject go = BootAssets.Child(root, "ScreenFadeManager");
            ScreenFadeManager fade = go.AddComponent<ScreenFadeManager>();
            Image overlay = BootAssets.Child(go, "Overlay").AddComponent<Image>();
            overlay.color = Color.black;
            fade.screenOverlayImage = overlay;
            fade.alphaCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            fade.alphaCurveFadeOut = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            return fade;
        }

        /// <summary>The input manager and its one control scheme: the keyboard controller with the host's table.</summary>
        static InputControllerManager NewInputManager(GameObject root)
        {
            GameObject go = BootAssets.Child(root, "InputControllerManager");
            InputControllerManager manager = go.AddComponent<InputControllerManager>();
            InputControllerSomerville keyboard = BootAssets.Child(go, "Keyboard").AddComponent<InputControllerSomerville>();
            keyboard.AvailableControls = InputSettings.Controls();
            return manager;
        }

        /// <summary>The game's audio manager and, below it, the four sub-managers it finds on its own object. The
        /// stand-in engine destroys an object's scripts in component order (Unity leaves it open), so with the audio
        /// manager first it unregisters its sound object while the object pool still stands; else each player start
        /// in one process leaves one registered, and after the pool's 256 the audio manager's Start fails.</summary>
        static GameAudioManager NewAudioManager(GameObject root)
        {
            GameObject go = BootAssets.Child(root, "GameAudioManager");
            GameAudioManager manager = go.AddComponent<GameAudioManager>();
            go.AddComponent<AudioObjectManager>();
            go.AddComponent<AudioEnvironmentManager>();
            go.AddComponent<AudioRoomManager>();
            go.AddComponent<AudioGameSyncManager>();
            NameAudio(manager);
            return manager;
        }

        /// <summary>The audio manager's sound-engine objects, named as the fields that hold them (a state in the group
        /// its header or tooltip names); the menu's selection change is the game's menu cursor sound
        /// (MenuManager.menuAudioEvent's default).</summary>
        static void NameAudio(GameAudioManager manager)
        {
            BootAssets.SetSerialized(manager, "MasterVolume", Wwise<AK.Wwise.RTPC>("MasterVolume"));
            BootAssets.SetSerialized(manager, "soundEffectsVolume", Wwise<AK.Wwise.RTPC>("SoundEffectsVolume"));
            BootAssets.SetSerialized(manager, "musicVolume", Wwise<AK.Wwise.RTPC>("MusicVolume"));
            manager.padRumbleEnabledState = Wwise<AK.Wwise.State>("Enabled", "PadRumble");
            manager.padRumbleDisabledState = Wwise<AK.Wwise.State>("Disabled", "PadRumble");
            BootAssets.SetSerialized(manager, "PauseGameEvent", Wwise<AK.Wwise.Event>("PauseGame"));
            BootAssets.SetSerialized(manager, "ResumeGameEvent", Wwise<AK.Wwise.Event>("ResumeGame"));
            manager.fadeOutState = Wwise<AK.Wwise.State>("FadeOut", "Fade");
            manager.fadeInState = Wwise<AK.Wwise.State>("FadeIn", "Fade");
            manager.fadeOutStartEvent = Wwise<AK.Wwise.Event>("FadeOutStart");
            manager.fadeInStartedEvent = Wwise<AK.Wwise.Event>("FadeInStarted");
            manager.fadeAmountParameter = Wwise<AK.Wwise.RTPC>("FadeAmount");
            manager.frontEndMixState = Wwise<AK.Wwise.State>("FrontEnd", "GlobalMix");
            BootAssets.SetSerialized(manager, "StartMusicEvent", Wwise<AK.Wwise.Event>("StartMusic"));
            manager.frontEndMusicState = Wwise<AK.Wwise.State>("FrontEnd", "Music");

            BootAssets.SetSerialized(manager, "underWaterState", Wwise<AK.Wwise.State>("UnderWater", "Underwater"));
            BootAssets.SetSerialized(manager, "aboveWaterState", Wwise<AK.Wwise.State>("AboveWater", "Underwater"));
            BootAssets.SetSerialized(manager, "airRushStartEvent", Wwise<AK.Wwise.Event>("AirRushStart"));
            BootAssets.SetSerialized(manager, "airRushStopEvent", Wwise<AK.Wwise.Event>("AirRushStop"));
            manager.cameraFieldOfView = Wwise<AK.Wwise.RTPC>("CameraFieldOfView");
            manager.playerNormalisedHeightOnScreen = Wwise<AK.Wwise.RTPC>("PlayerNormalisedHeightOnScreen");
            manager.playerDiedEvent = Wwise<AK.Wwise.Event>("PlayerDied");
            manager.playerRespawnedEvent = Wwise<AK.Wwise.Event>("PlayerRespawned");
            manager.playerIsDeadState = Wwise<AK.Wwise.State>("PlayerIsDead", "Death");
            manager.playerIsAliveState = Wwise<AK.Wwise.State>("PlayerIsAlive", "Death");
            manager.menuSelectionChangeEvent = Wwise<AK.Wwise.Event>("Play_UICursorMoved");
            manager.menuConfirmEvent = Wwise<AK.Wwise.Event>("MenuConfirm");
            manager.menuCancelEvent = Wwise<AK.Wwise.Event>("MenuCancel");
            manager.menuSliderMoveEvent = Wwise<AK.Wwise.Event>("MenuSliderMove");
        }

        /// <summary>A Wwise reference as the sound-engine integration serializes it: the object's name, and a state's
        /// group.</summary>
        static T Wwise<T>(string name, string group = null) where T : AK.Wwise.BaseType, new()
        {
            T reference = new T();
            BootAssets.SetSerialized(reference, "objectName", name);
            if (group != null)
            {
                BootAssets.SetSerialized(reference, "groupName", group);
            }
            return reference;
        }
    }
}
