/*
 * Additively loads a named scene when the assigned player collider enters the trigger, and unloads
 * it when that collider leaves. sceneLoadOp holds the pending operation, and a completion callback
 * clears it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneTrigger : MonoBehaviour
{
    public Collider     playerCollider  = null;     
    public string       sceneName;
    private AsyncOperation sceneLoadOp  = null;

    private void NullifySceneLoadOp(AsyncOperation asyncOp)
    {
        sceneLoadOp = null;
    }

    void OnTriggerEnter(Collider other)
    {
        if(other == playerCollider)
        {
            sceneLoadOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            if(sceneLoadOp != null)
                sceneLoadOp.completed += NullifySceneLoadOp;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(other == playerCollider)
        {
            // If the load is still running on exit, the unload waits until the load completes.
            if(sceneLoadOp != null && !sceneLoadOp.isDone)
            {
                sceneLoadOp.completed += (asyncOp) => 
                {
                    sceneLoadOp = SceneManager.UnloadSceneAsync(sceneName);
                    if(sceneLoadOp != null)
                        sceneLoadOp.completed += NullifySceneLoadOp;
                };
            }
            else
            {
                sceneLoadOp = SceneManager.UnloadSceneAsync(sceneName);
                if(sceneLoadOp != null)
                    sceneLoadOp.completed += NullifySceneLoadOp;
            }
        }
    }
}
