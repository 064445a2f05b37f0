/*
 * A Timeline marker that carries an EventData reference. As a notification it reports an id built
 * from the constant "EVENT_DATA_ID", so every marker of this type shares one id.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

public class EventDataSignal : Marker, INotification
{
    [SerializeField]
    public EventData m_EventData;
    public const string c_PropertyName = "EVENT_DATA_ID";

    public PropertyName id 
    {
        get {
            return new PropertyName(c_PropertyName);
        }
    }

    /// <summary>
    /// Replaces the carried event with the one given.
    /// </summary>
    public void EventSwitchCallback(EventData data)
    {
        m_EventData = data;
    }
}
