/*
 * Listens for one event and, each time it fires, pushes the assigned rigidbody with a random
 * horizontal impulse.
 */
using UnityEngine;

namespace brivatia
{
    public class ApplyImpulseToRigidbody : MonoBehaviour
    {
        public Rigidbody m_Body;

        public EventData m_Event;

        void Start()
        {
            if (m_Event)
            {
                EventManager.AddEventListener(m_Event, EventTriggered);
            }
        }

        private void EventTriggered()
        {
            if (m_Body)
            {
                // Y is zero so the push stays horizontal; x and z each fall in -1 to 1, so its
                // strength is at most about 1.41.
                m_Body.AddForce(new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)), ForceMode.Impulse);
            }
        }
    }
}
