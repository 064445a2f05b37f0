/*
 * A condition that checks whether the player's inventory holds inventoryItem. Depending on
 * triggerMode, it passes when the item is owned or when it is not.
 */
namespace brivatia
{
    public class LogicCommand_CheckInventory : LogicCommand_Condition
    {
        public enum ActiveTriggerMode
        {
            OnItemOwned,
            OnItemNotOwned,
        }

        public GameItemDefinition inventoryItem;
        public ActiveTriggerMode triggerMode;

        public override bool DoneExecuting()
        {
            switch (triggerMode)
            {
                case ActiveTriggerMode.OnItemOwned:
                    return IsItemOwned();
                case ActiveTriggerMode.OnItemNotOwned:
                    return !IsItemOwned();
            }

            // Any value outside the two defined modes passes.
            return true;
        }

        private bool IsItemOwned()
        {
            // Before the game and main player are ready, or when there is no inventory, the item
            // counts as not owned, so OnItemNotOwned passes in those states.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return false;
            }

            GameItemInventory playerCharactersInventory = AppManager.CurrentPlayerCharactersInventory;
            if (playerCharactersInventory == null)
            {
                return false;
            }

            return playerCharactersInventory.IsItemOwned(inventoryItem);
        }

        public override string DebugTextInfo()
        {
            string text = "";
            text += "Wait for the player to";
            switch (triggerMode)
            {
                case ActiveTriggerMode.OnItemOwned:
                    text += " pick up ";
                    break;
                case ActiveTriggerMode.OnItemNotOwned:
                    text += " drop ";
                    break;
            }

            // The item is wrapped in a yellow rich-text tag for the debug view.
            text = text + "<color=yellow>" + inventoryItem + "</color>";
            return text;
        }
    }
}
