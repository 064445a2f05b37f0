using UnityEngine;

namespace brivatia
{
	public class PolyPedLeg : SpawnableItem
	{
		float myAnimationCounter;

		[Header("This is the transform holding the socket")]
		public GameObject socketParent;
		public Vector3 footOffsetFromSocket = new Vector3(0f,-0.5f,0.2f);

		[Header("Use an IK Limb")]
		public IKLimbBase useiKLimb;
		
		Quaternion socketIdentity;

		int myIndex = -1;
		public PolyPedBase owner { get; protected set; }


		public int MyIndex => myIndex;

		public bool showDebug => HelperEditorSettings.DebugShowIK;

		public Vector2 testLimitSocketYaw = new Vector2(30f, 30f);

		Vector3 previousFloorTarget;
		Vector3 currentFloorTarget;
		Vector3 nextFloorTarget;

		public bool useLimitSocketYaw = false;

		Vector3 currentMoveDirection;

		#region External Calls
		/// <summary>
		/// The first floor point fills the previous, current and next targets, so the leg starts
		/// planted with no swing.
		/// </summary>
		public void Initialise(PolyPedBase _owner, int index)
		{
			owner = _owner;

			myIndex = index;
			
			socketIdentity = socketParent.transform.rotation;

			floorFound = CalcFootFloorPoint(ref nextFloorTarget);

			previousFloorTarget = currentFloorTarget = nextFloorTarget;

			if (useiKLimb)
			{
				useiKLimb.Initialise();
			}

			// An override offset of -1 means none, so an explicit offset of -1 cannot be set.
			if(overrideAnimationOffset != -1)
			{
				_animationOffset = overrideAnimationOffset;
				return;
			}

			// Staggers steps by index: with an offset of 0.5, even-indexed legs step together and
			// odd-indexed legs step half a cycle later.
			_animationOffset = (myIndex) * owner.legAnimationOffset;
		}

		#endregion

		public float overrideAnimationOffset = -1f;
		float _animationOffset;
		float CalcAnim()
		{
			float anim = Utils.Animate(myAnimationCounter, owner.legAnimationPeriod);
			anim += _animationOffset;
			// Phase wraps to the range [0,1); on the floor while the phase is at or below
			// legOnFloorRatio, and in the air above it.
			return anim % 1f;
		}

		bool floorFound;

		public virtual void OnUpdate(float elapsed, float animationRate, Vector3 moveDirection)
		{
			float anim = CalcAnim();
			bool previousOnFloor = (anim <= owner.legOnFloorRatio);
		
			myAnimationCounter += elapsed * animationRate;

			anim = CalcAnim();

			float offsetOffFloor = 0f;

			if (moveDirection != Vector3.zero)
			{
				// Steering direction turns at most 3 units per second, so sudden direction changes
				// are smoothed out.
				currentMoveDirection = Vector3.MoveTowards(currentMoveDirection, moveDirection.normalized, elapsed * 3f);
				
			}

			#region Leg Is Off Floor - Find a new floor

			if (anim > owner.legOnFloorRatio)
			{
				// Airborne phase is remapped to the range 0 to 1; with a ratio of 0.5, a phase of
				// 0.75 becomes 0.5.
				anim = Utils.RangeToRange(anim, owner.legOnFloorRatio, 1f, 0f, 1f);

				offsetOffFloor = owner.legAnimationCurve.Evaluate(anim);
				floorFound = CalcFootFloorPoint(ref nextFloorTarget);

				// adjust the foot position based on the movement
				if (floorFound)
				{
					// this full path it to early; for really good results we need to calc the move track 
					// that the animation rate has caused - we have a relationship between current animation rate
					// and a know distance.
					if(currentMoveDirection != Vector3.zero)
						nextFloorTarget = nextFloorTarget + currentMoveDirection * owner.footAntisipationDistance;
				}

				// awesome function that affords really smooth movement from one point to another with
				// zero movement at the start and end
				anim = Utils.SmoothStartEnd(anim);

				currentFloorTarget = Vector3.Lerp(previousFloorTarget, nextFloorTarget, anim);
			}

			#endregion Leg Is Off Floor


			#region Leg Is On The Floor

			else
			{
				// just landed on floor - ask for surface normal for effects
				if (previousOnFloor == false)
				{
					owner.OnFootHittingGround(nextFloorTarget);
				}

				// While planted the swing start point tracks the last target, so the next step
				// begins from where the foot landed.
				previousFloorTarget = nextFloorTarget;
				currentMoveDirection = moveDirection;
			}

			#endregion Leg Is On The Floor

			// debug
			if (showDebug)
			{
				DebugManager.DrawStar(owner.transform.up, currentFloorTarget, 0.1f, 0.05f, 11, Color.yellow);
				DebugManager.DrawStar(owner.transform.up, nextFloorTarget, 0.1f, 0.05f, 12, floorFound ? Color.green : Color.red);
			}

			
			if (useLimitSocketYaw)
			{
				Vector3 allowedTarget = Vector3.zero;
				MathUtils.LimitToArc(socketParent.transform.position, socketParent.transform.rotation, testLimitSocketYaw, currentFloorTarget, ref allowedTarget);

				// we get conflict with the 'in the air' foot movement
				if (anim < owner.legOnFloorRatio)
				{
					currentFloorTarget = allowedTarget;
				}
			}

			// Calculate the new position of the leg.
			SetLeg(offsetOffFloor, currentFloorTarget);
		}

