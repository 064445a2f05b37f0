/*
 * Ties a logic step to a game progression reload point. One style sets the active reload point and
 * saves progress, another requests a restart from that point, and LogicCheckpointOnly does nothing
 * when run. Every style finishes in a single poll. IsCheckpoint and IsActiveCheckpoint let callers
 * ask whether this command marks a logic checkpoint and whether the game is already past its
 * reload point.
 */
namespace brivatia
{
  public class LogicCommand_GameReloadControl : LogicCommand_Action
  {
    public enum eStyle
    {
      SetActiveReloadPointAndSaveCurrentGameProgress,
      DoReloadNow,
      LogicCheckpointOnly
    };

    public GameProgressionReloadPoint reloadPoint;
    public eStyle style = eStyle.SetActiveReloadPointAndSaveCurrentGameProgress;

    /// <summary>
    /// Shown only for the save style, and only that style reads it in IsCheckpoint.
    /// </summary>
    [ConditionalHide("style", (int)eStyle.SetActiveReloadPointAndSaveCurrentGameProgress)] public bool useAsLogicCheckpoint = true;
    public override bool DoneExecuting()
    {
      if (style == eStyle.SetActiveReloadPointAndSaveCurrentGameProgress)
      {
        // The active reload point is set before the save, and both use the reload point's
        // developer name as key.
        AppManagerSomerville.singleton.SetActiveReloadPoint(reloadPoint.developerName);
        AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSaveCurrentProgress(reloadPoint.developerName, false);
      }
      else if (style == eStyle.DoReloadNow)
      {
        AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint(reloadPoint.developerName);
      }

      // LogicCheckpointOnly has no run-time effect; it matters only through IsCheckpoint.
      return true;
    }

    public bool IsCheckpoint()
    {
      return (style == eStyle.SetActiveReloadPointAndSaveCurrentGameProgress && useAsLogicCheckpoint) || style == eStyle.LogicCheckpointOnly;
    }

    public bool IsActiveCheckpoint()
    {
      // The null test comes before the IsPastReloadPoint call. For example, LogicCheckpointOnly
      // with no reload point gives false without reaching the app manager.
      return IsCheckpoint() && reloadPoint != null && AppManagerSomerville.singleton.IsPastReloadPoint(reloadPoint);
    }

    public override string DebugTextInfo()
    {
      // A missing reload point is reported before any style-specific text.
      if (!reloadPoint)
      {
        return "<color=red><b>ERROR:</b> Reload Point cannot be null!</color>";
      }

      if (style == eStyle.SetActiveReloadPointAndSaveCurrentGameProgress)
      {
        if(IsCheckpoint())
        {
          return "<b><color=cyan>LOGIC CHECKPOINT</color></b>\nSave game at: <color=yellow>" + reloadPoint.developerName + "</color>";
        }
        return "Save game at: <color=yellow>" + reloadPoint.developerName + "</color>";
      }
      else if (style == eStyle.DoReloadNow)
      {
        return "Reload game at: <color=yellow>" + reloadPoint.developerName + "</color>";
      }
      else if (style == eStyle.LogicCheckpointOnly)
      {
        return "<b><color=cyan>LOGIC CHECKPOINT</color></b>\nStart logic from here if past <color=yellow>" + reloadPoint.developerName + "</color>";
      }

      return "<color=red><b>ERROR:</b> that's a weird error!</color>";
    }
  }
}
