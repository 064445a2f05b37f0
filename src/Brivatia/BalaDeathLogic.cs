/*
 * Hides two configured groups of GameObjects in response to events: one group when the death event
 * fires, the other when the grab event fires. Handlers are registered in Start and removed in
 * OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class BalaDeathLogic : MonoBehaviour
    {
        public List<GameObject> m_ObjectsToDisableOnDeath = new List<GameObject>();
        public List<GameObject> m_ObjectsToDisableOnGrab = new List<GameObject>();

        public EventData m_BalaDeathEvent;
        public EventData m_BalaGrabEvent;

        void Start()
        {
            EventManager.AddEventListener(m_BalaDeathEvent, TriggerBalaDeathLogic);
            EventManager.AddEventListener(m_BalaGrabEvent, TriggerBalaGrabLogic);
        }

        private void TriggerBalaDeathLogic()
        {
            for (int i = 0; i < m_ObjectsToDisableOnDeath.Count; i++)
            {
                // Null or destroyed entries are skipped, so an empty slot in the list does not
                // stop the rest from being disabled.
                if (m_ObjectsToDisableOnDeath[i])
                {
                    m_ObjectsToDisableOnDeath[i].SetActive(false);
                }
            }
        }

        private void TriggerBalaGrabLogic()
        {
            for (int i = 0; i < m_ObjectsToDisableOnGrab.Count; i++)
            {
                if (m_ObjectsToDisableOnGrab[i])
                {
                    m_ObjectsToDisableOnGrab[i].SetActive(false);
                }
            }
        }

        private void OnDestroy()
        {
            // Called by Unity when the component is destroyed; removal is keyed by event alone,
            // with no handler passed.
            EventManager.RemoveEventListener(m_BalaDeathEvent);
            EventManager.RemoveEventListener(m_BalaGrabEvent);
        }
    }
}
