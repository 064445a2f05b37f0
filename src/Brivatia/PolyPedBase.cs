/*
 * Drives a multi-legged body. OnStart snaps the body to the ground and gathers its PolyPedLeg
 * children. Each OnUpdate, called from Update or by an external manager, measures how far the body
 * moved and turned since the last frame. That measure becomes an animation rate, and the rate and
 * movement direction are passed to every leg. The leg list is rebuilt whenever initialiseLegs is
 * set, for example after OnLegAdded. Legs can also be detached, which unparents them and drops
 * them from the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class PolyPedBase : MonoBehaviour
	{
		[Header("PolyPed")]
		public bool isControlledByUpdateManager = false;
		/// <summary>
		/// Accumulated elapsed time passed to OnUpdate.
		/// </summary>
		protected float age;
		[Header("Debug")]
		public bool showDebug = true;
		public KeyCode lockLegsKey = KeyCode.L;
		public KeyCode unlockLegsKey = KeyCode.U;

		[Header("Control Attributes")]
		public float baseYawSpeed = 360f;
		public Vector2 clampYawRange = new Vector2(-25f, 25f);
		[Tooltip("How much the foot stretches when walking forward")]
		public float footAntisipationDistance = 0.2f;
		public float yawSpeed = 45f;
		
		/// <summary>
		/// Dont turn to face when closer than this distance from target
		/// </summary>
		[Header("Dont turn to face when closer than this distance from target")]
		protected float yawRotateMinimumDistance = 0.1f;
		/// <summary>
		/// Dont turn if angle difference is this small
		/// </summary>
		protected float yawRotateMinimumAngle = 1f;
		/// <summary>
		/// Stop moving if you get within this range from target. Think about biggest bulk of body for reach calc - stops favoring one end over another
		/// </summary>
		public float getWithinRangeOfTarget = 1f;
		[Header("Settings")]
		public GameObject legSearchParent;

		public float movementSpeed = 1f;

		public Vector2 animationRateBasedOnMovement = new Vector2(0f, 1f);
		public Vector2 animationRateFromMovement = new Vector2(0f, 1f);

		[Header("How much animation does rotating cause")]
		public float rotationAnimationScale = 0.011111111f;

		public bool clampYaw = false;
		public Transform yawParent;
		[Header("Front left, right, back left, right")]
		public List<Vector3> detectBodyGroundPoints;
		public bool useAnimationRateBasedOnMoves;
		protected List<PolyPedLeg> legs = new List<PolyPedLeg>();
		public float legOnFloorRatio = 0.5f;
		public AnimationCurve legAnimationCurve;
		public float liftLegAmount = 0.3f;
		public float legAnimationPeriod = 2f;
		public float legAnimationNormalSpeed = 1f;
		public float legAnimationOffset = 0.5f;

		public float initialGroundSearchDistance = 100;
		public Vector2 legDetectGroundData = new Vector2(4,8);
		protected bool initialiseLegs = true;
		protected bool allowedToWalk = true;
		public LayerMask groundLayerMask;

		public float idleToStationaryPeriod = 1f;
		/// <summary>
		/// Starts large so that a freshly created body counts as long stationary until it first
		/// moves or turns.
		/// </summary>
		protected float stationaryTimer = 999f;

		[Header("We ray cast a small sphere first - if this misses all then we use a big sphere")]
		public float _GroundSphereCastRadiusA = 0.1f;
		public float _GroundSphereCastRadiusB = 1f;

		
		[Header("We find the initial floor point by using a sphere cast with this radius")]
		public float _InitialGroundSphereCastRadius = 0.5f;

		public enum eMovementMode
		{
			FullMovementAndRotation,
			MovementNoRotation,
			RotationNoMovement
		}

		protected eMovementMode movementMode = eMovementMode.FullMovementAndRotation;
		protected float desiredExtraPitch;
		protected float lockedYaw;
		protected bool useLockedYaw;
		public PolyPedManager manager { get; set; }

		#region Public Debug

		/// <summary>
		/// Only legs that have an IK limb are affected. The flag makes the limb copy its rest
		/// transforms instead of solving.
		/// </summary>
		public void SetLegsAtRest(bool atRest)
		{
			for(int i=0; i<legs.Count; ++i)
			{
				PolyPedLeg leg = legs[i];
				if (leg.useiKLimb)
					leg.useiKLimb.lockInRestPosition = atRest;
			}
		}

		#endregion

		/// <summary>
		/// Ground is searched along the body's own down axis, so a tilted body casts at that tilt
		/// rather than straight down in world space.
		/// </summary>
		Vector3 directionOfSurface{
			get{
				// get straight down
				return -transform.up;
			}
		}

		#region External - Should set manager BEFORE calling initialise
		public void SetManager(PolyPedManager _manager)
		{
			manager = _manager;
		}
		#endregion

		#region Public
		public int TotalLegsRemaining
		{
			get{
				return legs.Count;
			}
		}

		
		// Start is called before the first frame update
		public virtual void OnStart()
		{
			initialiseLegs = true;

			Vector3 floorPosition = transform.position;
			// The initial cast starts at the body's own position and searches
			// initialGroundSearchDistance along its down axis. On a miss the position is left
			// unchanged.
			if (DoDetectGroundHeight(floorPosition, initialGroundSearchDistance, _InitialGroundSphereCastRadius, groundLayerMask, out floorPosition))
			{
                transform.position = floorPosition;
			}

			OnCreateLegs();
		}

		// Update is called once per frame
		void Update()
		{
			if (!isControlledByUpdateManager)
				OnUpdate(Time.deltaTime);
		}

		protected Vector3 lastPosition;
		protected Quaternion lastRotation;
		protected bool lastDataValid = false;

		/// <summary>
		/// Returns the signed component of a minus b with the largest magnitude. For example
		/// a=(10,50,0) and b=(10,20,5) give d=(0,30,-5), and the result is 30. When x ties with
		/// another axis, the y-versus-z test decides.
		/// </summary>
		public static float GetBiggestEulerRotation(Vector3 a, Vector3 b)
		{
			Vector3 d = a - b;
			float axisx = Mathf.Abs(d.x);
			float axisy = Mathf.Abs(d.y);
			float axisz = Mathf.Abs(d.z);
			if (axisx > axisy && axisx > axisz)
				return d.x;
			else if (axisy > axisz)
				return d.y;
			else
				return d.z;
		}

		public virtual void OnUpdate(float elapsed)
		{
			if (initialiseLegs)
			{
				// Creating legs clears initialiseLegs, so the list is rebuilt only on the first
				// update or after OnLegAdded.
				OnCreateLegs();
			}
		
			age += elapsed;

			// ---------------------------------------
			// extract some data about the object
			// ---------------------------------------
			// calc movement normal

			Vector3 actualMovementDirection = Vector3.zero;
			float movementDistance = 0f;
			float movementRotation = 0f;
			// On the first frame there is no previous sample, so distance and rotation stay zero.
			if (lastDataValid)
			{
				movementDistance = (transform.position - lastPosition).magnitude;
				// This needs yawParent to be assigned. Rotation is measured on yawParent's local
				// rotation, not on the body transform.
				movementRotation = PolyPedBase.GetBiggestEulerRotation(yawParent.localRotation.eulerAngles, lastRotation.eulerAngles);
			}

			// --------------------------------------------------------
			// work out stationary postions
			if (lastDataValid)
			{
				// Any change in position or yaw rotation resets the idle timer. Only a frame with
				// both unchanged lets it grow.
				if (lastPosition != transform.position || lastRotation != yawParent.localRotation)
				{
					stationaryTimer = 0f;
				}
				else
				{
					stationaryTimer += elapsed;
				}
			}


			// This maps idle time over 0..idleToStationaryPeriod onto a rate of 1..0, so the legs
			// slow down as the body rests. It is then scaled by movementSpeed.
			float mod = Utils.RangeToRange(stationaryTimer, 0f, idleToStationaryPeriod, 1f, 0f);
			mod *= movementSpeed * 0.25f;

		
			if (useAnimationRateBasedOnMoves)
			{
				// Turning counts as extra distance, so a body rotating in place still animates its
				// legs.
				float rotScale = Mathf.Abs(movementRotation) * rotationAnimationScale;
				if (rotScale > 0f)
					movementDistance += rotScale;
			
				// if we have calced movement directly from source - like animator - then we can compare to limits
				// lower limit for ends to stop clipping
				// upper to showcar how there is interaction between the body and the feet
				float currentRate = 0f;

				// Skipping a zero elapsed time avoids dividing by zero, and leaves the rate at
				// zero.
				if (elapsed > 0f)
					currentRate = movementDistance / elapsed;

				// In this mode the idle-based rate is replaced entirely by the measured speed,
				// mapped from animationRateBasedOnMovement onto animationRateFromMovement.
				mod = Utils.RangeToRange(currentRate,
												animationRateBasedOnMovement.x,
												animationRateBasedOnMovement.y,
												animationRateFromMovement.x,
												animationRateFromMovement.y);

			}
			// When the body has not moved, normalizing the zero difference gives a zero vector.
			// Legs then see no movement direction.
			actualMovementDirection = (transform.position - lastPosition).normalized;
			
			for (int i = 0; i < legs.Count; i++)
			{
				legs[i].OnUpdate(elapsed, mod, actualMovementDirection);
			}

			// These are stored last, so the next frame compares against this frame's final pose.
			lastPosition = transform.position;
			lastRotation = yawParent.localRotation;
			lastDataValid = true;
		}
		#endregion


		#region Legs

		/// <summary>
		/// Legs are found under legSearchParent, and each is given its order in that search as its
		/// index. Leg phase offsets are derived from that index.
		/// </summary>
		protected virtual void OnCreateLegs()
		{
			int count = 0;
			legs.Clear();
			PolyPedLeg[] allMyLegs = legSearchParent.GetComponentsInChildren<PolyPedLeg>();
			for (int i = 0; i < allMyLegs.Length; i++)
			{
				PolyPedLeg foundLeg = allMyLegs[i];
				legs.Add(foundLeg);
				foundLeg.Initialise(this, count);
				count += 1;
			}

			initialiseLegs = false;
		}

		public virtual void OnLegAdded()
		{
			// This only sets a flag. The rebuild happens on the next OnUpdate, so a leg created
			// later is still picked up.
			initialiseLegs = true;
		}

		public virtual void OnFootHittingGround(Vector3 groundPoint){}

		#endregion

		#region Control

		public void SetMovementMode(eMovementMode mode)
		{
			movementMode = mode;
		}

		public void RestrictAngle(bool locked, float angle=0f)
		{
			useLockedYaw = locked;
			lockedYaw = angle;
		}

		#endregion
		void DetachAllLegs()
		{
			// Always removing index 0 empties the list without index shifting problems.
			while(legs.Count > 0)
				DetachLeg(0);
		}

		public bool TryDetachLeg(PolyPedLeg leg)
		{
			if (legs.Contains(leg))
			{
				int index = legs.IndexOf(leg);
				DetachLeg(index);
				return true;
			}

			return false;
		}
		
		protected void DetachLeg(int index)
		{
			if (index >= 0 && index < legs.Count)
			{
				// Passing true keeps the leg's world position when it leaves the body's hierarchy.
				legs[index].transform.SetParent(null,true);
				Vector3 force = (legs[index].transform.position - transform.position).normalized;
				force.y = Mathf.Abs(force.y);

				legs.RemoveAt(index);
			}
		}

		public int legTotal {
			get{
				return legs.Count;
			}
		}

		/// <summary>
		/// Uses a sphere cast to detect the nearest floor position.
		/// </summary>
		/// <param name="searchDepth"></param>
		/// <param name="castRadius"></param>
		/// <param name="groundPoint"></param>
		/// <returns></returns>
		public bool DoDetectGroundHeight(Vector3 position, float searchDepth, float castRadius, LayerMask mask, out Vector3 groundPoint)
		{
			// groundPoint holds the start position when nothing is hit, so callers always receive
			// a defined value.
			groundPoint = position;
			Ray r = new Ray(position, directionOfSurface);
			RaycastHit hit;
			// A sphere cast lets the probe land on edges or gaps that a thin ray would miss. The
			// castRadius controls how forgiving it is.
			if (Physics.SphereCast(r, castRadius, out hit, searchDepth, mask.value))
			{
				groundPoint = hit.point;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Raises each leg's current foot target to the ground height found below it; it never
		/// lowers it.
		/// </summary>
		public void EnsureLegsAboveGround()
		{
			for(int i=0; i<legs.Count; ++i)
			{
				PolyPedLeg leg = legs[i];
				leg.EnsureLegsAboveGround();

			}
		}
	}
}
