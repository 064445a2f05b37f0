/*
 * Forwards the camera pre-render callback to the app singleton's game status once the game is
 * ready, logging an error if either is missing.
 */
using UnityEngine;

public class AppCameraHook : CameraHook
{
    public override void OnCameraPreRender()
    {
        if (AppManagerSomerville.IsGameReady)
        {
            if (!AppManagerSomerville.singleton || !AppManagerSomerville.singleton.gameStatus)
            {
                Debug.LogError("AppManagerSomerville.IsGameReady is true but singleton/gamestatus is null?");
                return;
            }
            AppManagerSomerville.singleton.gameStatus.OnCameraPreRender();
        }
    }
}
