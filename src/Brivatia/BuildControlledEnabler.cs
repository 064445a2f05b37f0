/*
 * Keeps listed objects switched off in built scenes and turns them back on after load. Normally it
 * enables one per frame while the game is ready and streaming is idle, or all at once in Awake if
 * the screen is fully faded out. ProcessSceneOnBuild finds the active enablers in a scene and has
 * each deactivate its list, returning the total count. Once every entry has been visited, the
 * script disables itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
	public class BuildControlledEnabler : MonoBehaviour
	{
		[Header("Objects added here will be disabled during a build - and re-enabled when fps allows after scene loads")]
		public List<GameObject> controlledObjects;
		
		private float age = 0f;
		private int currentIndex = 0;
		private int totalEnabled;

		public static int ProcessSceneOnBuild(Scene scene)
		{
			int totalDisabled = 0;
			var rootObjs = scene.GetRootGameObjects();
			if (rootObjs.Length > 0)
			{
				foreach (var rootObj in rootObjs)
				{
					// Passing false skips enablers on inactive objects, so their lists are left as
					// they are.
					var tmpArr = rootObj.GetComponentsInChildren<BuildControlledEnabler>(false);
					foreach (var bce in tmpArr)
					{
						totalDisabled += bce.DoBuildStep();
					}
				}

				if (totalDisabled > 0)
				{
					Debug.Log(string.Format("ProcessSceneOnBuild {0} disabled x{1} objects.", scene.name, totalDisabled));
				}
			}

			return totalDisabled;
		}

		public int DoBuildStep()
		{
			int disabled = 0;
			
			// Null entries are skipped and not counted.
			for(int i = 0; i < controlledObjects.Count; i++)
			{
				var go = controlledObjects[i];
				if (go)
				{
					Utils.EnsureActive(go, false);
					disabled++;
				}
			}
			
			return disabled;
		}
		
		void Awake()
		{
			// Behind a full fade, entries are enabled back to back until DoNextUpdate reports the
			// script disabled.
			if (AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut())
			{
				for (int i = 0; i < controlledObjects.Count; i++)
				{
					if (!DoNextUpdate())
					{
						break;
					}
				}
			}
		}

		private void Update()
		{
			age += Time.deltaTime;

			if (AppManagerSomerville.IsGameReady && !AppManagerSomerville.singleton.streamManager.IsBusy())
			{
				DoNextUpdate();
			}
		}

		private bool DoNextUpdate()
		{
			// Each call visits one entry, and a null entry still uses up the call. Example: three
			// entries with one null take three calls and end with totalEnabled at 2.
			if (currentIndex < controlledObjects.Count)
			{
				var objToEnable = controlledObjects[currentIndex];
				if (objToEnable)
				{
					totalEnabled++;
					EnableObject(objToEnable);
					
					if (HelperEditorSettings.DebugShowStreamingDebug)
					{
						DebugManager.PostMessage($"{name} enabled x{objToEnable.name} @ {age}s");
					}
				}

				currentIndex++;
			}
			
			if (currentIndex >= controlledObjects.Count)
			{
				if (HelperEditorSettings.DebugShowStreamingDebug)
				{
					DebugManager.PostMessage($"{name} completed - enabled {totalEnabled} of {controlledObjects.Count} @ {age}s");
				}
				
				enabled = false;
			}

			// Returns false once the list is done, which ends the Awake loop.
			return enabled;
		}
		
		void EnableObject(GameObject item)
		{
			Utils.EnsureActive(item, activeIn: true);
		}
	}
}
