/*
 * Waits until interactions are in use or not in use, either by anyone or by one specific entity.
 * Each poll resolves the interactions into a cache and retries empty slots. It then picks the
 * entity to test against and combines the CheckUse results under the group mode. When
 * `targetIfNotPlayer` is empty, the player entity is read again on every poll. Otherwise the
 * entity is resolved once and kept after it succeeds.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_InteractionUse : LogicCommand_Condition
  {
    public enum GroupMode { EveryTarget, AnyTarget }
    /// <summary>
    /// The "By" modes start at 10 so the ConditionalHide on `targetIfNotPlayer` (greater than 5)
    /// shows that field only for them.
    /// </summary>
    public enum UseMode { InUse, NotUsed, InUseBy = 10, NotUsedBy = 11 }

    public Object[] interactions;
    [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)] public GroupMode groupTarget = GroupMode.EveryTarget;
    public UseMode useMode = UseMode.InUse;
    [ConditionalHide("useMode", ConditionalHideAttribute.Comparer.GreaterThan, 5)] public Object targetIfNotPlayer;

    private CharacterItemInteractionBase[] interactionsBase;
    private EntityBase targetEntity;

    public override bool DoneExecuting()
    {
      int interactionsLength = interactions.Length;
      // Set on the first poll so every slot is resolved. On later polls only slots that are still
      // null are retried.
      bool tryResolveGameObject = false;

      if (interactionsBase == null)
      {
        interactionsBase = new CharacterItemInteractionBase[interactionsLength];
        tryResolveGameObject = true;
      }

      for (int i = 0; i < interactionsLength; i++)
      {
        if (tryResolveGameObject || interactionsBase[i] == null)
        {
          interactionsBase[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interactions[i], false);
        }
      }

      // Reading the player on every poll keeps the target current if the player entity changes.
      if (targetIfNotPlayer == null)
      {
        targetEntity = AppManagerSomerville.Helper_PlayerEntity;
      }
      else if (targetEntity == null)
      {
        // Stays null and is retried on the next poll until resolution succeeds.
        targetEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(targetIfNotPlayer, false);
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
            if (!CheckUse(interactionsBase[i]))
            {
              return false;
            }
          }
          return true;
        case GroupMode.AnyTarget:
          for (int i = 0; i < interactionsBaseLength; i++)
          {
            if (CheckUse(interactionsBase[i]))
            {
              return true;
            }
          }
          return false;
        default:
          return false;
      }
    }

    private bool CheckUse(CharacterItemInteractionBase interaction)
    {
      // An unresolved interaction fails every mode, even NotUsed and NotUsedBy. For example,
      // NotUsed with one unresolved slot keeps EveryTarget false.
      if (interaction)
      {
        switch (useMode)
        {
          case UseMode.InUse:
            return interaction.IsInUse;
          case UseMode.NotUsed:
            return !interaction.IsInUse;
          case UseMode.InUseBy:
            return interaction.InUseBy(targetEntity);
          case UseMode.NotUsedBy:
            return !interaction.InUseBy(targetEntity);
        }
      }

      return false;
    }

    public override string DebugTextInfo()
    {
      string debugDetails = "Wait for ";
      // The "By" modes name the user before the list, falling back to "the Player Character" when
      // no target is set.
      switch (useMode)
      {
        case UseMode.InUseBy:
          if (targetIfNotPlayer)
          {
            debugDetails += targetIfNotPlayer.name + " to start using ";
          }
          else
          {
            debugDetails += "the Player Character to start using ";
          }
          break;
        case UseMode.NotUsedBy:
          if (targetIfNotPlayer)
          {
            debugDetails += targetIfNotPlayer.name + " to stop using ";
          }
          else
          {
            debugDetails += "the Player Character to stop using ";
          }
          break;
      }

      debugDetails += ListObjectNames(interactions, groupTarget == GroupMode.AnyTarget ? " or " : " and ");
      // Only InUse and NotUsed add a trailing phrase, since the "By" modes already described the
      // use.
      switch (useMode)
      {
        case UseMode.InUse:
          debugDetails += " to be interacted with";
          break;
        case UseMode.NotUsed:
          debugDetails += " to stop being used";
          break;
      }
      return debugDetails;
    }
  }
}
