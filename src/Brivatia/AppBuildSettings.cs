/*
 * Holds one build profile as an asset: debug flags, the boot scene, the first game scene and the
 * remaining build scenes. InitialiseFrom fills a profile from another profile's debug flags and a
 * SceneCollection's build list. LinearSceneArray flattens the scene fields into an ordered list
 * cached on the AppManagerSomerville singleton, and FindSceneDefinitionFromMasterScene searches
 * that list. BuildType lets the chosen collection override the build kind.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	//-----------------------------------------------------------------------
	[CreateAssetMenu(menuName = "_Somerville/AppBuildSettings")]
	public class AppBuildSettings : ScriptableObject
	{
		[Header("Collection used to build game")]
		public SceneCollection buildCollectionUsed;
		
		[Header("Is debug allowed in this build?")]
		public bool allowDebugOutputInBuild;

		[Header("If debug output allowed then also ...")]
		public bool startWithDebugLogVisible;

		[Header("Give access to debug menus?")]
		public bool allowDebugMenuAccessInBuild;

		[Header("Set this to debug when builds stop working correctly")]
		public bool debugLogAppManager;

		[Header("This is the initial persistant boot scene")]
		public SceneDefinition persistantScene;

		[Header("This is the first scene to load of a new game")]
		public SceneDefinition initialGameScene;

		[Header("and the other scenes needed in build")]
		public List<SceneDefinition> otherScenes;

		public void InitialiseFrom(AppBuildSettings other, SceneCollection collection)
		{
			// Cleared first so a repeat call never appends to an old list. With a null or empty
			// collection otherScenes ends empty and initialGameScene keeps its old value. Example:
			// buildSettings [A, B, C] gives initialGameScene A and otherScenes [B, C].
			otherScenes.Clear();
			if(collection && collection.buildSettings.Count > 0)
			{
				initialGameScene = collection.buildSettings[0];
				for(int i = 1; i < collection.buildSettings.Count; i++)
				{
					otherScenes.Add(collection.buildSettings[i]);
				}
			}
			
			buildCollectionUsed = collection;
			// Only the debug flags come from other; persistantScene is not copied.
			allowDebugMenuAccessInBuild = other.allowDebugMenuAccessInBuild;
			allowDebugOutputInBuild = other.allowDebugOutputInBuild;
			startWithDebugLogVisible = other.startWithDebugLogVisible;
			debugLogAppManager = other.debugLogAppManager;
		}

		public List<SceneDefinition> LinearSceneArray
		{
			get
			{
				AppManagerSomerville appManager = AppManagerSomerville.singleton;
				if(!appManager || !appManager.masterGameDefinition)
				{
					Debug.LogError("Accessing LinearSceneArray outside game!");
					return null;
				}
				// The cache lives on the app manager, not on this asset. The list is built once
				// from whichever settings asset reads it first, and later field edits are not seen
				// until _CachedLinearSceneArrayReady is cleared. Null scenes are skipped.
				if(!appManager._CachedLinearSceneArrayReady)
				{
					List<SceneDefinition> linear = new List<SceneDefinition>();
					if(initialGameScene)
						linear.Add(initialGameScene);

					foreach(SceneDefinition item in otherScenes)
					{
						if(item)
						linear.Add(item);
					}			
					appManager._CachedLinearSceneArray = linear;
					appManager._CachedLinearSceneArrayReady = true;
				}
				return appManager._CachedLinearSceneArray;
			}
		}

		public enum eBuildType
		{
			StandardGame,
			PlayTestVersion,
			TrailerOnlyMode,
		};

		public eBuildType BuildType
		{
			get
			{
				if(buildCollectionUsed && buildCollectionUsed.forceBuildType)
				{
					return buildCollectionUsed.buildType;
				}
				return eBuildType.StandardGame;
			}
		}

		public SceneDefinition FindSceneDefinitionFromMasterScene(StreamableScene mainScene)
		{			
			foreach(SceneDefinition item in LinearSceneArray)				// only really makes sense to test against the build
			{
				if(item && item.mainSceneFile == mainScene)
				{
					return item;
				}
			}
			return null;
		}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
}
