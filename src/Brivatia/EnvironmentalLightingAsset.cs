/*
 * Names the key light and skybox material that EnvironmentLightingState.CreateFrom reads, and on
 * Start adds HDAdditionalLightData to each active Light on its object or its children that lacks
 * one.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace brivatia
{
	public class EnvironmentalLightingAsset : MonoBehaviour
	{
		[Header( "Lights In Scene" )]
		public Light keyLight;

		[Header( "Skybox" )]
		public Material skybox;

		void Start()
		{
			EnsureSetupCorrectly();
		}

		private bool EnsureSetupCorrectly()
		{
			bool correctionOccurred = false;
			var lights = GetComponentsInChildren<Light>();
			for( int i = 0; i < lights.Length; i++ )
			{
				// The return value reports whether any component was added, and Start does not use
				// it.
				if( lights[i].gameObject.GetComponent<HDAdditionalLightData>() == null )
				{
					lights[i].gameObject.AddComponent<HDAdditionalLightData>();
					correctionOccurred = true;
				}
			}
			return correctionOccurred;
		}
	}
}
