/*
 * Relays audio animation events and footsteps from an animator's object to a list of registered
 * GameObjects through SendMessage, so the receivers can live on other objects. GetOrAddListener
 * keeps a single listener per animator object. Receivers add themselves as targets and must remove
 * themselves when they are done.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class AudioAnimationEventListener : MonoBehaviour
    {
        /// <summary>
        /// Because this is a list, adding the same target twice delivers each message twice, and
        /// RemoveMessageTarget drops only one entry.
        /// </summary>
        public List<GameObject> messageTargets { get; private set; } = new List<GameObject>();

        public static AudioAnimationEventListener GetOrAddListener(Animator animator)
        {
            var listener = animator.GetComponent<AudioAnimationEventListener>();
            if (!listener)
            {
                listener = animator.gameObject.AddComponent<AudioAnimationEventListener>();
            }
            return listener;
        }

        public void AddMessageTarget(GameObject target) 
        {
            this.messageTargets.Add(target);
        }

        public void RemoveMessageTarget(GameObject target)
        {
            this.messageTargets.Remove(target);
        }

        /// <summary>
        /// Any object that is not an AudioAnimationEventData asset is ignored, and targets without
        /// an AudioAnimationEvent method are skipped.
        /// </summary>
        public void AudioAnimationEvent(Object obj)
        {
            var asset = obj as AudioAnimationEventData;
            if (asset != null)
            {
                for (var i = 0; i < this.messageTargets.Count; ++i)
                {
                    this.messageTargets[i].SendMessage("AudioAnimationEvent", asset, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public void Footstep(int footIndex)
        {
            for (var i = 0; i < this.messageTargets.Count; ++i)
            {
                // Bit of a hack, assume indicies 2/3 are hind feet and convert them to index 0/1
                int newFootIndex = footIndex >= 2 ? footIndex - 2 : footIndex;
                // Foot index 2 becomes 0 and 3 becomes 1, while 0 and 1 pass through unchanged.
                this.messageTargets[i].SendMessage("Footstep", newFootIndex, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
