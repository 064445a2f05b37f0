/*
 * Sets up a game launch from a scene. Awake runs only in play mode. It reads command-line
 * arguments and an optional game config, sets the screen resolution, and initialises the
 * HinterlandClient, which is shut down on quit. Start, also play-mode only, hides the scene's
 * debug camera and light. If no AppManagerSomerville is already running, it creates the app
 * manager from the prefab, sets its launch mode, and can copy the debug camera's look to the game
 * camera.
 */
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    public class AppLaunchControl : MonoBehaviour
    {
        [Header("The mainscene should link to its SceneDefiniton prefab")]
        public SceneDefinition mainScene;

        [Header("This is how we find the game data")]
        public AppManager appManagerPrefab;

        [Header("This only needs to be set when running from persistent scene in editor")]
        public bool useOfficialLauncher;

        [Header("The game camera can be found in AppManagerSomerville prefab")]
        public Camera debugCameraInScene;

        [Header("Should we turn off a debug light in the actual game too?")]
        public Light debugLightInScene;

        [Header("If this is a test scene then you can ignore the global environment lighting by setting this")]
        public bool ignoreGameLights;

        [Header("To copy skybox/background settings to game camera set this")]
        public bool useDebugCameraSettings;

        /// <summary>
        /// Created from appManagerPrefab in OnStartGame. It stays null when an app manager was
        /// already in use.
        /// </summary>
        AppManager appManager;

        static int maxDebugLinesAllowedToRender = 8192;

        private void Awake()
        {
            if (Application.isPlaying)
            {
                InitialiseOnLaunch();
            }
        }

        private void OnApplicationQuit()
        {
            HinterlandClient.Shutdown();
        }

        private void Start()
        {
            if (Application.isPlaying)
            {
                OnStartGame();
            }
        }

        private void OnValidate()
        {
        }

        void InitialiseOnLaunch()
        {
            bool readConfig = false;
            bool runTests = false;
            // This folder holds the config file unless a -projectpath argument replaces it.
            string project_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string[] args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // The argument after "-projectpath", matched case-insensitively, becomes the
                // folder: "-projectPath X" sets project_path to "X". The i > 0 check keeps
                // args[i-1] in range.
                if (i > 0 && args[i-1].ToLower().Equals("-projectpath"))
                {
                    project_path = arg;
                }
                // "-test" is matched case-sensitively, unlike -projectpath.
                if (arg.Equals("-test"))
                {
                    runTests = true;
                }
            }
            GameConfig gameConfig = GameConfig.CreateFromFile(string.Format("{0}\\{1}", project_path, GlobalEditorSettings.buildMachineBuildGameConfigFile));
            // When no config is returned, a default one is used and readConfig stays false, so the
            // resolution is left unchanged.
            if (gameConfig == null)
            {
                gameConfig = new GameConfig();
            }
            else
            {
                readConfig = true;
            }
            // The -test flag can only switch runTests on, never off.
            if (runTests) {
                gameConfig.runTests = true;
            }
            if (readConfig)
            {
                // Fullscreen is the inverse of runWindowed.
                Screen.SetResolution(gameConfig.screenResolution.x, gameConfig.screenResolution.y, !gameConfig.runWindowed);
                DebugManager.PostMessage(string.Format("SetResolution({0}x{1})", gameConfig.screenResolution.x, gameConfig.screenResolution.y));
            }
            // The client is initialised after config handling, and OnApplicationQuit shuts it
            // down.
            HinterlandClient.Initialise();
        }

        void OnStartGame()
        {
            // The debug camera and light are disabled even when an app manager already exists.
            if (debugCameraInScene)
                debugCameraInScene.gameObject.SetActive(false);
            if (debugLightInScene)
                debugLightInScene.gameObject.SetActive(false);

            // When an app manager is already in use, no second one is created and every launch
            // setting below is ignored.
            if (AppManagerSomerville.IsInUse == false)
            {
                this.appManager = AppManager.Instantiate(this.appManagerPrefab);
                if (ignoreGameLights)
                {
                    // This runs right after instantiation and before the client is told the game
                    // has started.
                    AppManagerSomerville.GetWorldManager().DisableLighting = true;
                }
                HinterlandClient.OnStartGame();
                // Either marks the manager as booted from the launcher or tells it to reload
                // mainScene.
                if (useOfficialLauncher)
                {
                    this.appManager.SetBootedFromLauncher();
                }
                else
                {
                    this.appManager.SetEditorReloadScene(mainScene);
                }

                if (useDebugCameraSettings && debugCameraInScene)
                {
                    this.appManager.inGameCamera.backgroundColor = this.debugCameraInScene.backgroundColor;
                    this.appManager.inGameCamera.clearFlags = this.debugCameraInScene.clearFlags;
                    this.appManager.inGameCamera.focalLength = this.debugCameraInScene.focalLength;
                    this.appManager.inGameCamera.clearFlags = this.debugCameraInScene.clearFlags;

                    var skybox = this.debugCameraInScene.GetComponent<Skybox>();
                    // A Skybox is added to the game camera only when the debug camera has one, and
                    // it gets the same material.
                    if (skybox)
                    {
                        var gameCameraSkybox =
                            this.appManager.inGameCamera.gameObject.AddComponent<Skybox>();
                        if (gameCameraSkybox)
                        {
                            gameCameraSkybox.material = skybox.material;
                        }
                    }
                }
            }
        }
    }
}
