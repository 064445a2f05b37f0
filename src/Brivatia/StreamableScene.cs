using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using System;

namespace brivatia
{
	public class StreamableScene : MonoBehaviour
	{
		[HeaderAttribute("This should contain the reference to the scene - required by Editor to build game")]
		public UnityEngine.Object sceneAsset;
		[HeaderAttribute("If this is a master scene, add all the sub scenes here")]
		public List<StreamableScene> subScenes;
		[HeaderAttribute("If this is a master scene, but has no sub scenes set this so it gets debug rendered nicely")]
		public bool treatAsMasterScene;

		public enum eType
		{
			NonPersistant,  // This scene will only be loaded temporarily and needs to decide what to do with Persistence data it shares with others
			Persistant,     // This scene remains loaded the whole time (AND IS THE ONLY SCENE SO FLAGGED!)
		}

		public eType type;

		/// <summary>
		/// True when flagged by hand or when any sub scene is listed; throws if subScenes is null,
		/// so keep the list serialized.
		/// </summary>
		public bool IsMasterScene
		{
			get
			{
				return treatAsMasterScene || subScenes.Count > 0;
			}
		}

		public bool HasSubScenes
		{
			get
			{
				return subScenes.Count > 0;
			}
		}

		/// <summary>
		/// Uses the GameObject name, so renaming the object changes the scene name reported.
		/// </summary>
		public string SceneName
		{
			get
			{
				return name;
			}
		}

	}
}
