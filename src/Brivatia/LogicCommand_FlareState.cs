/*
 * Sets the state of a FlareLogic. When none is assigned, it searches the player character's in-use
 * items for the first one with a FlareLogic and stores it in `m_Flare`, so later runs reuse that
 * flare without searching.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_FlareState : LogicCommand_Action
  {
    [InspectorNote("Null/Blank will try to reference the players' active flare")]
    public FlareLogic m_Flare = null;

    public FlareLogic.FLARE_STATE m_NewState = FlareLogic.FLARE_STATE.NONE;
    /// <summary>
    /// Reused buffer that is cleared at the start of every run before the controller fills it.
    /// </summary>
    List<CharacterItemInteractionSimpleCarry> m_PotentialFlares = new List<CharacterItemInteractionSimpleCarry>();

    public override bool DoneExecuting()
    {
      m_PotentialFlares.Clear();
      // With no player character or no interaction controller it returns false to retry. If the
      // player holds no flare, it still finishes without changing anything.
      if (m_Flare == null)
      {
        if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.interactionController)
        {
          AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.interactionController.GetItemsOfTypeInUseByCharacter(ref m_PotentialFlares);
          for (int i = 0; i < m_PotentialFlares.Count; i++)
          {
            FlareLogic flare = m_PotentialFlares[i].GetComponent<FlareLogic>();
            if (flare != null)
            {
              m_Flare = flare;
              break;
            }
          }
        }
        else
        {
          return false;
        }
      }

      if (m_Flare)
      {
        m_Flare.m_FlareState = m_NewState;
      }

      return true;
    }
  }
}
