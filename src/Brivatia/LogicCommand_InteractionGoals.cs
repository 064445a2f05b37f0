/*
 * Attaches an interaction to a placement goal or detaches it. The code resolves the interaction
 * and the goal, and passes the attach flag and goal to SetPlacementGoal. When attaching, it moves
 * the interaction's transform to the position and rotation that call returns. If the interaction
 * does not resolve, nothing happens, and the command still finishes.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_InteractionGoals : LogicCommand_Action
  {
    public enum eAction { DetachFromPlacementGoal, AttachToPlacementGoal }

    public eAction action = eAction.DetachFromPlacementGoal;
    public Object interaction;
    [ConditionalHide("action", ConditionalHideAttribute.Comparer.Equals, (int)eAction.AttachToPlacementGoal)] public Object placementGoal;

    public override bool DoneExecuting()
    {
      CharacterItemInteractionBase controller = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interaction, false);
      if (controller)
      {
        // The goal is resolved in both modes, so detaching also passes whatever `placementGoal`
        // holds, which may be null.
        PlacementGoal goal = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<PlacementGoal>(placementGoal, false);

        Vector3 position;
        Quaternion eulerAngles;
        controller.SetPlacementGoal(action == eAction.AttachToPlacementGoal, goal, out position, out eulerAngles);

        // Only attaching applies the returned pose. When detaching, the out values are ignored and
        // the transform stays where it is.
        if (action == eAction.AttachToPlacementGoal)
        {
          controller.transform.position = position;
          controller.transform.rotation = eulerAngles;
        }
      }

      return true;
    }

    public override string DebugTextInfo()
    {
      string debugDetails = "";
      if (!interaction)
      {
        debugDetails += "<color=red>ERROR: Interaction cannot be empty</color>";
      }
      else if(action == eAction.AttachToPlacementGoal)
      {
        // The interaction is formatted as the object itself rather than its name, while the goal
        // uses its name or "n/a".
        debugDetails = string.Format("Attach <color=yellow>{0}</color> to <color=yellow>{1}</color>", interaction, placementGoal ? placementGoal.name : "n/a");
      }
      else
      {
        debugDetails = string.Format("Detach <color=yellow>{0}</color> from placementGoal", interaction);
      }

      return debugDetails;
    }
  }
}
