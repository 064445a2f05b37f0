/*
 * Once the game and main player are ready, gives a set of entities follow targets taken from the
 * path transforms. The entities are either resolved from existing references or spawned at those
 * path points. Update retries every frame until a pass reports completion, then disables the
 * component.
 */
using Cinemachine;
using HinterlandMsg;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/*
		
		This file controls a group of entities that 'move' and are autonomous. 

	*/
	public class SimpleMoverGroupControl : MonoBehaviour
	{
		public List<Transform> paths;
        public List<Object> entitiesToControl;
        public List<AssetTagID> entitiesToSpawn;
		public enum eMode
        {
            SpawnEntitesAtTarget,
            UseExistingEntities,
		}
        public eMode mode = eMode.UseExistingEntities;


        // Update is called once per frame
        void Update()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
				return;

			// Without paths there is nothing to assign. This also prevents the modulo by zero
			// below.
			if (paths.Count == 0)
				return;

			bool completed = false;
			switch (mode)
			{
				case eMode.SpawnEntitesAtTarget:
					completed = SpawnEntities();
					break;
				case eMode.UseExistingEntities:
					completed = SetupExistingEntities();
					break;
			}
		

			if (completed)
			{
				this.enabled = false;
			}
		}

        bool SetupExistingEntities()
        {
            List<EntityBase> entities = ReferencingUtils.ResolveListOfItems<EntityBase>(entitiesToControl);
			// Returns false when nothing resolves yet, so Update tries again next frame instead of
			// disabling.
			if (entities.Count == 0)
				return false;
		
			for(int i=0; i < entities.Count; ++i)
			{
				EntityBase entity = entities[i];
				if(entity)
				{
					// Paths are handed out round-robin. With five entities and two paths, the
					// targets go 0,1,0,1,0.
					GameObject target = paths[i % paths.Count].gameObject;

					SetUpTarget(entity, target);
				}
			}
			return true;
		}

		bool SpawnEntities()
		{
			MasterGameDefinition masterGameDefinition = AppManagerSomerville.MasterGameDefinition;
			VersionedEntities versionedEntities = masterGameDefinition ? masterGameDefinition.versionedEntities : null;
			// Without the game definition's entity table nothing can spawn, so the attempt is
			// repeated next frame.
			if (!versionedEntities)
				return false;

			List<EntityBase> spawnedEntities = new List<EntityBase>();
			for (int i = 0; i < entitiesToSpawn.Count; ++i)
			{
            
                if (entitiesToSpawn[i])
				{
                    // Entity i is spawned at the position and rotation of path i modulo the path
                    // count.
                    Transform trans = paths[i % paths.Count];

                    EntityBase entity = AppManagerSomerville.Helper_SpawnEntity(versionedEntities.FindEntityPrefab(entitiesToSpawn[i]),
                        trans.position, trans.rotation, null, false);
					
					if (entity)
						spawnedEntities.Add(entity);

				}
			
			}

			// Targets are indexed by position in spawnedEntities, so an empty slot or failed spawn
			// shifts the path chosen for later entities.
			for (int i = 0; i < spawnedEntities.Count; ++i)
			{
				EntityBase entity = spawnedEntities[i];
				if(entity)
				{
					GameObject target = paths[i % paths.Count].gameObject;

					SetUpTarget(entity, target);
				}
			}
			// Returns true even if no entity spawned, so the component disables after a single
			// spawn pass.
			return true;
		}

		void SetUpTarget(EntityBase entity, GameObject target)
		{

			// Entities without this navigation component are left without a target.
			EntityComponentAINavigationInteractionBehaviours enav = entity.GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
			if (enav)
			{
				enav.SetFollowTarget(target, false);
			}
		}
	}
}
