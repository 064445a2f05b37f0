/*
 * Switches the listed behaviours off while this component is enabled and on again when it is
 * disabled, so they take turns with it.
 */
using UnityEngine;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
public class DisableScriptWhileActive : MonoBehaviour
{
    [SerializeField]
    MonoBehaviour[] disableWhileActive = default;

    private void SetEnabled(bool enabled)
    {
        for (int i = disableWhileActive.Length, c = 0; c < i; c++)
        {
            disableWhileActive[c].enabled = enabled;
        }
    }

    private void OnEnable()
    {
        SetEnabled(false);
    }

    private void OnDisable()
    {
        SetEnabled(true);
    }
}
