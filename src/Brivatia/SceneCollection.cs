/*
 * Component listing a team collection: all its acts, the scenes used for a build, favourites, and
 * an optional forced build type read by AppBuildSettings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	//-----------------------------------------------------------------------
	public class SceneCollection : MonoBehaviour
	{
		[Header("Does this collection force the build to a specific type?")]
		public bool forceBuildType;			// editor ui specific
		
		[ConditionalHide("forceBuildType")]
		public AppBuildSettings.eBuildType buildType;

		[Header("All my scenes")]
		public List<SceneDefinition> acts;

		[Header("Scenes in my build - if I made one")]
		public List<SceneDefinition> buildSettings;

		[Header("Favourites")]
		public List<SceneDefinition> favourites;

		//---------------------------------------------------------------------		
		private int CountEntries(SceneDefinition scene)
		{
			int count = 0;
			for(int i = 0; i < acts.Count; i++)
			{
				if(acts[i] == scene)
				{
					count++;
				}
			}
			return count;
		}

		private void PurgeCollection()
		{
			int i = 0;
			// Removes nulls and every duplicate except the last occurrence, because an entry is
			// dropped while a later copy still makes its count exceed one. Example: [A, B, A]
			// becomes [B, A], so calling TryAdd with an existing scene moves it to the end.
			while(i < acts.Count)
			{
				if(acts[i] == null)
				{
					acts.RemoveAt(i);
				}
				else if(CountEntries(acts[i]) > 1)
				{
					acts.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		public void TryAdd(SceneDefinition scene)
		{
			acts.Add(scene);
			PurgeCollection();
		}
	}
}
