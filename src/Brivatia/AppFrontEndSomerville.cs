/*
 * Passes each change of the wanted state to the app's menu manager under menuName, and does no
 * per-frame work of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    [AddComponentMenu("brivatia/Core/AppFrontEndSomerville")]
    public class AppFrontEndSomerville : AppFrontEnd
    {
        public string menuName;

        public override void OnStart()
        {
            this.UpdateVisuals();
        }

        public override void OnUpdate(float elapsed)
        {
        }

        public override void OnWantedChanged(bool enabled)
        {
            base.OnWantedChanged(enabled);
            // The base call runs first, so wantedOn is already updated when the menu manager is
            // told.
            AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(menuName, enabled);
        }
    }
}
