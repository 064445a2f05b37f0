/*
 * Polls a set of referenced interaction targets and reports whether their transmitter values lie
 * inside or outside a configured range, combining the per-target results with every-or-any logic.
 * DoneExecuting resolves entries of interactions into the cached interactions01 array. Resolved
 * then counts unresolved slots and runs RangeCompare on each target's GetTransmitterData. EndState
 * fills the same cache and pushes range.x into each target, and DebugTextInfo describes the wait
 * from the target names, group mode and range.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_InteractionValue : LogicCommand_Condition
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

        /// <summary>
        /// Source entries handed to ReferencingUtils; slot i here corresponds to slot i of
        /// interactions01.
        /// </summary>
        public Object[] interactions;

        /// <summary>
        /// With a single target both modes give the same result: true exactly when it resolves and
        /// passes RangeCompare.
        /// </summary>
        [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]
        public GroupMode groupTarget;
        public TriggerMode triggerMode;
        /// <summary>
        /// Lower bound in x, upper in y, both inclusive; for (0.2, 0.8) a value of 0.8 enters and
        /// 0.81 exits.
        /// </summary>
        [MinMax(0, 1)] public Vector2 range;

        private CharacterItemInteraction01[] interactions01;

        public override bool DoneExecuting()
        {
            int targetAmount = interactions.Length;
            
            // Targets are cached on the first poll; unresolved entries are retried on later polls,
            // but later edits to the length of interactions are not picked up while the cache exists.
            if (interactions01 == null)
            {
                interactions01 = new CharacterItemInteraction01[targetAmount];
            }

            // Only slots still null call the resolver, so targets resolved on an earlier poll are
            // reused as they are.
            for (int i = 0; i < interactions01.Length; i++)
            {
                if (interactions01[i] == null)
                {
                    interactions01[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteraction01>(interactions[i]);
                }
            }

            return Resolved();
        }

        bool Resolved()
        {
            int targetAmount = interactions01.Length;
            // Unresolved slots are counted up front and decide the EveryTarget path before any
            // value is read.
            int nullItems = 0;

            for (int i = 0; i < targetAmount; i++)
            {
                if (interactions01[i] == null)
                {
                    nullItems++;
                }
            }

            // In EveryTarget mode, any unresolved target skips the range check and returns false,
            // so the condition waits until every entry resolves. AnyTarget ignores null entries.
            switch (groupTarget)
            {
                case GroupMode.EveryTarget:
                    if (nullItems == 0)
                    {
                        for (int i = 0; i < targetAmount; i++)
                        {
                            // Stops at the first failing target; with range (0.2, 0.8) in Enters
                            // mode, values 0.5 and 0.9 return false at the second.
                            if (!RangeCompare(interactions01[i].GetTransmitterData()))
                            {
                                return false;
                            }
                        }
                    }
                    // Reached with every target passing when nothing is null, so the result is
                    // true then; with an empty array nullItems stays 0 and the result is also
                    // true.
                    return nullItems == 0;

                case GroupMode.AnyTarget:
                    for (int i = 0; i < targetAmount; i++)
                    {
                        // Unity's bool conversion skips null slots and destroyed targets; the
                        // first target in range wins.
                        if (interactions01[i] && RangeCompare(interactions01[i].GetTransmitterData()))
                        {
                            return true;
                        }
                    }
                    // No target is in range, which includes an empty array.
                    return false;
                default: return false;
            }
        }

        /// <summary>
        /// Exits is the exact complement of Enters, so a value exactly on a bound counts as inside.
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

        /// <summary>
        /// When the command is forced to its end state, each resolved target is pushed to range.x,
        /// resolving any entries that are not cached yet.
        /// </summary>
        public override void EndState()
        {
            int targetAmount = interactions.Length;

            // Shares the cache with DoneExecuting, so an end after some polling reuses targets
            // already resolved.
            if (interactions01 == null)
            {
                interactions01 = new CharacterItemInteraction01[targetAmount];
            }

            for (int i = 0; i < interactions01.Length; i++)
            {
                if (interactions01[i] == null)
                {
                    interactions01[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteraction01>(interactions[i]);
                }
                if (interactions01[i])
                {
                    interactions01[i].OnReceivedData(range.x, false);
                }
            }
        }

        public override string DebugTextInfo()
        {
            string description = "Wait for ";
            description += ListObjectNames(interactions, groupTarget == GroupMode.AnyTarget ? " or " : " and ");

            switch (triggerMode)
            {
                case TriggerMode.Enters:

                    if (range.x == range.y)
                    {
                        description += " to reach a value of " + range.x.ToString();
                    }
                    else
                    {
                        description += " to have a value between " + range.x.ToString() + " and " + range.y.ToString();
                    }

                    break;

                case TriggerMode.Exits:

                    if (range.x == range.y)
                    {
                        description += " to have a different value than " + range.x.ToString();
                    }
                    else
                    {
                        description += " to have a value outside [" + range.x.ToString() + ", " + range.y.ToString() + "]";
                    }

                    break;
            }

            return description;
        }
    }
}
