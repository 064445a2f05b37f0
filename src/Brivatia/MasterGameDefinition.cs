/*
 * Top-level game asset tying together progression, versioned entities, the team's scene
 * collections and the build-settings profiles. GetScenes gathers the persistent scene plus every
 * act of every collection. FindSceneFromName and FindCollection search those sources by name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivatia
{
	[CreateAssetMenu(menuName = "_Somerville/MasterGameDefinition")]
	public class MasterGameDefinition : ScriptableObject
	{	
		[Header("Here we define the reload states")]
		public GameProgressionDefinitionMaster gameProgressionDefinitionMaster;

		[Header("Here we define the main characters")]
		public VersionedEntities versionedEntities;

		[Header("Editor Only - This is the scene collections used by the team")]
		public List<SceneCollection> collections;

		[Header("Build Settings - live settings that the game looks at")]
		public AppBuildSettings currentSettings;

		[Header("Settings copied to currentSettings when in editor")]
		public AppBuildSettings editorSettings;
		
		[Header("Settings used when making a final build")]
		public AppBuildSettings finalSettings;

		[Header("Settings used when making a debug build")]
		public AppBuildSettings debugSettings;

		//-----------------------------------------------------------------------
		List<SceneDefinition> allScenesCache = new List<SceneDefinition>();
		public List<SceneDefinition> GetScenes() 
		{
			// allScenesCache is reused, so each call clears and refills the same list, and a list
			// a caller kept from an earlier call changes too. The persistent scene is added first.
			// Acts follow in collection order, skipping nulls and duplicates, including an act
			// equal to the persistent scene.
			allScenesCache.Clear();

			allScenesCache.Add(currentSettings.persistantScene);

			// adding all the scenes in the folders propper, and only those
			for(int i = 0; i < collections.Count; i++)
			{
				if(collections[i])
				{
					for(int j = 0; j < collections[i].acts.Count; j++)
					{
						if(collections[i].acts[j] && !allScenesCache.Contains(collections[i].acts[j]))
						allScenesCache.Add(collections[i].acts[j]);
					}
				}
			}
			return allScenesCache;
		}

		public SceneDefinition FindSceneFromName(string mainScene)
		{
			foreach(SceneDefinition sceneDefinition in GetScenes())
			{
				if(sceneDefinition)
				{
					// Matches either the definition's id or its main scene file name; the first
					// match in GetScenes order wins.
					if(sceneDefinition.id == mainScene || (sceneDefinition.mainSceneFile && sceneDefinition.mainSceneFile.SceneName == mainScene))
						return sceneDefinition;
				}
			}
			return null;
		}

		public SceneCollection FindCollection(string collectionName)
		{
			collectionName = collectionName.ToLower();

			foreach(SceneCollection collection in collections)
			{
				// Case-insensitive suffix match on the asset name, first hit in list order: "act1"
				// matches a collection named "Team_Act1".
				if(collection && collection.name.ToLower().EndsWith(collectionName))
				{
					return collection;
				}
			}
			return null;
		}
	}
}
