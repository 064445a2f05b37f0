/*
 * Models one rising bubble as plain data with no GameObject of its own. Create seeds its start
 * point, lifetime, surface cutoff and random speed, sway period and scale from a BubbleData asset.
 * The owner calls OnUpdate once per frame and drops the bubble when IsAlive turns false. Position
 * adds a sideways sway to the stored point.
 */
using UnityEngine;

namespace brivatia
{
	public class BubbleBase
	{
		// the distance below the surface Y at which we treat the bubble as having 'popped'
		const float KillHeightFromSurface = 0.1f;

		Vector3 position;
		float age;
		float speed;
		float killY;

		public float Scale { get; protected set; }

		public Vector3 Position
		{
			get
			{
				// The sway comes from Utils.Oscillate over age and the per-bubble period, scaled
				// by Scale, and is applied on X only, so the stored position stays on a straight
				// vertical path.
				float sF = Utils.Oscillate(age, oscillationPeriod) * Scale;
				return position + new Vector3(sF, 0, 0);
			}
		}

		public void Create(BubbleData data, Vector3 _startPosition, float _size, float _lifetime, float _surfaceY)
		{
			position = _startPosition;
			size = _size;
			lifetime = _lifetime;

			age = 0.0f;
			alive = true;

			// A bubble dies just below the surface rather than at it. For example, a surface at Y
			// 2.0 gives a killY of 1.9.
			killY = _surfaceY - KillHeightFromSurface;

			oscillationPeriod = Random.Range(data.oscillationPeriod.x, data.oscillationPeriod.y);

			Scale = Utils.RangeToRange(size, 0, 1, data.initialBubbleSizes.x, data.initialBubbleSizes.y);
			speed = Random.Range(data.speedRange.x, data.speedRange.y);
		}

		public void OnUpdate(float elapsed, BubbleManager manager)
		{
			age += elapsed;

			position.y += elapsed * speed;

			// A bubble dies on whichever limit comes first, time or height. A dead bubble still
			// moved this frame.
			if (age >= lifetime || position.y >= killY)
			{
				alive = false;
				return;
			}
		}

		public bool IsAlive { get { return alive; } }

		float size = 1.0f;
		float lifetime = 1.0f;
		bool alive = true;
		float oscillationPeriod = 1.0f;
	}
}
