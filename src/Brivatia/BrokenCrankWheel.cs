/*
 * The base update calls OnEndContact on every frame without a grab, so the wheel sinks toward
 * closed on each such frame, and the sinking speeds up by deltaTime per frame.
 */
using UnityEngine;


namespace brivatia
{
	public class BrokenCrankWheel : CrankWheel
	{
		[SerializeField]
		private float fallingSpeed = 0.1f;

		private float currentFallSpeed;

		protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
		{
			base.OnGrabUpdate(deltaTime, johnTransform);
			// While grabbed, the fall speed is reset so each release starts falling slowly again.
			currentFallSpeed = 0f;
		}

		protected override void OnEndContact(bool stillInZone)
		{
			base.OnEndContact(stillInZone);
			Fall();
		}

		private void Fall()
		{
			if (openness > 0f)
			{
				if (currentFallSpeed < fallingSpeed)
				{
					currentFallSpeed += Time.deltaTime;
				}
				SetOpenness(openness - currentFallSpeed * Time.deltaTime);
			}
		}
	}
}
