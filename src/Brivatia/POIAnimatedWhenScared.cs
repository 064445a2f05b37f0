/*
 * Gates the base look-around on the player's scared value with hysteresis. It turns on when scared
 * reaches the activate threshold and turns off only below the lower deactivate threshold.
 */
using UnityEngine;

namespace brivatia
{
	public class POIAnimatedWhenScared : POIAnimated
	{
		[Header("When does the player activate this POI")]
		public float emotionScaredActivateThreshold = 0.25f;
		public float emotionScaredDeactivateThreshold = 0.1f;
		
		private bool isActive;
		
		public override bool IsActive => isActive && base.IsActive;

		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			float scaredValue = 0.0f;
			if (AppManagerSomerville.singleton.globalPlayerSettings.useLocalScaredPOI && AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				scaredValue = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.emotionScared;
			}

			if (isActive)
			{
				if (scaredValue < emotionScaredDeactivateThreshold)
				{
					// Switching off waits for the base delay phase, so a running sequence of
					// targets finishes first.
					if (delaying)
					{
						isActive = false;
					}
				}
			}
			else
			{
				if (scaredValue >= emotionScaredActivateThreshold)
				{
					isActive = true;
				}
			}
		}
	}
}
