/*
 * While the animator stays in the state this behaviour is attached to, sets the player character's
 * characterControllerDisabled flag on every update, if a player character exists; nothing here
 * sets it back.
 */
using UnityEngine;

namespace brivatia
{
   public class DisablePlayerCollisionStateMachineBehaviour : StateMachineBehaviour
   {
      public override void OnStateUpdate(Animator animator,AnimatorStateInfo stateInfo, int layerIndex)
      {
         if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
            AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.characterControllerDisabled = true;
      }
   }
}
