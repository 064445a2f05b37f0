/*
 * Brightens a light and blends its material in two stages. Proximity moves both from the default
 * to the passive levels, and active intensity moves them from the passive to the maximum levels.
 * Leaving the zone restores the defaults. With canOvercharge set, holding full intensity for
 * timeToOvercharge seconds plays the overcharge particles, resets the light and disables the
 * component.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetStreetLight : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private new Light light;
		[SerializeField] private float defaultLightIntensity;
		[SerializeField] private float passiveLightIntensity = 1;
		[SerializeField] private float maxLightIntensity = 10;
		[SerializeField] private Renderer rend;
		[SerializeField] private Material defaultMaterial;
		[SerializeField] private Material passiveLightMaterial;
		[SerializeField] private Material maxLightMaterial;

		[SerializeField] private bool canOvercharge;
		[SerializeField, ConditionalHide("canOvercharge")] private float timeToOvercharge = 2;
		[SerializeField, ConditionalHide("canOvercharge")] private ParticleSystem overchargeFX;

		private float maxPowerTime;
		private float currentIntensity;


		#endregion

		#region Protected Methods
		protected override void TriggerPassiveEffect (float proximity, float deltaTime) 
		{
			light.intensity = Mathf.Lerp(defaultLightIntensity, passiveLightIntensity, proximity);
			rend.material.Lerp(defaultMaterial, passiveLightMaterial, proximity);
		}

		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			light.intensity = Mathf.Lerp(passiveLightIntensity, maxLightIntensity, intensity);
			rend.material.Lerp(passiveLightMaterial, maxLightMaterial, intensity);
			// Any call below full intensity resets maxPowerTime, so full power must be held
			// without a break. With timeToOvercharge 2, 1.5 s at full power and then one call at
			// 0.9 starts the count over.
			if (canOvercharge && intensity >= 1)
			{
				maxPowerTime += deltaTime;
				if (maxPowerTime >= timeToOvercharge)
				{
					light.intensity = defaultLightIntensity;
					rend.material = defaultMaterial;
					overchargeFX.Play();
					enabled = false; 
				}
			}
			else
			{
				maxPowerTime = 0;
			}
		}

		protected override void OnStopActiveEffect (bool stillInZone) 
		{
			if(!stillInZone)
			{
				light.intensity = defaultLightIntensity;
				rend.material = defaultMaterial;
			}
		}
		#endregion
	}
}
