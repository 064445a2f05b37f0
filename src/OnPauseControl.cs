/*
 * Each frame, hides hideOnPause while gameplay is paused or when no app manager exists, and shows
 * it otherwise.
 */
using UnityEngine;

public class OnPauseControl : MonoBehaviour
{
    [Header("What to hide when game paused")]
    public GameObject hideOnPause;

    private void Update()
    {
        if (!hideOnPause)
            return;

        bool hide = !AppManagerSomerville.singleton || AppManagerSomerville.singleton.IsGamePlayPaused;
        Utils.EnsureActive(hideOnPause, !hide);
    }
}
