/*
 * Registers this object with the animator's event listener at start. It then handles forwarded VFX
 * messages by activating the child named in the event and playing the most recently found child
 * particle system. Destroying this object also destroys the listener component.
 */
using UnityEngine;

namespace brivatia
{
    public class AnimationVFXEventReceiver : MonoBehaviour
    {
        public Animator animator;
        AnimationEventListener eventListener;
        ParticleSystem ps;

        void Start()
        {
            if (animator)
            {
                eventListener = AnimationEventListener.GetOrAddListener(animator);

                if(eventListener != null)
                {
                    if (!eventListener.messageTargets.Contains(gameObject))
                        eventListener.AddMessageTarget(gameObject);
                }
            }
        }

        /// <summary>
        /// Reached through SendMessage from the listener, with the event's string parameter as the
        /// child name; ps may still hold a system from an earlier child if this one has none.
        /// </summary>
        void VFX(string stringParam)
        {
            GameObject heartBeatParticleSys = GetChildWithName(stringParam);
            if (heartBeatParticleSys != null)
                heartBeatParticleSys.SetActive(true);

            if (ps)
                ps.Play();

            Debug.Log("Triggered event - " + stringParam);
        }

        GameObject GetChildWithName(string name)
        {
            Transform child = transform.Find(name);

            if (child != null)
            {
                if (child.GetComponent<ParticleSystem>())
                    ps = child.GetComponent<ParticleSystem>();

                return child.gameObject;
            }

            return null;
        }

        void OnDestroy()
        {
            if (eventListener)
                Destroy(eventListener);
        }
    }
}
