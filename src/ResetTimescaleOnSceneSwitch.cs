/*
 * After Start subscribes, resets Time.timeScale to 1 whenever the active scene changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ResetTimescaleOnSceneSwitch : MonoBehaviour {

    void Start () {
        SceneManager.activeSceneChanged += SceneSwitch;
	}

    private void SceneSwitch(Scene current, Scene next)
    {
        Time.timeScale = 1f;
    }
}
