/*
 * Asks the global lighting manager once per enable to switch to its lighting asset, waiting in
 * Update until the asset is set, the game is ready and the manager is valid.
 */
using UnityEngine;
using Brivatia;

namespace brivatia
{
	public class EnvironmentalLightingTrigger : MonoBehaviour
	{
		public EnvironmentalLightingAsset settings;
		public bool useBlendPeriod;
		[ConditionalHide( "useBlendPeriod", ConditionalHideAttribute.Comparer.NotEqual, 0 )]
		public float blendPeriod;
		[ConditionalHide( "useBlendPeriod", ConditionalHideAttribute.Comparer.NotEqual, 0 )]
		public EaseTypes easeType = EaseTypes.Ease;

		private bool doTrigger = true;

		private void OnEnable()
		{
			doTrigger = true;
		}

		void Update()
		{
			if( doTrigger && settings && AppManagerSomerville.IsGameReady && GlobalEnvironmentalLightingManager.IsValid )
			{
				// When useBlendPeriod is off, a period of 0 is passed whatever blendPeriod holds.
				GlobalEnvironmentalLightingManager.Instance.TriggerCustom( settings, useBlendPeriod ? blendPeriod : 0, easeType );
				doTrigger = false;
			}
		}
	}
}
