// Stands in for the Wwise Unity integration's per-frame engine update (the integration renders audio and dispatches
// callbacks in LateUpdate): a hidden component that ticks the AkSoundEngine stand-in once a frame with the frame's
// real (unscaled) time.
using UnityEngine;

internal sealed class AkSoundEngineUpdater : MonoBehaviour
{
    private const int k_FramesBetweenCleanups = 300;

    private int m_FramesSinceCleanup;

    private void LateUpdate()
    {
        AkSoundEngine.Tick(Time.unscaledDeltaTime);
        if (++m_FramesSinceCleanup >= k_FramesBetweenCleanups)
        {
            m_FramesSinceCleanup = 0;
            AkSoundEngine.ForgetDestroyedGameObjectsNow();
        }
    }
}
