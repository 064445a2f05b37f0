/*
 * Checks each poll whether one interaction is enabled or disabled, looking it up again every time
 * and comparing its IsDisabled flag with `PassCondition`.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_InteractionEnabledState : LogicCommand_Condition
  {
    public enum eCondition { InteractionIsEnabled, InteractionIsDisabled }

    public Object interaction;

    private CharacterItemInteractionBase interactionsBase;
    public eCondition PassCondition = eCondition.InteractionIsEnabled;

    public override bool DoneExecuting()
    {
      interactionsBase = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interaction, false);

      return Resolved();
    }

    private bool Resolved()
    {
      if (interactionsBase)
      {
        if (PassCondition == eCondition.InteractionIsDisabled) return interactionsBase.IsDisabled;
        else return !interactionsBase.IsDisabled;
      }
      // If the interaction does not resolve, the condition passes regardless of `PassCondition`.
      return true;
    }
  }
}
