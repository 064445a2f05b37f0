/*
 * Sets Unity's global Time.timeScale to `gameTime`, limited to 0 to 2 in the inspector, where 1 is
 * normal speed. It finishes in one poll.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_GameTimeControl : LogicCommand_Action
  {
    [Range(0.0f, 2.0f)] public float gameTime = 1.0f;

    public override void OnEnable()
    {
      base.OnEnable();
    }

    public override bool DoneExecuting()
    {
      base.DoneExecuting();
      Time.timeScale = gameTime;
      return true;
    }
  }
}
