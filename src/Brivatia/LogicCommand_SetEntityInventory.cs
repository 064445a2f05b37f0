/*
 * Scripted logic step that edits the inventory the item manager holds for an asset tag. An
 * optional preset resets that inventory and adds the preset's items, then the listed items are
 * added and removed.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetEntityInventory : LogicCommand_Action {
		[Tooltip("Whose inventory are we updating?")]
		public AssetTagID entityId;
		[Tooltip("Use a preset inventory")]
		public InventorySetup setup;
		[Tooltip("Give Individual items")]
		public GameItemDefinition[] toGive;
		[Tooltip("Remove Individual items")]
		public GameItemDefinition[] toRemove;

		public override bool DoneExecuting() {

			GameItemInventory inventory;
			// A null inventory makes the step complete without any changes.
			inventory = AppManagerSomerville.singleton.gameItemManager.GetInventory(entityId);
			
			
			if(inventory != null) {
				if(setup) {
					// The reset runs only when a preset is set; without a preset, items are only
					// added and removed on top of the current contents.
					inventory.OnReset(null);

					foreach(var item in setup.items) {
						inventory.AddItem(item.itemID);
					}
				}

				foreach(var item in toGive) {
					inventory.AddItem(item.itemID);
				}

				// Removals run last, so an item listed in both arrays is given and then removed.
				foreach(var item in toRemove) {
					inventory.TryRemoveItem(item.itemID);
				}
			}
			
			return true;
		}

		public override string DebugTextInfo() {
			var info = "";
			
			// The label falls back to "unknown" when no asset tag is set; its clauses are joined
			// with no separator between them.
			var name = entityId ? entityId.name : "unknown";
			if(setup) {
				info += "Set the " + name + " Inventory to <color=yellow>" + setup.name + "</color>. ";
			}
			if(toGive != null && toGive.Length > 0) {
				info += "Add " + ListObjectNames(toGive, " and ") + " to " + name;
			}
			if(toRemove != null && toRemove.Length > 0) {
				info += "Remove " + ListObjectNames(toRemove, " and ") + " from " + name;
			}

			return info;
		}
	}
}
