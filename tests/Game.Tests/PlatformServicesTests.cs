// Platform services - the signed-in user, stats and achievements on the Steamworks stand-in.
using System;
using System.Collections.Generic;
using brivatia;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another. These tests share the
    /// AppManagerSomerville singleton and one Steam account, so they must not run in parallel.
    /// </summary>
    [Collection("Player loop")]
    public class PlatformServicesTests
    {
        /// <summary>
        /// The GUID suffix gives each call a stat ID no other test uses on the shared account. The
        /// "N" format is 32 hex digits with no hyphens.
        /// </summary>
        static Stat NewStat(string name, Stat.StatType type)
        {
            Stat stat = new Stat();
            stat._name = name;
            stat._id = name + "_" + Guid.NewGuid().ToString("N");
            stat._statType = type;
            return stat;
        }

        /// <summary>
        /// This only names the stat. The condition is not bound to a Stat object until SetStat is
        /// called on it.
        /// </summary>
        static AchievementCondition Condition(string statName, AchievementCondition.AchievementConditionType type, float target)
        {
            AchievementCondition condition = new AchievementCondition();
            condition._statName = statName;
            condition._achievementConditionType = type;
            condition._conditionTarget = target;
            return condition;
        }

        /// <summary>The start's achievement set, which the game's achievement manager took at boot (its stats loaded from
        /// Steam), its stat and achievement given IDs of their own: the Steamworks stand-in keeps one account for the whole
        /// test run, so each test writes only its own.</summary>
        static AchievementSet StartSet()
        {
            AchievementSet set = AppManagerSomerville.singleton.platformManager._gameAchievementSet;
            // One GUID serves both IDs, so a test's stat and achievement can be matched on the
            // account.
            string id = Guid.NewGuid().ToString("N");
            set._stats[0]._id = "STAT_" + id;
            set._achievements[0]._id = "ACH_" + id;
            return set;
        }

        static bool AchievedOnSteam(Achievement achievement)
        {
            bool achieved;
            SteamUserStats.GetAchievement(achievement._id, out achieved);
            return achieved;
        }

        [Fact]
        public void LogicStatUpdatesUnlockTheAchievementOnSteamAndTheUserIsShown()
        {
            using (BootedGame game = new BootedGame())
            {
                AchievementSet set = StartSet();
                Stat stat = set._stats[0];

                GameObject logicObject = new GameObject("StatLogic");
                LinearGameplayLogic logic = logicObject.AddComponent<LinearGameplayLogic>();
                // The commands run in order and the start set's stat adds them up, so Steam should
                // end up holding 1 + 2 = 3.
                logic.logicCommands = new LogicCommand[] { UpdateStat(stat._name, 1f), UpdateStat(stat._name, 2f) };

                GameObject nameObject = new GameObject("UserName");
                // Components added to an inactive object are not woken until it is activated.
                // UserNameText and UserIconImage therefore wake only after their Text and RawImage
                // exist.
                nameObject.SetActive(false);
                Text nameText = nameObject.AddComponent<Text>();
                nameObject.AddComponent<UserNameText>();
                RawImage icon = nameObject.AddComponent<RawImage>();
                nameObject.AddComponent<UserIconImage>();
                nameObject.SetActive(true);
                // Five frames give the logic time to run both commands and the name and icon time
                // to fill in.
                game.Frames(5);

                Assert.True(logic.Ended());
                float stored;
                SteamUserStats.GetStat(stat._id, out stored);
                Assert.Equal(3f, stored);
                Assert.True(AchievedOnSteam(set._achievements[0]));
                Assert.Equal(SteamFriends.GetPersonaName(), nameText.text);
                Assert.True(icon.enabled);
                Assert.NotNull(icon.texture);
            }
        }

        /// <summary>
        /// The stat's name goes into _statID, as every caller here passes stat._name.
        /// </summary>
        static LogicCommand_UpdateStat UpdateStat(string stat, float value)
        {
            LogicCommand_UpdateStat command = ScriptableObject.CreateInstance<LogicCommand_UpdateStat>();
            command._statID = stat;
            command._statValue = value;
            return command;
        }

        /// <summary>
        /// The stat reads 1 and then 3. "&gt; 3" never holds. "&gt;= 3" and "= 3" hold at 3. "&lt;
        /// 1" never holds. "&lt;= 1" holds at 1 and stays unlocked at 3.
        /// </summary>
        [Theory]
        [InlineData(AchievementCondition.AchievementConditionType.eGreaterThan, 3f, false)]
        [InlineData(AchievementCondition.AchievementConditionType.eGreaterThanEqual, 3f, true)]
        [InlineData(AchievementCondition.AchievementConditionType.Equal, 3f, true)]
        [InlineData(AchievementCondition.AchievementConditionType.eLessThan, 1f, false)]
        [InlineData(AchievementCondition.AchievementConditionType.eLessThanEqual, 1f, true)]
        public void EachConditionComparesTheStatWithItsTarget(AchievementCondition.AchievementConditionType type, float target, bool unlocks)
        {
            using (BootedGame game = new BootedGame())
            {
                AchievementSet set = StartSet();
                AchievementCondition condition = set._achievements[0]._conditions[0];
                condition._achievementConditionType = type;
                condition._conditionTarget = target;
                PlatformAchievementManager manager = AppManagerSomerville.singleton.platformManager.GetAchievementManager();

                // The total is checked at every change: 1, then 3.
                manager.UpdateStat(set._stats[0]._name, 1f);
                manager.UpdateStat(set._stats[0]._name, 2f);

                Assert.Equal(3f, set._stats[0]._value);
                Assert.Equal(unlocks, set._achievements[0].Unlocked());
                Assert.Equal(unlocks, AchievedOnSteam(set._achievements[0]));
            }
        }

        [Fact]
        public void AnAchievementWithTwoConditionsUnlocksOnlyWhenBothHoldAndStaysUnlocked()
        {
            using (BootedGame game = new BootedGame())
            {
                AchievementSet set = StartSet();
                Stat stat = set._stats[0];
                Achievement achievement = set._achievements[0];
                // The start condition becomes "> 10". The added one makes it "> 10 and < 20".
                achievement._conditions[0]._achievementConditionType = AchievementCondition.AchievementConditionType.eGreaterThan;
                achievement._conditions[0]._conditionTarget = 10f;
                AchievementCondition below = Condition(stat._name, AchievementCondition.AchievementConditionType.eLessThan, 20f);
                // Without SetStat the added condition would have no stat to compare against.
                below.SetStat(stat);
                achievement._conditions.Add(below);
                PlatformAchievementManager manager = AppManagerSomerville.singleton.platformManager.GetAchievementManager();

                manager.UpdateStat(stat._name, 5f);
                Assert.False(achievement.Unlocked());
                Assert.False(AchievedOnSteam(achievement));

                // 5 + 10 = 15, inside both bounds.
                manager.UpdateStat(stat._name, 10f);
                Assert.True(achievement.Unlocked());
                Assert.True(AchievedOnSteam(achievement));

                // Past the window: the condition fails now, but an unlocked achievement is never checked again.
                manager.UpdateStat(stat._name, 10f);
                Assert.True(achievement.Unlocked());
            }
        }

        [Fact]
        public void AConditionOnAStatTheSetLacksKeepsTheAchievementLockedAndTheStatStillReachesSteam()
        {
            using (BootedGame game = new BootedGame())
            {
                AchievementSet set = StartSet();
                Stat stat = set._stats[0];
                Achievement achievement = set._achievements[0];
                // This condition names a stat the set lacks and is never bound with SetStat.
                achievement._conditions.Add(Condition("NoSuchStat", AchievementCondition.AchievementConditionType.eGreaterThan, 0f));
                PlatformAchievementManager manager = AppManagerSomerville.singleton.platformManager.GetAchievementManager();

                manager.UpdateStat(stat._name, 5f);

                float stored;
                SteamUserStats.GetStat(stat._id, out stored);
                // The stat still reaches Steam even though the achievement cannot unlock.
                Assert.Equal(stat._value, stored);
                Assert.False(achievement.Unlocked());
                Assert.False(AchievedOnSteam(achievement));
            }
        }

        [Theory]
        [InlineData(Stat.StatType.eAccumulate, 14f)]
        [InlineData(Stat.StatType.eMin, 2f)]
        [InlineData(Stat.StatType.eMax, 7f)]
        public void StatsKeepTheirTypesRule(Stat.StatType type, float expected)
        {
            Stat stat = NewStat("Any", type);
            // InitialiseStat must clear this 100. Kept, accumulate would give 114 and max would
            // give 100.
            stat._value = 100f;
            stat.InitialiseStat();

            stat.UpdateStat(5f);
            stat.UpdateStat(2f);
            stat.UpdateStat(7f);

            // Accumulate gives 5 + 2 + 7 = 14, min gives 2, max gives 7.
            Assert.Equal(expected, stat._value);
        }
    }
}
