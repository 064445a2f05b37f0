/*
 * Tracks the game's entities in three lists and drives their per-frame callbacks from outside
 * update hooks. Spawning goes through SpawnMaster or the SpawnHelper overloads. A prefab carrying
 * an EntityBase is routed to SpawnEntity, and anything else is instantiated directly. Spawned
 * entities wait in newEntities and join activeEntities at the next OnUpdate with a positive
 * elapsed time. Destruction is also deferred: RequestDestroyEntity queues into killEntities, and
 * PurgeDeadEntities later calls OnDestroyed and destroys the GameObject. Tag lookups scan active
 * entities before pending ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu( "brivatia/Entity/EntityManager" )]
    public class EntityManager : MonoBehaviour
    {
        public bool debugReportEnabled = false;
        public string debugReportOnEntitiesNamed = "";

        /// <summary>
        /// Used only by the AssetTagID overload of SpawnHelper to turn an ID into a prefab.
        /// </summary>
        public VersionedEntities versionedEntities;
        /// <summary>
        /// Default parent for entities made by SpawnEntity when no optionalParent is given.
        /// </summary>
        public Transform EntityParent;
        /// <summary>
        /// Default parent for non-entity spawns, and the only hierarchy TryFindSpawnedItem
        /// searches.
        /// </summary>
        public Transform SpawnedItemParent;

        // Stuff to spawn
        private List<EntityBase> newEntities = new List<EntityBase>();
        /// <summary>
        /// Entities queued for destruction; RequestDestroyEntity keeps it free of duplicates and
        /// PurgeDeadEntities empties it.
        /// </summary>
        private List<EntityBase> killEntities = new List<EntityBase>();
        /// <summary>
        /// Entities that receive update callbacks; GetAll hands out this list itself, so holders
        /// see later changes.
        /// </summary>
        private List<EntityBase> activeEntities = new List<EntityBase>();

        /// <summary>
        /// An unknown ID returns null without posting an error, unlike the prefab overload.
        /// </summary>
        public SpawnableItem SpawnHelper( AssetTagID prefabID, Vector3 position, Quaternion rotation, Transform optionalParent = null, bool hidden = false, AssetTagID overrideEntityAssetID = null )
        {
            SpawnableItem prefab = versionedEntities.FindEntityPrefab( prefabID );
            if ( prefab )
            {
                return SpawnHelper( prefab, position, rotation, optionalParent, hidden, overrideEntityAssetID );
            }
            return null;
        }

        /// <summary>
        /// The order of checks matters. A prefab with SpawnableItem goes through SpawnHelper, which
        /// checks again for EntityBase. One with only EntityBase goes straight to SpawnEntity.
        /// Anything else is plainly instantiated, gets no OnSpawned call and is not tracked.
        /// </summary>
        public GameObject SpawnMaster( GameObject prefab, Vector3 position, Quaternion rotation, Transform optionalParent = null, bool hidden = false, AssetTagID overrideEntityAssetID = null )
        {
            if ( prefab == null )
            {
                DebugManager.PostError( "Unabled to spawn entity !" );
                return null;
            }

            // I am a generic holder for something else or of nothing
            SpawnableItem spawnable = prefab.GetComponent<SpawnableItem>();
            if ( spawnable )
            {
                SpawnableItem item = SpawnHelper( spawnable, position, rotation, optionalParent, hidden, overrideEntityAssetID );
                if ( null == item )
                {
                    return null;
                }
                return item.gameObject;
            }

            // Honor override
            // Assume callers protect thenselfs from deep recursion if !entityPrefab
            EntityBase entityPrefab = prefab.GetComponent<EntityBase>();
            if ( entityPrefab )
            {
                // SpawnEntity's EntityBase result is assigned to a SpawnableItem, so EntityBase is
                // a SpawnableItem here.
                SpawnableItem item = SpawnEntity( entityPrefab, position, rotation, optionalParent, hidden, overrideEntityAssetID );
                if ( null == item )
                {
                    return null;
                }
                return item.gameObject;
            }

            // In this plain path hidden and overrideEntityAssetID have no effect.
            return Object.Instantiate( prefab, position, rotation, optionalParent ? optionalParent : SpawnedItemParent );
        }

        public SpawnableItem SpawnHelper( SpawnableItem prefab, Vector3 position, Quaternion rotation, Transform optionalParent = null, bool hidden = false, AssetTagID overrideEntityAssetID = null )
        {
            if ( prefab == null )
            {
                DebugManager.PostError( "Unabled to spawn entity !" );
                return null;
            }

            // Entities must be tracked in the manager's lists, so a SpawnableItem that is also an
            // EntityBase is diverted to SpawnEntity instead of being instantiated here.
            EntityBase testEntity = prefab.GetComponent<EntityBase>();
            if ( testEntity )
            {
                return SpawnEntity( testEntity, position, rotation, optionalParent, hidden, overrideEntityAssetID );
            }

            // Actual spawnable item
            SpawnableItem spawnable = Object.Instantiate( prefab, position, rotation, optionalParent ? optionalParent : SpawnedItemParent );
            // Keeping the prefab's exact name is what lets TryFindSpawnedItem match spawned items
            // by string equality.
            spawnable.name = prefab.name; // Removes the numbering from having several spawned

            spawnable.OnSpawned( hidden );
            return spawnable;
        }

        /// <summary>
        /// The entity is instantiated at once but only queued in newEntities. It gets no update
        /// callbacks until OnUpdate moves it to activeEntities, though FindFirstEntity,
        /// FindEntities and IsEntityKnown see it straight away.
        /// </summary>
        public EntityBase SpawnEntity( EntityBase prefab, Vector3 position, Quaternion rotation, Transform optionalParent = null, bool hidden = false, AssetTagID overrideEntityAssetID = null, EntitySpawner spawner = null )
        {
            EntityBase entity = Instantiate( prefab, position, rotation, optionalParent ? optionalParent : EntityParent );

            if ( HelperEditorSettings.DebugShowEntityDebug )
            {
                DebugManager.PostMessage( "Spawning " + prefab.name + " @ " + position );
            }

            if ( entity != null )
            {
                entity.name = prefab.name; // Removes the numbering from having several spawned

                // A null override keeps the prefab's own assetTagID.
                if ( overrideEntityAssetID )
                {
                    entity.assetTagID = overrideEntityAssetID;
                }

                newEntities.Add( entity ); // This will be spawned next update

                // Add name of spawner if it exists
                if ( spawner )
                {
                    // SpawnDatabase is told about the entity before any OnSpawned call below.
                    SpawnDatabase.OnItemPreSpawned( spawner, entity.gameObject );
                }

                // When a SpawnableParent is present only it receives OnSpawned; the entity's own
                // OnSpawned is not called here.
                SpawnableParent spawnableParent = entity.GetComponent<SpawnableParent>(); // Meta entity? child needs to call spawabled on its parent entity
                if ( spawnableParent )
                {
                    spawnableParent.OnSpawned( hidden );
                }
                else
                {
                    entity.OnSpawned( hidden ); // Mobs, vehicles, etc
                }
            }

            return entity;
        }

        // Prefab can be the brivatia entity or a given object
        public void TriggerDestroyGameObject( GameObject gameItem )
        {
            // Any entity found in the hierarchy is queued for destruction through the manager, so
            // its lists are updated, and then the whole object is destroyed.
            EntityBase[] found = gameItem.GetComponentsInChildren<EntityBase>();
            // Each entity found is queued for destruction and an error dialog is posted for it.
            for ( int i = 0; i < found.Length; ++i )
            {
                RequestDestroyEntity( found[i] );
                DebugManager.PostErrorDialog( "Bad destroy command found", "Trying to destroy gameObject that contains an entity - this is not a good idea " + found[i] );
            }

            // Unity's Destroy takes effect at the end of the frame; the entities queued above stay
            // in the lists until the next purge.
            if ( gameItem )
            {
                Destroy( gameItem );
            }
        }

        // Make me go away
        public void RequestDestroyEntity( EntityBase entity )
        {
            // Keeping killEntities unique stops PurgeDeadEntities from calling OnDestroyed twice
            // on one entity.
            if ( killEntities.Contains( entity ) == false )
            {
                killEntities.Add( entity );
            }

            // An entity killed before its first OnUpdate never reaches activeEntities, yet it
            // still gets OnDestroyed at the purge.
            if ( newEntities.Contains( entity ) )
            {
                newEntities.Remove( entity );
            }
        }

        public void OnStartGame()
        {
            // Nothing
        }

        public void OnShutdownGame()
        {
            // Purges at once and posts no report messages.
            KillAll( true, false );
        }

        /// <summary>
        /// Only activeEntities is queued, so entities still in newEntities are not killed. With
        /// purgeImmediate false, the queued ones go at the next OnUpdate.
        /// </summary>
        public void KillAll( bool purgeImmediate, bool report )
        {
            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                EntityBase entity = activeEntities[i];
                if ( report
                    && null != entity
                    && HelperEditorSettings.DebugShowEntityDebug )
                {
                    DebugManager.PostMessage( "Purge - Killing " + entity.name );
                }
                // Null entries are queued too; PurgeDeadEntities just removes them from
                // activeEntities.
                RequestDestroyEntity( entity );
            }

            if ( purgeImmediate )
            {
                PurgeDeadEntities();
            }
        }

        /// <summary>
        /// Drops entries that became null because they were destroyed without RequestDestroyEntity,
        /// posting an error for each.
        /// </summary>
        private void CheckBadData()
        {
            List<EntityBase> clone = new List<EntityBase>( activeEntities );
            for ( int i = 0; i < clone.Count; ++i )
            {
                // Walks indices backwards so RemoveAt never shifts an entry still to be checked.
                // For example, three entries are visited as 2, 1, 0. The clone only fixes the loop
                // count.
                int entrySize = clone.Count - i - 1;
                if ( activeEntities[entrySize] == null )
                {
                    DebugManager.PostError( "Entity has been destroyed in unexpected way!" );
                    activeEntities.RemoveAt( entrySize );
                }
            }
        }

        /// <summary>
        /// An active entity queued for kill still counts as known until the purge removes it.
        /// </summary>
        public bool IsEntityKnown( EntityBase entity )
        {
            return activeEntities.Contains( entity ) || newEntities.Contains( entity );
        }

        /// <summary>
        /// For entities that did not come through SpawnEntity. OnSpawned(false) is called even if a
        /// SpawnableParent exists, and there is no duplicate check, so two calls add the entity
        /// twice.
        /// </summary>
        public void OnNonSpawnedEntity( EntityBase entity )
        {
            entity.OnSpawned( false );    // Pretend we are spawned
            newEntities.Add( entity );
        }

        /// <summary>
        /// Each frame runs in this order: purge kills, drop destroyed entries, merge pending
        /// entities, stage A for all, then stage B for all.
        /// </summary>
        public void OnUpdate( float elapsed )
        {
            if ( HelperEditorSettings.DebugDisableAllEntityUpdates )
            {
                return;
            }

            // A zero or negative step skips everything, including purge and merge, so pending
            // spawns and kills wait.
            if ( elapsed <= 0f )
            {
                return;
            }

            PurgeDeadEntities();

            CheckBadData();

            // Add new guys now
            if ( newEntities.Count > 0 )
            {
                // Entities spawned during the stage callbacks land in newEntities, not in the list
                // being iterated, and start on a later frame.
                activeEntities.AddRange( newEntities );
                newEntities.Clear();
            }

            // Update with timer and input (before collision tests)
            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                // Every entity finishes stage A before any entity runs stage B.
                activeEntities[i].OnUpdateStageA( elapsed );
            }

            // Update with input
            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                activeEntities[i].OnUpdateStageB( elapsed );
            }
        }

        /// <summary>
        /// Uses Time.fixedDeltaTime rather than a passed-in step; null entries are skipped and
        /// pending entities get no call.
        /// </summary>
        public void OnFixedUpdate()
        {
            if ( HelperEditorSettings.DebugDisableAllEntityUpdates )
            {
                return;
            }
            // We do not run alongside physics frame rate, so compensate our elapsed
            float elapsed = Time.fixedDeltaTime;
            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                EntityBase entity = activeEntities[i];
                if ( !entity )
                {
                    continue;
                }
                entity.OnFixedUpdate( elapsed );
            }
        }

        /// <summary>
        /// The whole pre-late pass finishes before any OnLateUpdate runs.
        /// </summary>
        public void OnLateUpdate( float elapsed )
        {
            if ( HelperEditorSettings.DebugDisableAllEntityUpdates )
            {
                return;
            }
            // All state (game logic only)
            if ( elapsed <= 0f )
            {
                return;
            }

            // Prepare
            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                EntityBase entity = activeEntities[i];
                if ( !entity )
                {
                    continue;   // Some entities meta parent do not have any behviour
                }
                entity.OnPreLateUpdate( elapsed );
            }

            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                EntityBase entity = activeEntities[i];
                if ( !entity )
                {
                    continue;   // Some entities meta parent do not have any behaviour
                }
                entity.OnLateUpdate( elapsed );
            }
        }

        /// <summary>
        /// Unlike the other hooks, this one is not gated by the debug flag or an elapsed time.
        /// </summary>
        public void OnCameraPreRender()
        {
            // Prepare
            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                EntityBase entity = activeEntities[i];
                if ( !entity )
                {
                    continue;   // Some entities meta parent do not have any behaviour
                }
                entity.OnCameraPreRender();
            }
        }

        /// <summary>
        /// If the entity is not queued for kill, it leaves activeEntities now without OnDestroyed.
        /// If it is queued, it stays for PurgeDeadEntities to handle. Either way it leaves
        /// newEntities.
        /// </summary>
        public void OnEntityDeathCheckRemovedCorrectly( EntityBase entity )
        {
            if ( killEntities.Contains( entity ) == false )
            {
                if ( activeEntities.Contains( entity ) )
                {
                    activeEntities.Remove( entity );
                }
            }

            if ( newEntities.Contains( entity ) )
            {
                newEntities.Remove( entity );
            }
        }

        /// <summary>
        /// Each queued entity is removed from activeEntities first, even if already destroyed; live
        /// ones get OnDestroyed before their GameObject is destroyed.
        /// </summary>
        private void PurgeDeadEntities()
        {
            for ( int i = 0; i < killEntities.Count; ++i )
            {
                EntityBase entity = killEntities[i];

                activeEntities.Remove( entity );
                // Unity's overloaded bool is false for destroyed objects, so those only leave the
                // list.
                if ( !entity )
                {
                    continue;
                }

                entity.OnDestroyed();
                if ( entity.gameObject )
                {
                    Destroy( entity.gameObject );
                }
            }

            killEntities.Clear();
        }

        /// <summary>
        /// Returns the first tag match, checking active entities before pending ones. Entities
        /// without an assetTagID are skipped, and null is returned when nothing matches.
        /// </summary>
        public EntityBase FindFirstEntity( AssetTagID tag )
        {
            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                EntityBase entity = activeEntities[i];
                if ( entity.assetTagID
                    && entity.assetTagID.MatchesTag( tag ) )
                {
                    return entity;
                }
            }

            for ( int i = 0; i < newEntities.Count; ++i )
            {
                EntityBase entity = newEntities[i];
                if ( entity.assetTagID
                    && entity.assetTagID.MatchesTag( tag ) )
                {
                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list with active matches first, then pending ones; it is empty when
        /// nothing matches.
        /// </summary>
        public List<EntityBase> FindEntities( AssetTagID tag )
        {
            List<EntityBase> found = new List<EntityBase>();
            for ( int i = 0; i < activeEntities.Count; ++i )
            {
                EntityBase entity = activeEntities[i];
                if ( entity.assetTagID
                    && entity.assetTagID.MatchesTag( tag ) )
                {
                    found.Add( entity );
                }
            }

            for ( int i = 0; i < newEntities.Count; ++i )
            {
                EntityBase entity = newEntities[i];
                if ( entity.assetTagID
                    && entity.assetTagID.MatchesTag( tag ) )
                {
                    found.Add( entity );
                }
            }

            return found;
        }


        /// <summary>
        /// Only searches under SpawnedItemParent, with case-sensitive exact equality on the name
        /// set at spawn. Entities parented elsewhere are not found, and GetComponentsInChildren
        /// skips inactive objects by default.
        /// </summary>
        public SpawnableItem TryFindSpawnedItem( string prefabName )    // Can't just use stock version as underscores in name result in irrelevant parts    
        {
            SpawnableItem[] searchSpawned = SpawnedItemParent.gameObject.GetComponentsInChildren<SpawnableItem>();
            for ( int i = 0; i < searchSpawned.Length; ++i )
            {
                SpawnableItem item = searchSpawned[i];
                if ( item.name.Equals( prefabName ) )
                {
                    return item;
                }
            }

            return null;
        }


        /// <summary>
        /// Destroys the first match directly, bypassing killEntities; returns false when no item
        /// has that name.
        /// </summary>
        public bool TryKillSpawnedItem( string prefabName )
        {
            SpawnableItem spawned = TryFindSpawnedItem( prefabName );
            if ( spawned )
            {
                Destroy( spawned.gameObject );
                return true;
            }

            return false;
        }


        public List<EntityBase> GetAll()
        {
            return activeEntities;
        }

    }
}
