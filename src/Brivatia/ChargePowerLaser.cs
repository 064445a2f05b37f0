/*
 * Drives a two-point beam from one unit above the player along the secondary stick, with a width
 * that follows charge intensity. A small state machine runs it. Aiming sphere-casts along the
 * stick, colours the beam by the current power and acts on any LaserTargetSediment it hits. A
 * purple hit hands this laser to the target and switches to Sculpting, where the stick steers the
 * target point inside the metaballs renderer's bounds. Leaving purple or being blocked switches to
 * Resetting, which swings the beam back toward the stick before Aiming resumes.
 */
using UnityEngine;
using DG.Tweening;

namespace brivatia
{
	[RequireComponent(typeof(LineRenderer))]
	public class ChargePowerLaser : MonoBehaviour
	{
		// Variables
		[Space][SerializeField] private Color neutralColor = new Color(1, 1, 1);
		[SerializeField] private Color blueColor = new Color(0.00f, 0.56f, 1.00f, 1.00f);
		[SerializeField] private Color redColor = new Color(1, 0.16f, 0,1f);
		[SerializeField] private Color purpleColor = new Color(1, 0.4f, 1f, 1f);
		/// <summary>
		/// DoSculpting divides this by sculptRadius, so larger sculpts move more slowly: speed 10
		/// at radius 4 gives 2.5 units per second at full stick.
		/// </summary>
		[Space] public float sculptSpeed = 10f;
		[SerializeField] private float sculptGrowthRate = 1f;
		[SerializeField] private float freezeSpreadSpeed = 10f;
		[SerializeField] private LineRenderer line = null;
		[SerializeField] private LayerMask layerMask = default;
		[SerializeField] private Renderer metaballsRenderer = null;
		/// <summary>
		/// Intensity 0..1 is lerped across this range, so 0.5 gives a width of 0.55. The minimum is
		/// also reused as the stick threshold in Resetting.
		/// </summary>
		private const float minRayThickness = 0.1f;
		private const float maxRayThickness = 1.0f;
		private const float minSculptRadius = 0.3f;
		private const float maxSculptRadius = 4f;

		/// <summary>
		/// Grows while a red beam holds on a sediment and is reset only when power is None.
		/// </summary>
		private float solidRadius;

		private Transform player;
		private EntityComponentChargePower chargePower;
		private bool initialized = false;

		private Transform targetTransform;

		private enum eState { Aiming, Sculpting, Resetting }

		private eState currentState = eState.Aiming;

		public Vector3 targetPoint { get; private set; }
		public float sculptRadius { get; set; }

		public Vector3 GetOrigin()
		{
			return player.position + Vector3.up;
		}

		public Vector3 GetAimDirection()
		{
			// z stays 0, so aiming lies in the XY plane. The vector is not normalised, so its
			// length follows stick deflection.
			Vector3 dir = default;
			AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
				InputControllerSomerville.eControlType.SecondaryHorizontal,
				out dir.x,
				InputControllerSomerville.eTrigger.OnHeld);
			AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
				InputControllerSomerville.eControlType.SecondaryVertical,
				out dir.y,
				InputControllerSomerville.eTrigger.OnHeld);

