/*
 * While enabled, makes the player's interaction controller ignore a list of items. The ignore is
 * applied once, after the game and the main player are ready, and OnDisable lifts it again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class IgnoreInteraction : MonoBehaviour
    {
        public enum eAction
        {
            None = 0,
            ForcePlayerIgnoreInteractions,
        }

        public eAction action = eAction.ForcePlayerIgnoreInteractions;

        public List<Object> items;

        private List<CharacterItemInteractionBase> ignoreList;
        private bool isIgnoreing = false;

        /// <summary>
        /// Renames an unnamed or default-named object after the selected action.
        /// </summary>
        private void OnValidate()
        {
            if(string.IsNullOrEmpty(this.name) || this.name.Equals("GameObject"))
            {
                this.name = this.action.ToString();
            }
        }

        public void Update()
        {
            // After the ignore has been applied, the item list is not resolved again.
            if (this.isIgnoreing)
                return;

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if (this.action == eAction.ForcePlayerIgnoreInteractions)
            {
                this.ignoreList = ReferencingUtils.ResolveListOfItems<CharacterItemInteractionBase>(this.items);
                // If the player's interaction controller is missing, UpdateIgnore returns without
                // setting isIgnoreing, so it is tried again on the next frame.
                this.UpdateIgnore(true);
            }
        }

        void OnDisable()
        {
            if (this.isIgnoreing)
            {
                this.UpdateIgnore(false);
            }
        }

        /// <summary>
        /// Sets or clears the ignore for every resolved item, then records the new state so that
        /// OnDisable knows whether to undo it.
        /// </summary>
        private void UpdateIgnore(bool ignore)
        {
            if (this.ignoreList == null || AppManagerSomerville.Helper_PlayerInteractionController == null)
                return;

            for (int i = 0; i < this.ignoreList.Count; i++)
            {
                AppManagerSomerville.Helper_PlayerInteractionController.SetInteractionIgnore(this.ignoreList[i], ignore);
            }

            this.isIgnoreing = ignore;
        }
    }
}
