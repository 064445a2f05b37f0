/*
 * Activates or deactivates two GameObject lists every frame from the PlatformEnablerBase test: the
 * enable list follows the result and the disable list follows its inverse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class PlatformEnabler : PlatformEnablerBase
    {
        public List<GameObject> enable;
        public List<GameObject> disable;

        private void Start()
        {
            // Listing XboxOneBase also adds PCLowEnd to this component's list, so low-end PCs pass
            // the same platform tests; this happens before the first check.
            if (treatPCLowEndAsXboxOne)
            {
                if (platforms.Contains(PlatformSettings.ePlatform.XboxOneBase))
                {
                    if (!platforms.Contains(PlatformSettings.ePlatform.PCLowEnd))
                    {
                        platforms.Add(PlatformSettings.ePlatform.PCLowEnd);
                    }
                }
            }

            Update();
        }

        void Update()
        {
            if (!isValid)
                return;

            bool testSuccess = TestSuccess();

            for (int i = 0; i < enable.Count; i++)
            {
                Utils.EnsureActive(enable[i], testSuccess);
            }
            for (int i = 0; i < disable.Count; i++)
            {
                Utils.EnsureActive(disable[i], !testSuccess);
            }
        }
    }
}
