/*
 * While this component is enabled, each listed component is set to enabledWhenActive; when it is
 * disabled, they are set to the opposite.
 */
using UnityEngine;

public class DisableComponentWhileActive : MonoBehaviour
{
    [SerializeField] 
    MonoBehaviour[] components;
    [SerializeField] 
    bool enabledWhenActive;

    void OnEnable()
    {
        for (int i = 0; i < components.Length; i++)
        {
            components[i].enabled = enabledWhenActive;
        }
    }
    
    void OnDisable()
    {
        for (int i = 0; i < components.Length; i++)
        {
            // Skips entries that are unassigned or already destroyed, as can happen during scene
            // teardown.
            if (components[i])
            {
                components[i].enabled = !enabledWhenActive;
            }
        }
    }
   
}
