using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Player tuning shared by the whole game, held by the app manager: the debug controller display,
	/// the POI look settings per priority, and the markers placed ahead of a mantel.
	/// </summary>
	[CreateAssetMenu(menuName = "Brivatia/GlobalPlayerSettings")]
	public class GlobalPlayerSettings : ScriptableObject
	{
		/// <summary>
		/// The auto loco zone prefab spawned for interactions of one style.
		/// </summary>
		[Serializable]
		public class AutoLocoPrefab
		{
			public CharacterItemInteractionBase.eAutoLocoStyle style;
			public AutoLocoInteractionZone prefab;
		}

		[Header("Debug controller display: screen position (0 to 1), size and depth from the camera")]
		public Vector2 debugControllerScreenPosition;
		public float debugControllerDisplaySize;
		public float debugControllerDisplayDepth;

		/// <summary>
		/// One entry per POIBase.ePriority, indexed by the priority's value.
		/// </summary>
		[Header("POI look settings, one per POI priority (Low, Medium, High, Maximum)")]
		public POISettings[] poiSettingsArray = new POISettings[4];

		[Header("Scared POIs react to the player's own scared emotion")]
		public bool useLocalScaredPOI;

		[Header("POI placed on the predicted mantel spot")]
		public bool usePreMantelPOI;
		public GameObject preMantelPOIPrefab;
		public Vector3 preMantelPOIOffset;
		public Vector2 preMantelPOIValidDistanceRange;
		public Vector2 preMantelPOIValidHeightRange;

		[Header("IK pose placed on the predicted mantel spot")]
		public bool usePreMantelIKPose;
		public GameObject preMantelIKPosePrefab;
		public Vector3 preMantelIKPoseOffset;
		public Vector2 preMantelIKPoseValidDistanceRange;
		public Vector2 preMantelIKPoseValidHeightRange;

		[Header("Auto loco zone prefabs, by interaction style")]
		public List<AutoLocoPrefab> autoLocoPrefabs = new List<AutoLocoPrefab>();

		/// <summary>
		/// The prefab listed for the style, or null when none is.
		/// </summary>
		public AutoLocoInteractionZone FindAutoLocoPrefab(CharacterItemInteractionBase.eAutoLocoStyle style)
		{
			for (int i = 0; i < autoLocoPrefabs.Count; i++)
			{
				if (autoLocoPrefabs[i] != null && autoLocoPrefabs[i].style == style)
				{
					return autoLocoPrefabs[i].prefab;
				}
			}

			return null;
		}
	}
}
