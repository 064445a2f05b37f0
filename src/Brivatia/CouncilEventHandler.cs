/*
 * Connects each configured event asset to its own UnityEvent. Start registers one EventManager
 * listener per entry, and that listener invokes the entry's councilEvent. OnDestroy removes the
 * listeners for each entry's eventData. Entries added after Start are never registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    public class CouncilEventHandler : MonoBehaviour
    {
        [Serializable]
        public class EventEntry
        {
            public EventData eventData;
            public UnityEvent councilEvent;
        }

        public List<EventEntry> eventEntries = new List<EventEntry>();

        void Start()
        {
            foreach (EventEntry eventEntry in eventEntries)
            {
                // The foreach variable is fresh on each pass, so each lambda invokes the
                // UnityEvent of its own entry rather than the last one.
                EventManager.AddEventListener(eventEntry.eventData, new EventManager.EventListener(() => eventEntry.councilEvent.Invoke()), null);
            }
        }

        void OnDestroy()
        {
            foreach (EventEntry eventEntry in eventEntries)
            {
                EventManager.RemoveEventListener(eventEntry.eventData, null);
            }
        }
    }
}
