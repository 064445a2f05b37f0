/*
 * Tracks one achievement's conditions against linked stats and reports either an unlock or
 * fractional progress to the platform achievement manager. AchievementSet.SetUpAchievements
 * registers CheckAchievement on the change event of each linked stat, so every stat update
 * re-evaluates all of this achievement's conditions. The unlocked flag only goes from false to
 * true, and the stored progress only rises.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [System.Serializable]
    public class Achievement
    {
        public string _name;
        public string _id;
        public string _gdkID;
        /// <summary>
        /// Private fields without SerializeField are not saved by Unity, so the unlock state and
        /// progress live only at runtime.
        /// </summary>
        bool _unlocked;
        float _progress;
        [NonReorderable]
        public List<AchievementCondition> _conditions;

        public void CheckAchievement()
        {
            // Once unlocked, later stat changes do nothing here, so this method requests the
            // platform unlock at most once per instance.
            if (!_unlocked)
            {
                bool achievementUnlocked = true;

                bool conditionMet = false;
                int conditionsMet = 0;


                // Every condition calls GetStat; a condition not linked to a stat counts as unmet.
                for (int i = 0; i < _conditions.Count; i++)
                {
                    // An unlinked condition also leaves conditionsMet unchanged, so it counts as
                    // zero towards progress.
                    if (_conditions[i].GetStat() == null)
                    {
                        achievementUnlocked = false;
                        continue;
                    }
                    switch (_conditions[i]._achievementConditionType)
                    {
                        case AchievementCondition.AchievementConditionType.eGreaterThan:
                            conditionMet = _conditions[i].GetStat()._value > _conditions[i]._conditionTarget;
                            break;

                        case AchievementCondition.AchievementConditionType.eGreaterThanEqual:
                            conditionMet = _conditions[i].GetStat()._value >= _conditions[i]._conditionTarget;
                            break;

                        case AchievementCondition.AchievementConditionType.eLessThan:
                            conditionMet = _conditions[i].GetStat()._value < _conditions[i]._conditionTarget;
                            break;

                        case AchievementCondition.AchievementConditionType.eLessThanEqual:
                            conditionMet = _conditions[i].GetStat()._value <= _conditions[i]._conditionTarget;
                            break;

                        case AchievementCondition.AchievementConditionType.Equal:
                            conditionMet = _conditions[i].GetStat()._value == _conditions[i]._conditionTarget;
                            break;
                    }

                    // Every condition must hold to unlock, while conditionsMet counts those that
                    // did: with 3 conditions and 2 met, progress is 2/3, about 0.667.
                    achievementUnlocked &= conditionMet;
                    if (conditionMet)
                    {
                        conditionsMet++;
                    }
                }

                // With an empty condition list the flag stays true, so the achievement unlocks at
                // once and the division below never runs.
                if (achievementUnlocked)
                {
                    _unlocked = true;
                    AppManagerSomerville.singleton.platformManager.GetAchievementManager().UnlockAchievement(_id);
                }
                else
                {
                    AppManagerSomerville.singleton.platformManager.GetAchievementManager().UpdateAchievementProgress(_id, ((float) conditionsMet) / _conditions.Count);
                }
            }
        }

        public void SetAchievementState(bool achievementState)
        {
            // OR keeps an unlocked achievement unlocked; passing false never relocks it.
            _unlocked |= achievementState;
        }

        public bool Unlocked()
        {
            return _unlocked;
        }

        public bool SetProgress(float achievementProgress)
        {
            bool progressChanged = false;

            // Only a strictly larger value is stored; an equal or lower value returns false, which
            // the manager treats as nothing to send.
            if (achievementProgress > _progress)
            {
                _progress = achievementProgress;

                progressChanged = true;
            }

            return progressChanged;
        }

        public float GetProgress()
        {

            return _progress;
        }
    }
}
