using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// The entity prefabs the game spawns from, looked up by their AssetTagID or by name. One entry,
	/// at missingEntityId, is the stand-in entity used where a prefab has gone missing, so spawners
	/// can tell they point at it.
	/// </summary>
	[CreateAssetMenu(menuName = "Brivatia/VersionedEntities")]
	public class VersionedEntities : ScriptableObject
	{
		[Header("Entity prefabs in use")]
		public List<EntityBase> entitiesInUse = new List<EntityBase>();

		[Header("Index in entitiesInUse of the entity standing in for a missing one")]
		public int missingEntityId;

		/// <summary>
		/// The first prefab whose AssetTagID is id; null when there is none (or id is null).
		/// </summary>
		public EntityBase FindEntityPrefab(AssetTagID id)
		{
			if (id == null)
			{
				return null;
			}

			for (int i = 0; i < entitiesInUse.Count; i++)
			{
				EntityBase entity = entitiesInUse[i];
				if (entity && id.MatchesTag(entity.assetTagID))
				{
					return entity;
				}
			}

			return null;
		}

		/// <summary>
		/// The first prefab named entityName; null when there is none.
		/// </summary>
		public EntityBase FindEntityPrefab(string entityName)
		{
			if (string.IsNullOrEmpty(entityName))
			{
				return null;
			}

			for (int i = 0; i < entitiesInUse.Count; i++)
			{
				EntityBase entity = entitiesInUse[i];
				if (entity && entity.name == entityName)
				{
					return entity;
				}
			}

			return null;
		}
	}
}
