using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;

namespace brivatia
{
	/// <summary>
	/// Wraps a NavMeshAgent child object that only plans routes; its speed is zero and it never
	/// moves or rotates the owner, which drives itself and feeds its position back.
	/// </summary>
	public class NavMeshUser
	{
		enum eNavAgentMode
		{
			None,
			Idle,							// no targets set
			WaitingForValidPath,			// target set, dest set, waiting for a path
			UsingValidPath,					// target set, using a valid path
			UsingValidPathIgnoreNav			// target set, but ignoring nav mesh
		}
		public enum eNavCondition
		{
			None,
			NoTargetSet,
			OnOrNearNavPath,
			FarFromStartOfNavPath,
			NotUsingNavAgent,
			BadNavPath,
			SetDestinationFailed
		}
		public enum eMode
		{
			None,
			UseNavMesh,					// set destination and use nav mesh to get from A to B		
			IgnoreNavMesh				// ignore the nav mesh and go straight from A to B
		}

		private eMode currentMode = eMode.UseNavMesh;

		private EntityComponentAINavigationInteractionBehaviours.eAgentType agentType = EntityComponentAINavigationInteractionBehaviours.eAgentType.Humanoid;
		private float agentRadius = 0.5f;
		private bool userHasTeleported = false;
		private bool hasFinalTarget = false;
		private Vector3 finalTarget;
		private bool setDestinationSucceeded = false;
		const float TooFarFromNavPathDistance = 2.0f;
		const float MaxSetDestinationRange = 100.0f;


		private GameObject Owner { get; set; }				// owning object
		eNavAgentMode navAgentMode = eNavAgentMode.Idle;	// current nav mode
		float navAgentModeTimer = 0f;
		private NavMeshAgent navMeshAgent { get; set; }     // the nav agent we created for ourselves
		public NavMeshAgent NavMeshAgent
		{
			get { return navMeshAgent; }
		}
		private Vector3 LastDestinationSet { get; set; }  // what we set the destination too last

		/// <summary>
		/// A path is usable only after a successful destination call and once the mode has reached
		/// one of the two path-using states.
		/// </summary>
		bool PathReadyForUse()
		{
			// did we successfully set the destination?
			if (setDestinationSucceeded == false)
				return false;

			if (navAgentMode != eNavAgentMode.UsingValidPath && navAgentMode != eNavAgentMode.UsingValidPathIgnoreNav)
				return false;

			return true;
		}
		public bool offMeshLinkDataValid { get; set; }      // used by external code only to validate stored data
		public UnityEngine.AI.OffMeshLinkData offMeshLinkData;
		public bool IsApproachingSharpCorner { get; protected set; }

		NavMeshQueryFilter MyNavMeshQueryfilter = new NavMeshQueryFilter();

		bool IgnoreNavMesh
		{
			get
			{
				return currentMode == eMode.IgnoreNavMesh;
			}
		}

