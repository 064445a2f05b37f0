// Stands in for Steamworks.NET (Steamworks.SteamAPI, SteamClient, Packsize, DllCheck): an offline Steam client with
// one signed-in user. Init succeeds, no restart through the client is ever needed, and RunCallbacks delivers the
// callbacks that the other calls queued.
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class SteamAPI
    {
        private static bool s_initialized;

        public static bool Init()
        {
            s_initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            s_initialized = false;
            CallbackDispatcher.Clear();
        }

        /// <summary>The client would relaunch the game through Steam when needed; offline (and for an invalid app id) it never does.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        /// <summary>Delivers every queued callback to the handlers registered with Callback&lt;T&gt;.Create.</summary>
        public static void RunCallbacks()
        {
            if (!s_initialized)
            {
                return;
            }
            CallbackDispatcher.RunQueued();
        }
    }

    public static class SteamClient
    {
        private static SteamAPIWarningMessageHook_t s_warningHook;

        /// <summary>Keeps the hook; the offline client has no warnings to send it.</summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
            s_warningHook = pFunction;
        }
    }

    /// <summary>Checks that the managed structs match the native library's packing; there is no native library, so they match.</summary>
    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    /// <summary>Checks the native Steam binaries' versions; there are none to mismatch.</summary>
    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }
}