		private bool CalcFootFloorPoint(ref Vector3 floorPosition)
		{
			// the floor is found by sending a ray forward out and down towards the ground - we then ry a sphere cast downwards
			// around that location in order to find what point on the floor the leg ought to sit.
			// this point is then found to be the point where the legs leaves the floor; it calcs an arc to the next movement

			Vector3 offset = footOffsetFromSocket;
			// The search starts legDetectGroundData.x above the foot offset, in socket space, and
			// looks down legDetectGroundData.y.
			offset = offset + new Vector3(0, owner.legDetectGroundData.x, 0);
			Vector3 foilerPoint = socketParent.transform.rotation * offset + socketParent.transform.position;

			// we start off using a casting sphere that is small - this helps us avoid snagging on corners.
			// we want this to be tight as we want to avoid the fakers floating over spaces they dont relaly occupy
			// everything should work perfectly at this stage.

			if (owner)
			{
				Vector3 foundPosition;
				if (owner.DoDetectGroundHeight(foilerPoint, owner.legDetectGroundData.y, owner._GroundSphereCastRadiusA, owner.groundLayerMask, out foundPosition))
				{
					floorPosition = foundPosition;
					return true;
				}

				// we will now use a much larger sphere - mostly because for some fakers IO just need a bit more latitude
				// to find the floor as we wnat the floor to stay under them
				if (owner.DoDetectGroundHeight(foilerPoint, owner.legDetectGroundData.y, owner._GroundSphereCastRadiusB, owner.groundLayerMask, out foundPosition))
				{
					floorPosition = foundPosition;
					return true;
				}
			}
			
			
			return false;
		}

		public virtual void SetLeg(float animOffGround, Vector3 hoverFootPoint)
		{
			// Lifts the foot along the body's up axis by the curve value times liftLegAmount.
			Vector3 floorPosition = animOffGround * owner.liftLegAmount * owner.transform.up + hoverFootPoint;

			if (useiKLimb)
			{
				useiKLimb.OnSolveLimbIK(socketParent.transform.position, floorPosition);
			}
		}

		/// <summary>
		/// Call one agom after the initial start and land has taken place to ensure we aren't an awkward elevation as we identified the floor point
		/// after the legs is moved into the socket
		/// </summary>
		public void EnsureLegsAboveGround()
		{
			Vector3 floorPosition = currentFloorTarget;
			if (CalcFootFloorPoint(ref floorPosition) == true)
			{
				// Only ever raises the planted target, never lowers it.
				if (currentFloorTarget.y < floorPosition.y)
					currentFloorTarget.y = floorPosition.y;
			}
		}
	}
}
