using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using brivatia;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace brivatia
{
    public class EntitySpawner : BaseSpawner
    {
        public enum eStyle
        {
            Spawn,
            OnlySpawnIfNotAlreadyPresent,
            IfAlreadyPresentTeleportExistingToSpawnLocation,
            SpawnOrPositionHereWhenReloadingAtThisPoint,
            OnlySpawnWhenReloadingAtThisPoint
        }
        public eStyle style;
        [Header("AssetTag of entity to spawn")]
        public AssetTagID entityToSpawn;

        [Header("To override this characters default inventory give them one here")]
        public InventorySetup optionalInventory;

        [Header("Optional asset tag to assign to this once it has been spawned")]
        public AssetTagID overwriteAssetTagID;

        [Header("Optionally kill an existing entity before spawning in - e.g. remove John if spawning in as Sarah")]
        public AssetTagID killExistingEntity;

        [Header("Helpers to show who we last spawned with this spawner")]
        public EntityBase lastEntitySpawned;
        public EntityBase existingEntityUsed;

        [Header("Lifetime Control - Can we delay spawning until player gets a bit closer?")]
        public GameProgressionReloadPoint delaySpawnTillReachReloadPoint;

        [Header("Lifetime Control - Remove spawned entity once player reaches certain point?")]
        public GameProgressionReloadPoint destroyAfterReloadPoint;

        [Header("Occlusion Settings")]
        public eOcclusion occlusion;
        [ConditionalHide("occlusion", (int)eOcclusion.EnableWhenPlayerWithinRange)]
        public float occlusionRange = 16;
        [ConditionalHide("occlusion", (int)eOcclusion.EnableWhenPlayerInZone)]
        public ZoneBase occlusionZone;
        public enum eOcclusion
        {
            Default,
            EnableWhenPlayerWithinRange,
            EnableWhenPlayerInZone
        }

        [Space]
        public OnSpawnedObject onSpawnedObject;
        public delegate void OnSpawnedObject(GameObject obj);

        int killCheckCounter = 0;
        const int KillCheckPeriod = 30;

        public int SpawnCounter { get; set; }

        // -----------------------

        protected override void DoUpdate()
        {
            base.DoUpdate();

            if (Application.isPlaying)
            {
                if (destroyAfterReloadPoint && lastEntitySpawned)
                {
                    killCheckCounter++;
                    if (killCheckCounter < KillCheckPeriod) return;

                    killCheckCounter = 0;
                    if (AppManagerSomerville.singleton.IsPastReloadPoint(destroyAfterReloadPoint))
                    {
                        AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(lastEntitySpawned);
                        lastEntitySpawned = null;
                    }
                }
            }
        }

        protected override bool IsSpawningDelayed()
        {
            if (base.IsSpawningDelayed())
            {
                return true;
            }

            if (delaySpawnTillReachReloadPoint)
            {
                if (!AppManagerSomerville.singleton.IsPastReloadPoint(delaySpawnTillReachReloadPoint))
                {
                    return true;
                }
            }
            return false;
        }

        public VersionedEntities VersionedEntities
        {
            get
            {
                var master = AppManagerSomerville.MasterGameDefinition;
                if (!master) return null;
                return master.versionedEntities;
            }
        }

        public override SpawnableItem TryGetAsSpawnableItem
        {
            get
            {
                var entity_bank = VersionedEntities;
                if (entity_bank)
                {
                    var spawnerProgressOption = GetProgressOptionToUse();
                    if (spawnerProgressOption && spawnerProgressOption.playerEntity)
                    {
                        return entity_bank.FindEntityPrefab(spawnerProgressOption.playerEntity);
                    }
                    else
                    {
                        return entity_bank.FindEntityPrefab(entityToSpawn);
                    }
                }
                return null;
            }
        }


        public override GameObject OnTrySpawn()
        {
            bool shouldSpawn = ShouldSpawn;
            SpawnableItem item = TryGetAsSpawnableItem;
            if (item == null) return null;
            EntityManager em = AppManagerSomerville.singleton.gameStatus.entityManager;

            GetSpawnLocation(out Vector3 position, out Quaternion rotation);

            SpawnerProgressOptions spawnerProgressOption = null;
            if (AppManagerSomerville.IsGameReady)
            {
                EntityBase existingEntity = null;
                if (instanceNamedRef)
                {
                    existingEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(instanceNamedRef);
                }
                else if (overwriteAssetTagID)
                {
                    existingEntity = AppManagerSomerville.Helper_FindEntity(overwriteAssetTagID);
                }
                else
                {
                    existingEntity = AppManagerSomerville.Helper_FindEntity(entityToSpawn);
                }

                spawnerProgressOption = GetProgressOptionToUse();
                var missing_prefab = this.VersionedEntities.entitiesInUse[this.VersionedEntities.missingEntityId];
                if (missing_prefab.assetTagID == entityToSpawn)
                {
                    DebugManager.PostDebugMessageDialog("Bad Entity Type", $"EntitySpawner {base.name} has missing entity type", "ok");
                }

                if (spawnerProgressOption && spawnerProgressOption.playerEntity)
                {
                    existingEntity = AppManagerSomerville.Helper_FindEntity(spawnerProgressOption.playerEntity);
                }

                if (killExistingEntity != null)
                {
                    //overwriting someone else's entity?
                    var existingToRemove = AppManagerSomerville.Helper_FindEntity(killExistingEntity);
                    if (existingToRemove)
                    {
                        em.RequestDestroyEntity(existingToRemove);
                    }
                }

                switch (style)
                {
                    case eStyle.Spawn:
                        {

                            break;
                        }
                    case eStyle.SpawnOrPositionHereWhenReloadingAtThisPoint:
                    case eStyle.OnlySpawnWhenReloadingAtThisPoint:
                        {
                            if (AppManagerSomerville.singleton.gameStatus.IsInReloadScene(gameObject))
                            {
                                if (style == eStyle.SpawnOrPositionHereWhenReloadingAtThisPoint)
                                {
                                    if (existingEntity)
                                    {
                                        existingEntity.OnTeleport(transform);
                                        shouldSpawn = false;
                                    }
                                }
                            }
                            else
                            {
                                shouldSpawn = false;
                            }
                            break;
                        }
                    case eStyle.OnlySpawnIfNotAlreadyPresent:
                    case eStyle.IfAlreadyPresentTeleportExistingToSpawnLocation:
                        {

                            if (existingEntity)
                            {
                                if (style == eStyle.IfAlreadyPresentTeleportExistingToSpawnLocation)
                                {
                                    existingEntity.OnTeleport(position, rotation);

                                    //reparent here when the existing entity lives in another loaded scene
                                    if ((existingEntity.gameObject.scene.buildIndex != -1) &&
                                        (existingEntity.gameObject.scene != gameObject.scene))
                                    {
                                        var parent = gameObject.transform.parent ? gameObject.transform.parent.gameObject : gameObject;

                                        existingEntity.transform.SetParent(parent.transform, true);
                                    }


                                    existingEntityUsed = existingEntity;
                                    SpawnDatabase.OnItemSpawned(this, existingEntity.gameObject);
                                    OnExistingEntityTeleported(existingEntity);
                                }
                                shouldSpawn = false;
                            }
                            break;
                        }
                }
            }

            if (!shouldSpawn) return null;

            var r = item.GetComponent<EntityBase>();
            if (r == null)
            {
                return null;
            }

            EntityBase e = em.SpawnEntity(r, position, rotation, parentSpawnedItemHere ? transform.parent : null, false, overwriteAssetTagID, this);
            OnSpawned(e, spawnerProgressOption);
            SpawnCounter++;

            if (e != null)
            {
                onSpawnedObject?.Invoke(e.gameObject);
            }

            lastEntitySpawned = e;
            SpawnDatabase.OnItemSpawned(this, lastEntitySpawned.gameObject);

            if (!e) return null;
            return e.gameObject;

        }

        void OnExistingEntityTeleported(EntityBase existingEntity)
        {
            //should we ensure that an entity agrees with our inventory options?
            var inventory = optionalInventory;
            if (inventory)
            {
                var itemController = existingEntity.GetEntityComponent<EntityComponentItemController>();
                if (itemController)
                {
                    var itemInventory = itemController.OwnerInventory;
                    if (itemInventory != null)
                    {
                        for (int n = 0; n < inventory.items.Count; ++n)
                        {
                            var itemAsset = inventory.items[n];
                            if (itemAsset)
                            {
                                if (!itemInventory.IsItemOwned(itemAsset))
                                {
                                    itemInventory.AddItem(itemAsset.itemID, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnSpawned(EntityBase newEntity, SpawnerProgressOptions spawnerProgressOptions)
        {
            //occluder?
            switch (occlusion)
            {
                case eOcclusion.Default:
                    {
                        break;
                    }
                case eOcclusion.EnableWhenPlayerInZone:
                case eOcclusion.EnableWhenPlayerWithinRange:
                    {
                        //USE AN OCCLUDER....
                        EntityOccluder occluder = newEntity.gameObject.GetComponentInChildren<EntityOccluder>();
                        if (occluder == null)
                        {
                            var go = new GameObject($"{newEntity.name}_Occluder");
                            occluder = go.AddComponent<EntityOccluder>();
                        }
                        if (occluder)
                        {
                            occluder.targetEntity = newEntity;
                            occluder.EnsureReparented();
                            if (occlusion == eOcclusion.EnableWhenPlayerWithinRange)
                            {
                                occluder._enableOndistanceFromPlayer = occlusionRange;
                                occluder._disableOndistanceFromPlayer = occlusionRange + 1;
                                occluder.optionalZone = null;
                            }
                            else
                            {
                                occluder.optionalZone = occlusionZone;
                            }
                        }
                        break;
                    }
            }

            InventorySetup inventorySetup = null;
            if (spawnerProgressOptions && spawnerProgressOptions.inventorySetup)
            {
                inventorySetup = spawnerProgressOptions.inventorySetup;
            }
            else if (optionalInventory)
            {
                inventorySetup = optionalInventory;
            }
            else
            {
                //try to grab the default inventory here!
                inventorySetup = AppManagerSomerville.singleton.gameItemManager.TryGetDefaultInventorySetup(newEntity.assetTagID);
            }

            if (inventorySetup)
            {
                var inventory = AppManagerSomerville.singleton.gameItemManager.GetInventory(newEntity.assetTagID);
                if (inventory != null)
                {
                    var itemController = newEntity.GetEntityComponent<EntityComponentItemController>();
                    if (itemController)
                    {
                        //we need to ensure that we dont search for entities as this can add items that we do not want...
                        itemController.SearchForClosestItemInSceneActive = false;
                    }

                    inventory.OnReset(inventorySetup.items);

                    if (itemController)
                    {
                        itemController.SearchForClosestItemInSceneActive = true;
                    }
                }
            }

            //setup any visual stuff here?
            if (spawnerProgressOptions)
            {
                var loadouts = spawnerProgressOptions.gameObject.GetComponents<SpawnerLoadout>();
                var newFBX = newEntity.gameObject.GetComponent<SpawnableItem>();

                if (loadouts != null && loadouts.Length>0)
                {
                    for (int i = 0; i < loadouts.Length; i++) 
                    {
                        loadouts[i].OnSpawned(newFBX);
                    }
                }
            }
        }

        /*
         *
         * Helper function to avoid additional scope / tracking issue if we merge with an existing entity
         */
        public EntityBase DebugGetLastEntitySpawnedOrShared(bool clear)
        {
            var e = lastEntitySpawned ? lastEntitySpawned : existingEntityUsed;
            if (clear)
            {
                lastEntitySpawned = null;
                existingEntityUsed = null;
            }
            return e;
        }


        protected override List<SkinnedMeshRenderer> GetRuntimeSkinnedMeshesForEditorVisualisation()
        {
            SpawnableItem item = TryGetAsSpawnableItem;
            if (item)
            {
                //now we have a hook to the prefab for the entity....
                //we ask for a list of the cosmetics that we would have...

                EntityBase entity = item.GetComponent<EntityBase>();
                if (entity)
                {
                    //we have a chance at a list of skinned meshes...
                    var list = entity.GetRuntimeSkinnedMeshesForEditorVisualisation();
                    var loadouts = GetComponents<SpawnerLoadoutCharacterVisuals>();
                    if (loadouts.Length > 0)
                    {
                        //we need to strip the list of meshes and only select those that are actually ebing referneced by our loadouts...
                        //if we are mimicing normal EntityBase rules....
                        var newList = new List<SkinnedMeshRenderer>();
                        for (int n = 0; n < loadouts.Length; ++n)
                        {
                            //do we have a costume prefab....
                            if (loadouts[n].characterWardrobeOutfit && loadouts[n].characterWardrobeOutfit.mainOutfitFBX)
                            {
                                var possibleRenderers = loadouts[n].characterWardrobeOutfit.mainOutfitFBX.GetComponentsInChildren<SkinnedMeshRenderer>();
                                if (possibleRenderers.Length > 0)
                                {
                                    newList.AddRange(possibleRenderers);
                                }
                            }
                            if (loadouts[n].overrideFbxPrefab)
                            {
                                var possibleRenderers = loadouts[n].overrideFbxPrefab.GetComponentsInChildren<SkinnedMeshRenderer>();
                                if (possibleRenderers.Length > 0)
                                {
                                    newList.AddRange(possibleRenderers);
                                }
                            }
                            if (loadouts[n].loadoutPrefab)
                            {
                                //yay!  legacy...                                         
                                for (int i = 0; i < list.Count; i++)
                                {
                                    if (loadouts[n].loadoutPrefab.skinnedMeshes.Contains(list[i].name.ToLower()))
                                    {
                                        newList.Add(list[i]);
                                    }
                                }
                            }
                        }
                        if (newList.Count > 0)
                        {
                            list = newList;
                        }
                    }

                    if (item.onlyShowThisGeometryInSpawner.Count > 0)
                    {
                        var filtered = new List<SkinnedMeshRenderer>();
                        foreach (var renderer in list)
                        {
                            if (item.onlyShowThisGeometryInSpawner.Contains(renderer.name))
                            {
                                filtered.Add(renderer);
                            }
                        }
                        list = filtered;
                    }

                    return list;
                }
            }
            return new List<SkinnedMeshRenderer>();
        }



#if UNITY_EDITOR
        void OnDrawGizmosSelected()
        {
            if (!occlusion.HasFlag(eOcclusion.EnableWhenPlayerWithinRange)) return;
            Color colour = Color.blue;
            colour.a = 0.05f;
            Gizmos.color = colour;

            Gizmos.DrawSphere(transform.position, occlusionRange);
        }
#endif
    }
}
