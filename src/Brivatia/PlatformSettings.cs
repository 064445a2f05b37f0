using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    public class PlatformSettings : MonoBehaviour
    {
        //pc and 2 variants - controls the input types "mostly menu UI and game ui guide icons"? And time scaling? animations variants on intensity?
        //xbox series x/S and xboxoneX/S and base PS4 - these control most thing in relation to PC 
        public enum ePlatform
        {
            None,
            PCHighEnd,
            PCLowEnd,
            XboxSeriesX,
            XboxSeriesS,
            XboxOneBase,
            XboxOneS,
            XboxOneX
        }
        public enum ePCSubPlatform
        {
            None,
            Steam,//Steam type platform = PC //This should be split in two. XB variant and real PC variant
            Epic,
            WindowsGDK,
            GOG
        }

        protected static ePlatform _RealPlatform = ePlatform.PCHighEnd;
        public ePlatform forcePlatform;

        public ePlatform RuntimeForcePlatform
        {
            get
            {
                if (!AppManagerSomerville.singleton)
                    return ePlatform.None;
                return AppManagerSomerville.singleton.RuntimeOverridePlatformSettings;
            }
            set
            {
                if (AppManagerSomerville.singleton)
                    AppManagerSomerville.singleton.RuntimeOverridePlatformSettings = value;
            }
        }
        public ePlatform RealPlatform{get{return _RealPlatform;}}
        /// <summary>
        /// Priority order: the runtime override first, then the inspector forcePlatform, then the
        /// real platform. A high-end PC with graphics quality 0 is reported as PCLowEnd.
        /// </summary>
        public ePlatform CurrentPlatform
        {
            get
            {
                if (RuntimeForcePlatform != ePlatform.None) {
                    return RuntimeForcePlatform;
                }
                if (forcePlatform != ePlatform.None)
                {
                    return forcePlatform;
                }
                if (_RealPlatform == ePlatform.PCHighEnd && AppManagerSomerville.singleton && AppManagerSomerville.singleton.graphicsManager.GetGraphicsQuality() == 0)
                {
                    return ePlatform.PCLowEnd;
                }
                return _RealPlatform;
            }
        }
        public bool IsOverrideInUse
        {
            get
            {
                // This is also true when a high-end PC is reported as PCLowEnd because of low
                // graphics quality, even though no override is set.
                return !(CurrentPlatform == _RealPlatform);
            }
        }
    }
}
