/*
 * Manages the owner's character items: their ownership visuals, which item is selected, aiming and
 * use. Each update first advances a small state machine that spawns and equips interaction items.
 * Those come from items found in the inventory at start and from items added later, which
 * OnInventoryUpdate queues through TryAndRequestNewItem. When enabled, the update then handles
 * next and previous selection and auto-advances past unowned slots. It swaps the current item with
 * OnUseEnd and OnUseStart, tracks aiming from the aim stick past a commitment threshold, and
 * triggers the item's action on a fresh press while aiming. The item manager instance must exist
 * before visuals or selection are touched.
 */
using System.Collections.Generic;
using UnityEngine;
using static AK.Wwise.AuxBus;
using static AK.Wwise.State;

namespace brivatia {
    public class EntityComponentItemController : EntityComponent {
        [Header("Set this to auto matically select an item if one is equipped")]
        public bool autoCycleItemsWhenNoneInUse = true;

        [Header("Aim Controls")]
        public InputControllerSomerville.eControlType horizontalControl = InputControllerSomerville.eControlType.SecondaryHorizontal;
        public InputControllerSomerville.eControlType verticalControl = InputControllerSomerville.eControlType.SecondaryVertical;

        [Header("Next/Previous item controls")]
        public InputControllerSomerville.eControlType nextItemSelectControl = InputControllerSomerville.eControlType.DebugMenuRight;
        public InputControllerSomerville.eControlType previousItemSelectControl = InputControllerSomerville.eControlType.DebugMenuLeft;

        [Header("Item action button - e.g. fire button")]
        public InputControllerSomerville.eControlType useItemControl = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;

        [Header("How far joystick needs to be pushed to make aiming register")]
        public float aimMinimumCommitment = 0.75f;

        /// <summary>
        /// Index of the item whose OnAimStart has been called, or -1 when none is aiming.
        /// </summary>
        int aimIsInProgressItemIndex = -1;
        /// <summary>
        /// Selected slot, ranging from -1 (nothing selected) to TotalItems - 1.
        /// </summary>
        int currentItemIndex = -1;

        public CharacterItemManager characterItemManagerPrefab;
        private CharacterItemManager characterItemManagerInstance;
        bool isEnabled = true;

        [Header("To test aim input set these variables to fake input")]
        public bool debugAimInput = false;
        [Range(-1f, 1f)]
        public float debugHorizontalInput = 0f;
        [Range(-1f, 1f)]
        public float debugVerticalInput = 0f;

        public StateDrivenCharacterBase stateDrivenCharacterBase;
        public EntityComponentIKManagerBiped ikManager;
       
        
        public float masterAimYawTurnRate = 360f;
        public float masterAimPitchTurnRate = 360f;

        [Header("Aim position of item in use")]
        public GameObject aimTarget;
        public Transform aimCentre;

        bool aimIsInProgress = false;
        bool aimIkWanted = false;
        EntityComponentChargePower chargePower;
        private EntityComponentInteractionController interactionController;

        public TargetBase currentBestTarget { get; set; }

        CharacterItemBase CurrentCharacterItem { get; set; }

        bool ShowDebug {
            get {
                return HelperEditorSettings.DebugShowAim;
            }
        }

        public GameItemInventory OwnerInventory {
            get {
                // Looked up by the owner's asset tag on every access rather than cached.
                return AppManagerSomerville.singleton.gameItemManager.GetInventory(owner.assetTagID);
            }
        }

        public override void OnOwnerInitialised(EntityBase _owner) {
            base.OnOwnerInitialised(_owner);
            
            interactionController = owner.cached_EntityComponentInteractionController;
            // The manager is created only once, and only from a set prefab. OnStart runs on
            // creation, while OnReset runs on every initialisation.
            if (characterItemManagerInstance == null && characterItemManagerPrefab != null) {
                characterItemManagerInstance = Instantiate(characterItemManagerPrefab, transform);
                characterItemManagerInstance.OnStart();
            }
            
            if (characterItemManagerInstance) {
                characterItemManagerInstance.OnReset(this);
            }
            // Needs the manager instance, because it walks the manager's items.
            ResetItemVisuals();
            

            // Paired with the removal in OnOwnerDestroyed.
            OwnerInventory.onInventoryUpdateDelegate += OnInventoryUpdate;
        }

        public override void OnOwnerDestroyed() {
            base.OnOwnerDestroyed();

            OwnerInventory.onInventoryUpdateDelegate -= OnInventoryUpdate;
        }

