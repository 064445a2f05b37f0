/*
 * Waits until referenced lights hold a charge that matches a flag mask, combining lights with
 * every-or-any logic. DoneExecuting resolves lights into the cached chargeLights array and retries
 * empty slots. Resolved then applies CheckCharge to each slot. A None mask matches only uncharged
 * lights; any other mask matches a light whose power is one of the flagged colours.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_LightCharged : LogicCommand_Condition
    {
        /// <summary>
        /// Bit flags, so several colours can be combined; None is zero and has a meaning of its own
        /// in CheckCharge.
        /// </summary>
        public enum Charge
        {
            None = 0,
            Blue = 1 << 0,
            Red = 1 << 1,
            Purple = 1 << 2
        }

        public enum GroupMode
        {
            EveryTarget,
            AnyTarget
        }

        public Object[] lights;

        [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]
        public GroupMode groupTarget;
        [EnumFlags] public Charge charge;

        /// <summary>
        /// Parallel to lights and kept across polls.
        /// </summary>
        private ChargeLight[] chargeLights;

        public override bool DoneExecuting()
        {
            int amount = lights.Length;

            // Lights are resolved and cached; a light that fails to resolve is retried on each
            // later poll.
            if (chargeLights == null)
            {
                chargeLights = new ChargeLight[amount];
            }

            for (int i = 0; i < amount; i++)
            {
                if (chargeLights[i] == null)
                {
                    chargeLights[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<ChargeLight>(lights[i]);
                }
            }

            return Resolved();
        }

        bool Resolved()
        {
            int amount = chargeLights.Length;

            switch (groupTarget)
            {
                case GroupMode.EveryTarget:
                    for (int i = 0; i < amount; i++)
                    {
                        if (!CheckCharge(chargeLights[i])) return false;
                    }
                    // Every light matched; an empty array also returns true.
                    return true;

                case GroupMode.AnyTarget:
                    for (int i = 0; i < amount; i++)
                    {
                        if (CheckCharge(chargeLights[i])) return true;
                    }
                    // No light matched, or the array is empty.
                    return false;
                default: return false;
            }
        }

        bool CheckCharge(ChargeLight light)
        {
            bool value = false;
            // A light not yet resolved meets no test.
            if (light == null) return false;
            EntityComponentChargePower.Power power = light.currentCharge;

            // A mask of Blue | Red matches a light whose power is Red and rejects one whose power
            // is Purple; a None mask instead demands Power.None.
            if (charge == Charge.None) value = (power == EntityComponentChargePower.Power.None);
            else
            {
                if ((charge & Charge.Blue) == Charge.Blue) value |= power == EntityComponentChargePower.Power.Blue;
                if ((charge & Charge.Red) == Charge.Red) value |= power == EntityComponentChargePower.Power.Red;
                if ((charge & Charge.Purple) == Charge.Purple) value |= power == EntityComponentChargePower.Power.Purple;
            }

            return value;
        }

        public override string DebugTextInfo()
        {
            string description = "Wait for ";
            description += ListObjectNames(lights, groupTarget == GroupMode.AnyTarget ? " or " : " and ");

            // Any non-None mask gives the same wording; the selected colours are not listed.
            if (charge == Charge.None)
            {
                description += " not to be charged";
            }
            else
            {
                description += " to be charged";
            }

            return description;
        }
    }
}
