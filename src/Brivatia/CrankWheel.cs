/*
 * Turns a wheel as the right stick is circled during a grab, and maps the summed angle to an
 * openness in 0..1 that drives the pivot, an optional receiver and the dummy's pose. OnSpawned
 * sets completeAngle to 360 times numberOfFullRotations and rotationSign to -1 for clockwise.
 * currentAngle then runs over -completeAngle..0 or 0..completeAngle, and openness = currentAngle /
 * completeAngle * rotationSign is never negative.
 */
using UnityEngine;

namespace brivatia
{
	public class CrankWheel : BaseInteractible
	{
		[SerializeField]
		private bool clockwise = true;
		[SerializeField]
		private int numberOfFullRotations = 3;
		[SerializeField]
		private Transform pivot;
		[SerializeField]
		private BaseReceiver receiver;
		[SerializeField]
		private float speed = 7f;
		[SerializeField]
		private float maxStepAngle = 90f;
		[SerializeField]
		private bool openOnly;
		[SerializeField]
		private AnimationCurve speedCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

		protected float openness;

		private float currentAngle;
		private float completeAngle;
		private int rotationSign;
		private float lastDeltaSign;
		private float lastDelta;

		private void OnDisable()
		{
			if (johnDummy)
			{
				johnDummy.gameObject.SetActive(false);
			}
		}

		public override void OnSpawned(bool hidden)
		{
			base.OnSpawned(hidden);
			completeAngle = 360 * numberOfFullRotations;
			// lastDeltaSign starts at rotationSign, so an oversized first jump turns the wheel
			// toward opening.
			lastDeltaSign = rotationSign = clockwise ? -1 : 1;
		}

		protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
		{
			float horizontal = 0f;
			float vertical = 0f;
			if (GetRightStick(out horizontal, out vertical))
			{
				// Small deflections are ignored, so the stick direction is read only near its rim.
				if (Mathf.Abs(horizontal) < 0.5f && Mathf.Abs(vertical) < 0.5f)
				{
					return;
				}

				Vector2 current = new Vector2(horizontal, vertical).normalized;
				float angle = GetAngle(Vector2.up, current);
				float delta = Mathf.DeltaAngle(currentAngle, angle);

				// openness is NaN when completeAngle is zero, such as with numberOfFullRotations
				// set to 0, because 0/0 occurs below.
				if (float.IsNaN(openness))
				{
					openness = 0f;
				}
				
				// An oversized jump turns the wheel in the last step's direction at the full
				// maxStepAngle rate.
				if (Mathf.Abs(delta) > maxStepAngle)
				{
					// assume the player did multiple turns between frames
					delta = lastDeltaSign * maxStepAngle * deltaTime * speedCurve.Evaluate(openness) * speed;
				}
				else
				{
					// Example: a 30 degree delta with deltaTime 0.02, curve value 1 and speed 7
					// gives 30 * 0.02 * 7 = 4.2 degrees this frame.
					delta = Mathf.Clamp(delta, -maxStepAngle, maxStepAngle) * deltaTime * speedCurve.Evaluate(openness) * speed;
				}
				
				currentAngle += delta;
				currentAngle = Mathf.Clamp(currentAngle, clockwise ? -completeAngle : 0, clockwise ? 0 : completeAngle);
				openness = (currentAngle / completeAngle) * rotationSign;

				pivot.localEulerAngles = Vector3.forward * currentAngle * pivot.forward.z;

				lastDeltaSign = Mathf.Sign(delta);
				lastDelta = delta;

				if (receiver)
				{
					receiver.SetValue(openness);
				}

				if (johnDummy)
				{
					// Puts the angle into 0..4, one unit per quarter turn; a value of 2.5 blends
					// poses 2 and 3 halfway.
					float johnFinalAngle = (currentAngle * pivot.forward.z % 360 - 180f * rotationSign * pivot.forward.z + 180) / 90f % 4;
					int prevPose = (int)johnFinalAngle;
					johnDummy.LerpPose(prevPose, (prevPose + 1) % 4, johnFinalAngle - prevPose);
				}
			}
		}

		protected override void OnEndContact(bool stillInZone)
		{
			base.OnEndContact(stillInZone);
			// Disabling stops Update, so an open-only wheel that is released almost fully open can
			// no longer be turned.
			if (openOnly && openness >= 0.99f)
			{
				enabled = false;
			}
		}

		/// <summary>
		/// Rebuilds currentAngle from the clamped value; for example, 0.5 with three clockwise
		/// turns gives 0.5 * 1080 * -1 = -540 degrees.
		/// </summary>
		public void SetOpenness(float value)
		{
			openness = Mathf.Clamp01(value);
			currentAngle = openness * completeAngle * (rotationSign);
			pivot.localEulerAngles = Vector3.forward * currentAngle;

			if (receiver)
			{
				receiver.SetValue(openness);
			}
		}

		private float GetAngle(Vector2 from, Vector2 to)
		{
			float dot = from.x * to.x + from.y * to.y;

			// The result follows 1 - cos rather than the true angle: 0 for the same direction, ±90
			// at right angles and ±180 for opposite directions, with the sign taken from the 2D
			// cross product.
			return (1f - Mathf.Clamp(dot, -1f, 1f)) * Mathf.Sign(from.x * to.y - from.y * to.x) * 90f;
		}

		public float GetOpenness()
		{
			return openness;
		}
	}
}
