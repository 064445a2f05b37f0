/*
 * Sends one playback command to a LinearGameplayLogic and finishes in one poll. With no target it
 * posts an editor-only error and returns false, so it never finishes and reposts the error on
 * every poll.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_GameplayLogicControl : LogicCommand_Action
  {
    public enum Action { Play, Stop, Pause, Restart }

    public LinearGameplayLogic gameplayLogic;
    /// <summary>
    /// Stop is the default.
    /// </summary>
    public Action action = Action.Stop;

    public override bool DoneExecuting()
    {
      if (gameplayLogic == null)
      {
        LinearGameplayLogic.PostErrorInEditorOnly(string.Format("LogicCommand_GameplayLogicControl [{0}] has null gameplayLogic", this.name), true);
        return false;
      }

      // Each enum value maps to the method of the same name on the target.
      switch (action)
      {
        case Action.Play:
          gameplayLogic.Play();
          break;
        case Action.Stop:
          gameplayLogic.Stop();
          break;
        case Action.Pause:
          gameplayLogic.Pause();
          break;
        case Action.Restart:
          gameplayLogic.Restart();
          break;
      }
      return true;
    }

    public override string DebugTextInfo()
    {
      // The debug text flags a missing target first, matching the runtime check.
      if (!gameplayLogic)
      {
        return "<color=red>ERROR: GameplayLogic cannot be empty</color>";
      }

      string debugDetails = "";
      switch (action)
      {
        case Action.Play:
          debugDetails += "Play ";
          break;
        case Action.Stop:
          debugDetails += "Stop ";
          break;
        case Action.Pause:
          debugDetails += "Pause ";
          break;
        case Action.Restart:
          debugDetails += "Restart ";
          break;
      }

      debugDetails += "<color=yellow>" + gameplayLogic.name + "</color>";
      return debugDetails;
    }
  }
}
