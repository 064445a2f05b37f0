using UnityEngine;
using Steamworks;
namespace brivatia
{
    public class Steam_PlatformSaveManager : PlatformSaveManager
    {
        protected override string GetFilePath()
        {
#if USE_STEAM
            return string.Format("{0}/{1}/Main_SD.bf", Application.persistentDataPath, SteamUser.GetSteamID());
#else
            return "";
#endif
        }
        public override int GetControlsSchemeValue()
        {
            if (_gameSaveData != null && !SteamUtils.IsSteamRunningOnSteamDeck())
            {
                return _gameSaveData._inputMode;
            }
            return 1;
        }
        public override string GetControlScheme()
        {
            if (_gameSaveData != null && !SteamUtils.IsSteamRunningOnSteamDeck())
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
    }
}
