// Entity framework, spawning and the player entity (EntitySpawner -> EntityManager: new -> active -> destroyed; styles, range delay, the player slot).
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, because they share the game's singletons.
    /// </summary>
    [Collection("Player loop")]
    public class EntitySpawningTests
    {
        /// <summary>The game's entity bank (the game definition's, with the stand-in for missing entities at
        /// missingEntityId) holding a crate entity prefab, as the game's data holds it.</summary>
        sealed class CrateBank
        {
            public readonly AssetTagID crateTag;
            public readonly EntityBase cratePrefab;

            public CrateBank()
            {
                crateTag = PrefabAssets.Create("CrateTag").AddComponent<AssetTagID>();
                cratePrefab = NewEntityPrefab("Crate", crateTag);
                // Registering the prefab lets spawners and lookups find it by crateTag.
                AppManagerSomerville.MasterGameDefinition.versionedEntities.entitiesInUse.Add(cratePrefab);
            }

            static EntityBase NewEntityPrefab(string name, AssetTagID tag)
            {
                EntityBase entity = PrefabAssets.Create(name).AddComponent<EntityBase>();
                entity.assetTagID = tag;
                entity.useDebugDialog = false;
                return entity;
            }
        }

        /// <summary>A spawner for the entity of that tag, as a level places it.</summary>
        static T PlaceSpawner<T>(AssetTagID entity, Vector3 position, EntitySpawner.eStyle style) where T : EntitySpawner
        {
            GameObject go = new GameObject("Spawner");
            // The object stays inactive while it is configured, so Awake and OnEnable see the tag
            // and style.
            go.SetActive(false);
            go.transform.position = position;
            T spawner = go.AddComponent<T>();
            spawner.entityToSpawn = entity;
            spawner.style = style;
            go.SetActive(true);
            return spawner;
        }

        static EntityManager Entities
        {
            get { return AppManagerSomerville.singleton.gameStatus.entityManager; }
        }

        [Fact]
        public void ASpawnerInTheLevelSpawnsItsEntityWhichTheManagerActivatesUpdatesAndDestroys()
        {
            using (BootedGame game = new BootedGame())
            {
                CrateBank bank = new CrateBank();
                EntitySpawner spawner = PlaceSpawner<EntitySpawner>(bank.crateTag, new Vector3(3f, 0f, 4f), EntitySpawner.eStyle.Spawn);
                // Three frames leave room for the spawn and the activation before the checks.
                game.Frames(3);

                EntityBase crate = spawner.lastEntitySpawned;
                Assert.NotNull(crate);
                // The spawned entity is a copy, not the registered prefab.
                Assert.NotSame(bank.cratePrefab, crate);
                Assert.Equal(new Vector3(3f, 0f, 4f), crate.WorldPosition);
                Assert.Same(crate, AppManagerSomerville.Helper_FindEntity(bank.crateTag));
                Assert.Contains(crate, Entities.GetAll());
                // A positive stationary timer shows that the manager has updated the entity.
                Assert.True(crate.currentStationaryTimer > 0f);

                Entities.RequestDestroyEntity(crate);
                // Destruction is only requested here. It completes within the following frames.
                game.Frames(2);
                // Unity's overloaded == reports a destroyed object as null. Assert.Null compares
                // the reference and would not.
                Assert.True(crate == null);
                Assert.Null(AppManagerSomerville.Helper_FindEntity(bank.crateTag));
                // One entity outlives the crate: the one the booted game already had.
                Assert.Single(Entities.GetAll());
            }
        }

        /// <summary>The session's spawn records run the spawner's loadouts on what it spawns, and a reference to the
        /// spawner resolves to that entity.</summary>
        [Fact]
        public void ASpawnersLoadoutRunsOnItsEntityAndAReferenceToTheSpawnerFindsIt()
        {
            using (BootedGame game = new BootedGame())
            {
                CrateBank bank = new CrateBank();
                GameObject lamp = new GameObject("Lamp");
                lamp.SetActive(false);
                GameObject go = new GameObject("Spawner");
                go.SetActive(false);
                EntitySpawner spawner = go.AddComponent<EntitySpawner>();
                spawner.entityToSpawn = bank.crateTag;
                // The lamp starts inactive, so finding it active shows that the loadout ran on the
                // spawned entity.
                go.AddComponent<SpawnerLoadoutEnabler>().localItem = lamp;
                go.SetActive(true);
                game.Frames(3);

                Assert.True(lamp.activeSelf);
                Assert.NotNull(spawner.lastEntitySpawned);
                // A reference to the spawner's object resolves to the entity it last spawned, not
                // to the spawner.
                Assert.Same(spawner.lastEntitySpawned, ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<EntityBase>(go));
            }
        }

        [Theory]
        [InlineData(EntitySpawner.eStyle.Spawn, 2, false)]
        [InlineData(EntitySpawner.eStyle.OnlySpawnIfNotAlreadyPresent, 1, false)]
        [InlineData(EntitySpawner.eStyle.IfAlreadyPresentTeleportExistingToSpawnLocation, 1, true)]
        public void AnEntityAlreadyPresentIsSpawnedAgainLeftOrBroughtToTheSpawnerByStyle(EntitySpawner.eStyle style, int crates, bool broughtOver)
        {
            using (BootedGame game = new BootedGame())
            {
                CrateBank bank = new CrateBank();
                // The existing crate sits at x -5 and the spawner at x 5, so the crate's x
                // afterwards tells whether it was brought over.
                EntityBase existing = AppManagerSomerville.Helper_SpawnEntity(bank.cratePrefab, new Vector3(-5f, 0f, 0f), Quaternion.identity);
                game.Frames(1);

                PlaceSpawner<EntitySpawner>(bank.crateTag, new Vector3(5f, 0f, 0f), style);
                game.Frames(3);

                Assert.Equal(crates, Entities.FindEntities(bank.crateTag).Count);
                Assert.Equal(broughtOver ? 5f : -5f, existing.WorldPosition.x);
            }
        }

        [Theory]
        [InlineData(40f, false)]
        [InlineData(10f, true)]
        public void ASpawnerDelayedByRangeWaitsForThePlayerToComeWithinIt(float distance, bool spawned)
        {
            using (BootedGame game = new BootedGame())
            {
                CrateBank bank = new CrateBank();
                // The horizontal distances 40 and 10 lie on either side of delayRange 32. The 5 up
                // does not change which side either one is on.
                EntitySpawner spawner = PlaceSpawner<EntitySpawner>(bank.crateTag, game.Player.WorldPosition + new Vector3(distance, 5f, 0f), EntitySpawner.eStyle.Spawn);
                spawner.delay = BaseSpawner.eDelay.DelaySpawningTillPlayerWithinHorizontalRange;
                spawner.delayRange = 32f;
                // Both cases wait the same five frames, so only the range decides the outcome.
                game.Frames(5);

                Assert.Equal(spawned, spawner.lastEntitySpawned != null);
                Assert.Equal(spawned, AppManagerSomerville.Helper_FindEntity(bank.crateTag) != null);
            }
        }

        [Fact]
        public void TheLevelsPlayerSpawnerSpawnsThePlayerFromTheBankAndASpawnerForItsTagBringsItOver()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityPlayer player = game.Player;
                // The player in the level is an instance, not the prefab the bank holds for its
                // tag.
                Assert.NotSame(AppManagerSomerville.MasterGameDefinition.versionedEntities.FindEntityPrefab(player.assetTagID), player);
                Assert.Same(player, AppManagerSomerville.Helper_PlayerEntity);

                // With this style the existing player is moved to the spawner and no second one is
                // spawned.
                PlaceSpawner<PlayerMasterSpawner>(player.assetTagID, new Vector3(5f, 1f, 5f), EntitySpawner.eStyle.SpawnOrPositionHereWhenReloadingAtThisPoint);
                game.Frames(3);

                Assert.Equal(new Vector3(5f, 1f, 5f), player.WorldPosition);
                Assert.Single(Entities.FindEntities(player.assetTagID));
                Assert.Same(player, AppManagerSomerville.Helper_PlayerEntity);
            }
        }

        [Fact]
        public void ASecondPlayerEntityOfAnotherAssetDoesNotTakeThePlayerSlot()
        {
            using (BootedGame game = new BootedGame())
            {
                EntitySpawner spawner = PlaceSpawner<EntitySpawner>(game.Player.assetTagID, new Vector3(2f, 1f, 0f), EntitySpawner.eStyle.Spawn);
                // The overwritten tag makes the spawned entity a different asset, so it must not
                // take the player slot.
                spawner.overwriteAssetTagID = PrefabAssets.Create("OtherPlayerTag").AddComponent<AssetTagID>();
                game.Frames(3);

                Assert.Contains(spawner.lastEntitySpawned, Entities.GetAll());
                Assert.Same(game.Player, AppManagerSomerville.Helper_PlayerEntity);
                Assert.True(AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsThePlayerControlledAsset(game.Player.assetTagID));
            }
        }

        /// <summary>An object that moves while a listed agent stands in its zone moves with the player inside, whatever the
        /// other listed agents do.</summary>
        [Fact]
        public void AnObjectMovesWhileAnyOfItsListedAgentsIsInItsZone()
        {
            using (BootedGame game = new BootedGame())
            {
                NamedReference playerName = ScriptableObject.CreateInstance<NamedReference>();
                // The named references mark which objects count as the door's listed agents.
                game.Player.gameObject.AddComponent<NamedReferenceInstance>().namedReference = playerName;
                NamedReference statueName = ScriptableObject.CreateInstance<NamedReference>();
                // The statue stands 20 away, outside the 3-unit zone around the player, so only
                // the player is in the zone.
                AIScene.Place("Statue", game.Player.WorldPosition + new Vector3(20f, 0f, 0f),
                    go => go.AddComponent<NamedReferenceInstance>().namedReference = statueName);
                ZoneBase zone = AIScene.Zone("DoorZone", game.Player.WorldPosition, 3f);
                EntityComponentChangeTransform door = null;
                AIScene.Entity<EntityBase>("Door", new Vector3(0f, 0f, 10f), go =>
                {
                    door = AIScene.Part<EntityComponentChangeTransform>(go);
                    door.transformToChange = go.transform;
                    door.physicsInteractionZone = zone;
                    door.interactingEntityRefs = new System.Collections.Generic.List<NamedReference> { playerName, statueName };
                    door.triggerEvent = EntityComponentChangeTransform.eTriggerEvent.OnAgentStaysInZone;
                    door.shouldMove = true;
                    door.targetPosition = new Vector3(0f, 4f, 0f);
                });
                // A y above 2 means the door has covered more than half the way to the target y of
                // 4.
                game.Frames(60);

                Assert.True(door.transformToChange.position.y > 2f);
            }
        }
    }
}
