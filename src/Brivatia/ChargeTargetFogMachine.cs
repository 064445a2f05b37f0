/*
 * Shakes a rumble pivot around its start position in proportion to proximity during the passive
 * effect. It plays the fog particles from the first active call until the active effect stops.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetFogMachine : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private ParticleSystem fog;

		[Header("Light rumble when John gets close")]
		[SerializeField] private Transform rumblePivot;
		[SerializeField] private float maxRumbleIntensity = 1f;
		[SerializeField] private float rumbleSpeed = 2f;

		private Vector3 basePos;
		private bool outputFog;

		#endregion

		private void Start() {
			basePos = rumblePivot.localPosition;
		}

		#region Protected Methods

		protected override void TriggerPassiveEffect(float proximity, float deltaTime) 
		{
			// The offset is the sine of deltaTime*rumbleSpeed times a random amount up to
			// maxRumbleIntensity, scaled by proximity and applied equally on all three axes.
			float rumbleTimer = Mathf.Sin(deltaTime * rumbleSpeed) * Random.Range(0, maxRumbleIntensity) * proximity;
			rumblePivot.localPosition = basePos + new Vector3(rumbleTimer, rumbleTimer, rumbleTimer);
		}

		protected override void TriggerActiveEffect (float intensity, float deltaTime) 
		{
			if(!outputFog)
			{
				outputFog = true;
				fog.Play();
			}
		}

		protected override void OnStopActiveEffect (bool stillInZone) 
		{
			fog.Stop();
			outputFog = false;
		}

		#endregion
	}
}
