/*
 * Holds two lighting assets and a blend value, limited to 0 to 1 in the inspector, on a component
 * that also runs in edit mode.
 */
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	public class EnvironmentalLightingEditorOnly : MonoBehaviour
	{
		private static EnvironmentalLightingEditorOnly instance;
		public bool UpdateThisFrame { get; set; } = false;

		public EnvironmentalLightingAsset presetA;
		[Range( 0, 1 )]
		public float liveBlend;
		public EnvironmentalLightingAsset presetB;
		private float lastLiveBlend;

		private void Update()
		{
		}
	}
}
