using AK.Wwise;
using UnityEngine;
using Brivatia;
using AudioEvent = AK.Wwise.Event;

namespace brivatia
{
    /// <summary>
    /// Audio events for an interaction with an item (opening/closing an object, turning handles etc)
    /// </summary>
    public class ItemInteractionAudio : MonoBehaviour
    {
        [Header("Interaction Events")]
        public AK.Wwise.Event startInteracting;
        public AK.Wwise.Event stopInteracting;

        public ThresholdAudioEventWrapper[] interactionAmountEvents;

        AudioObject audioObject;
        CharacterItemInteractionBase interaction;

        bool wasInUse;

        /// <summary>
        /// Touches the required interaction component while editing; the result is discarded.
        /// </summary>
        private void OnValidate()
        {
            GetComponent<CharacterItemInteractionBase>();
        }

        /// <summary>
        /// Requires a CharacterItemInteractionBase on the same GameObject; without one, Start and
        /// Update throw.
        /// </summary>
        private void Start()
        {
            interaction = GetComponent<CharacterItemInteractionBase>();
            // Seeded from the current state so an interaction already in use at start does not
            // post the start event.
            wasInUse = interaction.IsInUse;
            audioObject = AudioObjectManager.Register(this.gameObject);

            foreach (var amountEvent in interactionAmountEvents)
            {
                amountEvent.audioObject = audioObject;
            }
        }

        void OnDestroy()
        {
            AudioObjectManager.Unregister(this.gameObject);
            audioObject = null;
        }

        private void Update()
        {
            bool currentlyInUse = interaction.IsInUse;

            // Posts the start event on the rising edge and the stop event on the falling edge.
            if (currentlyInUse && !wasInUse)
            {
                AudioEventInterface.PostEvent(startInteracting, audioObject);
            }
            else if (!currentlyInUse && wasInUse)
            {
                AudioEventInterface.PostEvent(stopInteracting, audioObject);
            }

            wasInUse = currentlyInUse;

            // Compare some values with thresholds to trigger events based on the interaction progress
            for (int i = 0; i < interactionAmountEvents.Length; i++)
            {
                interactionAmountEvents[i].Compare(interaction.GetTransmitterData());
            }
        }
    }
}
