/*
 * Describes one achievement test: a stat chosen by name, a comparison and a target. The runtime
 * stat reference is unserialized and stays null until AchievementSet.LinkAchievementsToStats calls
 * SetStat.
 */
using UnityEngine;

namespace brivatia
{
    [System.Serializable]
    public class AchievementCondition
    {
        public string _statName;
        public AchievementConditionType _achievementConditionType;
        public float _conditionTarget;

        Stat _stat;

        public void SetStat(Stat stat)
        {
            _stat = stat;
        }

        public Stat GetStat()
        {
            return _stat;
        }

        public enum AchievementConditionType
        {
            eGreaterThan,
            eGreaterThanEqual,
            eLessThan,
            eLessThanEqual,
            Equal
        }
    }
}
