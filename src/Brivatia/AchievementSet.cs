/*
 * Editor-created asset holding the stats and achievements that the platform achievement manager
 * drives. The setup order matters: SetUpStats resets values, LinkAchievementsToStats resolves each
 * condition's stat by name, then SetUpAchievements subscribes each achievement's CheckAchievement
 * to its linked stats' change events.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [CreateAssetMenu(fileName = "AchievementSet", menuName = "Brivatia/AchievementSet", order = 1)]
    public class AchievementSet : ScriptableObject
    {
        [NonReorderable]
        public List<Achievement> _achievements;
        [NonReorderable]
        public List<Stat> _stats;

        /// <summary>
        /// Unity calls this when the asset changes in the editor, so the stat links are rebuilt
        /// after every inspector edit.
        /// </summary>
        public void OnValidate()
        {
            LinkAchievementsToStats();
        }

        public void SetUpStats()
        {
            for (int i = 0; i < _stats.Count; i++)
            {
                _stats[i].InitialiseStat();
            }
        }

        public void SetUpAchievements()
        {
            for (int i = 0; i < _achievements.Count; i++)
            {
                for (int j = 0; j < _achievements[i]._conditions.Count; j++)
                {
                    Stat stat = _achievements[i]._conditions[j].GetStat();
                    if (stat != null)
                    {
                        // Two conditions on the same stat add the listener twice, so that
                        // achievement is checked twice per update.
                        stat._changeCallback.AddListener(_achievements[i].CheckAchievement);
                    }
                }
            }
        }

        public void LinkAchievementsToStats()
        {
            bool statFound = false;
            for (int i = 0; i < _achievements.Count; i++)
            {
                for (int j = 0; j < _achievements[i]._conditions.Count; j++)
                {
                    statFound = false;
                    // The first stat with a matching name wins; an unmatched name leaves whatever
                    // stat the condition already held.
                    for (int k = 0; k < _stats.Count && !statFound; k++)
                    {
                        if (_stats[k]._name == _achievements[i]._conditions[j]._statName)
                        {
                            _achievements[i]._conditions[j].SetStat(_stats[k]);
                            statFound = true;
                        }
                    }
                }
            }
        }
    }
}
