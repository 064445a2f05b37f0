// Stands in for Steamworks.NET's user interfaces (Steamworks.SteamUser, SteamFriends, SteamUtils): one offline user,
// signed in, named after the OS user, with a blank medium avatar; not running on a Steam Deck.
using System;

namespace Steamworks
{
    public static class SteamUser
    {
        /// <summary>The offline user's id: an individual account in the public universe (account number 1).</summary>
        internal static readonly CSteamID s_offlineUser = new CSteamID(76561197960265729UL);

        public static CSteamID GetSteamID()
        {
            return s_offlineUser;
        }
    }

    public static class SteamFriends
    {
        /// <summary>The handle of the signed-in user's medium avatar image (0 means no image).</summary>
        internal const int k_MediumAvatarHandle = 1;
        internal const uint k_MediumAvatarSize = 64;

        public static string GetPersonaName()
        {
            return Environment.UserName;
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return steamIDFriend == SteamUser.s_offlineUser ? k_MediumAvatarHandle : 0;
        }
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck()
        {
            return false;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            if (iImage == SteamFriends.k_MediumAvatarHandle)
            {
                pnWidth = SteamFriends.k_MediumAvatarSize;
                pnHeight = SteamFriends.k_MediumAvatarSize;
                return true;
            }
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        /// <summary>Fills the buffer with the image's pixels, RGBA8: the offline avatar is blank (transparent black).</summary>
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            uint width;
            uint height;
            if (!GetImageSize(iImage, out width, out height) || pubDest == null || nDestBufferSize < width * height * 4 || pubDest.Length < nDestBufferSize)
            {
                return false;
            }
            Array.Clear(pubDest, 0, (int)(width * height * 4));
            return true;
        }
    }
}

namespace Steamworks
{
    /// <summary>Stands in for Steamworks.SteamApps: the offline client's game language. No ownership question is asked here.</summary>
    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() { return "english"; }
    }
}
