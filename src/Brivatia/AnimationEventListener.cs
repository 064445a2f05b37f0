using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /**
      Designed to take unityEvent requests through the monobehavior callback system. 
      I thought that was a lot simpler and direct then trying to dig through the JSON string and find the correct event.
      
      I set this up so it would only add the message target once. You can also add and remove message targets on the fly.

      It expects animation events to not return values.
    **/
    [AddComponentMenu("brivatia/Animation/AnimationEventListener")]
    public class AnimationEventListener : MonoBehaviour
    {
        /// <summary>
        /// Returns the animator's existing listener or adds one; null animator gives null.
        /// </summary>
        public static AnimationEventListener GetOrAddListener(Animator animator)
        {
            if (animator != null && animator.gameObject != null)
            {
                AnimationEventListener eventListeners = animator.gameObject.GetComponent<AnimationEventListener>();

                if (!eventListeners)
                    eventListeners = animator.gameObject.AddComponent<AnimationEventListener>();

                return eventListeners;
            }

            return null;
        }
        public List<GameObject> messageTargets { get; private set; } = new List<GameObject>();

        /// <summary>
        /// Duplicates are ignored so a target receives each message once.
        /// </summary>
        public void AddMessageTarget(GameObject target)
        {
            if (!messageTargets.Contains(target))
                messageTargets.Add(target);
        }

        public void RemoveMessageTarget(GameObject target)
        {
            messageTargets.Remove(target);
        }

        /// <summary>
        /// SendMessage goes to every component on each target; a target with no receiver is skipped
        /// without error.
        /// </summary>
        public void Attach()
        {
            for (int i = 0; i < messageTargets.Count; i++)
            {
                if (messageTargets[i] != null)
                    messageTargets[i].SendMessage("AttachAnimEvent", SendMessageOptions.DontRequireReceiver);
            }
        }
        public void Detach()
        {
            for (int i = 0; i < messageTargets.Count; i++)
            {
                if (messageTargets[i] != null)
                    messageTargets[i].SendMessage("DetachAnimEvent", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Receives animation events named VFX and forwards the string parameter; an empty string
        /// is logged and not forwarded.
        /// </summary>
        public void VFX(AnimationEvent animationEvent)
        {
            string stringParam = animationEvent.stringParameter;

            if (stringParam != "")
            {
                for (int i = 0; i < messageTargets.Count; i++)
                {
                    if (messageTargets[i] != null)
                        messageTargets[i].SendMessage("VFX", stringParam, SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                Debug.LogWarning("VFX function has an empty string field");
            }
        }
    }
}
