/*
 * Holds display settings (resolution, anti-aliasing, quality level, screen mode, vsync) and
 * applies them to Unity's Screen, QualitySettings and the HD camera. Start builds a deduplicated
 * resolution list and takes its last entry as the reference size. The resolution setters compute a
 * scale factor relative to that size and raise a dirty flag, which GetResolutionScaleFactor can
 * clear. Those setters and SetScreenMode apply changes through SetUpResolutionSettings, so Start
 * must run before any of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace brivatia
{
    public class GraphicsManager : MonoBehaviour
    {
        [HideInInspector]
        public List<Resolution> _availableResolutions = new List<Resolution>();
        /// <summary>
        /// Stays -1 until Start picks the last list entry.
        /// </summary>
        private int _currentResolutionIndex = -1;
        private float _resolutionScaleFactor = 1.0f;
        /// <summary>
        /// Width and height of the last listed resolution; every scale factor divides by these.
        /// </summary>
        private Vector2 _maxResDimensions = Vector2.zero;
        private int _aaQuality = -1;
        private int _graphicsQuality = -1;
        /// <summary>
        /// Quality level names matched by text against QualitySettings.names. SetGraphicsQuality
        /// takes an index into this list.
        /// </summary>
        public List<string> _qualitySettings;
        private int _screenMode = -1;
        /// <summary>
        /// Set when the resolution changes, and cleared only through
        /// GetResolutionScaleFactor(true).
        /// </summary>
        public bool _resolutionDirty = false;
        private int _vSyncRate = 0;
        private int _consoleGraphicsMode = 0;

        // Start is called before the first frame update
        void Start()
        {
            Resolution[] startingResolutions = Screen.resolutions;

            _availableResolutions.Clear();
            for (int idx = 0; idx < startingResolutions.Length; ++idx)
            {
                // Skips only consecutive duplicates, so entries differing only in refresh rate
                // collapse when Unity lists them next to each other.
                if (_availableResolutions.Count == 0 || _availableResolutions[_availableResolutions.Count - 1].width != startingResolutions[idx].width || _availableResolutions[_availableResolutions.Count - 1].height != startingResolutions[idx].height)
                    _availableResolutions.Add(startingResolutions[idx]);
            }
            // An empty Screen.resolutions makes this index -1, and the next line then throws.
            _currentResolutionIndex = _availableResolutions.Count - 1;
            _maxResDimensions.Set(_availableResolutions[_currentResolutionIndex].width, _availableResolutions[_currentResolutionIndex].height);
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void SetCurrentResolutionByIndex(int resolutionIndex)
        {
            if (resolutionIndex >= 0 && resolutionIndex < _availableResolutions.Count)
            {
                _currentResolutionIndex = resolutionIndex;
                SetUpResolutionSettings();
                // The scale is the mean of the width and height ratios to the reference size. For
                // example, 1280x720 against 1920x1080 gives (0.667 + 0.667) × 0.5 ≈ 0.667.
                _resolutionScaleFactor = ((_availableResolutions[_currentResolutionIndex].width / _maxResDimensions.x) + (_availableResolutions[_currentResolutionIndex].height / _maxResDimensions.y)) * 0.5f;
                _resolutionDirty = true;
            }
        }

        public void SetCurrentResolutionByResolultionScale(float resScale, bool fromLoad = false)
        {
            // Only resolutions whose scale is within 1.0 of the request qualify. Because of <=,
            // ties go to the later index. If nothing qualifies, the current index and factor stay
            // as they were.
            float bestDiff = 1.0f;
            for (int idx = 0; idx < _availableResolutions.Count; idx++)
            {
                float scale = ((_availableResolutions[idx].width / _maxResDimensions.x) + (_availableResolutions[idx].height / _maxResDimensions.y)) * 0.5f;
                float diff = Mathf.Abs(resScale - scale);
                if (diff <= bestDiff)
                {
                    bestDiff = diff;
                    _currentResolutionIndex = idx;
                    _resolutionScaleFactor = scale;
                }
            }

            // Saves the chosen factor, not the requested one. For example, asking for 0.7 when the
            // scales are 0.667 and 1.0 stores 0.667.
            AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().resolutionScale = _resolutionScaleFactor;

            SetUpResolutionSettings();

            // When restoring from a save, the dirty flag is left alone, so loading does not count
            // as a change.
            if (!fromLoad)
            {
                _resolutionDirty = true;
            }
        }

        public float GetResolutionScaleFactor(bool clearDirtyFlag = false)
        {
            if (clearDirtyFlag)
                _resolutionDirty = false;

            return _resolutionScaleFactor;
        }

        public int GetResolutionIndex()
        {
            return _currentResolutionIndex;
        }

        public void SetAAQuality(int aaQuality)
        {
            _aaQuality = aaQuality;

            // Looks up the camera data on every call and casts the int straight to the SMAA
            // quality enum, so callers pass that enum's numeric values.
            HDAdditionalCameraData hdCamData = AppManagerSomerville.singleton.inGameCamera.GetComponent<HDAdditionalCameraData>();
            if (hdCamData != null)
            {
                hdCamData.SMAAQuality = (HDAdditionalCameraData.SMAAQualityLevel)_aaQuality;
            }
        }

        public int GetAAQuality()
        {
            return _aaQuality;
        }

        public void SetGraphicsQuality(int graphicsQuality)
        {
            // Out-of-range indices are ignored. A name with no matching Unity level still updates
            // _graphicsQuality but applies nothing.
            if (graphicsQuality >= 0 && graphicsQuality < _qualitySettings.Count)
            {
                _graphicsQuality = graphicsQuality;
                string[] levelNames = QualitySettings.names;
                bool found = false;
                for (int idx = 0; idx < levelNames.Length && !found; idx++)
                {
                    if (levelNames[idx] == _qualitySettings[_graphicsQuality])
                    {
                        // Passing true also applies expensive changes, such as anti-aliasing, when
                        // switching levels.
                        QualitySettings.SetQualityLevel(idx, true);
                        found = true;
                    }
                }
            }
        }

        public int GetGraphicsQuality()
        {
            return _graphicsQuality;
        }

        public void SetScreenMode(int screenMode)
        {
            // Only 1 to 3 are stored: 1 is exclusive fullscreen, 2 is maximized window, 3 is
            // windowed.
            if (screenMode >= 1 && screenMode <= 3)
            {
                _screenMode = screenMode;
                SetUpResolutionSettings();
            }
        }

        public int GetScreenMode()
        {
           return _screenMode;
        }

        public int GetVSyncRate()
        {
            return _vSyncRate;
        }

        public int GetConsoleGraphicsMode()
        {
            return _consoleGraphicsMode;
        }

        /// <summary>
        /// Values 0 to 2 go to QualitySettings.vSyncCount. Any other value only resets the stored
        /// rate to 0, leaving Unity's setting and the console mode unchanged.
        /// </summary>
        public void SetVSyncRate(int vSyncRate, int consoleGraphicsMode)
        {
            if (vSyncRate >= 0 && vSyncRate <= 2)
            {
                _vSyncRate = vSyncRate;
                _consoleGraphicsMode = consoleGraphicsMode;
                QualitySettings.vSyncCount = _vSyncRate;
            }
            else
            {
                _vSyncRate = 0;
            }
        }

        private void SetUpResolutionSettings()
        {
            // Any mode other than 1 or 2, including the initial -1, becomes windowed.
            FullScreenMode mode = _screenMode == 1 ? FullScreenMode.ExclusiveFullScreen : (_screenMode == 2 ? FullScreenMode.MaximizedWindow : FullScreenMode.Windowed);
            // When the platform manager's device check returns true, the resolution is applied
            // fullscreen through the bool overload and the chosen mode is ignored.
            if (AppManagerSomerville.singleton.platformManager != null && AppManagerSomerville.singleton.platformManager.IsSteamDeck())
            {
                Screen.SetResolution(_availableResolutions[_currentResolutionIndex].width, _availableResolutions[_currentResolutionIndex].height, true);
                return;
            }
            Screen.SetResolution(_availableResolutions[_currentResolutionIndex].width, _availableResolutions[_currentResolutionIndex].height, mode);
        }
    }
}
