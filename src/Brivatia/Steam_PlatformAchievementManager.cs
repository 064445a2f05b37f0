using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#if USE_STEAM
using Steamworks;
#endif
namespace brivatia
{
    public class Steam_PlatformAchievementManager : PlatformAchievementManager
    {
        protected override void InitialiseInternal()
        {
            StartCoroutine(InitialiseInternalCoroutine());
        }
        protected override void UpdateAchievementInternal(Achievement achievement)
        {
#if USE_STEAM
            SteamUserStats.SetAchievement(achievement._id);
            if (_instantUpdates)
            {
                SteamUserStats.StoreStats();
            }
#endif
        }
        protected override void UpdateStatInternal(Stat stat)
        {
#if USE_STEAM
            SteamUserStats.SetStat(stat._id, stat._value);
            if (_instantUpdates)
            {
                SteamUserStats.StoreStats();
            }
#endif
        }
        IEnumerator InitialiseInternalCoroutine()
        {
#if USE_STEAM
            while(AppManagerSomerville.singleton.platformManager.GetUserManager() == null)
            {
                yield return null;
            }
            //Let user stats load first
            statsRequestedResult = Callback<UserStatsReceived_t>.Create(GetStatsCallback);
            statsStoredResult = Callback<UserStatsStored_t>.Create(StoreStatsCallback);
            achievementStoredResult = Callback<UserAchievementStored_t>.Create(StoreAchievementCallback);
            SteamUserStats.RequestCurrentStats();
#else
            yield return null;
#endif
        }
#if USE_STEAM
        private bool _instantUpdates = false;
        private Callback<UserStatsReceived_t> statsRequestedResult; 
        private Callback<UserStatsStored_t> statsStoredResult;
        private Callback<UserAchievementStored_t> achievementStoredResult;

        private void GetStatsCallback(UserStatsReceived_t statsReceived_T)
        {
            if (statsReceived_T.m_eResult == EResult.k_EResultOK && statsReceived_T.m_steamIDUser == SteamUser.GetSteamID())
            {
                float stat_float;
                for (int stat = 0; stat < _achievementSet._stats.Count; ++stat)
                {
                    SteamUserStats.GetStat(_achievementSet._stats[stat]._id, out stat_float);
                    _achievementSet._stats[stat].UpdateStat(stat_float);
                }

                bool achievement_earned;
                for (int achi = 0; achi < _achievementSet._achievements.Count; ++achi) {
                    SteamUserStats.GetAchievement(_achievementSet._achievements[achi]._id, out achievement_earned);
                    _achievementSet._achievements[achi].SetAchievementState(achievement_earned);
                }

                _initialised = true;

                //We have now loaded all stats, so update steams data so that we are always synced in case of mid-sesion deletion of steam leaderboards.
                if (UpdateQueues())
                {
                    SteamUserStats.StoreStats();
                }

                _instantUpdates = true;
            }
        }
        private void StoreStatsCallback(UserStatsStored_t statsStored_T)
        {
            //Could allow istener behaviour here, but not sure how we want to route it if avaiable - right now it takes out of achievementTracker
        }
        private void StoreAchievementCallback(UserAchievementStored_t achievementStored_T)
        {
            //Could allow istener behaviour here, but not sure how we want to route it if avaiable - right now it takes out of achievementTracker
        }
#endif
    }
}
