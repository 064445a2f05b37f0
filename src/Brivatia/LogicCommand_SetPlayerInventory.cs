/*
 * Scripted logic step that edits the current player's inventory. An optional preset resets it and
 * adds its items, then individual items are given and removed, in that order.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetPlayerInventory : LogicCommand_Action {
		[Tooltip("Use a preset inventory")]
		public InventorySetup setup;
		[Tooltip("Give Individual items to Player")]
		public GameItemDefinition[] toGive;
		[Tooltip("Remove Individual items from Player")]
		public GameItemDefinition[] toRemove;

		public override bool DoneExecuting() {
			// A null inventory skips all edits, but the step still completes.
			GameItemInventory inventory = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.inventory;
			if(inventory != null) {
				if(setup) {
					// The reset runs only when a preset is set; otherwise items are only given and
					// removed on top of the current contents.
					inventory.OnReset(null);

					foreach(var item in setup.items) {
						inventory.AddItem(item.itemID);
					}
				}
			
				foreach(var item in toGive) {
					inventory.AddItem(item.itemID);
				}

				// Removals run after gifts, so an item listed in both arrays is given and then
				// removed.
				foreach (var item in toRemove) { 
					inventory.TryRemoveItem(item.itemID);
				}
			}
			
			return true;
		}

		public override string DebugTextInfo() {
			var info = "";
			if(setup) {
				info += "Set the Player Inventory to <color=yellow>" + setup.name + "</color>.";
			}
			if (toGive != null && toGive.Length > 0) {
				info += "Add " + ListObjectNames(toGive, " and ") + " to the Inventory.";
			}
			if (toRemove != null && toRemove.Length > 0) {
				info += "Remove " + ListObjectNames(toRemove, " and ") + " from the Inventory.";
			}

			return info;
		}
	}
}
