/*
 * Changes every listed interaction in one poll. Each entry is resolved in turn. Depending on the
 * action, the code sets IsDisabled on it or sets ReleaseUserLock. Entries that fail to resolve are
 * skipped, and the command still finishes.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_InteractionEnabler : LogicCommand_Action
  {
    public enum eAction { EnableInteraction, DisableInteraction, ReleaseLockedInUser }

    public eAction action = eAction.EnableInteraction;

    public Object[] interactions;

    public override bool DoneExecuting()
    {
      int length = interactions.Length;
      for (int i = 0; i < length; i++)
      {
        CharacterItemInteractionBase interaction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interactions[i], false);
        if (interaction)
        {
          if(action == eAction.ReleaseLockedInUser)
          {
            interaction.ReleaseUserLock = true;
          }
          else
          {
            // EnableInteraction writes false and DisableInteraction writes true, so running either
            // one sets the flag outright rather than toggling it.
            interaction.IsDisabled = action == eAction.DisableInteraction;
          }
        }
      }
      return true;
    }

    public override string DebugTextInfo()
    {
      // The action appears by its enum name, with targets always joined by " and ".
      return string.Format("{0}: {1}", action.ToString(), ListObjectNames(interactions, " and "));
    }
  }
}
