/*
 * Activates or deactivates GameObjects every frame depending on whether the app's build type is in
 * a listed set. TestSuccess reads the build type from AppManagerSomerville's build settings.
 * Update applies the result to the enable list and its inverse to the disable list, and does
 * nothing until the app manager singleton exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class BuildConfigurationEnabler : MonoBehaviour
    {
        public enum eTest
        {
            IsOneOfTheseBuilds,
            IsNotOneOfTheseBuilds,
        }

        public eTest test;
        public List<AppBuildSettings.eBuildType> builds;

        public List<GameObject> enable;
        public List<GameObject> disable;

        bool TestSuccess()
        {
            bool testSuccess = false;

            // An empty builds list never matches, so IsOneOfTheseBuilds always fails and
            // IsNotOneOfTheseBuilds always passes.
            bool matchesBuilds = builds.Contains(AppManagerSomerville.singleton.appBuildSettings.BuildType);

            switch (test)
            {
                case eTest.IsOneOfTheseBuilds:
                    if (matchesBuilds)
                        testSuccess = true;
                    break;

                case eTest.IsNotOneOfTheseBuilds:
                    if (!matchesBuilds)
                        testSuccess = true;
                    break;

                default:
                    break;
            }

            return testSuccess;
        }

        private void Start()
        {
            // Applies the state once at start; Update then repeats it every frame.
            Update();
        }

        void Update()
        {
            if (!AppManagerSomerville.singleton)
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