			return dir;
		}

		public bool IsAiming()
		{
			return GetAimDirection().sqrMagnitude != 0;
		}

		public bool IsSculpting()
		{
			return currentState == eState.Sculpting;
		}


		public EntityComponentChargePower.Power CurrentPower
		{
			get { return chargePower.currentPower; }
		}


		private void Initialize()
		{
			line.positionCount = 2;
			line.startWidth = line.endWidth = minRayThickness;
			line.useWorldSpace = true;

			// Caches the player transform and charge component on the first ready frame; Update
			// calls this lazily.
			player = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform;
			chargePower = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentChargePower>();

			initialized = true;
		}

		// Methods

		private void Update()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				return;
			}

			if (!initialized)
			{
				Initialize();
			}

			// The same width is used as the sphere-cast radius, so hits match the drawn beam
			// thickness.
			line.startWidth = line.endWidth = Mathf.Lerp(minRayThickness, maxRayThickness, chargePower.currentIntensity);
			float width = line.startWidth;

			switch (currentState)
			{
				case eState.Aiming:
					DoAiming(width, Time.deltaTime);
					break;
				case eState.Sculpting:

					DoSculpting(width);

					break;
				case eState.Resetting:

					var source = GetOrigin();
					var dir = GetAimDirection();
					var resetDir = (targetPoint - source).normalized;
					// Turns the last target direction toward the stick by at most 4·deltaTime
					// radians per frame.
					resetDir = Vector3.RotateTowards(resetDir, dir, 4 * Time.deltaTime, Time.deltaTime);

					bool hitThingy = Physics.SphereCast(source, width, resetDir, out RaycastHit hit, 1000f, layerMask);
					targetPoint = source + resetDir * (hitThingy ? hit.distance : 1000f);

					line.SetPosition(0, source);
					line.SetPosition(1, targetPoint);

					// Returns to Aiming when the beam is nearly aligned with the stick, when power
					// is no longer purple, or when squared stick deflection is below 0.1. Because
					// dir is not normalised, a partly deflected stick lowers the dot product.
					if (Vector3.Dot(resetDir, dir) > 0.9f || chargePower.currentPower != EntityComponentChargePower.Power.Purple || dir.sqrMagnitude < minRayThickness)
					{
						currentState = eState.Aiming;
					}

					break;
			}
		}

		void DoAiming(float width, float deltaTime)
		{
			var source = GetOrigin();
			var dir = GetAimDirection();
			bool hitSomething = Physics.SphereCast(source, width, GetAimDirection() , out RaycastHit hit, 1000f, layerMask);
			// On a miss the end point scales with stick deflection: a half-deflected stick puts it
			// 500 units out.
			Vector3 shotPoint = hitSomething ? hit.point : source + dir * 1000f;

			line.SetPosition(0, source);
			line.SetPosition(1, shotPoint);

			// hit.transform is null on a miss, so targetPoint keeps the last hit point.
			targetTransform = hit.transform;

			if (targetTransform)
			{
				targetPoint = hit.point;
			}

			switch (chargePower.currentPower)
			{
				case EntityComponentChargePower.Power.None:
					line.startColor = line.endColor = neutralColor;
					solidRadius = 0;
					break;
				case EntityComponentChargePower.Power.Blue:
					line.startColor = line.endColor = blueColor;

					if (targetTransform)
					{
						var target = targetTransform.GetComponent<LaserTargetSediment>();
						// Sources are excluded from liquefying and freezing, but they can still be
						// sculpted under purple.
						if (target && ! (target is LaserTargetSedimentSource))
						{
							target.SetSedimentState(LaserTargetSediment.eState.Liquid);
						}
					}

					break;
				case EntityComponentChargePower.Power.Red:
					line.startColor = line.endColor = redColor;

					if (targetTransform)
					{
						var target = targetTransform.GetComponent<LaserTargetSediment>();
						if (target && !(target is LaserTargetSedimentSource))
						{
							// The radius grows each frame the beam stays on a sediment (10 units
							// per second at the default speed), and a fresh list is passed to
							// SpreadSolidify each time.
							solidRadius += freezeSpreadSpeed * deltaTime;
							target.SpreadSolidify(hit.point, solidRadius, new System.Collections.Generic.List<LaserTargetSediment>(), true);
						}
					}

					break;
				case EntityComponentChargePower.Power.Purple:
					line.startColor = line.endColor = purpleColor;

					if (targetTransform)
					{
						var target = targetTransform.GetComponent<LaserTargetSediment>();
						if (target)
						{
							target.StartSculpting(this, targetPoint);

							// Sources start at the minimum radius; other sediments start at their
							// own radius.
							sculptRadius = target is LaserTargetSedimentSource ? minSculptRadius : target.GetRadius();
							currentState = eState.Sculpting;
						}
					}
					break;
			}
		}

		void DoSculpting(float width)
		{
			// With radius 2, speed 10, full right stick and deltaTime 0.02, the point moves 0.1
			// units right. It is then clamped into the renderer's bounding box.
			targetPoint += 1 / sculptRadius * sculptSpeed * Time.deltaTime * GetAimDirection();
			targetPoint = metaballsRenderer.bounds.ClosestPoint(targetPoint);

			var source = GetOrigin();

			line.SetPosition(0, source);
			line.SetPosition(1, targetPoint);

			// Casting from the origin to the target point detects anything in between; a
			// non-sediment collider there ends sculpting.
			bool stillPointingAtSomething = Physics.SphereCast(
				source,
				width,
				targetPoint - source,
				out RaycastHit hit,
				(targetPoint - source).magnitude,
				layerMask);

			if (chargePower.currentPower != EntityComponentChargePower.Power.Purple || 
				(stillPointingAtSomething && !hit.transform.GetComponent<LaserTargetSediment>()))
			{
				StopSculpting();
			}
		}

		/// <summary>
		/// Each call adds deltaTime·sculptGrowthRate, capped at 4. At rate 1, growing from 0.3 to
		/// the cap takes about 3.7 seconds of calls.
		/// </summary>
		public void GrowSculptRadius()
		{
			if (sculptRadius < maxSculptRadius)
			{
				sculptRadius += Time.deltaTime * sculptGrowthRate;
				sculptRadius = Mathf.Clamp(sculptRadius, minSculptRadius, maxSculptRadius);
			}
		}

		public void StopSculpting()
		{
			// Resetting makes the beam swing from the sculpt point back toward the stick.
			currentState = eState.Resetting;
			sculptRadius = minSculptRadius;
		}
	}
}
