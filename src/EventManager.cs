/*
 * A static registry maps events to callbacks in two levels. The outer key is the hash of the event
 * name, and the inner key is the hash of a sender GameObject, with 0 standing for any sender. Each
 * inner value is a multicast delegate. Adding a listener to an existing slot combines it with the
 * delegates already there. Firing runs the matching sender's delegate and then the any-sender
 * delegate. Removal drops a whole sender slot, and the event's entry goes once it has no slots
 * left. The EventData overloads forward by the asset's name, so any assets with the same name
 * address the same listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EventManager
{
    public delegate void EventListener();

    // Event Type   <Sender ID<function Ref>>
    static Dictionary<int, Dictionary<int, EventListener>> m_EventListeners = new Dictionary<int, Dictionary<int, EventListener>>();


    const string m_EventFilePath = "Assets\\Scripts\\Events\\EventData\\";

    /// <summary>
    /// Fire an event.
    /// </summary>
    /// <param name="eventSender"></param>
    /// <param name="eventName"></param>
    public static void FireEvent(GameObject eventSender, string eventName)
    {
        Dictionary<int, EventListener> dict;
        // Name strings with equal text give the same key, so an event created at runtime reaches
        // listeners registered through an asset of that name.
        m_EventListeners.TryGetValue(eventName.GetHashCode(), out dict);
        if (dict != null)
        {
            EventListener el;
            // A null sender skips this lookup, so only any-sender listeners run.
            if (eventSender != null && dict.TryGetValue(eventSender.GetHashCode(), out el))
            {
                el();
            }

            // With listeners for sender A and for any sender, firing from A runs both, sender
            // first; firing from B runs only the any-sender one.
            if (dict.TryGetValue(0, out el))
            {
                el();
            }
        }
    }

    /// <summary>
    /// fire an event with a Event Data
    /// </summary>
    /// <param name="eventSender"></param>
    /// <param name="eventData"></param>
    public static void FireEvent(GameObject eventSender, EventData eventData)
    {
        if (eventData == null)
        {
            return;
        }
        FireEvent(eventSender, eventData.name);
    }

    /// <summary>
    /// The instance exists only at runtime; its name is all that EventManager uses.
    /// </summary>
    public static EventData CreateEventData(string eventName)
    {
        EventData ed = ScriptableObject.CreateInstance<EventData>();
        ed.name = eventName;

        return ed;
    }

    /// <summary>
    /// Add an event listener
    /// </summary>
    /// <param name="eventData">The Event to listen for</param>
    /// <param name="listener">The method reference to call</param>
    /// <param name="senderObj">Sender Object or null</param>
    public static void AddEventListener(EventData eventData, EventListener listener, GameObject senderObj = null)
    {
        if (eventData == null)
        {
            return;
        }
        AddEventListener(eventData.name, listener, senderObj);
    }

    /// <summary>
    /// Add an event listener
    /// </summary>
    /// <param name="eventName">The Event to listen for</param>
    /// <param name="listener">The method reference to call</param>
    /// <param name="senderObj">Sender Object or null</param>
    public static void AddEventListener(string eventName, EventListener listener, GameObject senderObj = null)
    {
        if (!m_EventListeners.ContainsKey(eventName.GetHashCode()))
        {
            if (senderObj == null)
            {
                // A null sender is stored under key 0, the any-sender slot that FireEvent always
                // checks.
                m_EventListeners.Add(eventName.GetHashCode(), new Dictionary<int, EventListener>() { { 0, listener } });
            }
            else
            {
                m_EventListeners.Add(eventName.GetHashCode(), new Dictionary<int, EventListener>() { { senderObj.GetHashCode(), listener } });
            }
        }
        else
        {
            if (senderObj == null)
            {
                if (m_EventListeners[eventName.GetHashCode()].ContainsKey(0))
                {
                    Dictionary<int, EventListener> dict = m_EventListeners[eventName.GetHashCode()];
                    // Combining keeps the order of addition, so the delegates run in the order
                    // they were registered. Adding the same method twice makes it run twice.
                    dict[0] += listener;
                }
                else
                {
                    m_EventListeners[eventName.GetHashCode()].Add(0, listener);
                }
                
            }
            else
            {
                if (m_EventListeners[eventName.GetHashCode()].ContainsKey(senderObj.GetHashCode()))
                {
                    Dictionary<int, EventListener> dict = m_EventListeners[eventName.GetHashCode()];
                    int id = senderObj.GetHashCode();
                    dict[id] += listener;
                }
                else
                {
                    m_EventListeners[eventName.GetHashCode()].Add(senderObj.GetHashCode(), listener);
                }
            }
        }
    }


    public static void RemoveEventListener(EventData eventData, GameObject senderObj = null)
    {
        RemoveEventListener(eventData.name, senderObj);
    }

    /// <summary>
    /// Remove an event listener
    /// </summary>
    /// <param name="eventName">The Event to stop listening for</param>
    /// <param name="senderObj">Sender Object or null</param>
    public static void RemoveEventListener(string eventName, GameObject senderObj = null)
    {
        if (!m_EventListeners.ContainsKey(eventName.GetHashCode()))
        {
            return;
        }
        // Removing an event or sender that has no entry does nothing.
        if (!m_EventListeners[eventName.GetHashCode()].ContainsKey(senderObj == null ? 0 : senderObj.GetHashCode()))
        {
            return;
        }
        // This drops every delegate in the slot, not a single listener, because no delegate is
        // passed in to pick one out.
        if (senderObj == null)
        {
            m_EventListeners[eventName.GetHashCode()].Remove(0);
        }
        else
        {
            m_EventListeners[eventName.GetHashCode()].Remove(senderObj.GetHashCode());
        }

        // Removing the empty outer entry lets a later AddEventListener create a fresh slot table
        // for the event.
        if (m_EventListeners[eventName.GetHashCode()].Count == 0)
        {
            m_EventListeners.Remove(eventName.GetHashCode());
        }
    }
}
