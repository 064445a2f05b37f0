/*
 * A condition that watches a character's charge power component and passes when blue or red power
 * fires, optionally after a delay. With a delay of 0, either power passes on the poll where it is
 * seen. With a non-zero delay, blue must be held for the full delay. Red only has to be seen once:
 * it latches and passes delay seconds later, even if the power drops back to none.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ChargeListener : LogicCommand_Condition
    {
        private EntityComponentChargePower charge_active;
        public float delay;
        private float delayTimerBlue;
        private float delayTimerRed;
        public Object m_Character;
        private bool red;

        public override void OnEnable()
        {
            base.OnEnable();
        }

        public override bool DoneExecuting()
        {
            base.DoneExecuting();
            SetupPower();
            // Blue time only builds on blue polls. Switching to red clears it, and so does
            // returning to none before the delay is reached.
            if (charge_active.currentPower == EntityComponentChargePower.Power.Blue)
            {
                if (delay != 0.0f)
                {
                    delayTimerBlue += Time.deltaTime;
                }
                else
                {
                    return true;
                }
            }

            if (charge_active.currentPower == EntityComponentChargePower.Power.Red)
            {
                if (delay != 0.0f)
                {
                    red = true;
                    delayTimerBlue = 0.0f;
                }
                else
                {
                    return true;
                }
            }

            if (charge_active.currentPower == EntityComponentChargePower.Power.None &&
                delay != 0.0f)
            {
                if (delayTimerBlue < delay)
                {
                    delayTimerBlue = 0.0f;
                }

                // Once red is latched, its timer is kept through polls of none. For example, with
                // a delay of 0.5, red is seen, and after about 0.5 seconds of polls the red timer
                // reaches the delay. The timer and the latch are then cleared, and the condition
                // passes.
                if (delayTimerRed < delay && !red)
                {
                    delayTimerRed = 0.0f;
                }
            }

            if (delay != 0.0f)
            {
                if (red)
                {
                    delayTimerRed += Time.deltaTime;
                    if (delayTimerRed >= delay)
                    {
                        delayTimerRed = 0.0f;
                        red = false;
                        return true;
                    }
                }

                if (delayTimerBlue >= delay)
                {
                    delayTimerBlue = 0.0f;
                    return true;
                }
            }

            return false;
        }

        private void SetupPower()
        {
            // Resolved once and then cached.
            if (charge_active == null && m_Character != null)
            {
                Transform resolvedGameObject =
                    ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(m_Character);
                if (resolvedGameObject)
                {
                    charge_active = resolvedGameObject.GetComponentInChildren<EntityComponentChargePower>();
                }
            }
        }
    }
}
