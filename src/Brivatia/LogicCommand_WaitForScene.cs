/*
 * Condition that waits for the scene at path scene to be loaded or unloaded. OnEnable takes a
 * Scene handle by path and subscribes to the scene manager's load and unload events, which replace
 * the handle whenever a scene with the same path changes state; OnDisable unsubscribes.
 * DoneExecuting reads only that cached handle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
public class LogicCommand_WaitForScene : LogicCommand_Condition
{
    public enum WaitMode
    {
        Loaded,
        Unloaded
    }

    public WaitMode waitForSceneToBe;
    [SceneAssetField]
    public string scene;

    /// <summary>
    /// Struct handle; invalid until a scene with a matching path is found on enable or reported by
    /// an event.
    /// </summary>
    Scene runtimeScene;


    public override void OnEnable()
    {
        base.OnEnable();
        runtimeScene = SceneManager.GetSceneByPath(scene);
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }


    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }


    public override bool DoneExecuting()
    {
        base.DoneExecuting();
        // An empty path passes at once whichever mode is chosen.
        if (string.IsNullOrEmpty(scene))
        {
            // Given a null scene, no need to wait; the condition was read as satisfied
            return true;
        }

        if (runtimeScene.IsValid())
        {
            switch (waitForSceneToBe)
            {
                case WaitMode.Loaded:
                    return runtimeScene.isLoaded;
                case WaitMode.Unloaded:
                    return !runtimeScene.isLoaded;
                default:
                    return false;
            }
        }

        // An invalid handle means no matching scene has been seen, which counts as unloaded.
        return waitForSceneToBe == WaitMode.Unloaded;
    }


    void OnSceneLoaded(Scene sceneLoaded, LoadSceneMode loadSceneMode)
    {
        if (sceneLoaded.path == scene)
        {
            runtimeScene = sceneLoaded;
        }
    }


    void OnSceneUnloaded(Scene sceneUnloaded)
    {
        if (sceneUnloaded.path == scene)
        {
            runtimeScene = sceneUnloaded;
        }
    }


    public override string DebugTextInfo()
    {
        return "Wait for " + System.IO.Path.GetFileNameWithoutExtension(scene) + " to be " + waitForSceneToBe.ToString().ToLower();
    }
}
}
