// The app-manager prefab the boot scene's AppLaunchControl instantiates, and the prefabs and assets it points at (the
// game status, the debug-settings holder, the player settings), as their serialized data would have them: the game's
// real classes, with the references between them set. References inside a prefab are remapped to the clone by
// Instantiate.
using System.Collections.Generic;
using brivatia;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;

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
            app.globalPlayerSettings = NewPlayerSettings();

            app.gameSettings = root.AddComponent<SomervilleGameSettings>();
            app.platformSettings = root.AddComponent<PlatformSettings>();
            app.graphicsManager = root.AddComponent<GraphicsManager>();

            app.platformManager = BootAssets.Child(root, "PlatformManager").AddComponent<PlatformManager>();
            app.platformManager._gameAchievementSet = ScriptableObject.CreateInstance<AchievementSet>();
            app.platformManager._gameAchievementSet.name = "AchievementSet";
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
            gameCamera.AddComponent<CinemachineBrain>();
            return app;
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

            CinemachineVirtualCamera camera = BootAssets.Child(go, "vCam SideOn").AddComponent<CinemachineVirtualCamera>();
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
            return manager;
        }
    }
}
