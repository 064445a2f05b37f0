/*
 * Fills the mug held in the machine when the interact input is pressed inside the zone, and spawns
 * a coffee mug pickup once timeToFill seconds have passed. hasMug true means an empty mug is ready
 * to fill. After the spawn it becomes false until the player brings back a fully drunk coffee,
 * which takes the item from the inventory and shows the empty mug again. fillTime also marks the
 * state: zero means idle, and above zero means a fill is in progress.
 */
using UnityEngine;

namespace brivatia
{
	public class CoffeeMachine : SpawnableItem
	{
		[SerializeField]
		private ZoneBase zone;
		[SerializeField]
		private float timeToFill = 2f;
		[SerializeField]
		private InputControllerSomerville.eControlType interactInput = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
		[SerializeField]
		private Vector3 mugPosition;
		[SerializeField]
		private GameObject coffeeFall;
		[SerializeField]
		private GameObject emptyMug;
		[SerializeField]
		private PickupItem coffeeMug;
		[SerializeField]
		private GameItemDefinition coffeeItem;
		[SerializeField]
		private NamedReference coffeeRef;

		private bool hasMug = true;
		private float fillTime;

		private void Update()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				Transform johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
				if (zone.IsInside(johnTransform.position))
				{
					// The fillTime == 0 test ignores presses while a fill is already running.
					if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(interactInput, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly) && fillTime == 0f)
					{
						if (hasMug)
						{
							coffeeFall.SetActive(true);
							// Pushing fillTime above zero starts the fill; the block below adds
							// time from this same frame onward.
							fillTime += Time.deltaTime;
						}
						else if (HasCoffee() && coffeeRef.GetComponentOnInstance<CharacterItemCoffee>(false).drankValue >= coffeeRef.GetComponentOnInstance<CharacterItemCoffee>(false).timeToDrink)
						{
							// Reached only once the coffee's drankValue has reached its
							// timeToDrink.
							hasMug = true;
							emptyMug.SetActive(true);
							AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.inventory.TryRemoveItem(coffeeItem.itemID);
						}
					}
					if (fillTime > 0f && hasMug)
					{
						// The fill only advances while the player stays in the zone, since this
						// block is inside the zone check.
						fillTime += Time.deltaTime;
						if (fillTime > timeToFill)
						{
							emptyMug.SetActive(false);
							coffeeFall.SetActive(false);
							AppManagerSomerville.singleton.gameStatus.entityManager.SpawnEntity(coffeeMug, transform.position + mugPosition, transform.rotation, null, false, null, null);
							// Sets drankValue on the referenced coffee back to zero, so the next
							// coffee counts as undrunk.
							coffeeRef.GetComponentOnInstance<CharacterItemCoffee>(false).drankValue = 0f;
							fillTime = 0f;
							hasMug = false;
						}
					}
				}
			}
		}

		private bool HasCoffee()
		{
			return AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.inventory.CountItems(coffeeItem.itemID) > 0;
		}
	}
}
