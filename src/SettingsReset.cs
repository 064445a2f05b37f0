/*
 * Resets saved settings through the save manager, then fires resetCallbackEvent so listeners can
 * refresh.
 */
using UnityEngine.Events;
using UnityEngine;

public class SettingsReset : MonoBehaviour
{
    public UnityEvent resetCallbackEvent = new UnityEvent();

    public void ResetSettings()
    {
        AppManagerSomerville.singleton.platformManager.GetSaveManager().ResetSettings();
        resetCallbackEvent.Invoke();
    }
}
