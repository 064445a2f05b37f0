/*
 * Each time this component is enabled, it writes its chosen control style into the given HiveMind.
 * The write runs again on every re-enable, and nothing restores the earlier style.
 */
using UnityEngine;

namespace brivatia
{
    // ============================================================================================

    public class SetHiveMindControlStyle : MonoBehaviour
    {
        //-------------------------------------------------------------------------------------------------

        public HiveMind                 hiveMind;
        public HiveMind.eGroupControlStyle newControlStyle;

        //-------------------------------------------------------------------------------------------------

        private void OnEnable()
        {
            // hiveMind must be assigned before enabling, or this line throws.
            hiveMind.groupControlStyle = newControlStyle;
        }

        //-------------------------------------------------------------------------------------------------
    }
}
