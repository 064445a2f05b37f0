/*
 * Plays audio for an animated object. At Start it registers the object with the audio object
 * manager, points it at the chosen listener, and subscribes to the animator's
 * AudioAnimationEventListener. The listener's SendMessage reaches the private AudioAnimationEvent
 * method, which posts the asset's Wwise event on the registered audio object. OnDestroy undoes
 * both registrations.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
    public class AudioAnimationEventPlayer : MonoBehaviour
    {
        [Header("Audio Config")]
        [AudioListenerSelection]
        public AudioListenerAsset listener;

        [Header("Animator Selection")]
        [Tooltip("Optionally select a specifc animator to listen to audio events from. If this is left null, the first animator found on this component or children will be used.")]
        public Animator animatorToListenTo;

        AudioObject audioObject = null;
        AudioAnimationEventListener animationEventListener;

        void Start()
        {
            this.audioObject = brivatia.AudioObjectManager.Register(this.gameObject);
            if (this.audioObject != null)
            {
                // The listener override is applied only when registration returned an audio
                // object.
                Brivatia.AudioListenerManager.OverrideListenerForObject(this.listener, this.audioObject.handleId);
            }

            // GetComponentInChildren also searches this object, so an animator on the same
            // GameObject is used before one on a child.
            var animator = this.animatorToListenTo != null ? this.animatorToListenTo : base.GetComponentInChildren<Animator>();
            if (animator)
            {
                this.animationEventListener = AudioAnimationEventListener.GetOrAddListener(animator);
                this.animationEventListener.AddMessageTarget(base.gameObject);
            }
        }

        void OnDestroy()
        {
            if (this.audioObject != null)
            {
                AudioObjectManager.Unregister(this.audioObject.gameObject);
                this.audioObject = null;
            }

            if (this.animationEventListener)
            {
                // The listener can outlive this component, so the target is removed to stop it
                // from messaging this object after destruction.
                this.animationEventListener.RemoveMessageTarget(this.gameObject);
            }
        }

        void AudioAnimationEvent(AudioAnimationEventData eventData)
        {
            AudioEventInterface.PostEvent(eventData.audioEvent, this.audioObject, brivatia.AudioEventInterface.DebugFlags.None);
        }
    }
}