        /// <summary>
        /// Visuals are refreshed on every change. On an addition, each item whose definition ID
        /// matches, that has an interaction to spawn and that the controller doesn't already have
        /// in use can pull the nearest matching scene interaction to the owner as the new intent.
        /// It is then requested for spawning.
        /// </summary>
        private void OnInventoryUpdate(bool itemAdded, string itemId) {
            ResetItemVisuals();

            if (itemAdded) {
                for (int i = 0; i < characterItemManagerInstance.TotalItems; i++) {
                    var item = characterItemManagerInstance.items[i];

                    if (item.itemDefinition.itemID == itemId && item.interactionItemToSpawn && !interactionController.IsInventoryItemInUse(item.itemDefinition)) {
                        
                        CharacterItemInteractionBase foundInteraction = null;
                        if (SearchForClosestItemInSceneActive) {
                            foundInteraction = CharacterItemInteractionManager.FindClosestInventoryConnectedInteraction(OwnerPositionTracker.position, itemId);
                        }

                        if (foundInteraction) {
                            // warp the interaction to owner
                            foundInteraction.transform.position = OwnerPositionTracker.position;
                            interactionController.SetIntent(foundInteraction);
                        }

                        if (HelperEditorSettings.ShowInteractionDebug) {
                            Debug.Log($"{owner.name} added {item.name} and needs to use interaction {item.interactionItemToSpawn.name} {(foundInteraction ? foundInteraction.name : "not found")}...");
                        }

                        // Only the first accepted request is kept, because later calls see
                        // itemToSpawn already set.
                        TryAndRequestNewItem(item);
                    }
                }
            }
        }

        private void ResetItemVisuals() {
            for (int i = 0; i < characterItemManagerInstance.TotalItems; i++) {
                // Every slot is rewritten, so an item that is no longer owned goes back to None.
                var visualStatus = CharacterItemBase.eVisualStatus.None;
                
                if (DoesCharacterOwnItem(i)) {
                    visualStatus = CharacterItemBase.eVisualStatus.ItemOwned;
                }

                characterItemManagerInstance.items[i].UpdateVisualStatus(visualStatus);
            }
        }

        CharacterItemBase GetItemIfOwned(int index) {
            // Returns null for any slot the manager reports as unowned.
            if (DoesCharacterOwnItem(index)) {
                return characterItemManagerInstance.GetItem(index);
            }
            return null;
        }

        /// <summary>
        /// The component is looked up only when nothing is cached. The call that does the lookup
        /// still returns None, and later calls read the real power.
        /// </summary>
        public virtual EntityComponentChargePower.Power GetActiveCharge() {
            if (chargePower) {
                return chargePower.currentPower;
            }

            chargePower = owner.GetEntityComponent<EntityComponentChargePower>();
            return EntityComponentChargePower.Power.None;
        }

