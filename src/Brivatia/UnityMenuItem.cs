/*
 * Base for menu entries driven by controller input, holding an optional tooltip type and trigger
 * and adjust hooks that here do nothing and return false.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace brivatia
{
    public class UnityMenuItem : MonoBehaviour
    {
        public ToolTipData.eToolTipTypes hasToolTip = ToolTipData.eToolTipTypes.None;

        public virtual bool OnExternalTrigger()
        {
            return false;
        }

        public virtual bool OnExternalAdjust(float change)
        {
            return false;
        }
    }
}
