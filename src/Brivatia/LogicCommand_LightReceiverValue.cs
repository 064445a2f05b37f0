/*
 * Waits until referenced light receivers report a value inside or outside a range, combining
 * receivers with every-or-any logic. DoneExecuting resolves lightReceivers into the cached
 * _lightReceivers array and retries empty slots. Resolved then runs RangeCompare on each
 * receiver's Get01Value. EndState sets solidity directly, but only when the range is a single
 * point. DebugTextInfo phrases the wait in terms of solidity.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_LightReceiverValue : LogicCommand_Condition
    {
        public enum GroupMode
        {
            EveryTarget,
            AnyTarget
        }

        public enum TriggerMode
        {
            Enters,
            Exits
        }

        public Object[] lightReceivers;

        [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]
        public GroupMode groupTarget;
        public TriggerMode triggerMode;
        /// <summary>
        /// Inclusive bounds, lower in x and upper in y; x equal to y makes a single target value.
        /// </summary>
        [MinMax(0, 1)] public Vector2 range;

        /// <summary>
        /// Resolved on the first poll, then reused; unresolved entries are retried on later polls.
        /// </summary>
        private LightReceiver[] _lightReceivers;

        public override bool DoneExecuting()
        {
            int amount = lightReceivers.Length;

            if (_lightReceivers == null)
            {
                _lightReceivers = new LightReceiver[amount];
            }

            for (int i = 0; i < _lightReceivers.Length; i++)
            {
                if (_lightReceivers[i] == null)
                {
                    _lightReceivers[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<LightReceiver>(lightReceivers[i]);
                }
            }

            return Resolved();
        }

        bool Resolved()
        {
            int amount = _lightReceivers.Length;

            switch (groupTarget)
            {
                // An unresolved receiver keeps EveryTarget waiting; AnyTarget skips it.
                case GroupMode.EveryTarget:
                    for (int i = 0; i < amount; i++)
                    {
                        // Example in Enters mode with range (0.5, 1): values 0.7 and 0.4 fail at
                        // the second receiver.
                        if (!_lightReceivers[i] || !RangeCompare(_lightReceivers[i].Get01Value()))
                        {
                            return false;
                        }
                    }
                    // All receivers resolved and in range; an empty array also returns true.
                    return true;

                case GroupMode.AnyTarget:
                    for (int i = 0; i < amount; i++)
                    {
                        if (_lightReceivers[i] && RangeCompare(_lightReceivers[i].Get01Value()))
                        {
                            return true;
                        }
                    }
                    // No resolved receiver is in range, or the array is empty.
                    return false;
                default: return false;
            }
        }

        /// <summary>
        /// Same inclusive test as Enters, negated for Exits, so a value exactly on a bound is
        /// inside.
        /// </summary>
        bool RangeCompare(float value)
        {
            switch (triggerMode)
            {
                case TriggerMode.Enters:

                    return (value >= range.x && value <= range.y);

                case TriggerMode.Exits:

                    return !(value >= range.x && value <= range.y);

                default: return false;
            }
        }

        public override void EndState()
        {
            int targetAmount = lightReceivers.Length;

            // Resolution runs only when no cache exists; once DoneExecuting has built one, slots
            // still null stay null here.
            if (_lightReceivers == null)
            {
                _lightReceivers = new LightReceiver[targetAmount];
                for (int i = 0; i < targetAmount; i++)
                {
                    _lightReceivers[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<LightReceiver>(lightReceivers[i]);
                }
            }

            // A span range names no single value, so receivers are left as they are; with range
            // (1, 1) each resolved receiver gets solidity 1.
            if (range.x == range.y)
            {
                for (int i = 0; i < targetAmount; i++)
                {
                    if (_lightReceivers[i])
                    {
                        _lightReceivers[i].SetSolidityManually(range.x);
                    }
                }
            }
        }

        public override string DebugTextInfo()
        {
            string description = "Wait for ";
            // The names are joined with " or " for AnyTarget and " and " otherwise.
            description += ListObjectNames(lightReceivers, groupTarget == GroupMode.AnyTarget ? " or " : " and ");

            switch (triggerMode)
            {
                case TriggerMode.Enters:

                    if (range.x == range.y)
                    {
                        // Exact endpoints 0 and 1 get their own wording; any other single value is
                        // printed as a number.
                        switch (range.x)
                        {
                            case 0: description += " to be fully melted"; break;
                            case 1: description += " to be fully solid"; break;
                            default: description += " to reach a solidity of " + range.x.ToString(); break;
                        }
                    }
                    else
                    {
                        description += " to have a solidity between " + range.x.ToString() + " and " + range.y.ToString();
                    }

                    break;

                case TriggerMode.Exits:

                    if (range.x == range.y)
                    {
                        switch (range.x)
                        {
                            case 0: description += " to stop being fully liquid"; break;
                            case 1: description += " to stop being fully solid"; break;
                            default: description += " to have a different solidity than " + range.x.ToString(); break;
                        }
                    }
                    else
                    {
                        description += " to have a solidity outside [" + range.x.ToString() + ", " + range.y.ToString() + "]";
                    }

                    break;
            }

            return description;
        }
    }
}
