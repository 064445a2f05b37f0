/*
 * Item that grants a player ability: on each owner update, if a control is set and player control
 * is allowed, it queries the current input controller for that control being held.
 */
using UnityEngine;

namespace brivatia
{
    public class GameItemDefinitionPlayerAbility : GameItemDefinition
    {
        /// <summary>
        /// None skips the input query in OnOwnerUpdate.
        /// </summary>
        [Header("Does this item have special power?")]
        public InputControllerSomerville.eControlType control;

        public AnimatorVariable boolToEnableOnActive;
        public string layerToEnableOnActive;

        public override void OnOwnerUpdate(EntityPlayer owner)
        {
            if (control != InputControllerSomerville.eControlType.None)
            {
                // because we could be mid-way through a reset, the current controller might be null (as disabled) ...
                if (AppManagerSomerville.singleton.inputControllerManager.IsPlayerControlAllowed)
                {
                    AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(control, InputControllerSomerville.eTrigger.OnHeld);
                }
            }
        }
    }
}
