/*
 * Registers a listener with EventManager on the first poll and reports done once that listener has
 * been called. The sender filter is `m_Sender` when set. Otherwise it falls back to the object of
 * the first cross-scene GUID, or is null when `m_AnySender` is true. Reset clears both flags, so
 * the next poll registers again. OnDestroy removes the listener for `m_Event`.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_EventListener : LogicCommand_Condition
  {
    public EventData m_Event;
    public GameObject m_Sender;
    /// <summary>
    /// When true, null is passed as the sender filter and the cross-scene GUID fallback is skipped.
    /// </summary>
    [HideInInspector] public bool m_AnySender = false;
    private bool m_RegisterListener;
    private bool m_WaitForEvent;

    public override void OnEnable()
    {
      base.OnEnable();

      // If we already have launch parameters we can use it to set the sender.
      if (m_Sender == null && m_CrossSceneObjectGUIDs.Count > 0 &&
        m_CrossSceneObjectGUIDs[0] != null && m_CrossSceneObjectGUIDs[0].GetGUID != System.Guid.Empty &&
        m_CrossSceneObjectGUIDs[0].gameObject != null && !m_AnySender)
      {
        m_Sender = m_CrossSceneObjectGUIDs[0].gameObject;
      }
    }

    public override bool DoneExecuting()
    {
      base.DoneExecuting();

      // If we already have launch parameters we can use it to set the sender.
      if (m_Sender == null && m_CrossSceneObjectGUIDs.Count > 0 &&
        m_CrossSceneObjectGUIDs[0] != null && m_CrossSceneObjectGUIDs[0].GetGUID != System.Guid.Empty &&
        m_CrossSceneObjectGUIDs[0].gameObject != null && !m_AnySender)
      {
        m_Sender = m_CrossSceneObjectGUIDs[0].gameObject;
      }

      // The registering poll always returns false, so completion can be reported no earlier than
      // the following poll.
      if (!m_RegisterListener)
      {
        EventManager.AddEventListener(m_Event, EventListener, m_AnySender ? null : m_Sender);
        m_RegisterListener = true;
        m_WaitForEvent = true;
        return false;
      }

      return !m_WaitForEvent;
    }

    private void EventListener()
    {
      // Callback handed to EventManager; clearing the flag makes the next DoneExecuting return
      // true.
      m_WaitForEvent = false;
    }

    public override void Reset()
    {
      base.Reset();
      m_RegisterListener = false;
      // Clearing `m_RegisterListener` makes the next poll add a listener again.
      m_WaitForEvent = false;
    }

    public void EventSwitchCallback(EventData data)
    {
      m_Event = data;
    }


    public override string DebugTextInfo()
    {
      string debugDetails = "";
      if (m_Event)
      {
        debugDetails = "Listens For Event: <color=yellow>" + m_Event.name + "</color>";
      }
      return debugDetails;
    }


    void OnDestroy()
    {
      EventManager.RemoveEventListener(m_Event);
    }
  }
}
