/*
 * Debug menu action that forces the runtime platform setting to the chosen platform, labelling
 * itself from that platform name when no description is given.
 */
using UnityEngine;

namespace brivatia
{
    public class RuntimeDebugScriptSetPlatform : RuntimeDebugScriptBase
    {
        //
        // Params
        //
        public PlatformSettings.ePlatform platform = PlatformSettings.ePlatform.PCHighEnd;

        public override void DoValidate()
        {
            base.DoValidate();

            // The label can always be filled here, since platform always holds a value.
            if (string.IsNullOrEmpty(shortDescription))
            {
                shortDescription = string.Format("Set Platform {0}", platform.ToString());
            }
        }

        public override void OnSelect()
        {
            AppManagerSomerville.singleton.platformSettings.RuntimeForcePlatform = platform;

        }
    }
}
