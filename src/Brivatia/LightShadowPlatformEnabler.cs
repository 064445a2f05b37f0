/*
 * Switches hard shadows on lights from the PlatformEnablerBase test, every frame. When the test
 * passes, lights in enable get hard shadows and lights in disable get none; when it fails, the
 * reverse. Null entries are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LightShadowPlatformEnabler : PlatformEnablerBase
    {
        public List<Light> enable;
        public List<Light> disable;

        void Update()
        {
            if (!isValid)
                return;

            bool testSuccess = TestSuccess();

            for (int i = 0; i < enable.Count; i++)
            {
                if (enable[i] != null)
                {
                    enable[i].shadows = testSuccess ? LightShadows.Hard : LightShadows.None;
                }
            }
            for (int i = 0; i < disable.Count; i++)
            {
                if (disable[i] != null)
                {
                    disable[i].shadows = testSuccess ? LightShadows.None : LightShadows.Hard;
                }
            }
        }
    }
}
