/*
 * Base class for triggers. When IsTriggerEnabled is true, DoTriggerComponents counts the trigger
 * and fires every global TriggerableComponent on the same GameObject. By default IsTriggerEnabled
 * only requires the game to be ready, and subclasses can override it. Start reports the type
 * through the deprecated-script dialog.
 */
using UnityEngine;

namespace brivatia
{
    public class TriggerBase : MonoBehaviour
    {
        int triggeredCount = 0;

        void Start()
        {
            DebugManager.PostDeprecatedScriptDialog(GetType());
        }

        public void ResetTriggerCount()
        {
            triggeredCount = 0;
        }

        public int GetTriggerCount()
        {
            return triggeredCount;
        }

        public bool DoTriggerComponents()
        {
            if (IsTriggerEnabled())
            {
                triggeredCount++;
                global::TriggerableComponent[] components = GetComponents<global::TriggerableComponent>();
                foreach (global::TriggerableComponent component in components)
                {
                    component.OnTriggered();
                }

                return true;
            }

            // Returns false and leaves the count unchanged when the trigger is not enabled.
            return false;
        }

        public virtual bool IsTriggerEnabled()
        {
            if (AppManagerSomerville.IsGameReady == false)
                return false;

            return true;
        }
    }
}
