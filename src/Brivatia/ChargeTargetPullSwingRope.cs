/*
 * While resonance holds, wobbles a rope drawn by a LineRenderer and passes a rising speed to
 * SwingingRope. Points are spaced evenly upward, and each point's x offset is a sine whose weight
 * grows from 0 at the base toward 1 at the tip. Stopping vibrations resets the speed and
 * straightens the line.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetPullSwingRope : RedChargeTarget
	{
		[SerializeField] private SwingingRope swingingRope;
		[SerializeField] private LineRenderer line;
		[SerializeField] private float wobbleIntensity = 3f;
		[SerializeField] private float speedIncrease = 1f;
		[SerializeField] private float wobbleSpeed = 20f;
		[SerializeField] private float ropeLength = 9f;
		[SerializeField] private int boneCount = 18;

		private float distanceBetweenBones;
		private float currentSpeed;

		public override void OnSpawned(bool hidden)
		{
			base.OnSpawned(hidden);
			line.positionCount = boneCount;
			// Defaults 9 / 18 give 0.5 between points; the top point sits at 8.5 because the loop
			// ends at boneCount - 1.
			distanceBetweenBones = ropeLength / boneCount;
		}

		protected override void TriggerResonanceEffect(float deltaTime)
		{
			// The speed rises by speedIncrease per frame, not per second, and is capped at
			// wobbleIntensity: with the defaults it reaches 3 after three frames.
			currentSpeed += speedIncrease;
			currentSpeed = Mathf.Clamp(currentSpeed, 0, wobbleIntensity);
			swingingRope.SetCurrentSpeed(currentSpeed, wobbleSpeed);
			float time = Time.time;
			Vector3 pos = Vector3.up;
			for (int i = 0; i < boneCount; i++)
			{
				pos.y = i * distanceBetweenBones;
				float intensity = ((float)i / boneCount);
				// Subtracting i shifts each point's phase so the wave travels along the rope.
				pos.x = intensity * MathUtils.CheapSin(time * 2f * wobbleSpeed - i) * 0.3f;
				line.SetPosition(i, pos);
			}
		}

		protected override void OnStopVibrations(bool stillInZone)
		{
			base.OnStopVibrations(stillInZone);
			currentSpeed = 0f;
			for (int i = 0; i < boneCount; i++)
			{
				Vector3 pos = Vector3.up;
				pos.y = i * distanceBetweenBones;
				line.SetPosition(i, pos);
			}
			
		}
	}
}
