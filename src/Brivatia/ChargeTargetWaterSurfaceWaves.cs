/*
 * Animates a water surface as a LineRenderer strip whose vertices ripple in z around the vertex
 * nearest the player. Incoming vibration sets the wave strength to the current power. Without
 * vibration, the strength decays linearly to zero, and both cases redraw the strip. If either end
 * vertex dips below -spillHeight, the matching spill object is switched on, and nothing here
 * switches it off again.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetWaterSurfaceWaves : RedChargeTarget
	{
		[SerializeField] private LineRenderer lineRenderer;
		[SerializeField] private Transform pivot;
		[SerializeField] private float length = 7f;
		[SerializeField] private float distanceBetweenVertices = 0.5f;
		[SerializeField] private float diminishSpeed = 1f;
		[SerializeField] private float waveSpeed = 2f;
		[SerializeField] private float waveIntensity = 0.02f;
		[SerializeField] private float spillHeight = 0.4f;

		[SerializeField] private GameObject originSideWater;
		[SerializeField] private GameObject endSideWater;

		private int pointCount;
		private float currentIntensity;

		public override void OnSpawned(bool hidden)
		{
			base.OnSpawned(hidden);
			// Defaults 7 / 0.5 give 14 + 1 = 15 points spanning x 0 to 7; the LineRenderer must
			// already be set up with at least this many positions.
			pointCount = (int)(length / distanceBetweenVertices) + 1;
			Vector3 pos = Vector3.zero;
			
			for (int i = 0; i < pointCount; i++)
			{
				lineRenderer.SetPosition(i, pos);
				pos.x += distanceBetweenVertices;
			}
		}

		protected override void TriggerResonanceEffect(float deltaTime)
		{
			
		}
		protected override void ReceiveVibration(float intensity, float deltaTime)
		{
			base.ReceiveVibration(intensity, deltaTime);
			currentIntensity = intensity;
			UpdateVisuals();
		}

		protected override void NoVibrations(bool stillInZone, float deltaTime)
		{
			base.NoVibrations(stillInZone, deltaTime);
			if (currentIntensity > 0f)
			{
				// At diminishSpeed 1, an intensity of 0.5 fades to zero in half a second.
				currentIntensity -= diminishSpeed * deltaTime;
				if(currentIntensity < 0 ) currentIntensity = 0;
			}
			UpdateVisuals();
		}

		private void UpdateVisuals()
		{
			int pos = GetClosestPointToPlayer();
			float time = Time.time;
			for (int i = 0; i < pointCount; i++)
			{
				Vector3 point = lineRenderer.GetPosition(i);
				// The amplitude scales with the index distance (pos - i) from the player's vertex,
				// so that vertex stays flat and the far ones swing most; Sign flips the phase
				// direction on each side. Example: pos 5 and i 0 give a factor of 5 × 0.02 ×
				// intensity.
				point.z = MathUtils.CheapSin(time * waveSpeed + i * Mathf.Sign(pos - i)) * (pos - i) * waveIntensity * currentIntensity;
				lineRenderer.SetPosition(i, point);
				if (i == 0)
				{
					if(point.z < -spillHeight)
					{
						originSideWater.SetActive(true);
					}
				}
				else if (i == pointCount -1)
				{
					if (point.z < -spillHeight)
					{
						endSideWater.SetActive(true);
					}
				}
			}
		}

		private int GetClosestPointToPlayer()
		{
			// Projects the player onto the segment running from the pivot along pivot.right,
			// clamps the result to the segment's ends, and maps the distance along it to a vertex
			// index.
			Vector3 pos = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position;
			Vector3 origin = pivot.position;
			Vector3 dir = pivot.right * length;
			float pointProjection = Vector3.Dot(pos - origin, dir);
			float dirLengthSqr = length * length;
			// dir has magnitude length, so dividing by length squared gives the fraction along the
			// segment: 0 at the pivot and 1 at the far end.
			float distProjectionPercent = pointProjection / dirLengthSqr;
			Vector3 ptOnLine = origin + dir * distProjectionPercent;
			
			// We handle the point before the start of the segment
			if (pointProjection < 0f)
			{
				ptOnLine = origin;
			}
			
			// And the pts after the end of the segment
			if (pointProjection > dirLengthSqr)
			{
				ptOnLine = pivot.position + dir;
			}

			// Example: a player 3.5 along a 7-long segment with 15 points gives 0.5 × 14 = 7; the
			// cast truncates.
			return (int)((ptOnLine - origin).magnitude / length * (pointCount-1));
		}
	}
}