		/// <summary>
		/// Returns a valid sampled position.  Can be true even if the supplied position is already acceptable.
		/// </summary>
		public static bool CanICreateNavAgentHere(EntityComponentAINavigationInteractionBehaviours.eAgentType agentType, Vector3 position, out Vector3 bestPositionOnNav)
		{
			NavMeshQueryFilter filter = new NavMeshQueryFilter();
			filter.agentTypeID = NavMeshUser.GetUnityNavAgentTypeId(agentType);
			// An area mask of -1 sets every bit, so every area type is allowed.
			filter.areaMask = -1;

			float xzMoved, yMoved;
			if (NavMeshUser.GetValidNavPosition(filter, position, out bestPositionOnNav, out xzMoved, out yMoved))
			{
				return true;
			}
			
			return false;
		}
		/// <summary>
		/// Returns a valid sampled position.  Can be true even if the supplied position is already acceptable.
		/// </summary>
		public bool CanIWarpHere(Vector3 position, out Vector3 bestPositionOnNav )
		{
			float xzMoved, yMoved;
			// Searches up to AllowedWarpRange (4 units), wider than the 0.4 default used when
			// deciding whether an agent can be created.
			if (NavMeshUser.GetValidNavPosition(MyNavMeshQueryfilter, position, out bestPositionOnNav, out xzMoved, out yMoved, AllowedWarpRange))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Called when our NPC gets created
		/// </summary>
		public void OnInitialise(GameObject owner, EntityComponentAINavigationInteractionBehaviours.eAgentType _agentType, float _agentRadius)
		{
			Owner = owner;
			agentType = _agentType;
			agentRadius = _agentRadius;

			MyNavMeshQueryfilter.agentTypeID = GetUnityNavAgentTypeId(agentType);
			MyNavMeshQueryfilter.areaMask = -1;
		}

		///<summary>
		/// Called when we change our position in the world. Update the Nav Agent to match.
		///</summary>
		public void DoPositionUpdatedHouseKeeping(Vector3 newPosition, bool isReparented)
		{
			if (navMeshAgent)
			{
				// The owner drives movement, so the agent's simulated position is pushed from the
				// owner's position each update.
				navMeshAgent.nextPosition = newPosition;

				// Reads nextPosition back after assigning it, so the difference measures how far
				// the agent sits from the requested point, which grows when that point is off the
				// walkable surface.
				Vector3 delta = navMeshAgent.nextPosition - newPosition;
				// Squared distance, so it is compared against NavMeshWarpMinimumDistance (1.0) as
				// a squared value, which is 1 unit either way.
				DistanceFromNavSq = delta.sqrMagnitude;
			}
		}

		bool agentCreated = false;
		float DistanceFromNavSq;
		const float NavMeshWarpMinimumDistance = 1.0f;
		const float NavMeshWarpCheckPeriod = 1.0f;
		float navMeshWarpCheckTimer = 0.0f;
		const float AllowedWarpRange = 4.0f;    // must be within this distance of valid nav position to use
		float retryTimer;					// countdown to trying to use a given path or target (we may be a bit off, but that's OK)

		///<summary>
		/// Make sure Nav Agent exists and where it should be
		///</summary>
		void UpdateNavAgentServicing(float elapsed)
		{
			// Both flags are checked because the Unity object can be destroyed while agentCreated
			// stays true; in that case the else branch builds a new agent.
			if (agentCreated && navMeshAgent)
			{
				bool doCheck = false;

				// either we're not on the nav mesh or we're too far away from it
				if (navMeshAgent.isOnNavMesh == false || DistanceFromNavSq > NavMeshWarpMinimumDistance || userHasTeleported == true)
				{
					// Warp checks are throttled to once per NavMeshWarpCheckPeriod (1 second)
					// while the agent stays off the mesh or drifted.
					navMeshWarpCheckTimer += elapsed;

					if (navMeshWarpCheckTimer >= NavMeshWarpCheckPeriod)
					{
						navMeshWarpCheckTimer = 0;
						doCheck = true;
					}
                
					Vector3 bestPositionOnNav;

					if (doCheck && CanIWarpHere(Owner.transform.position, out bestPositionOnNav))
					{
						navMeshAgent.Warp(bestPositionOnNav);

						// A teleport invalidates any route, but the target is only dropped here
						// when the warp succeeded.
						if (userHasTeleported == true)
						{
							ClearTarget();
						}
					}
	                
					// The teleport flag is cleared even if the check did not run or the warp
					// failed; later checks then depend only on the mesh and drift tests.
					if (userHasTeleported == true)
					{
						userHasTeleported = false;
					}
				}
			}
			else
			{
				// do we want/need an agent?
				Vector3 bestPositionOnNav;

				if (NavMeshUser.CanICreateNavAgentHere(agentType, Owner.transform.position, out bestPositionOnNav))
				{
					agentCreated = true;
					// The helper object is placed at the sampled position before the component is
					// added, so the agent is created on the mesh.
					GameObject go = new GameObject(string.Format("NavMeshAgent-{0}", Owner.name));
					go.transform.position = bestPositionOnNav;

					navMeshAgent = go.AddComponent<UnityEngine.AI.NavMeshAgent>();

					// Parenting with worldPositionStays false and zeroing the local position puts
					// the helper exactly at the owner.
					go.transform.SetParent(Owner.transform, false);
					go.transform.localPosition = Vector3.zero;

					navMeshAgent.agentTypeID = GetUnityNavAgentTypeId(agentType);
					// A radius of -1 means "keep the radius from the agent type settings".
					if (agentRadius != -1)
					{
						navMeshAgent.radius = agentRadius;
					}
                    
					// These settings stop the agent from moving, rotating or traversing links by
					// itself; it only plans and reports.
					navMeshAgent.updateUpAxis = false;
					navMeshAgent.updatePosition = false;
					navMeshAgent.updateRotation = false;
					navMeshAgent.autoTraverseOffMeshLink = false;
					navMeshAgent.speed = 0;
					navMeshAgent.angularSpeed = 0;
					navMeshAgent.autoBraking = false;
					navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
					// Warps to the owner's real position, which may be up to 0.4 units from the
					// sampled spot used above.
					navMeshAgent.Warp(Owner.transform.position);
				}
			}

		}
    

		public void UpdateNavAgentType(EntityComponentAINavigationInteractionBehaviours.eAgentType _agentType)
		{
			agentType = _agentType;

			if (navMeshAgent)
			{
				navMeshAgent.agentTypeID = GetUnityNavAgentTypeId(agentType);
			}

			MyNavMeshQueryfilter.agentTypeID = GetUnityNavAgentTypeId(agentType);
		}

		// returns true if the nav mesh has a possible path
		// checking the status of the path isn't good enough.
		bool TrySetAgentDestination(Vector3 target)
		{
			// Without the mesh, the target is accepted at once and no agent is needed.
			if (IgnoreNavMesh)
			{
				setDestinationSucceeded = true;
				LastDestinationSet = target;
				return true;
			}

			if (navMeshAgent && navMeshAgent.isOnNavMesh)
			{
				// SetDestination needs an agent that is on the mesh; otherwise this counts as a
				// failure.
				setDestinationSucceeded = navMeshAgent.SetDestination(target);
				LastDestinationSet = target;
			}
			else
			{
				setDestinationSucceeded = false;
			}

			return setDestinationSucceeded;
		}


		///<summary>
		/// Update logic called constantly by the owning object.
		///</summary>
		public void UpdateMode(float elapsed)
		{
			bool debug = false;

			// adjust agent mode
			eNavAgentMode newMode = eNavAgentMode.None;

			switch (navAgentMode)
			{
				case eNavAgentMode.Idle:
				{
					if (hasFinalTarget == true)
					{
						// do we think we can set the destination?
						if ((Owner.transform.position - finalTarget).sqrMagnitude < (MaxSetDestinationRange) * (MaxSetDestinationRange))
						{
							// need to pause for a while before retrying?
							if (retryTimer > 0.0f)
							{
								// The retry timer counts down by one per call, not by elapsed
								// time, so 20 to 30 means that many updates.
								retryTimer -= 1.0f;
							}

							if (retryTimer <= 0.0f)
							{
								if (TrySetAgentDestination(finalTarget))
								{
									if (debug == true)
									{
										Debug.Log(string.Format("{0} SetDestination {1}", Owner.name, finalTarget));
									}

									newMode = IgnoreNavMesh ? eNavAgentMode.UsingValidPathIgnoreNav : eNavAgentMode.WaitingForValidPath;
								}
								else
								{
									// set again in a while
									retryTimer = UnityEngine.Random.Range(20, 30);
								}
							}
						}
					}

					break;
				}

				case eNavAgentMode.WaitingForValidPath:
				{
					bool isValid;
					if (CheckPathHasMeaningfulData(out isValid))
					{
						if (debug == true)
						{
							Debug.Log(string.Format("{0} Path Ready", Owner.name));
						}

						newMode = eNavAgentMode.UsingValidPath;
					}
					else
					{
						if (hasFinalTarget == false)
						{
							newMode = eNavAgentMode.Idle;
						}
						else
						{
							// set destination should be valid by now if our target is not close to us
							if (isValid == true)
							{
								Vector3 finalDestination = Owner.transform.position - finalTarget;
								finalDestination.y = 0;

								if (finalDestination.sqrMagnitude < 0.04f*0.04f)
								{
									// too close to matter - we're close enough for now
									isValid = false;
								}
								else
								{
									// give up - give us another chance to set destination
									newMode = eNavAgentMode.Idle;
								}
							}

							else if (navAgentModeTimer>5.0f)
							{
								newMode = eNavAgentMode.Idle;
							}
						}
					}
					break;
				}


				case eNavAgentMode.UsingValidPath:
				{
					if (hasFinalTarget == false || IsNavPathValid() == false)
					{
						newMode = eNavAgentMode.Idle;
					}
					else
					{
						// has our destination changed from what we think it should be?
						if (LastDestinationSet.x != finalTarget.x || LastDestinationSet.z != finalTarget.z)
						{
							newMode = eNavAgentMode.Idle;
						}

						// if we have a path with one node after 0.1s, target too close probably
						else if (navMeshAgent.path.corners.Length == 1 && navAgentModeTimer > 0.1f)
						{
							newMode = eNavAgentMode.Idle;
						}
					}
					if ( debug == true && newMode != eNavAgentMode.None)
					{
						Debug.Log(string.Format("{0} Disgarding Path", Owner.name));
					}
					break;
				}

				case eNavAgentMode.UsingValidPathIgnoreNav:
				{
					if (hasFinalTarget == false)
					{
						newMode = eNavAgentMode.Idle;
					}
					else if (LastDestinationSet != finalTarget)
					{
						newMode = eNavAgentMode.Idle;
					}
					
					break;
				}


			}

			// Recomputed every update, even without a mode change, so the flag follows the current
			// path.
			IsApproachingSharpCorner = CalcIsApproachingSharpCorner();

			// if we're immediately setting a new mode, reset its timer
			if (newMode != eNavAgentMode.None)
			{
				navAgentMode = newMode;
				navAgentModeTimer = 0;
			}
			// otherwise update mode timer
			else
			{
				navAgentModeTimer = navAgentModeTimer + elapsed;
			}


		}

		/// <summary>
		/// If the nav path angle from one corner to another is really sharp, computation becomes busy and a bit unstable.
		/// </summary>
		/// <returns></returns>
		bool CalcIsApproachingSharpCorner()
		{
			// can't etermine anything useful
			if (IgnoreNavMesh) return false;
			if (navAgentMode != eNavAgentMode.UsingValidPath) return false;
			// At least three corners are needed to form two segments and an angle.
			if (navMeshAgent.path.corners.Length <= 2) return false;

			// see if the distance from A-B is roughly similar to the distance B-C
			var AB = navMeshAgent.path.corners[1] - navMeshAgent.path.corners[0];

			// above a certain distance return false
			if (AB.sqrMagnitude > (3.0f * 3.0f)) return false;

			// below some angle return false
			var BC = navMeshAgent.path.corners[2] - navMeshAgent.path.corners[1];

			// ignore y differences
			AB.y = 0.0f;
			BC.y = 0.0f;

			// are these want to be lines oritnetaion separately at some angle?
            float angle = Vector3.Angle(AB.normalized, BC.normalized);

			// Example: a first leg along +x followed by one along +z gives 90 degrees, which
			// counts as sharp.
			return angle > 30.0f;
		}

		public void OnUpdate(float elapsed)
		{
			// keeps elements in the world coordinates in sync with our parent changes.
			// keep agent up to date
			if (Owner)
			{
				UpdateNavAgentServicing(elapsed);
			}

			// deal with logic to change our modes based on NavMeshAgent state
			UpdateMode(elapsed);
		}

		///<summary>
		/// Called when the engine or other code teleports our parent somewhere.
		/// Tell the NavAgent to allow a sudden movement.
		///</summary>
		public void OnOwnerTeleported(bool isNavLinkTeleport = false)
		{
			userHasTeleported = true;
			ClearTarget();
		}
        

		///<summary>
		/// Owner calls this with an absolute finalTarget the AI wants to get too
		///</summary>
		public void SetNavAgentGoal(Vector3 _finalTarget)
		{
            // Only records the goal; the destination request happens later in UpdateMode from
            // Idle.
            finalTarget = _finalTarget;
			hasFinalTarget = true;
		}

		///<summary>
		/// stop any navMesh activity.
		///</summary>
		public void ClearTarget()
		{
			// reset
			hasFinalTarget = false;
			setDestinationSucceeded = false;

			// clear nav stuff too
			if (navMeshAgent)
			{
				// ResetPath needs an agent on the mesh; the mode is reset either way.
				if (navMeshAgent.isOnNavMesh)
				{
					navMeshAgent.ResetPath();
				}

				// The mode is only reset when an agent exists; without one it may stay in a
				// path-using state until the path checks fail.
				navAgentMode = eNavAgentMode.Idle;
				navAgentModeTimer = 0;
			}
		}


		/// <summary>
		/// Does the work of helping the owner manage transversing off mesh links.
		/// We return true to say we did some work, and that matters so the caller knows not to do too much.
		/// </summary>
		public bool CompleteNavLinks()
		{
			if (navMeshAgent && navMeshAgent.isOnOffMeshLink)
			{
				navMeshAgent.CompleteOffMeshLink();
				return true;
			}

			return false;
		}

		///<summary>
		/// Returns a short term goal position
		/// If the owner is near the navstart position, or if the final goal is far away
		/// we just walk to the start of the nav path
		/// if they are say x meters into that path then we warp to the start through my code, 
		/// and then pick a further away short term goal
		///</summary>
		public eNavCondition GetShortTermDestination(out Vector3 nextTarget, out Vector3 _finalTarget, out bool isUsingNavMesh)
		{
			if (hasFinalTarget && navMeshAgent)
			{
				if (PathReadyForUse() == false)
				{
					_finalTarget = nextTarget = finalTarget;
					isUsingNavMesh = false;
					return eNavCondition.SetDestinationFailed;
				}

				Vector3 point;
				float distance;
				// Picks the point 1 unit along the path. If the path is shorter than that, this
				// branch fails and BadNavPath is returned.
				if ((navMeshAgent.pathStatus != NavMeshPathStatus.PathInvalid) && TryGetDistanceAlongPath(1.0f, navMeshAgent.path.corners, out point, out distance))
				{
					// Owner may have been warped by other means
					Vector3 delta = navMeshAgent.transform.position - point;
					float distDiffSq = delta.sqrMagnitude;

					nextTarget = point;
					_finalTarget = finalTarget;
					isUsingNavMesh = true;

					// Compared as squares, so "near" means within TooFarFromNavPathDistance (2
					// units) of the chosen path point.
					if (distDiffSq < NavMeshUser.TooFarFromNavPathDistance* NavMeshUser.TooFarFromNavPathDistance)
					{
						return eNavCondition.OnOrNearNavPath;
					}
					else
					{
						return eNavCondition.FarFromStartOfNavPath;
					}
				}

				// remaining distance may not have returned a path
				// the completion of the nav mesh often returns 1 corner that doesn't take us to the goal
				// maybe was einfinity?
				// what about false positions?

				_finalTarget = nextTarget = finalTarget;
				isUsingNavMesh = true;
				return eNavCondition.BadNavPath;
			}

			// no valid target found
			_finalTarget = nextTarget = finalTarget;
			isUsingNavMesh = false;

			if (hasFinalTarget == false)
				return eNavCondition.NoTargetSet;

			return eNavCondition.NotUsingNavAgent;
		}


		///<summary>
		/// Returns false if we didn't find a valid spot!
		///</summary>
		public static bool TryGetDistanceAlongPath(float distance, Vector3[] points, out Vector3 target, out float distanceUsed)
		{
			float pathDistance = 0f;

			// start at first node always
			for (int i = 1; i < points.Length; i++)
			{
				var p1 = points[i - 1];
				var p2 = points[i];
				float segmentDistance = (p2 - p1).magnitude;

				// A zero-length segment hit here divides by zero and gives NaN coordinates.
				if (distance <= pathDistance + segmentDistance)
				{
					// we're within this segment - how far along the segment?
					float distFromStart = (distance - pathDistance);
					float remainder = distFromStart / segmentDistance;

					target = (p2 - p1) * remainder + p1;
					distanceUsed = distance;
					return true;
				}
				else
				{
					pathDistance += segmentDistance;
				}
			}

			// If the path is shorter than the distance, or has fewer than two points, the first
			// point is returned; an empty array throws here.
			target = points[0];
			distanceUsed = 0f;
			return false;
		}

		/// <summary>
		/// Agent Type IDs don't start from 0 (zero), so you cannot use the index.  You can use this method to get differnt descriptions of the agents.
		/// </summary>
		public static int GetUnityNavAgentTypeId(EntityComponentAINavigationInteractionBehaviours.eAgentType agentType)
		{
			// The enum value is used as a settings index, so the enum order must match the agent
			// type order in the navigation settings.
			var settings = NavMesh.GetSettingsByIndex((int)agentType);
			return settings.agentTypeID;
		}

		public static NavMeshQueryFilter CreateQueryFilter(EntityComponentAINavigationInteractionBehaviours.eAgentType agentType)
		{
			NavMeshQueryFilter filter = new NavMeshQueryFilter();
			filter.agentTypeID = NavMeshUser.GetUnityNavAgentTypeId(agentType);
			filter.areaMask = -1;
			return filter;
		}

		///<summary>
		/// Takes a position in the world and sees if we are at a valid nav position. if not returns a
		/// valid position and how far we moved in each axis to get to it. 
		///</summary>
		public static bool GetValidNavPosition(NavMeshQueryFilter filter, Vector3 position, out Vector3 sampledPosition, out float xzMoved, out float yMoved, float maxRangeToCheck = 0.4f)
		{
			xzMoved = 0;
			yMoved = 0;

			NavMeshHit hit;
			// On failure, hit.position is still copied out, but the moved distances stay zero.
			bool found = NavMesh.SamplePosition(position, out hit, maxRangeToCheck, filter);

			sampledPosition = hit.position;

			if (found)
			{
				// Signed: a positive value means the mesh point is above the query position.
				yMoved = hit.position.y - position.y;

				Vector3 delta = hit.position - position;
				delta.y = 0;
				xzMoved = delta.magnitude;
			}

			return found;
		}

		/// <summary>
		/// Whether our destination has a valid path or not. Is our current path usable?
		/// </summary>
		public bool IsNavPathValid()
		{
			bool p;
			return IsNavPathValid(out p);
		}

		public bool IsNavPathValid(out bool pathSetButGoingNowhere)
		{
			Vector3 nextTarget;
			Vector3 reachableDestination;

			// Returns the same results as GetNextDirectionTargetFromNavMesh, so it also fails
			// whenever PathReadyForUse is false.
			return GetNextDirectionTargetFromNavMesh(out nextTarget, out reachableDestination, out pathSetButGoingNowhere);
		}

		public bool IsOnNavMesh()
		{
			return navMeshAgent && navMeshAgent.isOnNavMesh;
		}

		public bool GetLatestDirections(out Vector3 nextSubTarget, out Vector3 finalDestination, out Vector3 reachable_destination)
		{
			finalDestination = LastDestinationSet;
			return GetNextDirectionTargetFromNavMesh(out nextSubTarget, out reachable_destination);
		}


		/// <summary>
		/// Like GetNextDirectionTargetFromNavMesh, but without the PathReadyForUse check or the
		/// lookahead, so it can test a path while the mode is still waiting.
		/// </summary>
		public bool CheckPathHasMeaningfulData(out bool pathSetButGoingNowhere)
		{
			pathSetButGoingNowhere = false;
			Vector3 target = Vector3.zero;

			// SetDestination may fail, but not always. Caller doesn't need to worry
			// This just analyses the results of SetDestination in more details
			if (hasFinalTarget == false || setDestinationSucceeded == false)
			{
				return false;
			}

			if (navMeshAgent && navMeshAgent.pathStatus != NavMeshPathStatus.PathInvalid) // simply failed to make a plan
			{
				NavMeshPath path = navMeshAgent.path;
				if (path != null)
				{
					int corners = path.corners.Length;

					bool valid = false;

					// target set too far and no plan could be generated in that case
					if (path.status != NavMeshPathStatus.PathInvalid && corners == 1)
					{
						target = path.corners[0];
						valid = true;
					}
					// unity always reports path corners from here to destination
					else if (path.status == NavMeshPathStatus.PathComplete || path.status == NavMeshPathStatus.PathPartial)
					{
						int CornerIndex = 1; // first index can be where we are now
						if (corners > CornerIndex)
						{
							target = path.corners[CornerIndex];
							valid = true;
						}
					}

					// we can get lots of data and use it, but if the position is the same as us... means we're not planning correctly, path is useless
					if (valid == true)
					{
						Vector3 delta = navMeshAgent.gameObject.transform.position - target;
						// Exact equality on x and z: a target at the agent's own ground position
						// means there is no direction to move in.
						if (delta.x == 0f && delta.z == 0f)
						{
							pathSetButGoingNowhere = true;
							return false;
						}
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// This returns if the current path status, but respects sharp corners too
		/// </summary>
		public bool GetNextDirectionTargetFromNavMesh(out Vector3 target, out Vector3 reachable_destination)
		{
			bool setDestFailed;
			return GetNextDirectionTargetFromNavMesh(out target, out reachable_destination, out setDestFailed);
		}


		/// <summary>
		/// This returns if the current path status, but respects sharp corners too
		/// </summary>
		public bool GetNextDirectionTargetFromNavMesh(out Vector3 target , out Vector3 reachable_destination, out bool pathSetButGoingNowhere)
		{
			// if we're not set up right, return bad
			if (!hasFinalTarget || !PathReadyForUse())
			{
				target = Vector3.zero;
				reachable_destination = Vector3.zero;
				pathSetButGoingNowhere = false;

				return false;
			}

			pathSetButGoingNowhere = false;
			target = Vector3.zero;


			// Quick out. Everything is handled outside - so really we're using an ordinary NavMeshAgent
			if (IgnoreNavMesh && hasFinalTarget)
			{
				target = finalTarget;
				reachable_destination = finalTarget;
				return true;
			}


			if (navMeshAgent && navMeshAgent.pathStatus != NavMeshPathStatus.PathInvalid) // simply failed to make a plan
			{
				NavMeshPath path = navMeshAgent.path;
				if (path != null)
				{
					int corners = path.corners.Length;
					// The last corner is the furthest reachable point; with a partial path it
					// differs from the destination.
					reachable_destination = corners > 0 ? path.corners[corners - 1] : Vector3.zero; // don't really know what is expected for reachable_destination

					bool valid = false;

					// target set too far and no plan could be generated in that case
					if (path.status != NavMeshPathStatus.PathInvalid && corners == 1)
					{
						target = path.corners[0];
						valid = true;
					}
					// unity always reports path corners from here to destination
					else if (path.status == NavMeshPathStatus.PathComplete || path.status == NavMeshPathStatus.PathPartial)
					{
						int CornerIndex = 1; // first index can be where we are now
						if (corners > CornerIndex)
						{
							target = path.corners[CornerIndex];
							valid = true;
						}

						// look down the corners 
						if (corners > 2)
						{
							Vector3 point;
							float distance;
							if (TryGetDistanceAlongPath(0.5f, path.corners, out point, out distance) == true)
							{
								target = point;
								valid = true;
							}
						}
					}

					// we can get lots of data and use it, but if the position is the same as us... means we're not planning correctly, path is useless
					if (valid == true)
					{
						Vector3 delta = navMeshAgent.gameObject.transform.position - target;
						if (delta.x == 0f && delta.z == 0f)
						{
							pathSetButGoingNowhere = true;
							return false;
						}

						return true;
					}
				}
			}

			// don't have a valid path
			reachable_destination = Vector3.zero;
			return false;
		}

        
        
		///<summary>
		/// Clear any connections we may have to an off mesh link 
		///</summary>
		public void ClearOffMeshLink()
		{
			offMeshLinkDataValid = false;
		}

		///<summary>
		/// If we've found a link (and agents are enabled) then tell our owner to use a more appropriate transversal action and record the data, and agent if any, to handle it.
		///</summary>
		public void SetOffMeshLink(OffMeshLinkData _offMeshLinkData, bool isValid = true)
		{
			offMeshLinkData = _offMeshLinkData;
			offMeshLinkDataValid = isValid;
		}

		///<summary>
		/// Report if our agent is actually overlapping an off mesh nav link
		///</summary>
		public bool IsOnOffMeshLink()
		{
			return navMeshAgent && navMeshAgent.isOnOffMeshLink;
		}
        
		public void CompleteOffMeshLink()
		{
			if (navMeshAgent)
			{
				navMeshAgent.CompleteOffMeshLink();
			}
		}
        
		///<summary>
		/// If the nav path gets close to the destination we'll pretend it's equal to the destination - or maybe take action puts us in the right area to fudge so we don't move.
		///</summary>
		public float HowCloseDoesThisPathGetToDestination()
		{
			// Returns -1 when there is no usable path; otherwise it is the gap between the path's
			// last corner and the requested destination.
			float destDelta = -1.0f;
			if (navMeshAgent && navMeshAgent.pathStatus != NavMeshPathStatus.PathInvalid && navMeshAgent.path.corners.Length > 0)
			{
				destDelta = (navMeshAgent.path.corners[navMeshAgent.path.corners.Length - 1] - LastDestinationSet).magnitude;
			}
			return destDelta;
		}

		///<summary>
		/// Draw useful debug info for AI data.
		///</summary>
		public void DrawDebugNavPath()
		{
			// path
			if (navMeshAgent && PathReadyForUse())
			{
				_DrawDebugNavPath(navMeshAgent, LastDestinationSet);
			}
		}


		///<summary>
		/// Draw useful debug info for AI data.
		///</summary>
		static void _DrawDebugNavPath(NavMeshAgent agent, Vector3 lastDestinationSet)
		{
			// path
			Vector3 lastPosition = agent.transform.position;

			for (int i = 0; i < agent.path.corners.Length; ++i)
			{
				Color colour = UnityEngine.Color.white;
				if (i > 0)
				{
					// Alternating colours separate neighbouring segments; the first segment, from
					// the agent, stays white.
					colour = (i & 1) == 1 ? UnityEngine.Color.blue : UnityEngine.Color.cyan;
				}
				// Any path that is not complete is drawn in red, overriding the other colours.
				if (agent.pathStatus != NavMeshPathStatus.PathComplete)
				{
					colour = UnityEngine.Color.red;
				}

				DebugManager.DrawArrow(lastPosition, agent.path.corners[i], colour);
				DebugManager.DrawCircle(Vector3.up, agent.path.corners[i], 0.1f, 3, Color.green);
				lastPosition = agent.path.corners[i];
			}

			// A green star marks the requested goal and a red star the path's end; when they
			// match, the circle below has zero radius.
			DebugManager.DrawStar(Vector3.up, lastDestinationSet, 0.3f, 0.1f, 10, Color.green);
			DebugManager.DrawStar(Vector3.up, lastPosition, 0.3f, 0.1f, 10, Color.red);


			// what's left before we reach our goal
			Vector3 remainingDelta = lastDestinationSet - lastPosition;
			float distanceMagnitude = remainingDelta.magnitude;
			DebugManager.DrawCircle(Vector3.up, lastDestinationSet, distanceMagnitude, 16, UnityEngine.Color.cyan);
		}

		public bool GetFinalTargetInUse(out Vector3 target)
		{
			target = finalTarget;
			return hasFinalTarget;
		}

		public string GetNavAgentDebug()
		{
			string debug = "[Nav:";

			if (!hasFinalTarget)
				debug += UnityUtils.AddRichTextColourTag("NoFinalTarget ", UnityEngine.Color.red);

			if (navMeshAgent && navMeshAgent.path != null)
			{
				debug += $"{navMeshAgent.path.status.ToString()} {HowCloseDoesThisPathGetToDestination():0.0}m ";
			}

			debug += $"{navAgentMode.ToString()}";

			if (IsApproachingSharpCorner)
			{
				debug += $"{UnityUtils.AddRichTextColourTag("+CORNER", UnityEngine.Color.yellow)}";
			}

			debug += "]";

			return debug;
		}

	}




}
