// The boot scene (build index 0, the first scene the player loads): its AppLaunchControl, which instantiates the
// app-manager prefab in its Start, as in the game.
using brivatia;
using UnityEngine;

namespace Host
{
    public static class BootScene
    {
        public static AppLaunchControl Build(BootAssets assets)
        {
            GameObject go = new GameObject("AppLaunchControl");
            go.SetActive(false);
            AppLaunchControl launch = go.AddComponent<AppLaunchControl>();
            launch.appManagerPrefab = assets.appManagerPrefab;
            launch.mainScene = assets.levelScene;
            launch.useOfficialLauncher = true;
            go.SetActive(true);
            return launch;
        }
    }
}
