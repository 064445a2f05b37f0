/*
 * Takes an item from the player's inventory while the player stands in dropZone, and can spawn a
 * pickup so the item can be collected again. Each frame, Update checks readiness, zone membership
 * and item count, and then either autoDrop or the configured input, before removing the item.
 */
namespace brivatia
{
    using UnityEngine;

    public class DropItemZone : MonoBehaviour
    {
        [SerializeField]
        private GameItemDefinition item;

        [SerializeField]
        private ZoneBase dropZone;

        [SerializeField]
        private bool autoDrop = true;

        /// <summary>
        /// Read only when autoDrop is off; with the default inputStyle the drop fires on the frame
        /// the control is released.
        /// </summary>
        [SerializeField]
        private InputControllerSomerville.eControlType dropInput = InputControllerSomerville.eControlType.ContextActionA;

        [SerializeField]
        private InputControllerSomerville.eTrigger inputStyle = InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly;

        [Header("Leave null if player can't pick the item back up"), SerializeField]
        private PickupItem pickupItem;

        /// <summary>
        /// Passed to SpawnEntity as the spawn position, together with this object's rotation.
        /// </summary>
        [SerializeField]
        private Vector3 pickupPosition;

        public void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                Transform playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
                if (dropZone.IsInside(playerTransform.position))
                {
                    var inventory = AppManager.CurrentPlayerCharactersInventory;
                    var playerHasItem = inventory.CountItems(item.itemID) > 0;
                    // With autoDrop the input is ignored and the drop happens on the first frame
                    // the player is inside while holding the item.
                    var isDropping = autoDrop || AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(dropInput, inputStyle);
                    if (playerHasItem && isDropping)
                    {
                        // Runs on every qualifying frame, so TryRemoveItem is called once per
                        // frame for as long as the player is inside and still holds the item.
                        this.RemoveItemFromInventory(inventory);

                        if (pickupItem)
                        {
                            AppManagerSomerville.singleton.gameStatus.entityManager.SpawnEntity(pickupItem, pickupPosition, this.transform.rotation, null);
                        }
                    }
                }
            }
        }

        private void RemoveItemFromInventory(GameItemInventory inventory)
        {
            inventory.TryRemoveItem(item.itemID);
        }
    }
}
