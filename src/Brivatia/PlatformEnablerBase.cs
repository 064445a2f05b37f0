/*
 * Shared test for components that switch things by platform. TestSuccess either checks whether the
 * current platform from AppManagerSomerville's settings is in a list, or asks the platform manager
 * whether a graphics level is supported; each check has a negated form. Subclasses call
 * TestSuccess from their own Update after checking isValid, which is false until the app manager
 * singleton exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class PlatformEnablerBase : MonoBehaviour
    {
        public enum eTest
        {
            IsOneOfPlatforms,
            IsNotOneOfPlatforms,
            SupportsGraphicsLevel,
            DoesNotSupportGraphicsLevel,
        }

        public eTest test;
        public List<PlatformSettings.ePlatform> platforms;

        /// <summary>
        /// Only the graphics tests use this level. PlatformManager.SupportGraphicsLevel returns
        /// true for any level when there is no save manager.
        /// </summary>
        [Range(1,10)]
        public int featureGraphicsLevel;

        [Header("If this enabler is testing for XboxOne then it will treat PCLowEnd as a match too")]
        public bool treatPCLowEndAsXboxOne = true;

        protected bool isValid
        {
            get
            {
                // Relies on the singleton's conversion to bool, the same check the other enablers
                // make with the negation operator.
                return AppManagerSomerville.singleton != false;
            }
        }

        protected bool TestSuccess()
        {
            bool testSuccess = false;

            switch (test)
            {
                case eTest.IsOneOfPlatforms:
                    PlatformSettings.ePlatform currentPlatform = AppManagerSomerville.singleton.platformSettings.CurrentPlatform;
                    // With an empty list, IsOneOfPlatforms always fails and IsNotOneOfPlatforms
                    // always passes.
                    testSuccess = platforms.Contains(currentPlatform);
                    break;

                case eTest.IsNotOneOfPlatforms:
                    PlatformSettings.ePlatform currentPlatformInvert = AppManagerSomerville.singleton.platformSettings.CurrentPlatform;
                    testSuccess = !platforms.Contains(currentPlatformInvert);
                    break;

                case eTest.SupportsGraphicsLevel:
                    testSuccess = AppManagerSomerville.singleton.platformManager.SupportGraphicsLevel(featureGraphicsLevel);
                    break;

                case eTest.DoesNotSupportGraphicsLevel:
                    testSuccess = !AppManagerSomerville.singleton.platformManager.SupportGraphicsLevel(featureGraphicsLevel);
                    break;

                default:
                    break;
            }

            return testSuccess;
        }

        private void Start()
        {

            // For example, a list holding only XboxOneBase becomes XboxOneBase plus PCLowEnd; a
            // list that already has PCLowEnd is left as it is.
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
        }
    }
}
