/*
 * Waits until LinearGameplayLogic instances have stopped or started playing. Each poll compares
 * every instance's Ended() with the trigger mode. Resolved combines the results under the group
 * mode: every instance must match, or any one is enough. Nothing is cached, so each poll reads
 * fresh state.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_GameplayLogicStatus : LogicCommand_Condition
  {
    public enum GroupMode { EveryTarget, AnyTarget }
    public enum ActiveTriggerMode { StopsPlaying, StartsPlaying }

    public LinearGameplayLogic[] gameplayLogic;
    [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)] public GroupMode groupTarget = GroupMode.EveryTarget;
    public ActiveTriggerMode triggerMode = ActiveTriggerMode.StopsPlaying;

    /// <summary>
    /// True for StopsPlaying, so a target matches when Ended() is true. For StartsPlaying a target
    /// matches when Ended() is false. For example, with StopsPlaying and Ended() true, `true !=
    /// true` is false, so the target passes.
    /// </summary>
    bool Inverse => triggerMode == ActiveTriggerMode.StopsPlaying;

    public override bool DoneExecuting()
    {
      return Resolved();
    }

    private bool Resolved()
    {
      int gameplayLogicLength = gameplayLogic.Length;

      switch (groupTarget)
      {
        case GroupMode.EveryTarget:
          // An empty array passes EveryTarget at once and never passes AnyTarget.
          for (int i = 0; i < gameplayLogicLength; i++)
          {
            if (gameplayLogic[i].Ended() != Inverse)
            {
              return false;
            }
          }
          return true;
        case GroupMode.AnyTarget:
          for (int i = 0; i < gameplayLogicLength; i++)
          {
            // The first matching target ends the search.
            if (gameplayLogic[i].Ended() == Inverse)
            {
              return true;
            }
          }
          return false;
        default:
          return false;
      }
    }

    public override string DebugTextInfo()
    {
      string debugDetails = "";
      debugDetails += "Wait for ";
      debugDetails += ListObjectNames(gameplayLogic, groupTarget == GroupMode.AnyTarget ? " or " : " and ");
      switch (triggerMode)
      {
        case ActiveTriggerMode.StopsPlaying:
          debugDetails += " to stop playing";
          break;
        case ActiveTriggerMode.StartsPlaying:
          debugDetails += " to start playing";
          break;
      }
      return debugDetails;
    }
  }
}
