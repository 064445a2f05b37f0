/*
 * Keeps one in-memory save record, writes it to a binary file and reads it back, and pushes its
 * settings into the audio and graphics managers. Saving runs OnSaveCurrentProgress, then
 * TrySaveCurrentGame, then FillSaveData, which stamps progress, and finally OnSave, which writes
 * the file. Loading runs OnLoad and then OnSuccessfulLoad, which upgrades older versions and
 * applies the settings. The record field is null until a first save or a successful load, and
 * several members expect it to exist. Settings changes go through OnSettingsUpdated, which writes
 * the file itself when live values differ from the record.
 */
using System;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace brivatia
{
    public class PlatformSaveManager : MonoBehaviour
    {
        public enum LoadSaveStatus
        {
            eIdle,
            eLoading,
            eSaving,
            eSuccessReturn,
            eFailReturn,
            eOngoingReturn
        }

        /// <summary>
        /// Every shown path sets this back to eIdle. The success or failure outcome is returned to
        /// the caller rather than stored here.
        /// </summary>
        protected LoadSaveStatus _loadSaveStatus;
        /// <summary>
        /// Null means no record is in memory, which is what HasSaveLoaded tests. A failed load sets
        /// it back to null.
        /// </summary>
        protected GameSaveDataAndSettings _gameSaveData;
        public bool HasSaveLoaded()
        {
            return _gameSaveData != null;
        }
        public GameSaveDataAndSettings GetSaveData()
        {
            return _gameSaveData;
        }
        public LoadSaveStatus GetLoadSaveStatus()
        {
            return _loadSaveStatus;
        }

        /// <summary>
        /// Always returns true; with no record it fills nothing. saveCounter is raised here and
        /// again in OnSave, so one TrySaveCurrentGame call takes it from 5 to 7.
        /// </summary>
        protected bool FillSaveData(string reloadPoint, string debug = "default")
        {
            if (_gameSaveData != null)
            {
                _gameSaveData.saveVersion = GameSaveDataAndSettings.CurrentSaveVersion;
                _gameSaveData.saveCounter++;
                _gameSaveData.developerDebug = $"{debug}";
                _gameSaveData.reloadPointName = reloadPoint;
                MasterGameStatus gameStatus = AppManagerSomerville.singleton.gameStatus;
                if (gameStatus)
                {
                    List<GameProgressionMarker> allMarkers = gameStatus.GetAllProgressMarkers();
                    // The progress array is rebuilt on every save from the marker names. Without a
                    // game status object it becomes empty rather than keeping the earlier list.
                    _gameSaveData.progress = new string[allMarkers.Count];
                    for (int i = 0; i < allMarkers.Count; i++)
                    {
                        _gameSaveData.progress[i] = $"{allMarkers[i].name}";
                    }
                }
                else
                {
                    _gameSaveData.progress = new string[0];
                }

                bool update = false;
                // Only a null name takes this branch. A freshly created record holds an empty
                // string, so it goes through the position comparison below instead.
                if (_gameSaveData.furthestCheckpointName == null)
                {
                    update = true;
                }
                else if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.masterGameDefinition)
                {
                    // A negative result means the stored furthest point lies before the new one,
                    // so the record only moves forward. Revisiting an earlier point, or lacking a
                    // game definition, leaves it unchanged.
                    if (AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster.CompareReloadPointsPositions(_gameSaveData.furthestCheckpointName, reloadPoint) < 0)
                    {
                        update = true;
                    }
                }
                    
                if (update)
                {
                    if (HelperEditorSettings.DebugShowDebugLog)
                    {
                        DebugManager.PostMessage(string.Format("New furthestCheckpoint saved {0} -> {1}", _gameSaveData.furthestCheckpointName, reloadPoint));
                    }
                    _gameSaveData.furthestCheckpointName = reloadPoint;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when the named point lies at or before the furthest checkpoint (comparison
        /// of 0 or more). It returns false with no definition, no record, or a furthest name that
        /// finds no reload point.
        /// </summary>
        public bool IsUnlockedReloadPoint(string namedReloadPoint)
        {
            if (!AppManagerSomerville.singleton || !AppManagerSomerville.singleton.masterGameDefinition)
                return false;

            GameSaveDataAndSettings saveData = GetSaveData();
            if (saveData != null)
            {
                GameProgressionReloadPoint furthestCheckPoint = AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster.FindNamedReloadPoint(saveData.furthestCheckpointName);
                if (furthestCheckPoint)
                {
                    return AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster.CompareReloadPointsPositions(furthestCheckPoint, namedReloadPoint) >= 0;
                }
            }
            return false;
        }

        public enum eDebugOperation
        {
            Reset,
            Advance
        }

        //Cheeky function for debugging only.
        //Advances or resets
        public bool DebugAdvanceSaveToNextReloadPoint(eDebugOperation operation, out string debug)
        {
            //Cheeky - painfully sort of advance
            GameSaveDataAndSettings saveData = AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData();
            if (saveData != null)
            {
                List<GameProgressionReloadPoint> reloadPoints = AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster.GatherAllReloadPoints(); //Ordered
                GameProgressionReloadPoint furthestCheckPoint = AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster.FindNamedReloadPoint(saveData.furthestCheckpointName);
                // IndexOf gives -1 when the furthest name matches no listed point. That case falls
                // to index 0, like Reset does. For example, a furthest point at index 3 with
                // Advance moves to index 4.
                int atPosition = reloadPoints.IndexOf(furthestCheckPoint);
                if (operation == eDebugOperation.Advance && atPosition >= 0)
                {
                    //Advance - could just slap a "GameProgressionMarker" to the reload point - this would make this thing job done
                    atPosition++;
                }
                else
                {
                    //Reset back to 1st position
                    atPosition = 0;
                }
                // The name is written before saving so that the forward-only check in FillSaveData
                // sees an equal position and does not undo a reset to index 0.
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().furthestCheckpointName = reloadPoints[atPosition].developerName;
                AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSaveCurrentProgress(reloadPoints[atPosition].developerName, false);
                debug = string.Format("Set reload point as #{0} {1}", atPosition, reloadPoints[atPosition].developerName);
                return true;
            }
            debug = string.Format("{0} failed - no save data found", operation.ToString());
            return false;
        }
        /// <summary>
        /// The first save creates a default record and applies its settings with fromLoad set to
        /// true, which updates the managers without writing. Only then does the progress save run.
        /// </summary>
        public LoadSaveStatus OnSaveCurrentProgress(string reloadPoint, bool async = false)
        {
            if (_gameSaveData == null)
            {
                _gameSaveData = new GameSaveDataAndSettings();
                OnSettingsUpdated(true);
            }

            return TrySaveCurrentGame(reloadPoint, async);
        }

        /// <summary>
        /// Serializes the whole record in one blocking write and raises saveCounter by one. It
        /// needs a record to be present.
        /// </summary>
        protected virtual LoadSaveStatus OnSave(bool async)
        {
            string filePath = GetFilePath();
            DebugManager.PostMessage(string.Format("Saving {0} ...", filePath));
            _gameSaveData.saveCounter++;
            // Creates the parent folder first, since File.Create throws when the folder is
            // missing. The call does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            BinaryFormatter bf = new BinaryFormatter();
            // File.Create truncates an existing file, so each save replaces the previous contents
            // entirely.
            FileStream file = File.Create(filePath);
            bf.Serialize(file, _gameSaveData);
            file.Close();
            _loadSaveStatus = LoadSaveStatus.eIdle;
            return LoadSaveStatus.eSuccessReturn;
        }

        /// <summary>
        /// A missing file, a deserialization error and a null result all end in eFailReturn with
        /// the in-memory record cleared. On success the record is replaced, upgraded if its version
        /// differs, and its settings are applied.
        /// </summary>
        public virtual LoadSaveStatus OnLoad(bool async = false)
        {
            string filePath = GetFilePath();

            if (File.Exists(filePath))  // check if file exists
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The binder limits which type names the formatter will resolve. Any other type
                // throws SerializationException, which the catch below turns into a failed load.
                bf.Binder = new SaveDataBinder();

                GameSaveDataAndSettings loadData = null;
                try
                {
                    using (FileStream file = File.Open(filePath, FileMode.Open))
                    {
                        loadData = (GameSaveDataAndSettings)bf.Deserialize(file);
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged as a warning and treated as if no save existed; it
                    // is not rethrown.
                    Debug.LogWarning(string.Format("Could not load {0}: {1}", filePath, e.Message));
                    loadData = null;
                }
                if (loadData != null)
                {
                    _gameSaveData = loadData;
                    OnSuccessfulLoad();
                    _loadSaveStatus = LoadSaveStatus.eIdle;
                    return LoadSaveStatus.eSuccessReturn;
                }
            }
            // Failure also discards any record already in memory, so HasSaveLoaded turns false
            // after a failed load.
            _gameSaveData = null;
            _loadSaveStatus = LoadSaveStatus.eIdle;
            return LoadSaveStatus.eFailReturn;
        }

        //Only the save data type may be read back from disk
        private sealed class SaveDataBinder : SerializationBinder
        {
            /// <summary>
            /// Matches on the type's full name only and ignores assemblyName, so a record naming a
            /// different assembly still binds to the local types.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(GameSaveDataAndSettings).FullName)
                {
                    return typeof(GameSaveDataAndSettings);
                }
                if (typeName == typeof(string[]).FullName)
                {
                    return typeof(string[]);
                }
                throw new SerializationException(string.Format("Unexpected type in save data: {0}", typeName));
            }
        }

        protected void OnSuccessfulLoad()
        {
            // Any difference triggers the upgrade, whether the stored version is older or newer.
            if (_gameSaveData.saveVersion != GameSaveDataAndSettings.CurrentSaveVersion)
            {
                OnOldSaveDataLoaded();
            }
            OnSettingsUpdated(true);
        }
        private void OnOldSaveDataLoaded()
        {
            Debug.Log(string.Format("SaveData loaded is version {0} current savedata is version {1}", _gameSaveData.saveVersion, GameSaveDataAndSettings.CurrentSaveVersion));

            // The thresholds stack. A record at version 1120 fails only the 1150 and 1200 checks,
            // so vsync and console mode reset while input and windowed mode are kept. A newer
            // version matches none of them and is only restamped.
            if (_gameSaveData.saveVersion < 1100)
            {
                _gameSaveData._inputMode = 1;
                _gameSaveData._windowedMode = 1;
            }
            if (_gameSaveData.saveVersion < 1150)
            {
                _gameSaveData._vSyncRate = 0;
            }
            if (_gameSaveData.saveVersion < 1200)
            {
                _gameSaveData._consoleGraphicsMode = 0;
            }

            _gameSaveData.saveVersion = GameSaveDataAndSettings.CurrentSaveVersion;
        }

        /// <summary>
        /// Because FillSaveData returns true on every path, this always reaches OnSave.
        /// </summary>
        public LoadSaveStatus TrySaveCurrentGame(string reloadPoint,bool async, string debug = "default")
        {
            if (FillSaveData(reloadPoint, debug))
            {
                return OnSave(async);
            }
            return LoadSaveStatus.eFailReturn;
        }
        public string GetDebugInfo()
        {
            // Needs a loaded record with a progress array, which FillSaveData sets on every save.
            return string.Format("{0} x{1}progress", _gameSaveData.reloadPointName, _gameSaveData.progress.Length);
        }

        /// <summary>
        /// Compares each stored setting with the live manager value. A difference, a dirty
        /// resolution, or fromLoad pushes the record into the managers. The method returns true
        /// only when it applied values without fromLoad, which also writes the file.
        /// </summary>
        public bool OnSettingsUpdated(bool fromLoad = false)
        {
            bool result = false;
            if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.audioManager && _gameSaveData != null)
            {
                bool something2Update = false;
                if (AppManagerSomerville.singleton.audioManager.userMasterVolume != _gameSaveData.masterVolume)
                {
                    something2Update = true;
                }
                // Rumble counts as on only when the option is 1 and the control scheme value is 1.
                // For example, rumbleOption 1 with input mode 2 gives false.
                if (AppManagerSomerville.singleton.audioManager.isPadRumbleEnabled != (_gameSaveData.rumbleOption == 1 && GetControlsSchemeValue() == 1))
                {
                    something2Update = true;
                }
                if ((int)AppManagerSomerville.singleton.audioManager.userSelectedOutput != _gameSaveData.audioOutputOption)
                {
                    something2Update = true;
                }
                if (AppManagerSomerville.singleton.graphicsManager.GetAAQuality() != _gameSaveData.aaOption)
                {
                    something2Update = true;
                }
                if (AppManagerSomerville.singleton.graphicsManager.GetGraphicsQuality() != _gameSaveData.graphicsLevelOption)
                {
                    something2Update = true;
                }
                if (AppManagerSomerville.singleton.graphicsManager.GetVSyncRate() != _gameSaveData._vSyncRate)
                {
                    something2Update = true;
                }
                if (AppManagerSomerville.singleton.graphicsManager.GetConsoleGraphicsMode() != _gameSaveData._consoleGraphicsMode)
                {
                    something2Update = true;
                }
                if (AppManagerSomerville.singleton.graphicsManager.GetScreenMode() != _gameSaveData._windowedMode)
                {
                    something2Update = true;
                }

                if (AppManagerSomerville.singleton.graphicsManager._resolutionDirty)
                {
                    something2Update=true;
                }

                if (something2Update || fromLoad)
                {
                    AppManagerSomerville.singleton.audioManager.userMasterVolume = _gameSaveData.masterVolume;
                    AppManagerSomerville.singleton.audioManager.isPadRumbleEnabled = _gameSaveData.rumbleOption == 1 && GetControlsSchemeValue() == 1;
                    // Only 0 means speakers; every other stored value means headphones.
                    AppManagerSomerville.singleton.audioManager.userSelectedOutput = _gameSaveData.audioOutputOption == 0 ? AudioManager.Output.Speakers : AudioManager.Output.Headphones;
                    AppManagerSomerville.singleton.graphicsManager.SetGraphicsQuality(_gameSaveData.graphicsLevelOption);
                    AppManagerSomerville.singleton.graphicsManager.SetAAQuality(_gameSaveData.aaOption);
                    AppManagerSomerville.singleton.graphicsManager.SetVSyncRate(_gameSaveData._vSyncRate, _gameSaveData._consoleGraphicsMode);
                    AppManagerSomerville.singleton.graphicsManager.SetScreenMode(_gameSaveData._windowedMode);
                    // The resolution flows in opposite directions. A load applies the stored scale
                    // to the graphics manager, while a settings change copies the live scale into
                    // the record.
                    if (fromLoad)
                    {
                        AppManagerSomerville.singleton.graphicsManager.SetCurrentResolutionByResolultionScale(_gameSaveData.resolutionScale, false);
                    }
                    else
                    {
                        _gameSaveData.resolutionScale = AppManagerSomerville.singleton.graphicsManager.GetResolutionScaleFactor(true);
                    }
                    if (!fromLoad)
                    {
                        result = true;
                        // Writes the record through OnSave without FillSaveData, so the reload
                        // point and progress stay as they were and saveCounter rises by one.
                        OnSave(false); //Small exception?? - core reloading - things to check?
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the record as it stands, without stamping progress or the reload point.
        /// </summary>
        public void QuickSave()
        {
            OnSave(false);
        }
        /// <summary>
        /// Restores the same defaults as the field initializers (audioEnabled is left untouched)
        /// and reapplies them with fromLoad set to true. The managers change, including a
        /// resolution scale of 1, but nothing is written to disk.
        /// </summary>
        public void ResetSettings()
        {
            _gameSaveData.masterVolume = 1.0f;
            _gameSaveData.soundVolume = 1.0f;
            _gameSaveData.rumbleOption = 1;
            _gameSaveData.brightnessValue = 1.0f;
            _gameSaveData.graphicsLevelOption = 1;

            _gameSaveData.resolutionScale = 1.0f;

            _gameSaveData.aaOption = 2;
            _gameSaveData.audioOutputOption = 0;
            _gameSaveData._inputMode = 1;
            _gameSaveData._windowedMode = 1;
            _gameSaveData._vSyncRate = 0;
            _gameSaveData._consoleGraphicsMode = 0;
            OnSettingsUpdated(true);
        }
        /// <summary>
        /// With no record, mode 1 is used, which is also the mode that allows rumble.
        /// </summary>
        public virtual int GetControlsSchemeValue()
        {
            if (_gameSaveData != null)
            {
                return _gameSaveData._inputMode;
            }
            return 1;
        }
        /// <summary>
        /// Modes 1 to 4 have names. Any other value, or no record at all, falls back to "Gamepad".
        /// </summary>
        public virtual string GetControlScheme()
        {
            if (_gameSaveData != null)
            {
                switch (_gameSaveData._inputMode)
                {
                    case 1: return "Gamepad";
                    case 2: return "Keyboard Mouse WASD";
                    case 3: return "Keyboard WASD";
                    case 4: return "Keyboard";
                }
                return "Gamepad";
            }
            return "Gamepad";
        }

        /// <summary>
        /// Modes 2 to 4 give true. With no record the value is 1, so the result is false.
        /// </summary>
        public virtual bool IsNotUsingAnalogueControlMethod()
        {
            return GetControlsSchemeValue() > 1;
        }
        /// <summary>
        /// The stored option caps the level: option 0 allows up to 3, option 1 up to 5, and option
        /// 2 up to 7. For example, option 1 with level 6 gives false. Other option values, or no
        /// record, allow any level.
        /// </summary>
        public virtual bool SupportGraphicsLevel(int graphicsLevel)
        {
            if (HasSaveLoaded())
            {
                switch (_gameSaveData.graphicsLevelOption)
                {
                    case 0: return graphicsLevel <= 3;
                    case 1: return graphicsLevel <= 5;
                    case 2: return graphicsLevel <= 7;
                }
            }
            return true;
        }

        /// <summary>
        /// A fixed file name under Unity's persistent data folder. Subclasses can override it to
        /// change where saves go.
        /// </summary>
        protected virtual string GetFilePath()
        {
            return string.Format("{0}/Main_SD.bf", Application.persistentDataPath);
        }
    }

    /// <summary>
    /// The field initializers serve as the defaults for a new record. The Serializable attribute
    /// lets BinaryFormatter write the record's fields.
    /// </summary>
    [System.Serializable]
    public class GameSaveDataAndSettings
    {
        public const int CurrentSaveVersion = 1200; //this is how we compare for "always up to date" - invalidates save games if moved up and first sight of "old save data = non true saveData"
        public int saveCounter = 0;
        /// <summary>
        /// A new record carries the current version, so loading it skips the upgrade step.
        /// </summary>
        public int saveVersion = CurrentSaveVersion;
        public string developerDebug = "";
        public string reloadPointName = "";
        /// <summary>
        /// Starts as an empty string rather than null, which decides the branch FillSaveData takes
        /// on the first save.
        /// </summary>
        public string furthestCheckpointName = "";
        public string[] progress; //Debugging purposes for now - we will want to change how this works in the future - there is no reason to save everything just keyName should do - but then would be easier to debug if all separated? uncertain for now. need a better way to save loads of names perhaps - as long as it's not saving the data from many thousands of lines it's ok... just the names are saved as debug keynames - besides it also has names of things in our folders, not "everything" per se.
        public bool audioEnabled = true;
        public float soundVolume = 1.0f;
        public float masterVolume = 1.0f;

        //update for PS5 can enable depending
        public int rumbleOption = 1; //0 off 1 on
        public float brightnessValue = 1.0f;

        public int graphicsLevelOption = 1;
        public float resolutionScale = 1.0f;
        public int _windowedMode = 1;

        public int aaOption = 2;

        public int audioOutputOption = 0;

        public int _inputMode = 1;
        public int _vSyncRate = 0;
        public int _consoleGraphicsMode = 0;
    }
}
