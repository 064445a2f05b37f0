/*
 * Fires `m_Event` through EventManager with `m_EventSender` as sender. When waiting is enabled, it
 * first returns false, so it is polled again, until the game is ready and the stream manager is
 * idle. Once fired it reports done.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_FireEvent : LogicCommand_Action
  {
    [Header("Wait for any subscenes that may be interested to have been loaded too?")]
    public bool waitTillAnySceneLoadingCompleted = true;
    public EventData m_Event;
    public GameObject m_EventSender;

    public override bool DoneExecuting()
    {
      if (waitTillAnySceneLoadingCompleted)
      {
        if (!AppManagerSomerville.IsGameReady)
        {
          return false;
        }

        if (AppManagerSomerville.singleton.streamManager.IsBusy())
        {
          return false;
        }
      }

      EventManager.FireEvent(m_EventSender, m_Event);
      return true;
    }

    /// <summary>
    /// Replaces the event to fire; a later run uses the new one.
    /// </summary>
    public void EventSwitchCallback(EventData data)
    {
      m_Event = data;
    }

    public override string DebugTextInfo()
    {
      string debugDetails = "";
      if (m_Event)
      {
        debugDetails = "Fires Event: <color=yellow>" + m_Event.name + "</color>";
      }
      return debugDetails;
    }
  }
}
