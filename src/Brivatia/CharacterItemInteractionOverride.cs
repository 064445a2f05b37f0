using System.Collections.Generic;
using Brivatia;
using UnityEngine;
using UnityEngine.Localization;

namespace brivatia
{
    /// <summary>
    /// Flexible script that lets us configure a range of interactions (i.e. control three
    /// separate gates with one item). Interaction is locked until the configured items are
    /// in use, then the player's item drives the others.
    /// </summary>
    public class CharacterItemInteractionOverride : MonoBehaviour
    {
        public enum eStyle
        {
            None,
            PreventInteractionTillAllItemsInUse,
        }

        [Header("Items to control")]
        public List<UnityEngine.Object> interactions;

        public eStyle style = eStyle.PreventInteractionTillAllItemsInUse;

        public bool countDisabledInteractionsAsInUse = true;

        protected List<CharacterItemInteractionBase> cachedInteractions = new List<CharacterItemInteractionBase>();

        [Header("Should we wait a short period - gives chance for all users to be ready")]
        public float addDelayBeforeInteractionAllowed = 1.0f;
        private float readyTimer = 0;

        private bool fullyUnlocked = false;

        void Update()
        {
            // Need to create a list of the monobehaviour's referenced
            // this may change e.g. Items come and go.
            if (cachedInteractions.Count != interactions.Count)
            {				
                cachedInteractions = ReferencingUtils.ResolveListOfItems<CharacterItemInteractionBase>(interactions);				
                return;
            }

            DoUpdate(Time.deltaTime);
        }

        /// <summary>
        /// Returns the list of interactions that are in use
        /// </summary>
        protected List<CharacterItemInteractionBase> ItemsInUse()
        {
            List<CharacterItemInteractionBase> itemsInUse = new List<CharacterItemInteractionBase>();

            for (var x = 0; x < cachedInteractions.Count; x++)
            {
                // Disabled interactions can count as used so they don't block the group.
                if (cachedInteractions[x].IsInUse ||
                    (countDisabledInteractionsAsInUse && cachedInteractions[x].IsDisabled))
                {
                    itemsInUse.Add(cachedInteractions[x]);
                }
            }

            return itemsInUse;
        }

        /// <summary>
        /// Returns the interaction that is in use by the player
        /// </summary>
        protected CharacterItemInteractionBase ItemInUseByPlayer()
        {
            for (var x = 0; x < cachedInteractions.Count; x++)
            {
                if (cachedInteractions[x].IsInUseByPlayer)
                {
                    return cachedInteractions[x];
                }
            }

            return null;
        }

        protected virtual void DoUpdate(float elapsed)
        {
            bool interactionReady = true;

            if (style == eStyle.PreventInteractionTillAllItemsInUse)
            {
                // Any item not in use blocks the whole group.
                if (ItemsInUse().Count < cachedInteractions.Count)
                {
                    interactionReady = false;
                }
            }

            // Add a slight delay to allow all items to be used - the player can/should be
            // locked into a position.
            if (interactionReady)
            {
                // Builds up to the delay while ready, e.g. 1 s at 60 fps takes 60 frames.
                readyTimer = Utils.ApproachPerFrame(interactionReady ? readyTimer : 0, addDelayBeforeInteractionAllowed,
                    elapsed);
            }
            else
            {
                // Any drop resets the timer, so the full delay restarts after a user leaves.
                readyTimer = 0;
            }// else it will snap back to 0 to enforce the delay after new item is used.

            var inUse = ItemInUseByPlayer();

            var interactionAllowed = readyTimer >= addDelayBeforeInteractionAllowed;
            float transmitterData = 0;

            if (interactionAllowed && inUse)
            {
                transmitterData = inUse.GetTransmitterData();
            }

            for (var x = 0; x < cachedInteractions.Count; x++)
            {
                // Normalised value of the main used items interaction...
                var dataForThisItem = (interactionAllowed && (inUse == cachedInteractions[x]) ? 1.0f : transmitterData);
                // Every item stays locked until the delay has elapsed.
                cachedInteractions[x].SetInteractionLock(!interactionAllowed, dataForThisItem);
            }
        }
    }
}
