/*
 * Condition that is met while Context Action A or B is held on the current input controller, or at
 * once when the player character is under NPC control. Returning false leaves the condition unmet,
 * so it is checked again on a later call.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ButtonInputListener : LogicCommand_Condition
    {

        public override void OnEnable()
        {
            base.OnEnable();
        }

        public override bool DoneExecuting()
        {
            base.DoneExecuting();
            // An NPC-controlled player takes no button input, so the condition passes immediately
            // and logs that it did.
            if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.controlMode == StateDrivenCharacterBase.eControlMode.NPCControl)
            {
                UnityEngine.Debug.Log("LogicCommand_ButtonInputListener - player is NPC auto pressing button");
                return true;
            }
            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionA, InputControllerSomerville.eTrigger.OnHeld) ||
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnHeld))
            {
                return true;
            }
            return false;
        }

        public override string DebugTextInfo()
        {
            return "Context Action A/B Button pressed";
        }
    }

}
