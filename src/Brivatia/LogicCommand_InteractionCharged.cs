/*
 * Waits until interactions carry the chosen charge. The interactions are resolved once, on the
 * first poll, into `interactionsBase`. Unlike the other conditions, slots that fail to resolve are
 * never retried and keep failing the test. Resolved combines CheckCharge results under the group
 * mode, and CheckCharge matches each current charge against the flag set in `charge`.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_InteractionCharged : LogicCommand_Condition
  {
    /// <summary>
    /// The values are powers of two so several colours can be combined; None is 0 and means the
    /// interaction must carry no charge.
    /// </summary>
    public enum Charge
    {
      None = 0,
      Blue = 1,
      Red = 2,
      Purple = 4,
    };
    public enum GroupMode { EveryTarget, AnyTarget }

    public Object[] interactions;

    [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)] public GroupMode groupTarget = GroupMode.EveryTarget;
    /// <summary>
    /// More than one colour may be selected, and a target passes if its charge equals any of them.
    /// </summary>
    [EnumFlags] public Charge charge = Charge.None;

    /// <summary>
    /// Filled once on the first poll, with its length fixed by `interactions` at that time.
    /// </summary>
    private CharacterItemInteractionBase[] interactionsBase;

    public override bool DoneExecuting()
    {
      int interactionsLength = interactions.Length;
      if (interactionsBase == null)
      {
        interactionsBase = new CharacterItemInteractionBase[interactionsLength];
        for (int i = 0; i < interactionsLength; i++)
        {
          interactionsBase[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interactions[i], false);
        }
      }
      return Resolved();
    }

    private bool Resolved()
    {
      int interactionsBaseLength = interactionsBase.Length;
      switch (groupTarget)
      {
        case GroupMode.EveryTarget:
          for (int i = 0; i < interactionsBaseLength; i++)
          {
            if (!CheckCharge(interactionsBase[i]))
            {
              return false;
            }
          }
          return true;
        case GroupMode.AnyTarget:
          for (int i = 0; i < interactionsBaseLength; i++)
          {
            if (CheckCharge(interactionsBase[i]))
            {
              return true;
            }
          }
          return false;
        default:
          return false;
      }
    }

    private bool CheckCharge(CharacterItemInteractionBase interaction)
    {
      bool haveCorrectPower = false;
      // An unresolved slot stays false, so it fails every charge setting, including None.
      if (interaction)
      {
        EntityComponentChargePower.Power power = interaction.CurrentCharge;
        // None cannot be tested as a flag because it is 0, so it is handled as an exact match for
        // no charge.
        if (charge == Charge.None)
        {
          haveCorrectPower = power == EntityComponentChargePower.Power.None;
        }
        else
        {
          // Each selected colour ORs in one equality test. For example, with Blue|Red (3), a Red
          // charge passes on the second test, while Purple fails all of them.
          if ((charge & Charge.Blue) == Charge.Blue)
          {
            haveCorrectPower |= power == EntityComponentChargePower.Power.Blue;
          }
          if ((charge & Charge.Red) == Charge.Red)
          {
            haveCorrectPower |= power == EntityComponentChargePower.Power.Red;
          }
          if ((charge & Charge.Purple) == Charge.Purple)
          {
            haveCorrectPower |= power == EntityComponentChargePower.Power.Purple;
          }
        }
      }
      return haveCorrectPower;
    }

    public override string DebugTextInfo()
    {
      string debugDetails = "Wait for ";
      debugDetails += ListObjectNames(interactions, groupTarget == GroupMode.AnyTarget ? " or " : " and ");
      // The text says only charged or not charged and does not list the colours.
      if (charge == Charge.None)
      {
        debugDetails += " not to be charged";
      }
      else
      {
        debugDetails += " to be charged";
      }
      return debugDetails;
    }
  }
}
