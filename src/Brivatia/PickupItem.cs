/*
 * Gives the player an item while the player is in pickupZone and either autoPickup is set or the
 * pickup input is pressed, optionally only while crouching. OnUpdateStageA checks these conditions
 * on every update. Pickup adds the item and, unless infiniteSupply is set, requests this entity's
 * destruction. Nothing happens while the inventory already holds one of the item.
 */
namespace brivatia
{
    using UnityEngine;

    public class PickupItem : EntityBase
    {
        [Header("Pickup Item")]
        [SerializeField]
        private GameItemDefinition item;

        [SerializeField]
        private InputControllerSomerville.eControlType pickupInput = InputControllerSomerville.eControlType.ContextActionA;

        [SerializeField]
        protected ZoneBase pickupZone;

        [SerializeField]
        private bool autoPickup;
        /// <summary>
        /// Keeps the entity after pickup, so the item can be taken again once the player no longer
        /// holds one.
        /// </summary>
        [SerializeField]
        private bool infiniteSupply;
        /// <summary>
        /// When set, the vertical move input must be held below -0.5, even with autoPickup.
        /// </summary>
        [SerializeField]
        private bool requireCrouching;

        public override void OnUpdateStageA(float elapsed)
        {
            base.OnUpdateStageA(elapsed);
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                Transform playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
                if (pickupZone.IsInside(playerTransform.position))
                {
                    // Input counts only on the frame it is pressed, so holding it does not repeat.
                    bool isPickingUp = this.autoPickup || AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                        pickupInput,
                        InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);

                    if (requireCrouching)
                    {
                        float yAxis = 0f;
                        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out yAxis, InputControllerSomerville.eTrigger.OnHeld);
                        // The &= keeps an earlier false, so crouching alone never triggers a
                        // pickup.
                        isPickingUp &= yAxis < -.5f;
                    }

                    if (isPickingUp)
                    {
                        GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
                        var playerHasItem = inventory.CountItems(item.itemID) > 0;
                        if (!playerHasItem)
                        {
                            this.Pickup(inventory, playerTransform);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overrides that call this keep the item grant and the removal rule.
        /// </summary>
        public virtual void Pickup(GameItemInventory inventory, Transform johnTransform)
        {
            inventory.AddItem(item.itemID);
            if (!this.infiniteSupply)
            {
                AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(this);
            }
        }
    }
}
