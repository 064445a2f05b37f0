// Stands in for Steamworks.NET's stats and achievements (Steamworks.SteamUserStats): answered from memory for the
// offline user. RequestCurrentStats queues UserStatsReceived_t; StoreStats queues UserStatsStored_t and a
// UserAchievementStored_t for each achievement set since the last store. SteamAPI.RunCallbacks delivers them.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, float> s_stats = new Dictionary<string, float>();
        private static readonly Dictionary<string, bool> s_achievements = new Dictionary<string, bool>();
        private static readonly List<string> s_achievementsToStore = new List<string>();

        public static bool RequestCurrentStats()
        {
            UserStatsReceived_t received = new UserStatsReceived_t();
            received.m_eResult = EResult.k_EResultOK;
            received.m_steamIDUser = SteamUser.GetSteamID();
            CallbackDispatcher.Queue(received);
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            if (pchName == null)
            {
                pData = 0f;
                return false;
            }
            s_stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (pchName == null)
            {
                return false;
            }
            s_stats[pchName] = fData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            if (pchName == null)
            {
                pbAchieved = false;
                return false;
            }
            s_achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (pchName == null)
            {
                return false;
            }
            bool achieved;
            if (!s_achievements.TryGetValue(pchName, out achieved) || !achieved)
            {
                s_achievements[pchName] = true;
                s_achievementsToStore.Add(pchName);
            }
            return true;
        }

        public static bool StoreStats()
        {
            CallbackDispatcher.Queue(new UserStatsStored_t());
            foreach (string name in s_achievementsToStore)
            {
                CallbackDispatcher.Queue(new UserAchievementStored_t());
            }
            s_achievementsToStore.Clear();
            return true;
        }
    }
}
