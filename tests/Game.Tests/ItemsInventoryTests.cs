// Carried character items, inventory and pickups (PickupItem, DropItemZone, GameItemManager/GameItemInventory, EntityComponentItemController).
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class ItemsInventoryTests
    {
        static readonly Vector3 Shelf = new Vector3(6f, 1f, -6f);

        /// <summary>An item of the game-status item manager's catalogue.</summary>
        static GameItemDefinition Item(string id)
        {
            return AppManagerSomerville.singleton.gameItemManager.FindItemDefinition(id);
        }

        static T Pickup<T>(GameObject go, GameItemDefinition item, ZoneBase zone) where T : PickupItem
        {
            T pickup = go.AddComponent<T>();
            Level.Set(pickup, "item", item);
            Level.Set(pickup, "pickupZone", zone);
            return pickup;
        }

        static void Press(BootedGame game, KeyCode key)
        {
            Input.SetKey(key, true);
            game.Frames(2);
            Input.SetKey(key, false);
            game.Frames(2);
        }

        /// <summary>The torch picked up in its zone: the pickup goes, and the player's item controller takes the torch
        /// into use, its light in the player's hand.</summary>
        [Fact]
        public void PickingUpTheTorchInItsZoneGivesThePlayerTheTorchToCarry()
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
                Light torchLight = game.Player.GetComponentInChildren<CharacterItemTorch>().visualParent.GetComponentInChildren<Light>(true);
                ZoneBase zone = Level.Wake(Level.Zone("TorchZone", Shelf, Vector3.one * 2f));
                PickupItem pickup = Level.Wake(Pickup<PickupItem>(Level.Object("TorchPickup", Shelf), Item("Torch"), zone));
                game.Frames(3);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(0, inventory.CountItems("Torch"));

                Level.Teleport(game.Player, Shelf);
                game.Frames(2);
                Assert.Equal(0, inventory.CountItems("Torch"));
                Assert.False(torchLight.gameObject.activeInHierarchy);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(1, inventory.CountItems("Torch"));
                Assert.True(pickup == null);
                game.Frames(8);
                Assert.True(torchLight.gameObject.activeInHierarchy);
                Assert.True(torchLight.transform.IsChildOf(game.Player.SpawnedAnimatorInstance.transform));
            }
        }

        /// <summary>The player carries one of an item at a time; an infinite supply stays to be taken again once the
        /// player no longer has one, a single pickup is gone. The coffee pickup sets the player's coffee as drunk as its
        /// cup is empty.</summary>
        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void PickupRefusesASecondAndOnlyAnInfiniteSupplyStays(bool infiniteSupply, int countAfterDropping)
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
                CharacterItemCoffee coffee = game.Player.GetComponentInChildren<CharacterItemCoffee>();
                ZoneBase zone = Level.Wake(Level.Zone("CoffeeZone", Shelf, Vector3.one * 2f));
                PickupCoffee pickup = Pickup<PickupCoffee>(Level.Object("CoffeePot", Shelf), Item("Coffee"), zone);
                Level.Set(pickup, "infiniteSupply", infiniteSupply);
                Level.Set(pickup, "cupFilled", 0.5f);
                Level.Set(pickup, "coffeeRef", coffee.GetComponent<NamedReferenceInstance>().namedReference);
                Level.Wake(pickup);
                Level.Teleport(game.Player, Shelf);
                game.Frames(3);

                Press(game, KeyCode.LeftControl);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(1, inventory.CountItems("Coffee"));
                Assert.InRange(coffee.drankValue, coffee.timeToDrink / 2f, coffee.timeToDrink / 2f + 0.1f);
                Assert.True(inventory.TryRemoveItem("Coffee"));

                Press(game, KeyCode.LeftControl);
                Assert.Equal(countAfterDropping, inventory.CountItems("Coffee"));
            }
        }

        /// <summary>The coffee machine fills the mug in it and puts out a full one; a player holding a drunk coffee who
        /// presses at the machine again gives the mug back: the coffee leaves the inventory and the empty mug stands in
        /// the machine.</summary>
        [Fact]
        public void ReturningADrunkCoffeeToTheMachineTakesTheCoffee()
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
                CharacterItemCoffee coffee = game.Player.GetComponentInChildren<CharacterItemCoffee>();
                ZoneBase zone = Level.Wake(Level.Zone("KitchenZone", Shelf, Vector3.one * 2f));
                GameObject mugPrefab = PrefabAssets.Create("FullMug");
                Pickup<PickupCoffee>(mugPrefab, Item("Coffee"), zone);
                GameObject go = Level.Object("CoffeeMachine", Shelf);
                GameObject emptyMug = Level.Object("EmptyMug", Shelf, go);
                CoffeeMachine machine = go.AddComponent<CoffeeMachine>();
                Level.Set(machine, "zone", zone);
                Level.Set(machine, "coffeeFall", Level.Object("CoffeeFall", Shelf, go));
                Level.Set(machine, "emptyMug", emptyMug);
                Level.Set(machine, "coffeeMug", mugPrefab.GetComponent<PickupItem>());
                Level.Set(machine, "coffeeItem", Item("Coffee"));
                Level.Set(machine, "coffeeRef", coffee.GetComponent<NamedReferenceInstance>().namedReference);
                Level.Wake(machine);
                Level.Teleport(game.Player, Shelf);
                game.Frames(3);

                Press(game, KeyCode.LeftShift);
                game.Frames(150);
                Assert.False(emptyMug.activeSelf);
                inventory.AddItem("Coffee");
                coffee.drankValue = coffee.timeToDrink;

                Press(game, KeyCode.LeftShift);
                Assert.Equal(0, inventory.CountItems("Coffee"));
                Assert.True(emptyMug.activeSelf);
            }
        }

        /// <summary>A pickup that needs crouching takes the item only while the player holds down.</summary>
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void CrouchOnlyPickupNeedsDownHeld(bool crouching, int count)
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
                ZoneBase zone = Level.Wake(Level.Zone("BabyZone", Shelf, Vector3.one * 2f));
                PickupItem pickup = Pickup<PickupItem>(Level.Object("BabyOnFloor", Shelf), Item("Baby"), zone);
                Level.Set(pickup, "requireCrouching", true);
                Level.Wake(pickup);
                Level.Teleport(game.Player, Shelf);
                game.Frames(3);

                Input.SetKey(KeyCode.S, crouching);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(count, inventory.CountItems("Baby"));
            }
        }

        /// <summary>A drop zone takes the item from a player who walks in and puts a pickup for it back in the level.</summary>
        [Fact]
        public void DropZoneTakesTheItemAndSpawnsAPickupForIt()
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
                GameItemDefinition umbrella = Item("Umbrella");
                inventory.AddItem(umbrella.itemID);
                Vector3 stand = Shelf + new Vector3(0f, 0f, 6f);
                ZoneBase dropZone = Level.Wake(Level.Zone("StandZone", stand, Vector3.one * 2f));
                ZoneBase pickupZone = Level.Wake(Level.Zone("UmbrellaZone", Shelf, Vector3.one * 2f));
                GameObject prefab = PrefabAssets.Create("UmbrellaPickup");
                Pickup<PickupItem>(prefab, umbrella, pickupZone);

                GameObject go = Level.Object("UmbrellaStand", stand);
                DropItemZone drop = go.AddComponent<DropItemZone>();
                Level.Set(drop, "item", umbrella);
                Level.Set(drop, "dropZone", dropZone);
                Level.Set(drop, "pickupItem", prefab.GetComponent<PickupItem>());
                Level.Set(drop, "pickupPosition", Shelf);
                Level.Wake(drop);
                game.Frames(2);

                Level.Teleport(game.Player, stand);
                game.Frames(3);
                Assert.Equal(0, inventory.CountItems("Umbrella"));

                Level.Teleport(game.Player, Shelf);
                game.Frames(3);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(1, inventory.CountItems("Umbrella"));
            }
        }

        /// <summary>Owned items restrict the actions their catalogue definitions list, for as long as one is owned.</summary>
        [Fact]
        public void OwnedItemsRestrictTheirActionsWhileAnyIsOwned()
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
                GameItemDefinition umbrella = Item("Umbrella");
                umbrella.restrictedActions = new List<PlayerStatus.ePlayerAction> { PlayerStatus.ePlayerAction.RunWhenOutside };
                List<string> changes = new List<string>();
                inventory.onInventoryUpdateDelegate += (added, id) => changes.Add((added ? "+" : "-") + id);

                inventory.AddItem("Umbrella");
                inventory.AddItem("Umbrella");
                inventory.AddItem("Umbrella", true);
                Assert.Equal(2, inventory.CountItems("Umbrella"));
                Assert.False(inventory.IsActionAllowed(PlayerStatus.ePlayerAction.RunWhenOutside));
                Assert.True(inventory.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround));

                inventory.TryRemoveItem("Umbrella");
                Assert.False(inventory.IsActionAllowed(PlayerStatus.ePlayerAction.RunWhenOutside));
                inventory.TryRemoveItem("Umbrella");
                Assert.True(inventory.IsActionAllowed(PlayerStatus.ePlayerAction.RunWhenOutside));
                Assert.False(inventory.TryRemoveItem("Umbrella"));
                Assert.Equal(new[] { "+Umbrella", "+Umbrella", "-Umbrella", "-Umbrella" }, changes);
            }
        }

        /// <summary>The player's item controller takes an owned item into use by itself only when it cycles through the
        /// items on its own (a slot a frame), and puts the item away when it leaves the inventory.</summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void ItemControllerUsesAnOwnedItemAndPutsItAway(bool autoCycle, bool shownInUse)
        {
            using (BootedGame game = new BootedGame())
            {
                game.Player.GetComponentInChildren<EntityComponentItemController>().autoCycleItemsWhenNoneInUse = autoCycle;
                Transform umbrella = game.Player.GetComponentInChildren<CharacterItemUmbrella>().visualParent;
                GameItemInventory inventory = AppManager.CurrentPlayerCharactersInventory;
                inventory.AddItem("Umbrella");
                game.Frames(8);
                Assert.Equal(shownInUse, umbrella.gameObject.activeInHierarchy);

                inventory.TryRemoveItem("Umbrella");
                game.Frames(2);
                Assert.False(umbrella.gameObject.activeInHierarchy);
            }
        }
    

        /// <summary>With the torch and the umbrella owned, E takes the next owned item into use and Q the previous one,
        /// through the start's keyboard controller.</summary>
        [Fact]
        public void EAndQSwitchTheItemInUseBetweenTheOwnedItems()
        {
            using (BootedGame game = new BootedGame())
            {
                Transform torch = game.Player.GetComponentInChildren<CharacterItemTorch>().visualParent;
                Transform umbrella = game.Player.GetComponentInChildren<CharacterItemUmbrella>().visualParent;
                AppManager.CurrentPlayerCharactersInventory.AddItem("Torch");
                AppManager.CurrentPlayerCharactersInventory.AddItem("Umbrella");
                game.Frames(8);
                Assert.True(torch.gameObject.activeInHierarchy);
                Assert.False(umbrella.gameObject.activeInHierarchy);

                Press(game, KeyCode.E);
                game.Frames(4);
                Assert.False(torch.gameObject.activeInHierarchy);
                Assert.True(umbrella.gameObject.activeInHierarchy);

                Press(game, KeyCode.Q);
                game.Frames(4);
                Assert.True(torch.gameObject.activeInHierarchy);
                Assert.False(umbrella.gameObject.activeInHierarchy);
            }
        }
    }
}
