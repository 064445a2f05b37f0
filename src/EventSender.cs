/*
 * Sends a list of EventData through EventManager, with this GameObject as the sender. In SCRIPT
 * mode the first Update fires every listed event once and latches m_SentEvent. If
 * repeatableOnDisable is set, disabling clears that latch, so the events fire again after the
 * object is re-enabled. In ANIMATION mode, OnValidate rebuilds the list from the Animator's clip
 * events that call FireEventData with an EventData parameter. Those clip events call FireEventData
 * themselves, and Update sends nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventSender : MonoBehaviour
{
    [System.Serializable]
    public enum e_SenderType
    {
        SCRIPT,
        ANIMATION,
    }

    public e_SenderType m_SenderType;
    public bool m_SentEvent = false;
    public bool repeatableOnDisable;

    public List<EventData> m_Events = new List<EventData>();
    public void FireEventData(EventData eventData)
    {

        // Passing this GameObject lets listeners registered for this exact sender run as well as
        // the any-sender ones.
        EventManager.FireEvent(gameObject, eventData);
    }
    public void OnValidate()
    {
        switch (m_SenderType)
        {
            case e_SenderType.ANIMATION:
                // The list is cleared first, so entries added by hand are lost when ANIMATION mode
                // validates.
                m_Events.Clear();
                Animator animator = GetComponent<Animator>();
                if (animator)
                {
                    var clips = animator.runtimeAnimatorController.animationClips;
                    for (int i = 0; i < clips.Length; ++i)
                    {
                        for (int j = 0; j < clips[i].events.Length; ++j)
                        {
                            AnimationEvent animEvent = clips[i].events[j];
                            // The match is on the method name as a string, so renaming
                            // FireEventData would stop clip events from being collected here.
                            if (animEvent.functionName == "FireEventData")
                            {
                                EventData eventData = animEvent.objectReferenceParameter as EventData;
                                if (eventData)
                                {
                                    m_Events.Add(eventData);
                                }
                            }
                        }
                    }
                }
                break;
            default:
                break;
        }
    }

    public void Update()
    {
        if (!m_SentEvent)
        {
            switch (m_SenderType)
            {
                case e_SenderType.SCRIPT:
                    {
                        for (int i = 0; i < m_Events.Count; ++i)
                        {
                            FireEventData(m_Events[i]);
                            
                        }
                        m_SentEvent = true;
                        break;
                    }
                default:
                    break;
            }
        }
    }
    private void OnDisable()
    {
        if (repeatableOnDisable)
        {
            m_SentEvent = false;
        }
    }
}
