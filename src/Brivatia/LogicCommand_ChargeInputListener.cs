/*
 * A condition that passes once the player has held a chosen combination of the two charge inputs
 * for longer than minimumChargeTime. Each poll reads both analog held values, compares them with
 * triggerThreshold according to chargeMode, and either adds to the timer or resets it. While
 * player input is not allowed, polls return false and leave the timer as it is.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ChargeInputListener : LogicCommand_Condition
    {
        public enum eChargeMode
        {
            None,
            Blue,
            Red,
            Purple,
            Any
        };

        public eChargeMode chargeMode; 
        /// <summary>
        /// The comparisons are strict, so a value exactly at the threshold counts as neither above
        /// nor below it. With a threshold of 0.3, a power of exactly 0.3 fails both tests.
        /// </summary>
        public float triggerThreshold = 0.3f;
        public float minimumChargeTime = 0.2f;
        private float timeSpentCharging;

        public override void OnEnable()
        {
            base.OnEnable();
        }

        public override bool DoneExecuting()
        {
            base.DoneExecuting();

            if (!AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
            {
                return false;
            }
            
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                InputControllerSomerville.eControlType.ContextActionPrimaryCharge, out var bluePower,
                InputControllerSomerville.eTrigger.OnHeld);
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out var redPower,
                InputControllerSomerville.eTrigger.OnHeld);
            
            bool isCharging = false;
            switch (chargeMode)
            {
                case eChargeMode.None:
                    // None means both inputs are released. Blue and Red each need one input above
                    // the threshold and the other below it, so pressing both only counts for
                    // Purple or Any.
                    if (redPower < triggerThreshold && bluePower < triggerThreshold)
                    {
                        isCharging = true;
                    }
                    break;
                    
                case eChargeMode.Blue:
                    if (redPower < triggerThreshold && bluePower > triggerThreshold)
                    {
                        isCharging = true;
                    }
                    break;
                    
                case eChargeMode.Red:
                    if (bluePower < triggerThreshold && redPower > triggerThreshold)
                    {
                        isCharging = true;
                    }
                    break;
                    
                case eChargeMode.Purple:
                    if (bluePower > triggerThreshold && redPower > triggerThreshold)
                    {
                        isCharging = true;
                    }
                    break;
                    
                case eChargeMode.Any:
                    if (bluePower > triggerThreshold || redPower > triggerThreshold)
                    {
                        isCharging = true;
                    }
                    break;
            }

            // Any poll that does not match resets the timer, so the charge has to be held without
            // a break.
            if (isCharging)
            {
                timeSpentCharging += Time.deltaTime;    
            }
            else
            {
                timeSpentCharging = 0.0f;
            }

            // With a minimum of 0.2 seconds at 60 frames per second, about the thirteenth matching
            // poll brings the timer to roughly 0.217, and the condition passes. The timer is not
            // reset on success, so the condition keeps returning true for as long as the charge
            // continues.
            if (timeSpentCharging > minimumChargeTime)
            {
                return true;
            }

            return false;
        }

        public override string DebugTextInfo()
        {
            return "Player charges " + chargeMode.ToString() + " power";
        }
    }
}