        public override void OnUpdate(float elapsed) {
            base.OnUpdate(elapsed);

            if (owner.isHidden) {
                return;
            }

            if (elapsed == 0f) {
                // this can happen when the game is at the beginning of the game and paused by waiting for content to load
                return;
            }

            // The equip state machine advances even while selection is disabled through
            // SetEnabled.
            UpdateEquippingSpawnedItems(elapsed);

            if (isEnabled) {
                // update all items active state
                var ownItem = DoesCharacterOwnItem(currentItemIndex);

                bool resetItems = false;

                // check for cycle back/forth input
                bool nextIndex = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(nextItemSelectControl, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
                bool previousIndex = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(previousItemSelectControl, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);



                // With nothing pressed and the selected slot unowned, this acts as a "next" press
                // every frame. For example, with 3 slots and only slot 2 owned, starting from -1,
                // frames go 0, 1, 2 and stop once slot 2 is held. If no slot is owned, the index
                // cycles -1, 0, 1, 2, -1 without end.
                if (autoCycleItemsWhenNoneInUse && !(nextIndex | previousIndex | ownItem)) {
                    nextIndex = true;
                }

                // The index wraps through -1. With 3 slots, next from 2 gives -1, and previous
                // from -1 gives 2.
                if (nextIndex | previousIndex) {
                    if (nextIndex) {
                        currentItemIndex++;
                        if (currentItemIndex >= characterItemManagerInstance.TotalItems) {
                            currentItemIndex = -1;
                        }
                    }
                    else {
                        currentItemIndex--;
                        if (currentItemIndex < -1) {
                            currentItemIndex = characterItemManagerInstance.TotalItems - 1;
                        }
                    }

                    resetItems = true;
                    aimIsInProgress = false;
                }

                // Without a switch, the current item is still re-selected if it has lost
                // ownership, or if the slot is owned but nothing is held yet.
                if (!resetItems) {
                    // Now verify our current assignments
                    if (CurrentCharacterItem && !ownItem) {
                        resetItems = true;
                        aimIsInProgress = false;
                    }
                    else if (CurrentCharacterItem == null & ownItem) {
                        resetItems = true;
                        aimIsInProgress = false;
                    }
                }

                if (resetItems) {
                    // switching items
                    if (CurrentCharacterItem) {
                        // ownItem tells the outgoing item whether the slot is still owned.
                        CurrentCharacterItem.OnUseEnd(ownItem);
                        CurrentCharacterItem = null;
                    }

                    CurrentCharacterItem = GetItemIfOwned(currentItemIndex);

                    if (CurrentCharacterItem) {
                        CurrentCharacterItem.OnUseStart();
                    }
                }
                else {
                    // An item that can be aimed is aimed while the aim stick is pushed past the commitment.
                    aimIsInProgress = CurrentCharacterItem && CurrentCharacterItem.aimStyle != CharacterItemBase.eAimStyle.None && OnGetUserInputs(out _, out _);
                }

                // The aim index is cleared only when that item is still owned. Otherwise OnAimEnd
                // is retried on each later frame.
                if (aimIsInProgressItemIndex != -1 && !aimIsInProgress) {
                    var itemToRelease = GetItemIfOwned(aimIsInProgressItemIndex);
                    if (itemToRelease) {
                        itemToRelease.OnAimEnd();
                        aimIsInProgressItemIndex = -1;
                    }
                }

                if (aimIsInProgress) {
                    // OnAimStart is called once per change of aimed slot, not every frame.
                    if (aimIsInProgressItemIndex != currentItemIndex) {
                        aimIsInProgressItemIndex = currentItemIndex;
                        var itemToStart = GetItemIfOwned(aimIsInProgressItemIndex);
                        if (itemToStart) {
                            itemToStart.OnAimStart();
                        }
                    }
                }


                // check for use item input
                if (aimIsInProgress) {
                    // The action fires only on the press frame, while aiming and outside a frame
                    // that switched items.
                    if (!resetItems && CurrentCharacterItem) {
                        if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(useItemControl, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly)) {
                            // we can shoot
                            CurrentCharacterItem.OnItemDoAction(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// States of the spawn-and-equip machine run by UpdateEquippingSpawnedItems.
        /// </summary>
        public enum eMode {
            None,
            CheckInitialInventory,
            NothingToDo,

            SpawnInitialItems,
            SpawningItem,
            EquippingItem,

            Finished
        };

        /// <summary>
        /// The initial state makes the first update scan the inventory once.
        /// </summary>
        eMode mode = eMode.CheckInitialInventory;
        List<CharacterItemBase> initialItems = new List<CharacterItemBase>();

        CharacterItemInteractionBase equippingItem;
        CharacterItemBase itemToSpawn;

        /// <summary>
        /// Can auto ignore if this item should be spawned
        /// </summary>
        /// <returns>true if a spawning request is started</returns>
        bool TryAndRequestNewItem(CharacterItemBase item) {
            // A request is accepted only when nothing is pending and the machine is idle in
            // Finished or NothingToDo. Any other request is dropped and reported as false.
            if (itemToSpawn == null) {
                if (mode == eMode.Finished || mode == eMode.NothingToDo) {
                    itemToSpawn = item;
                    return true;
                }
            }
            return false;
        }

        bool IsItemInInventory(CharacterItemBase item) {
            // Items without an interaction to spawn never count as in the inventory. Otherwise the
            // count is taken by the interaction's linked inventory item ID.
            if (item.interactionItemToSpawn && interactionController.Inventory.CountItems(item.interactionItemToSpawn.linkToInventoryItem.itemID) > 0) {
                return true;
            }
            return false;
        }

        void ForceInteractionFromInventoryUpdate() {
            
        }
        
        /// <summary>
        /// Sets everything up
        /// </summary>
        /// <param name="elapsed"></param>
        void UpdateEquippingSpawnedItems(float elapsed) {
            // Without an interaction controller, the whole machine stays paused in its current
            // state.
            if (!interactionController) {
                return;
            }

            switch (mode) {
                case eMode.CheckInitialInventory:
                    // Defaults to NothingToDo, and moves to SpawnInitialItems only if the scan
                    // finds something.
                    mode = eMode.NothingToDo;
                    initialItems.Clear();
                    if (interactionController && interactionController.HasInventory) {

                        for (int i = 0; i < characterItemManagerInstance.TotalItems; i++) {
                            var characterItem = characterItemManagerInstance.items[i];

                            if (IsItemInInventory(characterItem)) {
                                initialItems.Add(characterItem);
                            }
                        }

                        if (initialItems.Count > 0) {
                            mode = eMode.SpawnInitialItems;
                        }
                    }
                    break;
                case eMode.NothingToDo:
                case eMode.Finished:
                    // A queued runtime request moves an idle machine into spawning.
                    if (itemToSpawn != null) {
                        mode = eMode.SpawningItem;
                    }
                    break;
                case eMode.SpawnInitialItems:
                    // Items are taken from the front one at a time. Each equip finishes before the
                    // next is started, because EquippingItem returns here.
                    if (initialItems.Count > 0) {
                        itemToSpawn = initialItems[0];
                        initialItems.RemoveAt(0);
                        mode = eMode.SpawningItem;
                    }
                    else {
                        mode = eMode.Finished;
                    }
                    break;
                case eMode.SpawningItem:
                    {
                        var pickUpInteraction = itemToSpawn.interactionItemToSpawn;
                        if (pickUpInteraction) {
                            if (HelperEditorSettings.ShowInteractionDebug) {
                                Debug.Log($"{interactionController.GetOwner().name} spawning {pickUpInteraction.name}");
                            }

                            // The spawned interaction is kept so that EquippingItem can watch it
                            // until it is fully in use.
                            equippingItem = SomervilleUtils.SpawnAndOperate(interactionController, pickUpInteraction);

                            itemToSpawn = null;
                        }

                        mode = eMode.EquippingItem;
                    }
                    break;
                case eMode.EquippingItem:
                    // check test to see if its being equipped yet
                    // when its in use by anyone, it goes to another state
                    if (interactionController.IsItemInUseByCharacter(equippingItem) && equippingItem.GetCurrentClient() == owner && equippingItem.ItemFullyInUse) {
                        if (interactionController.IntendedInteraction == equippingItem) {
                            // clear the intended item
                            interactionController.SetIntent(null);
                        }

                        mode = eMode.SpawnInitialItems;
                    }
                    break;
            }
        }

        public void SetEnabled(bool enabled) {
            isEnabled = enabled;
        }

        public bool IsIKAimInProgress { 
            get {
                // Both flags must hold, so aiming alone does not request IK.
                return aimIsInProgress && aimIkWanted;
            } 
        }

        /// <summary>
        /// Both out values are set on every call, with the debug values replacing live input when
        /// debugAimInput is on. The squared length is compared with the squared threshold: 0.75
        /// gives 0.5625, so (0.6, 0.5) at 0.61 commits and (0.5, 0.5) at 0.5 does not.
        /// </summary>
        public bool OnGetUserInputs(out float horizontal_input, out float vertical_input) {
            var gotUserCommitment = false;
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(horizontalControl, out horizontal_input, InputControllerSomerville.eTrigger.OnHeld);
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(verticalControl, out vertical_input, InputControllerSomerville.eTrigger.OnHeld);

            if (debugAimInput) {
                horizontal_input = debugHorizontalInput;
                vertical_input = debugVerticalInput;
            }

            var inputValues = new Vector2(horizontal_input, vertical_input);
            if (inputValues.sqrMagnitude >= (aimMinimumCommitment * aimMinimumCommitment)) {
                gotUserCommitment = true;
            }

            return gotUserCommitment;
        }

        public bool DoesCharacterOwnItem(int index) {
            return characterItemManagerInstance.DoesCharacterOwnItem(index);
        }

        public virtual bool IsActionAllowed(PlayerStatus.ePlayerAction action) {
            return OwnerInventory.IsActionAllowed(action);
        }

        public override bool GetDebug(out string text) {
            // Only states other than NothingToDo and None produce debug text.
            if (mode != eMode.NothingToDo && mode != eMode.None) {
                text = $"Item:[{mode.ToString()}]";
                return true;
            }
            text = "";
            return false;
        }

        /// <summary>
        /// Lets newly added items pull a matching interaction from the scene. It starts as true.
        /// </summary>
        public bool SearchForClosestItemInSceneActive {
            get; set;
        } = true;
    }
}
