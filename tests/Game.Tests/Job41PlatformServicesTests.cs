// Job 41: platform services - the signed-in user, stats and achievements on the Steamworks stand-in.
using System;
using System.Collections.Generic;
using brivatia;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class Job41PlatformServicesTests
    {
        /// <summary>A designer's achievement set: one stat and one achievement whose conditions all read it.</summary>
        static AchievementSet NewSet(Stat stat, string achievementId, params AchievementCondition[] conditions)
        {
            AchievementSet set = ScriptableObject.CreateInstance<AchievementSet>();
            set._stats = new List<Stat> { stat };
            Achievement achievement = new Achievement();
            achievement._name = achievementId;
            achievement._id = achievementId;
            achievement._conditions = new List<AchievementCondition>(conditions);
            set._achievements = new List<Achievement> { achievement };
            return set;
        }

        static Stat NewStat(string name, Stat.StatType type)
        {
            Stat stat = new Stat();
            stat._name = name;
            stat._id = name + "_" + Guid.NewGuid().ToString("N");
            stat._statType = type;
            return stat;
        }

        static AchievementCondition Condition(string statName, AchievementCondition.AchievementConditionType type, float target)
        {
            AchievementCondition condition = new AchievementCondition();
            condition._statName = statName;
            condition._achievementConditionType = type;
            condition._conditionTarget = target;
            return condition;
        }

        /// <summary>The game's achievement manager takes the set as PlatformManager hands it on, and Steam's
        /// stats load (a callback pumped by PlatformManager.Update) arrives before play goes on.</summary>
        static PlatformAchievementManager Initialise(BootedGame game, AchievementSet set)
        {
            PlatformAchievementManager manager = AppManagerSomerville.singleton.platformManager.GetAchievementManager();
            manager.Initialise(set);
            game.Frames(3);
            return manager;
        }

        static string NewId()
        {
            return "ACH_" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void LogicStatUpdatesUnlockTheAchievementOnSteamAndTheUserIsShown()
        {
            using (BootedGame game = new BootedGame())
            {
                Stat gems = NewStat("Gems", Stat.StatType.eAccumulate);
                string achievementId = NewId();
                Initialise(game, NewSet(gems, achievementId, Condition("Gems", AchievementCondition.AchievementConditionType.eGreaterThanEqual, 3f)));

                GameObject logicObject = new GameObject("StatLogic");
                LinearGameplayLogic logic = logicObject.AddComponent<LinearGameplayLogic>();
                logic.logicCommands = new LogicCommand[] { UpdateStat("Gems", 1f), UpdateStat("Gems", 2f) };

                GameObject nameObject = new GameObject("UserName");
                nameObject.SetActive(false);
                Text nameText = nameObject.AddComponent<Text>();
                nameObject.AddComponent<UserNameText>();
                RawImage icon = nameObject.AddComponent<RawImage>();
                nameObject.AddComponent<UserIconImage>();
                nameObject.SetActive(true);
                game.Frames(5);

                Assert.True(logic.Ended());
                float stored;
                SteamUserStats.GetStat(gems._id, out stored);
                Assert.Equal(3f, stored);
                bool achieved;
                SteamUserStats.GetAchievement(achievementId, out achieved);
                Assert.True(achieved);
                Assert.Equal(SteamFriends.GetPersonaName(), nameText.text);
                Assert.True(icon.enabled);
                Assert.NotNull(icon.texture);
            }
        }

        static LogicCommand_UpdateStat UpdateStat(string stat, float value)
        {
            LogicCommand_UpdateStat command = ScriptableObject.CreateInstance<LogicCommand_UpdateStat>();
            command._statID = stat;
            command._statValue = value;
            return command;
        }

        [Theory]
        [InlineData(AchievementCondition.AchievementConditionType.eGreaterThan, 3f, false)]
        [InlineData(AchievementCondition.AchievementConditionType.eGreaterThanEqual, 3f, true)]
        [InlineData(AchievementCondition.AchievementConditionType.Equal, 3f, true)]
        [InlineData(AchievementCondition.AchievementConditionType.eLessThan, 0f, false)]
        [InlineData(AchievementCondition.AchievementConditionType.eLessThanEqual, 0f, true)]
        public void EachConditionComparesTheStatWithItsTarget(AchievementCondition.AchievementConditionType type, float target, bool unlocks)
        {
            using (BootedGame game = new BootedGame())
            {
                Stat stat = NewStat("Score", Stat.StatType.eAccumulate);
                string achievementId = NewId();
                AchievementSet set = NewSet(stat, achievementId, Condition("Score", type, target));
                PlatformAchievementManager manager = Initialise(game, set);

                // The total is checked at every change: 0 when Steam's stored value loads, then 1, then 3.
                manager.UpdateStat("Score", 1f);
                manager.UpdateStat("Score", 2f);

                Assert.Equal(3f, stat._value);
                Assert.Equal(unlocks, set._achievements[0].Unlocked());
                bool achieved;
                SteamUserStats.GetAchievement(achievementId, out achieved);
                Assert.Equal(unlocks, achieved);
            }
        }

        [Fact]
        public void AnAchievementWithTwoConditionsUnlocksOnlyWhenBothHoldAndStaysUnlocked()
        {
            using (BootedGame game = new BootedGame())
            {
                Stat best = NewStat("BestLap", Stat.StatType.eMax);
                string achievementId = NewId();
                AchievementSet set = NewSet(best, achievementId,
                    Condition("BestLap", AchievementCondition.AchievementConditionType.eGreaterThan, 10f),
                    Condition("BestLap", AchievementCondition.AchievementConditionType.eLessThan, 20f));
                PlatformAchievementManager manager = Initialise(game, set);
                bool achieved;

                manager.UpdateStat("BestLap", 5f);
                Assert.False(set._achievements[0].Unlocked());
                SteamUserStats.GetAchievement(achievementId, out achieved);
                Assert.False(achieved);

                manager.UpdateStat("BestLap", 15f);
                Assert.True(set._achievements[0].Unlocked());
                SteamUserStats.GetAchievement(achievementId, out achieved);
                Assert.True(achieved);

                // Past the window: the condition fails now, but an unlocked achievement is never checked again.
                manager.UpdateStat("BestLap", 25f);
                Assert.True(set._achievements[0].Unlocked());
            }
        }

        [Theory]
        [InlineData(Stat.StatType.eAccumulate, 14f)]
        [InlineData(Stat.StatType.eMin, 2f)]
        [InlineData(Stat.StatType.eMax, 7f)]
        public void StatsKeepTheirTypesRule(Stat.StatType type, float expected)
        {
            Stat stat = NewStat("Any", type);
            stat._value = 100f;
            stat.InitialiseStat();

            stat.UpdateStat(5f);
            stat.UpdateStat(2f);
            stat.UpdateStat(7f);

            Assert.Equal(expected, stat._value);
        }
    }
}
