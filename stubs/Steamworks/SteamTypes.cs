// Stands in for Steamworks.NET's value types (Steamworks.AppId_t, CSteamID, EResult) and the user-stats callback
// structs (UserStatsReceived_t, UserStatsStored_t, UserAchievementStored_t).

namespace Steamworks
{
    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0x0);

        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public static bool operator ==(CSteamID x, CSteamID y) { return x.m_SteamID == y.m_SteamID; }
        public static bool operator !=(CSteamID x, CSteamID y) { return !(x == y); }
        public override bool Equals(object other) { return other is CSteamID && this == (CSteamID)other; }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
    }

    public struct UserStatsReceived_t
    {
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
    }

    public struct UserAchievementStored_t
    {
    }
}
