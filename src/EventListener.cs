/*
 * Component that keeps a serialized list of event subscriptions. Each entry names an EventData, an
 * optional sender object or an any-sender flag, and an editor index. Nothing here registers these
 * entries with EventManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventListener : MonoBehaviour
{
    public List<EventListenerData> m_EventToListenFor = new List<EventListenerData>();

    [System.Serializable]
    public class EventListenerData
    {
        public EventData EventData;
        public GameObject SenderObject;
        public bool AnySender;
        public int EditorIndex;
        public EventListenerData(EventData eventData, bool anySender = false, GameObject senderObj = null) 
        {
            AnySender = anySender;
            EventData = eventData;
            SenderObject = senderObj;
        }
    }
}
