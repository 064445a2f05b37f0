using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Steamworks;
using AOT;
using System.Text;

namespace brivatia
{
    /// <summary>
    /// Starts Steamworks, then creates the user, save and achievement managers and pumps Steam
    /// callbacks each frame.
    /// </summary>
    public class PlatformManager : MonoBehaviour
    {
        public AchievementSet _gameAchievementSet;

        /// <summary>
        /// Per instance, not static, so this only catches a second Awake on the same component.
        /// </summary>
        protected bool s_isInitialized;
        protected bool m_bPlatformInitialized;

        protected PlatformUserManager m_userManager;
        protected PlatformAchievementManager m_achievementManager;
        protected PlatformSaveManager m_saveManager;
        protected SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

        public PlatformUserManager GetUserManager()
        {
            return m_userManager;
        }

        public PlatformSaveManager GetSaveManager()
        {
            return m_saveManager;
        }

        public PlatformAchievementManager GetAchievementManager()
        {
            return m_achievementManager;
        }

        /// <summary>
        /// With no save manager every graphics level is treated as supported.
        /// </summary>
        public virtual bool SupportGraphicsLevel(int graphicsLevel)
        {
            bool retVal = true;

            if (m_saveManager != null)
            {
                retVal = m_saveManager.SupportGraphicsLevel(graphicsLevel);
            }

            return retVal;
        }

        // utility function so can extract commandline argument.
        public static string GetCommandArgument(string argName, bool initialCall = true)
        {
            // Accepts "name=value", "name value", and on a miss retries once with a leading minus.
            string[] cmdLineArgs = Environment.GetCommandLineArgs();

            int argCount = cmdLineArgs.Length;
            // Prefix match, so a longer argument that starts with argName also matches, and the
            // first match wins.
            int tdi = Array.FindIndex(cmdLineArgs, x => x.StartsWith(argName));

            if(tdi >=0)
            {
                string argValue = cmdLineArgs[tdi].Remove(0, argName.Length);

                if(argValue.StartsWith("="))
                {
                    return argValue.Remove(0, 1);
                }

                else
                {
                    // value is next entry in array
                    int next = tdi + 1;

                    if (next < argCount)
                    {
                        return cmdLineArgs[next];
                    }
                    else
                    {
                        // A trailing flag with no value throws rather than returning null; null
                        // means the argument is absent.
                        throw new Exception("Command line entry [" + argName + "] specified without argument");
                    }
                }
            }
            else if(initialCall)
            {
                // Try it again with a minus
                return GetCommandArgument("-" + argName, false);
            }

            return null;

        }

        /// <summary>
        /// Marked for AOT so the native Steam library can call this static method back on IL2CPP
        /// builds.
        /// </summary>
        [MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
        protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
        {
            Debug.LogWarning(pchDebugText);
        }

        protected virtual void Awake()
        {
            if (s_isInitialized)
            {
                throw new Exception("Trying to initialise two platform managers!");
            }

            // These checks only log; startup continues even if the Steamworks binaries look
            // mismatched.
            if (!Packsize.Test())
            {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            if (!DllCheck.Test())
            {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try
            {
                // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
                // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.

                // Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
                // remove steam_appid.txt from the game depot.

                if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid))
                {
                    Application.Quit();
                    return;
                }
            }
            catch (DllNotFoundException e)
            { // We catch this exception here, as it will be the first occurence of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

                Application.Quit();
                return;
            }

            // Initializes the Steamworks API.
            // If this returns false then this indicates one of the following conditions:
            // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
            // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
            // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
            // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
            // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
            // Valve's documentation for this is located here:
            // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown

            m_bPlatformInitialized = SteamAPI.Init();
            // On failure nothing else is set up; OnEnable, Update and OnDestroy all check this
            // flag and do nothing.
            if (!m_bPlatformInitialized)
            {
                Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
                return;
            }

           // Only applies the Steam language when localization is already initialised; otherwise
           // the selection is left as it is.
           if (LocalizationSettings.InitializationOperation.IsDone)
           {
               // Potentially moving from a platform login state to a user login state that supports culture language...
               Locale steamLocale = SteamLocaleSelectorHelper.GetSteamLocale(LocalizationSettings.AvailableLocales);
               if (steamLocale != null)
               {
                   LocalizationSettings.SelectedLocale = steamLocale;
               }
           }

            // Reached only after a successful Steam init.
            s_isInitialized = true;
        }

        protected virtual void OnEnable()
        {
            if (!m_bPlatformInitialized)
                return;

            // Keeps the delegate in a field so it is not garbage-collected while native code still
            // holds it.
            if (m_SteamAPIWarningMessageHook == null)
            {
                // Set up our callback to recieve warning messages from Steam.
                // You must launch with "-debug_steamapi" in the launch args to recieve warnings.
                m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
            }

            // Managers are recreated each enable, so disabling and re-enabling adds duplicate
            // components.
            m_userManager = gameObject.AddComponent<Steam_PlatformUserManager>();
            // The main user is set up before the achievement manager initialises.
            m_userManager.SetUpMainUser();
            m_saveManager = gameObject.AddComponent<Steam_PlatformSaveManager>();
            m_achievementManager = gameObject.AddComponent<Steam_PlatformAchievementManager>();
            // Must run after the managers exist, since achievement checks reach the manager
            // through the app manager.
            m_achievementManager.Initialise(_gameAchievementSet);
        }

        public virtual bool ReadyForGameStart()
        {
            return true;
        }

        protected virtual void OnDestroy()
        {
            // Steam is shut down only if it was initialised.
            if (!m_bPlatformInitialized)
                return;

            SteamAPI.Shutdown();
        }

        protected virtual void Update()
        {
            if (!m_bPlatformInitialized)
                return;

            // Run Steam client callbacks
            SteamAPI.RunCallbacks();
        }

        /// <summary>
        /// Calls Steam directly without checking initialisation, so only use it after a successful
        /// init.
        /// </summary>
        public  bool IsSteamDeck()
        {
            return SteamUtils.IsSteamRunningOnSteamDeck();
        }
    }
}
