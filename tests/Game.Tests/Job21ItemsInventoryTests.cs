// Job 21: carried character items, inventory and pickups (PickupItem, DropItemZone, GameItemManager/GameItemInventory, EntityComponentItemController).
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class Job21ItemsInventoryTests
    {
        static readonly Vector3 Shelf = new Vector3(6f, 1f, -6f);

        /// <summary>Inventories are kept per character asset tag: the player gets the tag its prefab would carry.</summary>
        static GameItemInventory PlayerInventory(BootedGame game)
        {
            game.Player.assetTagID = PrefabAssets.Create("John").AddComponent<AssetTagID>();
            game.Frames(1);
            return AppManager.CurrentPlayerCharactersInventory;
        }

        static GameItemDefinition Item(string name)
        {
            return PrefabAssets.Create(name).AddComponent<GameItemDefinition>();
        }

        static PickupItem Pickup(GameObject go, GameItemDefinition item, ZoneBase zone)
        {
            PickupItem pickup = go.AddComponent<PickupItem>();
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

        [Fact]
        public void PickingUpInItsZonePutsTheItemInTheInventoryAndRemovesThePickup()
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = PlayerInventory(game);
                ZoneBase zone = Level.Wake(Level.Zone("TorchZone", Shelf, Vector3.one * 2f));
                PickupItem pickup = Level.Wake(Pickup(Level.Object("TorchPickup", Shelf), Item("Torch"), zone));
                game.Frames(3);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(0, inventory.CountItems("Torch"));

                Level.Teleport(game.Player, Shelf);
                game.Frames(2);
                Assert.Equal(0, inventory.CountItems("Torch"));
                Press(game, KeyCode.LeftControl);
                Assert.Equal(1, inventory.CountItems("Torch"));
                Assert.True(pickup == null);
            }
        }

        /// <summary>The player carries one of an item at a time; an infinite supply stays to be taken again once the
        /// player no longer has one, a single pickup is gone.</summary>
        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void PickupRefusesASecondAndOnlyAnInfiniteSupplyStays(bool infiniteSupply, int countAfterDropping)
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = PlayerInventory(game);
                ZoneBase zone = Level.Wake(Level.Zone("FlareZone", Shelf, Vector3.one * 2f));
                PickupItem pickup = Pickup(Level.Object("FlareCrate", Shelf), Item("Flare"), zone);
                Level.Set(pickup, "infiniteSupply", infiniteSupply);
                Level.Wake(pickup);
                Level.Teleport(game.Player, Shelf);
                game.Frames(3);

                Press(game, KeyCode.LeftControl);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(1, inventory.CountItems("Flare"));
                Assert.True(inventory.TryRemoveItem("Flare"));

                Press(game, KeyCode.LeftControl);
                Assert.Equal(countAfterDropping, inventory.CountItems("Flare"));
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
                GameItemInventory inventory = PlayerInventory(game);
                ZoneBase zone = Level.Wake(Level.Zone("KeyZone", Shelf, Vector3.one * 2f));
                PickupItem pickup = Pickup(Level.Object("KeyOnFloor", Shelf), Item("Key"), zone);
                Level.Set(pickup, "requireCrouching", true);
                Level.Wake(pickup);
                Level.Teleport(game.Player, Shelf);
                game.Frames(3);

                Input.SetKey(KeyCode.S, crouching);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(count, inventory.CountItems("Key"));
            }
        }

        /// <summary>A drop zone takes the item from a player who walks in and puts a pickup for it back in the level.</summary>
        [Fact]
        public void DropZoneTakesTheItemAndSpawnsAPickupForIt()
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = PlayerInventory(game);
                GameItemDefinition bucket = Item("Bucket");
                inventory.AddItem(bucket.itemID);
                Vector3 well = Shelf + new Vector3(0f, 0f, 6f);
                ZoneBase dropZone = Level.Wake(Level.Zone("WellZone", well, Vector3.one * 2f));
                ZoneBase pickupZone = Level.Wake(Level.Zone("BucketZone", Shelf, Vector3.one * 2f));
                GameObject prefab = PrefabAssets.Create("BucketPickup");
                Pickup(prefab, bucket, pickupZone);

                GameObject go = Level.Object("Well", well);
                DropItemZone drop = go.AddComponent<DropItemZone>();
                Level.Set(drop, "item", bucket);
                Level.Set(drop, "dropZone", dropZone);
                Level.Set(drop, "pickupItem", prefab.GetComponent<PickupItem>());
                Level.Set(drop, "pickupPosition", Shelf);
                Level.Wake(drop);
                game.Frames(2);

                Level.Teleport(game.Player, well);
                game.Frames(3);
                Assert.Equal(0, inventory.CountItems("Bucket"));

                Level.Teleport(game.Player, Shelf);
                game.Frames(3);
                Press(game, KeyCode.LeftControl);
                Assert.Equal(1, inventory.CountItems("Bucket"));
            }
        }

        /// <summary>Owned items restrict the actions their catalogue definitions list, for as long as one is owned.</summary>
        [Fact]
        public void OwnedItemsRestrictTheirActionsWhileAnyIsOwned()
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemInventory inventory = PlayerInventory(game);
                GameItemDefinition umbrella = Item("Umbrella");
                umbrella.restrictedActions = new List<PlayerStatus.ePlayerAction> { PlayerStatus.ePlayerAction.RunWhenOutside };
                AppManagerSomerville.singleton.gameItemManager.itemCatalogue.Add(umbrella);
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

        /// <summary>A character's item controller shows an item in use once the character owns it (picking it
        /// automatically when nothing is in use) and puts it away when the item is taken.</summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void ItemControllerUsesAnOwnedItemAndPutsItAway(bool autoCycle, bool shownInUse)
        {
            using (BootedGame game = new BootedGame())
            {
                GameItemDefinition lantern = Item("Lantern");
                GameObject itemPrefab = PrefabAssets.Create("LanternItem");
                CharacterItemBase lanternItem = itemPrefab.AddComponent<CharacterItemBase>();
                lanternItem.itemDefinition = lantern;
                GameObject glow = new GameObject("Glow");
                glow.transform.SetParent(itemPrefab.transform, false);
                lanternItem.visualParent = glow.transform;
                CharacterItemManager items = PrefabAssets.Create("CompanionItems").AddComponent<CharacterItemManager>();
                items.itemPrefabs.Add(lanternItem);

                GameObject companionPrefab = PrefabAssets.Create("Companion");
                EntityBase companion = companionPrefab.AddComponent<EntityBase>();
                companion.assetTagID = companionPrefab.AddComponent<AssetTagID>();
                GameObject controllerObject = new GameObject("ItemController");
                controllerObject.transform.SetParent(companionPrefab.transform, false);
                EntityComponentItemController controller = controllerObject.AddComponent<EntityComponentItemController>();
                controller.characterItemManagerPrefab = items;
                controller.autoCycleItemsWhenNoneInUse = autoCycle;

                EntityBase spawned = AppManagerSomerville.singleton.gameStatus.entityManager.SpawnEntity(companion, Shelf, Quaternion.identity);
                game.Frames(3);
                Transform spawnedGlow = spawned.GetComponentInChildren<CharacterItemBase>().visualParent;
                Assert.False(spawnedGlow.gameObject.activeSelf);

                GameItemInventory inventory = AppManagerSomerville.singleton.gameItemManager.GetInventory(spawned.assetTagID);
                inventory.AddItem("Lantern");
                game.Frames(2);
                Assert.Equal(shownInUse, spawnedGlow.gameObject.activeSelf);

                inventory.TryRemoveItem("Lantern");
                game.Frames(2);
                Assert.False(spawnedGlow.gameObject.activeSelf);
            }
        }
    }
}
