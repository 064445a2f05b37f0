/*
 * A named numeric stat that folds each update into its value according to its type: a running sum,
 * minimum or maximum. It then fires _changeCallback, which AchievementSet uses to re-check
 * achievements.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    [System.Serializable]
    public class Stat
    {
        public string _name;
        public string _id;
        public float _value;
        public StatType _statType;
        [HideInInspector]
        public UnityEvent _changeCallback = new UnityEvent();

        public enum StatType
        {
            eAccumulate,
            eMin,
            eMax
        }

        public void InitialiseStat()
        {
            switch (_statType)
            {
                case StatType.eAccumulate:
                    {

                        _value = 0;

                        break;
                    }
                case StatType.eMin:
                    {
                        // Starting from float.MaxValue makes the first update become the value:
                        // after a reset, UpdateStat(12) gives 12.
                        _value = Single.MaxValue;

                        break;
                    }
                case StatType.eMax:
                    {
                        // Starting from 0 means negative updates never lower the value:
                        // UpdateStat(-5) leaves it at 0.
                        _value = 0;

                        break;
                    }
            }
        }

        public void UpdateStat(float updateValue)
        {
            switch (_statType)
            {
                case StatType.eAccumulate:
                    _value += updateValue;
                    break;
                case StatType.eMin:
                    _value = Mathf.Min(updateValue, _value);
                    break;
                case StatType.eMax:
                    _value = Mathf.Max(updateValue, _value);
                    break;
            }

            // Fires even when the value did not change, such as an eMax update below the current
            // value.
            _changeCallback.Invoke();
        }
    }
}
