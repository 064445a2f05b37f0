/*
 * Runs a companion dog's AI on top of the shared base behaviours. RunAICommand turns
 * EntityAICommandSetDogCommand orders into a master mode, sit flags or an animation override, and
 * passes anything it does not handle to the base class. Each OnUpdate resolves the owner transform
 * if it is not known yet and runs the logic of the current master mode: reaching the owner, indoor
 * or outdoor following, fetching, or a bespoke animation. When a navigation component is set, it
 * then updates sitting and the override layers, and finally the idle animation. GoToOwner and
 * BespokePerformance commands that are not async are held as pending and completed through their
 * onCommandComplete callback when the owner is reached or the performance finishes; a performance
 * completes only while its control box is still executing. OnAIControlBoxCancelled drops pending
 * commands without a callback, and OnOwnerInitialised must run before the first update because it
 * caches the managers and creates the helper follow object.
 */
using UnityEngine;

namespace brivatia
{
	public class EntityComponentAIDogBrain : EntityComponentAIBaseBehaviours
	{
        /// <summary>
        /// Top-level behaviour, changed only through OnNewMode. OnUpdate has a case for FindOwner,
        /// FollowOwner, PlayingFetch and BespokePerformance, so None and DisableBrain run no mode
        /// logic.
        /// </summary>
        public enum eMasterMode { None, DisableBrain, PlayingFetch, FindOwner, FollowOwner, BespokePerformance };
        [HeaderAttribute("When told to find player this is our success criteria")]
        public float goalReachDistance = 2.0f;
        [HeaderAttribute("Does the dog try and get infront of the follow target?")]
		public Vector3 _playFetchIdealOwnerOffset = new Vector3(0, 0, 0.5f);

        [HeaderAttribute("This is how we navigate around")]
        public EntityComponentAINavigationInteractionBehaviours navigationInteractionBehaviours;
        public EntityComponentIKManagerDog iKManagerDog;
        public BespokeAnimationCollection bespokeAnimations;
		/// <summary>
		/// Starts disabled, so no mode logic runs until a command arrives, though sitting and the
		/// idle animation still update every frame.
		/// </summary>
		public eMasterMode masterMode = eMasterMode.DisableBrain;
		/// <summary>
		/// Reset on every OnNewMode call; in the shown code it is only read for the debug text.
		/// </summary>
		float masterModeTimer = 0;

		/// <summary>
		/// Sub-state of the BespokePerformance mode. After Finished it rests in Idle, which has no
		/// case, so nothing more happens until a new performance command sets Start again.
		/// </summary>
		enum eBespokePerformanceMode { None, Idle, Start, GotoLocation, Performing, Finished};

		/// <summary>
		/// Sub-state while following. The indoor update handles Idling, TryMovingToOwner,
		/// MovingToOwner, WalkingWithOwner and FacingPlayer; the outdoor update handles Idling,
		/// TryMovingToOwner, MovingToOwner, RunningWithOwner, FinishRunningWithOwner,
		/// IgnoringOwner, ShouldWeTurnToOwner and TurnToFaceOwner.
		/// </summary>
		public enum eFollowMode { None, Idling, TryMovingToOwner, MovingToOwner, RunningWithOwner, FinishRunningWithOwner, IgnoringOwner, ShouldWeTurnToOwner, TurnToFaceOwner, WalkingWithOwner, FacingPlayer };
        public enum eFollowStyle { IndoorMode, OutdoorMode};
        /// <summary>
        /// Set back to Idling with a zero timer by OnStartingFollowMode each time FollowOwner is
        /// entered.
        /// </summary>
        eFollowMode followMode = eFollowMode.Idling;        
        eFollowStyle followStyle = eFollowStyle.OutdoorMode;
        /// <summary>
        /// Seconds spent in the current followMode; zeroed on every transition, so each state's
        /// timeouts count from its own entry.
        /// </summary>
        float followModeTimer = 0;

        // Sitting down logic
        [HeaderAttribute("Can this dog sit after being idle?")]
		public bool enableSitting = true;
        /// <summary>
        /// Seconds of continuous mover idling before the dog wants to sit on its own; it has no
        /// effect while enableSitting is false.
        /// </summary>
        public float sitAfterIdlePeriod = 1;
        /// <summary>
        /// Once sitting, the dog stays down at least this long before idle-driven standing can
        /// happen.
        /// </summary>
        public float minimumSitPeriod = 1;
        /// <summary>
        /// Rotation is blocked while sitting and until timeSinceSitting passes this value after
        /// standing, e.g. 0.3 seconds.
        /// </summary>
        public float preventTurningForThisLongAfterSitting = 0.30f;
        public float preventSittingAgainForThisLongAfterSitting = 1f;

        /// <summary>
        /// Set only for non-async GoToOwner commands. It is finished by calling onCommandComplete
        /// in the FindOwner case, or dropped when its control box is cancelled.
        /// </summary>
        protected EntityAICommand pendingCommand_Goto = null;
		protected EntityAICommand pendingCommand_BespokePerformance = null;

		[HeaderAttribute("If this dog isn't owned by player you can give them a different owner here")]
		public UnityEngine.Object optionalOwner;

		/// <summary>
		/// Smoothed value sent to the animator's idle_style parameter; it moves toward
		/// idleAnimationWanted each frame.
		/// </summary>
		float currentIdleAnimation = 0;
		/// <summary>
		/// Set by SetLookAtOwner and by fetching; OnUpdate clears it once it is more than 45
		/// degrees away from the dog's forward.
		/// </summary>
		Transform currentLookTarget = null;

        // Sitting down logic
        bool isSitting= false;
        /// <summary>
        /// Grows while the simple mover reports idle and drops to zero as soon as it moves; the
        /// bespoke performance also zeroes it every frame.
        /// </summary>
        float idlingTimer = 0;
        /// <summary>
        /// Time since the current sit began; compared with minimumSitPeriod before idle-driven
        /// standing.
        /// </summary>
        float sittingTimer = 0;
        /// <summary>
        /// Held at zero while sitting, then counts up after standing; idle-driven sitting needs it
        /// to reach 4 seconds.
        /// </summary>
        float timeSinceSitting = 0;
        /// <summary>
        /// Set by the MakeDogSit command; it forces a sit with no idle wait until MakeDogStand
        /// clears it.
        /// </summary>
        bool externalSitRequested = false;
        public bool IsSitting { get { return isSitting; } }

        /// <summary>
        /// External sit request with the same effect as externalSitRequested: an immediate sit that
        /// ignores enableSitting and the idle timers.
        /// </summary>
        public bool WantInSitPosition { get; set; }

        protected EntityComponentAnimatorControl animatorControl;

        bool _allowIdleLookAround = true;
        /// <summary>
        /// When false, UpdateIdleAnimation never chooses the pant idle (-1).
        /// </summary>
        bool _allowIdlePant = true;
        /// <summary>
        /// Per-second rate passed to ApproachPerFrame when blending currentIdleAnimation toward its
        /// wanted value.
        /// </summary>
        float idleAnimationLerpSpeed = 0.5f;

		/// <summary>
		/// Helper object created once in OnOwnerInitialised; SetEndUpFacingYaw moves and rotates it
		/// so navigation can follow a pose rather than a point.
		/// </summary>
		GameObject ourFollowObject;
        /// <summary>
        /// Used by outdoor following: Idling treats anything beyond this plus 2 (5 by default) as
        /// too far, and TryMovingToOwner starts its search at this radius.
        /// </summary>
        float bentoFollowOrbitRadius = 3f;
        float bentoRunWithOwnerOrbitRadius = 1f;

		enum ePlayFetchMode { None, FindItemToFetch, FetchItemAndDropAtOwner, IgnoreItem };
		/// <summary>
		/// Not reset when PlayingFetch is entered again, so a new PlayFetch command resumes from
		/// the current state; the new item reference then sends FetchItemAndDropAtOwner back to
		/// FindItemToFetch.
		/// </summary>
		ePlayFetchMode playFetchMode = ePlayFetchMode.FindItemToFetch;

		[HeaderAttribute("Do you want the dog to periodically ignore the item (unless owner picks it up)?")]
		public bool enablePreodicIgnoreItem;
        float playFetchModeTimer = 0;
        CharacterItemInteractionBase fetchItem;
        /// <summary>
        /// Used twice: it is the carry budget (10 seconds, counted down while carrying), then the
        /// length of the IgnoreItem wait (4 seconds, compared with playFetchModeTimer).
        /// </summary>
        float playFetchInteractionPeriod = 0;
        float playFetchCarryTimer = 0;
        /// <summary>
        /// Unresolved reference from the PlayFetch command. It stays non-null until UpdateFetchItem
        /// resolves it into fetchItem, and while non-null it also aborts the fetch in progress.
        /// </summary>
        UnityEngine.Object optionalItemToFetch;

		eBespokePerformanceMode bespokePerformanceMode = eBespokePerformanceMode.None;
		/// <summary>
		/// Which animation the current performance plays, taken from the command and looked up in
		/// bespokeAnimations at Start.
		/// </summary>
		EntityAICommandSetDogCommand.eBespokePerformance bespokePerformanceType = EntityAICommandSetDogCommand.eBespokePerformance.None;
		float bespokePerformanceModeTimer = 0;

		/// <summary>
		/// Active override layer. The period is the timeout in seconds; a period of zero or less
		/// keeps the override until another command changes it.
		/// </summary>
		EntityAICommandSetDogCommand.eOverrideAnimationMode overrideMode = EntityAICommandSetDogCommand.eOverrideAnimationMode.None;
		float overrideModePeriod = 0;
		float overrideModeTimer = 0;

		EntityComponentAIManager aiManager;

		/// <summary>
		/// Smoothed 0..1 value: 1 while the player runs, 0 otherwise. SetOwnerAsTarget turns it
		/// into the stand-off distance from the owner.
		/// </summary>
		float MaxDistanceWanted;
		/// <summary>
		/// Smoothed follow angle in degrees around the player. Its velocity field is state that
		/// SmoothDampAngle needs between calls.
		/// </summary>
		float currentBestFollowYaw;
		float currentBestFollowYawVelocity;

		/// <summary>
		/// Pose captured when a performance starts, used as the start of the one-second blend in
		/// GotoLocation.
		/// </summary>
		Vector3 bespokeStartPosition = Vector3.zero;
		Quaternion bespokeStartRotation = Quaternion.identity;
        /// <summary>
        /// Resolved lazily in OnUpdate and re-resolved after a SetOwner command clears it. Several
        /// methods read its position without a null check, so their callers must make sure it is
        /// set.
        /// </summary>
        Transform DogOwnersTransform { get; set; }
        /// <summary>
        /// Either the owner's POI object for this character or the owner skeleton's head bone. Used
        /// as the preferred look target and for the POI allowLookAway flag.
        /// </summary>
        GameObject DogOwnersLookAtTransform { get; set; }

		/// <summary>
		/// Resolved when the performance command runs; if null, GotoLocation just waits out its
		/// second without moving the dog.
		/// </summary>
		Transform performanceRoot = null;
        BespokeAnimationData bespokeAnimationData = null;

        /// <summary>
        /// Caches the AI manager and animator control from the owning entity and creates the follow
        /// helper. It must run before OnUpdate, which dereferences animatorControl without
        /// checking.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);

			aiManager = owner.GetEntityComponent<EntityComponentAIManager>();

            animatorControl = _owner.GetEntityComponent<EntityComponentAnimatorControl>();            
            // Guard so initialising again keeps the existing helper instead of creating a second
            // one.
            if (ourFollowObject == null)
			{
				ourFollowObject = new GameObject("DogFollowObject");
				// Parented under the same parent as the dog's position tracker, so its position
				// and rotation share that space.
				ourFollowObject.transform.SetParent(OwnerPositionTracker.parent);
			}
		}

		/// <summary>
		/// Handles only EntityAICommandSetDogCommand, and only once ReadyToFire is true or in
		/// debug. instantCommand true tells the caller the command is already done. GoToOwner and
		/// BespokePerformance set it to AsyncCommand, so a non-async one stays open until this
		/// component completes it later. In debug, dog commands are marked handled without
		/// executing.
		/// </summary>
		public override bool RunAICommand(EntityAICommand command, ref bool instantCommand, bool debug=false)
		{
			bool handled = false;
			// A command that is not ready leaves handled false and falls through to the base
			// class.
			if (command.ReadyToFire || debug)
			{
				if (!debug)
				{
					EntityAICommandSetDogCommand cmd = command as EntityAICommandSetDogCommand;
					if (cmd != null)
					{
						switch (cmd.command)
						{
							case EntityAICommandSetDogCommand.eCommand.DisableBrain:
								{
									OnNewMode(eMasterMode.DisableBrain);                                    
									instantCommand = true;
								}
								break;
							case EntityAICommandSetDogCommand.eCommand.PlayFetch:
								{
									// Stored before switching mode; FetchItemAndDropAtOwner sees
									// the non-null reference and restarts the search for the new
									// item.
									optionalItemToFetch = cmd.optionalItemToFetch;
									OnNewMode(eMasterMode.PlayingFetch);
									instantCommand = true;
								}
								break;
							case EntityAICommandSetDogCommand.eCommand.GoToOwner:
								{
									// Only blocking commands are remembered; FindOwner invokes
									// their callback once the owner is within goalReachDistance.
									if(!command.AsyncCommand)
										pendingCommand_Goto = command;
									OnNewMode(eMasterMode.FindOwner);
                                    instantCommand = command.AsyncCommand;
								}
                                break;
							case EntityAICommandSetDogCommand.eCommand.FollowOwner:
								{
									OnNewMode(eMasterMode.FollowOwner);
									// Called after OnNewMode, which has already reset followMode
									// to Idling, so the new style starts from idle.
									SetFollowStyle(cmd.followStyle);
                                    instantCommand = true;
								}
                                break;
							case EntityAICommandSetDogCommand.eCommand.SetOwner:
								{
									// Clearing both cached transforms makes OnUpdate resolve the
									// new owner next frame. ResetLookAtOwner(false) runs before
									// the look-at object is nulled so the old owner's POI gets
									// allowLookAway set back to true.
									optionalOwner = cmd.newOwner;
									DogOwnersTransform = null;
                                    ResetLookAtOwner(false);
									DogOwnersLookAtTransform = null;
									instantCommand = true;
								}
                                break;
							case EntityAICommandSetDogCommand.eCommand.BespokePerformance:
								{
									bespokePerformanceType = cmd.performance;
									// The location is resolved once here; a null result means the
									// performance runs where the dog stands.
									performanceRoot = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(cmd.optionalPerformanceLocation);
									instantCommand = command.AsyncCommand;
									OnNewMode(eMasterMode.BespokePerformance);
                                    if(!command.AsyncCommand)
									    pendingCommand_BespokePerformance = command;
								}
								break;
							case EntityAICommandSetDogCommand.eCommand.SitAction:
								{
									switch (cmd.sitCommand)
									{
										case EntityAICommandSetDogCommand.eSitCommand.MakeDogSit:
											// Only records the wish; OnUpdate makes the dog sit on
											// its next pass, with no idle wait.
											externalSitRequested = true;
											break;
										case EntityAICommandSetDogCommand.eSitCommand.MakeDogStand:
											// Clears both flags, so the dog stands at once without
											// waiting out minimumSitPeriod. Idle sitting cannot
											// return for 4 seconds, because timeSinceSitting was
											// held at zero while sitting.
											externalSitRequested = false;
											isSitting = false;
											break;
										case EntityAICommandSetDogCommand.eSitCommand.DisableSittingMode:
											// Stops only idle-driven sitting; MakeDogSit and
											// WantInSitPosition still work. Outdoor following sets
											// enableSitting false every frame, and leaving
											// FollowOwner sets it true, so either one overrides
											// these two commands.
											enableSitting = false;
											break;
										case EntityAICommandSetDogCommand.eSitCommand.EnableSittingMode:
											enableSitting = true;
											break;
									}
									instantCommand = true;
								}
								break;
							case EntityAICommandSetDogCommand.eCommand.SelectOverrideAnimationMode:
								{
									OnNewOverrideAnimationModeWanted(cmd.overrideMode, cmd.overrideOnlyForPeriod);
									instantCommand = true;
								}
								break;
						}
						// Any dog command counts as handled, even a command value with no case
						// here, so it never reaches the base class.
						handled = true;
					}
				}
				else
				{
					if (command as EntityAICommandSetDogCommand != null)
					{
						handled = true;
					}
				}
			}

			// Debug housekeeping runs only for commands this class handled; others are left to the
			// base class.
			if (!handled)
				handled = base.RunAICommand(command, ref instantCommand, debug);
			else
				DoDebugHouseKeeping(debug, handled, command);

            return handled;
		}

		/// <summary>
		/// OnEndMode runs only when the mode actually changes, but the start work below runs every
		/// time. Sending FollowOwner again resets the follow state to Idling, and sending
		/// BespokePerformance again restarts the performance at Start.
		/// </summary>
		public void OnNewMode(eMasterMode new_mode)
		{
			if (new_mode != masterMode)
			{
				OnEndMode(masterMode);
			}

			switch (new_mode)
			{
				case eMasterMode.DisableBrain:
					// Clears the navigation follow target so the dog stops chasing whatever it was
					// following.
					navigationInteractionBehaviours.SetFollowTarget(null);
					break;
				case eMasterMode.FollowOwner:
					OnStartingFollowMode();
					break;
				case eMasterMode.BespokePerformance:
                    bespokePerformanceMode = eBespokePerformanceMode.Start;
					bespokePerformanceModeTimer = 0;
					break;
			}

			masterMode = new_mode;
			masterModeTimer = 0;
		}

		/// <summary>
		/// FollowOwner is the only mode with end work; re-enabling sitting undoes the per-frame
		/// disable done by outdoor following.
		/// </summary>
		void OnEndMode(eMasterMode mode)
		{
			if (mode == eMasterMode.FollowOwner) 
			{
				OnEndingFollowMode();
			}
		}

        /// <summary>
        /// Marks the owner's POI as being looked at, then points currentLookTarget at the look-at
        /// object, or at the owner transform if there is none.
        /// </summary>
        void SetLookAtOwner()
        {            
            ResetLookAtOwner(true);

            if (DogOwnersTransform)
				currentLookTarget = DogOwnersLookAtTransform ? DogOwnersLookAtTransform.transform : DogOwnersTransform;
        }

        /// <summary>
        /// Touches only a POIBase whose character is Bento and sets allowLookAway to the opposite
        /// of activeState. true keeps the owner's POI from looking away; false releases it.
        /// </summary>
        void ResetLookAtOwner(bool activeState)
        {
            if (DogOwnersLookAtTransform)
            {
                POIBase _poiBase = DogOwnersLookAtTransform.GetComponent<POIBase>();
                if (_poiBase && _poiBase.character == POIBase.eCharacter.Bento)
                    _poiBase.allowLookAway = !activeState;
            }
        }

        /// <summary>
        /// Steers navigation to a point on the line from the owner toward the dog. The stand-off
        /// distance widens while the player runs. Requires DogOwnersTransform to be set whenever
        /// wanted is true.
        /// </summary>
        void SetOwnerAsTarget(float elapsed, bool wanted)
		{
            if (!wanted)
                return;
			
			// Target of 1 while the player intends to run, else 0.
			float max_distance_target = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.speedMode == StateDrivenCharacterBase.eSpeedIntend.eRun ? 1 : 0;
			const float MaxDistanceChangePeriod = 2;
			// Steps MaxDistanceWanted toward the target by elapsed/2 per call, so the distance
			// eases over about two seconds instead of snapping.
			MaxDistanceWanted = Utils.ApproachPerFrame(MaxDistanceWanted, max_distance_target, elapsed / MaxDistanceChangePeriod);
			// Maps the 0..1 value onto a stand-off of 0.8 (walking) to 2 (running), going by the
			// arguments.
			float final_max_distance = Utils.RangeToRange(MaxDistanceWanted, 0, 1, 0.8f, 2);
			Vector3 pos_away_from_target = GetPointAwayFromTarget(DogOwnersTransform.position, final_max_distance);

			// The stand-off point is passed as an offset relative to the owner, so it moves with
			// the owner until the next call.
			navigationInteractionBehaviours.SetFollowTarget(DogOwnersTransform.gameObject, pos_away_from_target - DogOwnersTransform.position, false);			
        }

        /// <summary>
        /// Order matters. It resolves the owner, runs the mode logic, then applies the owner target
        /// that FindOwner requested, prunes the look target, then runs sitting, overrides and the
        /// idle animation.
        /// </summary>
        public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

            // Retried every frame until found: the explicit optionalOwner is used first, otherwise
            // the player entity's position tracker.
            if (DogOwnersTransform == null)
            {
                if (optionalOwner != null)
                    DogOwnersTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(optionalOwner);
                else if (AppManagerSomerville.Helper_PlayerEntity)
                    DogOwnersTransform = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                    
                if (DogOwnersTransform)
                {
                    // Looks for a child named BentoPOI holding a POIBase for the Bento character;
                    // if none is found, it falls back to the head bone of the owner's skeleton.
                    Transform bonetoPOI = DogOwnersTransform.transform.Find("BentoPOI");
                    if (bonetoPOI)
                    {
                        POIBase[] _pois = bonetoPOI ? bonetoPOI.GetComponents<POIBase>() : null;
                        if (_pois != null)
                        {
                            for (int i = 0; i < _pois.Length; i++)
                            {
                                if (_pois[i].character == POIBase.eCharacter.Bento)
                                {
                                    DogOwnersLookAtTransform = _pois[i].gameObject;
                                    break;
                                }
                            }
                        }
                    }

                    if (DogOwnersLookAtTransform == null)
                    {
                        BipedSkeletonRuntimeInstance _skelInst = DogOwnersTransform.GetComponentInChildren<BipedSkeletonRuntimeInstance>();
                        if (_skelInst)
                            DogOwnersLookAtTransform = _skelInst.GetBone(BipedSkeletonDefinition.eBone.Head);
                    }                        
                }
            }


            // With an owner this passes false, releasing the POI every frame. SetLookAtOwner,
            // called later in the same frame in FindOwner or fetching, locks it again, so the lock
            // lasts only while one of those keeps calling it.
            ResetLookAtOwner(DogOwnersTransform == null);

			// Only FindOwner sets this, while the owner is known but not yet reached; it is
			// applied after the switch.
			bool setOwnerToTarget = false;
			switch (masterMode)
			{
				case eMasterMode.FindOwner:
					{
						SetLookAtOwner();

						if (DogOwnersTransform)
						{
							// Squared distances avoid a square root. E.g. owner 1.5 away gives
							// 2.25 < 4, so the dog has arrived with the default goalReachDistance.
							if ((DogOwnersTransform .position - OwnerPositionTracker.position).sqrMagnitude < goalReachDistance* goalReachDistance)
							{
								// Arrival switches to following before the blocking GoToOwner
								// command is completed. The pending field is cleared first and the
								// callback nulled afterwards, so it cannot fire twice.
								OnNewMode(eMasterMode.FollowOwner);
								if (pendingCommand_Goto)
								{
									EntityAICommand command = pendingCommand_Goto;
									pendingCommand_Goto = null;
									command.onCommandComplete(command);
									command.onCommandComplete = null;
								}
							}
							else
								setOwnerToTarget = true;
						}
					}
					break;
				case eMasterMode.FollowOwner:
					UpdateFollowOwnerMode(elapsed);
					break;
				case eMasterMode.PlayingFetch:
					UpdatePlayFetchMode(elapsed);
					break;
				case eMasterMode.BespokePerformance:
					UpdateBespokePerformance(elapsed);
					break;
			}
			masterModeTimer += elapsed;

			// Called every frame, but it returns at once unless FindOwner asked for it this frame.
			SetOwnerAsTarget(elapsed, setOwnerToTarget);


            // Drops the look target once it sits more than 45 degrees off the dog's forward,
            // measured from the IK look centre.
            if (iKManagerDog && currentLookTarget)
			{
                Vector3 _lookTarget = currentLookTarget.position;
                if (Vector3.Angle(transform.forward, _lookTarget - iKManagerDog.LookCentre) > 45)
                    currentLookTarget = null;
			}

            // Sitting and animation overrides run only when a navigation component is assigned.
            // Inside, animatorControl is used by UpdateAnimationOverrides without a check.
            if (navigationInteractionBehaviours)
            {
                if (navigationInteractionBehaviours.simpleMover.IsIdleNow())
                    idlingTimer += elapsed;
                else
                    idlingTimer = 0;
                if (isSitting)
                {
                    sittingTimer += elapsed;
                    timeSinceSitting = 0;
                }
                else
                    timeSinceSitting += elapsed;


                // With sitAfterIdlePeriod 1, a dog idle for over a second wants to sit. An
                // idle-driven sit also needs 4 seconds since the last sit ended, while an external
                // request skips both waits.
                bool wantToSitNow = enableSitting ? (idlingTimer > sitAfterIdlePeriod) : false;
                bool stillWaitingForSitting = true;
                if (externalSitRequested || WantInSitPosition)
                {
                    wantToSitNow = true;
                    stillWaitingForSitting = false;
                }

                if (wantToSitNow)
                {
                    if (!isSitting)
                    {
                        if (!stillWaitingForSitting || timeSinceSitting >= 4)
                        {
                            sittingTimer = 0;
                            isSitting = true;
                        }
                    }
                }
                else if (isSitting)
                {
                    // Idle-driven standing waits for minimumSitPeriod; e.g. with 1, a dog that sat
                    // 0.5 seconds ago stays down even if it starts moving.
                    if (sittingTimer >= minimumSitPeriod)
                        isSitting = false;
                }


                if(animatorControl)
                {
                    animatorControl.SetIntendSit(isSitting);
                    // Turning stays locked while sitting and for
                    // preventTurningForThisLongAfterSitting seconds after standing.
                    navigationInteractionBehaviours.simpleMover.RotationAllowed = !isSitting && timeSinceSitting > preventTurningForThisLongAfterSitting;            
                }
                UpdateAnimationOverrides(elapsed);
            }
            // Runs even without a navigation component, and it also needs animatorControl to be
            // set.
            UpdateIdleAnimation(elapsed);
		}

		/// <summary>
		/// Returns true only when the AI manager maps this command to the box being cancelled; a
		/// null command or a missing manager gives false.
		/// </summary>
		bool IsCommandOwnedByAIControlBox(AIControlBox boxCancelled, EntityAICommand command)
		{
			if (command && aiManager )
			{
				AIControlBox box = aiManager.GetControlBoxForCommand(command);
				if (boxCancelled == box)
					return true;// The command being cancelled here, is being handled by this behaviour
			}
			return false;
		}

		/// <summary>
		/// A cancelled box drops the pending commands it owns. Their callbacks are nulled first, so
		/// the later completion code can never invoke them.
		/// </summary>
		public override void OnAIControlBoxCancelled(AIControlBox boxCancelled)
		{
			if (IsCommandOwnedByAIControlBox(boxCancelled, pendingCommand_Goto))
			{
				if (HelperEditorSettings.DebugShowEntityDebug)
					owner.AddDebugAICommandLogging(string.Format("{0} pendingCommand_Goto was cancelled for {1}", boxCancelled.name, owner.name));

                pendingCommand_Goto.onCommandComplete = null;
				pendingCommand_Goto = null;
			}

			if (IsCommandOwnedByAIControlBox(boxCancelled, pendingCommand_BespokePerformance))
			{
				if (HelperEditorSettings.DebugShowEntityDebug)
					owner.AddDebugAICommandLogging(string.Format("{0} pendingCommand_BespokePerformance was cancelled for {1}", boxCancelled.name, owner.name));

				pendingCommand_BespokePerformance.onCommandComplete = null;
				pendingCommand_BespokePerformance = null;
			}
		}

		// Follow Mode Helper Functions
		Vector3 GetPointAwayFromTarget(Vector3 target, float distanceAway)
		{
			// Returns the point distanceAway from target, along the direction from target toward
			// the dog. E.g. dog 5 east of the owner with distance 2 gives the point 2 east of the
			// owner. If the dog stands exactly on target, the normalised delta is zero and target
			// itself is returned.
			Vector3 delta = OwnerPositionTracker.position - target;
			Vector3 wanted = ((delta.normalized * distanceAway) + target);
			if (HelperEditorSettings.ShowNavigationDebugInfo(owner))
				DebugManager.DrawStar(Vector3.up, wanted, 0.5f, 0.25f, 10, Color.white);
			return wanted;
		}

        /// <summary>
        /// Picks a point 1 unit from the player, at right angles to the player's facing, on the
        /// side the dog already occupies. E.g. player yaw 0 and dog at local x 3 gives desired yaw
        /// 90, a point 1 to the player's +x. Callers must ensure the player entity exists.
        /// </summary>
        Vector3 UpdateBestFollowPosition(float elapsed)
        {
			EntityBase player_entity = AppManagerSomerville.Helper_PlayerEntity;
			Vector3 ourPos = OwnerPositionTracker.position;
            Vector3 playerPos = player_entity.WorldPosition;
			float desired_yaw = 0;
            float desired_distance = 0;

            // Get relative offset.
            Quaternion invRot = Quaternion.AngleAxis(-player_entity.WorldRotation.eulerAngles.y, Vector3.up);
            Vector3 target2Me = ourPos - playerPos;
            // Rotating by minus the player's yaw expresses the dog's offset in the player's frame,
            // so the sign of x tells which side the dog is on.
            bool on_left = (invRot * target2Me).x > 0 ? true : false;
            const float BentoOffsetAngleFromPlayersForward = 90;
            if (on_left)
                desired_yaw = -BentoOffsetAngleFromPlayersForward;
            else
                desired_yaw = BentoOffsetAngleFromPlayersForward;

            // Just behind the player ...
            desired_yaw += player_entity.WorldRotation.eulerAngles.y + 180;
            desired_distance = 1;
            const float SmoothTime = 1;
            // The yaw is smoothed so the target sweeps around the player when the dog changes
            // sides. This overload of SmoothDampAngle uses Unity's frame delta time, not elapsed.
            currentBestFollowYaw = Mathf.SmoothDampAngle(currentBestFollowYaw, desired_yaw, ref currentBestFollowYawVelocity, SmoothTime);
            return Quaternion.AngleAxis(currentBestFollowYaw, Vector3.up) * Vector3.forward * desired_distance + playerPos;
        }
        Vector3 lastFollowPositionSet;
        /// <summary>
        /// Sends navigation to a fixed world point and remembers it in lastFollowPositionSet.
        /// </summary>
        void SetFollowTarget(Vector3 position)
        {
            lastFollowPositionSet = position;
            navigationInteractionBehaviours.SetFollowTarget(position);
        }
        /// <summary>
        /// Moves the helper object to the given position and yaw and makes navigation follow it.
        /// With the dog's own position, this turns the dog in place to the yaw.
        /// </summary>
        void SetEndUpFacingYaw(Vector3 position, float yaw)
        {
            ourFollowObject.transform.position = position;
            ourFollowObject.transform.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
            navigationInteractionBehaviours.SetFollowTarget(ourFollowObject, true);
        }
        void OnStartingFollowMode()
		{
			followMode = eFollowMode.Idling;
			followModeTimer = 0;
		}

		void OnEndingFollowMode()
		{
            enableSitting = true;
        }
        /// <summary>
        /// Latched true once the player has been stationary at all; cleared when the dog starts
        /// running with or moving to the owner, so MovingToOwner and RunningWithOwner can tell the
        /// player stopped after they began.
        /// </summary>
        bool ourMasterHasStoppedRecently;
        /// <summary>
        /// A point qualifies only if it is free of collision and the nav mesh query finds a valid
        /// position there; the query's out values are discarded.
        /// </summary>
        bool IsPointCollisionAndNavigationFriendly(Vector3 position)
        {
            return  SomervilleUtils.IsCollisionFree(position) &&
                NavMeshUser.GetValidNavPosition(navigationInteractionBehaviours.NavMeshQueryfilter, position, out Vector3 testPoint, out float navInfo, out float distance);
        }

        /// <summary>
        /// Any follow style other than the two listed falls back to IndoorMode.
        /// </summary>
        void	SetFollowStyle(EntityAICommandSetDogCommand.eFollowStyle _followStyle)
        {
            followStyle = eFollowStyle.IndoorMode;
            switch (_followStyle)
            {
                case EntityAICommandSetDogCommand.eFollowStyle.InLargeOutsideSpace:
                    followStyle = eFollowStyle.OutdoorMode;
                    break;
                case EntityAICommandSetDogCommand.eFollowStyle.InTightInsideSpace:
                    followStyle = eFollowStyle.IndoorMode;
                    break;
            }
        }

		/// <summary>
		/// Dispatches to the indoor or outdoor state machine. Both share followMode and
		/// followModeTimer, but each handles a different set of follow states.
		/// </summary>
		void UpdateFollowOwnerMode(float elapsed)
		{
			switch (followStyle)
			{
                case eFollowStyle.IndoorMode:
				    UpdateFollowOwnerMode_Indoor(elapsed);
					break;
				case eFollowStyle.OutdoorMode:
					UpdateFollowOwnerMode_Outdoor(elapsed);
					break;                
			}
            
        }

		void UpdateFollowOwnerMode_Indoor(float elapsed)
		{
			EntityBase player_entity = AppManagerSomerville.Helper_PlayerEntity;
			// With no player entity, it re-enables sitting and returns without advancing
			// followModeTimer.
			if (!player_entity)
			{
				enableSitting = true;
				return;
			}

			float distance = -1;
			bool inLookingView = false;

			if (player_entity)
			{
				Vector3 ourPos = OwnerPositionTracker.position;
				Vector3 playerPos = player_entity.WorldPosition;
				Vector3 target2Us = playerPos - ourPos;
				target2Us.y = 0;
				distance = target2Us.magnitude;

				// Yaw of the direction from the dog to the player. Adding 180 gives the direction
				// from the player back to the dog.
				float player_looking_angle = Vector3.SignedAngle(Vector3.forward, target2Us, Vector3.up);
				float bento_world_facing = OwnerPositionTracker.rotation.eulerAngles.y;
				float dec_yaw = Mathf.DeltaAngle(player_looking_angle, bento_world_facing);
				// The player counts as looking at the dog when its facing is within 45 degrees of
				// the player-to-dog direction; inLookingView also needs the player within 4 units.
				if (Mathf.Abs( Mathf.DeltaAngle(player_looking_angle + 180, player_entity.transform.eulerAngles.y)) < 45)
				{
                    inLookingView = distance < 4f;
				}
			}

			eFollowMode new_follow_mode = eFollowMode.None;
			switch (followMode)
			{
				case eFollowMode.Idling:
					{
						if (!inLookingView)
						{
							// By the arguments, the allowed distance starts at 4 on entering
							// Idling and shrinks to 1 after 4 seconds, so a waiting dog drifts in
							// closer over time.
							float ideal_distance = Utils.RangeToRange( followModeTimer, 0, 4, 4, 1 );// The longer we have not walked with player the closer we like to get for being part of the party
							bool too_far = distance > ideal_distance;
							DebugManager.DrawCircle(Vector3.up, OwnerPositionTracker.position, ideal_distance, 16, too_far ? Color.red : Color.yellow, 2);
							// Indoor Idling only moves on to walking alongside, never to
							// TryMovingToOwner.
							if (too_far ) 
								new_follow_mode = eFollowMode.WalkingWithOwner;
						}
					}
					break;
				case eFollowMode.TryMovingToOwner:
					{
						if (inLookingView )
							new_follow_mode = eFollowMode.FacingPlayer;
						else
						{							
							// If the side point is blocked or off the nav mesh, the state stays
							// put and tries again next frame.
							Vector3 pos = UpdateBestFollowPosition(elapsed);						
							bool free_space = SomervilleUtils.IsCollisionFree(pos);
							bool valid_nav = NavMeshUser.GetValidNavPosition(navigationInteractionBehaviours.NavMeshQueryfilter, pos, out Vector3 testPoint, out float navInfo, out float distance2);
							if (free_space && valid_nav)
							{
								SetFollowTarget(pos);
								new_follow_mode = eFollowMode.MovingToOwner;
							}
						}
					}
					break;
				case eFollowMode.MovingToOwner:
					{
						if (inLookingView)
							new_follow_mode = eFollowMode.FacingPlayer;
						else
						{
							// After 2 seconds it returns to idling whether or not the dog arrived.
							if (followModeTimer > 2)
								new_follow_mode = eFollowMode.Idling;
						}
					}
					break;
				case eFollowMode.WalkingWithOwner:
					{
						if (inLookingView)
							new_follow_mode = eFollowMode.FacingPlayer;
						else
						{
							// The side point is refreshed every frame; on frames where it is
							// blocked, the previous target stays in force.
							Vector3 pos = UpdateBestFollowPosition(elapsed);							
							bool free_space = SomervilleUtils.IsCollisionFree(pos);
							bool valid_nav = NavMeshUser.GetValidNavPosition(navigationInteractionBehaviours.NavMeshQueryfilter, pos, out Vector3 testPoint, out float navInfo, out float distance2);
                            if (free_space && valid_nav)
							{
								SetFollowTarget(pos);
							}

							// If player stops moving and is close then idle
							if (player_entity.currentStationaryTimer > 1 && distance < 2)
								new_follow_mode = eFollowMode.Idling;
						}
					}
					break;
				case eFollowMode.FacingPlayer:
					{
						// Navigation is cancelled every frame for the 2 seconds of this state, so
						// the dog holds still while the player looks at it.
						navigationInteractionBehaviours.CancelCurrentNavigation();
						if (followModeTimer > 2)
							new_follow_mode = eFollowMode.Idling;
					}
					break;
			}

			// Any transition zeroes the timer; otherwise it accumulates for the state's timeouts.
			if (new_follow_mode != eFollowMode.None)
			{
				followMode = new_follow_mode;
				followModeTimer = 0;
			}
			else
				followModeTimer += elapsed;
		}

		void UpdateFollowOwnerMode_Outdoor(float elapsed)
		{
            // Applied every frame of outdoor following, so sit-mode commands have no effect here
            // until the dog leaves FollowOwner.
            enableSitting = false; // We want them lazy at the moment when outside

            // Should I interact with master ...
            eFollowMode new_follow_mode = eFollowMode.None;
            float distance = -1;
            float angleAbsolute = -1;
            float relativeAngle = -1;


            EntityBase player_entity = AppManagerSomerville.Helper_PlayerEntity;
            if (!player_entity)
            {
                enableSitting = true;// Lets go idle
                return;
            }

			if (player_entity)
            {
                Vector3 dogToMaster = AppManagerSomerville.Helper_PlayerEntity.WorldPosition - OwnerPositionTracker.position;
                dogToMaster.y = 0;
				distance = dogToMaster.magnitude;
				angleAbsolute = Vector3.SignedAngle(Vector3.forward, dogToMaster, Vector3.up);
				relativeAngle = Mathf.DeltaAngle(angleAbsolute, OwnerPositionTracker.rotation.eulerAngles.y);
            }

            // Latches as soon as the player's stationary timer is positive; it is cleared only by
            // the states that start a new approach.
            if (!ourMasterHasStoppedRecently && player_entity.currentStationaryTimer > 0)
                ourMasterHasStoppedRecently = true;

            // Is our position currently free
            Vector3 pos = UpdateBestFollowPosition(elapsed);
			bool free_space = SomervilleUtils.IsCollisionFree(pos);
            bool valid_nav = NavMeshUser.GetValidNavPosition( navigationInteractionBehaviours.NavMeshQueryfilter, pos, out Vector3 testPoint, out float navInfo, out float distance2);
            bool bestFollowFreeSpaceMovement = (free_space && valid_nav);

            Color col = Color.white;
            if (!valid_nav)
                col = Color.blue;
            else if (!free_space)
                col = Color.red;
			// Debug marker: blue when off the nav mesh, red when blocked, white when usable.
			DebugManager.DrawStar(Vector3.up, pos, 0.5f, 0.25f, 10, col);
            switch (followMode)
			{
                case eFollowMode.Idling:
					{
						float ideal_distance = bentoFollowOrbitRadius + 2;
						bool too_far = distance > ideal_distance;
						DebugManager.DrawCircle(Vector3.up, OwnerPositionTracker.position, ideal_distance, 16, too_far ? Color.red : Color.yellow, 2);

                        // Waits a second in Idling before reacting. After that it chooses to run
                        // or approach when beyond 5 units and the side point is usable, or to turn
                        // when the player has been still over a second.
                        if (followModeTimer > 1)
                        {
                            if (too_far && bestFollowFreeSpaceMovement)
                            {
                                // A player speed above 2 means running alongside; anything slower
                                // means walking up to a point near the owner.
                                if (player_entity.Speed > 2)
                                {
                                    ourMasterHasStoppedRecently = false;
                                    new_follow_mode = eFollowMode.RunningWithOwner;
                                }
                                else
                                {
                                    new_follow_mode = eFollowMode.TryMovingToOwner;
                                }
                            }

							if(new_follow_mode == eFollowMode.None && player_entity.currentStationaryTimer > 1 && CanTurnOnSpotToOwner(relativeAngle))
							{
								new_follow_mode = eFollowMode.ShouldWeTurnToOwner;
							}
						}
					}
					break;
				case eFollowMode.TryMovingToOwner:
					{
						// The search radius grows 3 units per second from the orbit radius, e.g.
						// 4.5 after half a second. After a second with no usable point, it gives
						// up and idles. It reads DogOwnersTransform without a check.
						float ideal_distance = bentoFollowOrbitRadius + followModeTimer * 3;
                        Vector3 pos2 = GetPointAwayFromTarget(DogOwnersTransform.position, ideal_distance);
						if (IsPointCollisionAndNavigationFriendly(pos2))
						{
							SetFollowTarget(pos2);
							ourMasterHasStoppedRecently = false;
                            new_follow_mode = eFollowMode.MovingToOwner;
						}
						else if (followModeTimer >= 1)
							new_follow_mode = eFollowMode.Idling;
					}
					break;
				case eFollowMode.MovingToOwner:
					{
						// This entity's own speed: idling resumes only after the player has
						// stopped and the dog has come to rest.
						if ( ourMasterHasStoppedRecently && owner.Speed == 0)
							new_follow_mode = eFollowMode.Idling;
					}
					break;
				case eFollowMode.RunningWithOwner:
                    {
                        // Re-targets the side point every frame, without the free-space check the
                        // other states use.
                        SetFollowTarget(pos);

                        if (ourMasterHasStoppedRecently)
                        {
	                        // Lets the dog decelerate naturally, then FinishRunningWithOwner waits
	                        // a second before deciding what to do.
	                        navigationInteractionBehaviours.ComeToNaturalStop();
                            new_follow_mode = eFollowMode.FinishRunningWithOwner;
                        }
					}
					break;
                case eFollowMode.FinishRunningWithOwner:
                    {
                        // After a second it turns toward a stationary player it is facing away
                        // from, or else ignores the owner for another second before idling.
                        if (followModeTimer > 1)
                        {
                            if (player_entity.currentStationaryTimer > 0 && CanTurnOnSpotToOwner(relativeAngle))
                            {
                                new_follow_mode = eFollowMode.ShouldWeTurnToOwner;
                            }
                            else
                            {
                                new_follow_mode = eFollowMode.IgnoringOwner;
                            }
                        }
					}                        
                    break;
                case eFollowMode.IgnoringOwner:
                    {
                        if (followModeTimer > 1)
                        {
                            new_follow_mode = eFollowMode.Idling;
                        }
                    }
                    break;
                case eFollowMode.ShouldWeTurnToOwner:
                    {
                        // The angle is checked again because the player may have moved since
                        // Idling chose this state.
                        if (CanTurnOnSpotToOwner(relativeAngle))
                        {
                            // Targets the dog's own position at the yaw that faces the player, so
                            // the dog turns in place.
                            SetEndUpFacingYaw(OwnerPositionTracker.position, angleAbsolute);
                            new_follow_mode = eFollowMode.TurnToFaceOwner;
                        }
                        else
                            new_follow_mode = eFollowMode.Idling;
                    }                    
					break;
				case eFollowMode.TurnToFaceOwner:
                    {
						// Turning gets 4 seconds, then navigation is cancelled and the dog idles,
						// whether or not the turn finished.
						if(followModeTimer > 4)
                        {
                            navigationInteractionBehaviours.CancelCurrentNavigation();
                            new_follow_mode = eFollowMode.Idling;
                        }
                    }    			
					break;
			}

			if(new_follow_mode != eFollowMode.None)
            {
				followMode = new_follow_mode;
                followModeTimer = 0;
            }
			else
				followModeTimer += elapsed;
		}

		bool CanTurnOnSpotToOwner(float facing_away_from_master)
		{
			// True when the dog faces more than 45 degrees away from the player, e.g. -60
			// qualifies and 30 does not.
			return Mathf.Abs(facing_away_from_master) > 45;
        }

        /// <summary>
        /// Tries each call to resolve the requested item and logs every time it is not in the scene
        /// yet. On success it clears the request, so the resolved fetchItem is kept.
        /// </summary>
        void UpdateFetchItem(float elapsed)
        {
            if (optionalItemToFetch)
            {
                fetchItem = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(optionalItemToFetch);
                if (fetchItem == null)
                {
                    Debug.Log(string.Format("{0} wants to play fetch with {1} but it isn't in scene yet ...", owner.name, optionalItemToFetch.name));
                }
                else
                {
                    optionalItemToFetch = null;
                }
            }
        }

		/// <summary>
		/// Cycles FindItemToFetch, then FetchItemAndDropAtOwner, then IgnoreItem, and back to
		/// FindItemToFetch. Each transition zeroes playFetchModeTimer.
		/// </summary>
		void UpdatePlayFetchMode(float elapsed)
		{
			ePlayFetchMode playFetchModeNew = ePlayFetchMode.None;
			switch (playFetchMode)
			{
				case ePlayFetchMode.FindItemToFetch:
					{
						UpdateFetchItem(elapsed);
						if (fetchItem != null)
						{														
							// Sets a 10-second budget for fetching and carrying before the dog
							// gives up.
							playFetchInteractionPeriod = 10;
							playFetchCarryTimer = 0;
							playFetchModeNew = ePlayFetchMode.FetchItemAndDropAtOwner;
						}
					}
					break;
				case ePlayFetchMode.FetchItemAndDropAtOwner:
					{
						// A fresh PlayFetch request (non-null reference) or a lost item sends the
						// dog back to resolve the item.
						if (fetchItem == null || optionalItemToFetch != null)
						{
							playFetchModeNew = ePlayFetchMode.FindItemToFetch;
						}
						else
						{							
							currentLookTarget = fetchItem.transform;
							// Three cases: held by this dog; held by someone else, which the dog
							// follows; or free, which the dog tries to pick up.
							if (fetchItem.InUseBy(owner))
							{
								if (fetchItem.ItemFullyInUse)// We have it in our mouth ...
								{
									playFetchCarryTimer += elapsed;

                                    if (DogOwnersTransform)
                                    {
                                        SetLookAtOwner();
                                        // Carrying the item, the dog heads toward the owner at the
                                        // walk or run stand-off.
                                        SetOwnerAsTarget(elapsed, true);
                                    }

                                    bool in_range_owner = navigationInteractionBehaviours.WithinRangeOfTarget();

									playFetchInteractionPeriod -= elapsed;
									// Drops the item once it has been carried more than 2 seconds
									// and the dog is within range of its target, or when the
									// 10-second budget has run out. The budget is then reused as a
									// 4-second ignore period.
									if ((playFetchCarryTimer > 2 & in_range_owner) || playFetchInteractionPeriod <= 0)
									{
										playFetchInteractionPeriod = 4;
										navigationInteractionBehaviours.SetInteractionRequired(EntityAICommandInteraction.eMode.StopInteracting, null);
										
										playFetchModeNew = ePlayFetchMode.IgnoreItem;
									}
								}
							}
							else
							{
								if (fetchItem.IsInUse)
								{
									navigationInteractionBehaviours.SetFollowTarget(fetchItem.gameObject);
								}
								else
								{
									navigationInteractionBehaviours.SetInteractionRequired(EntityAICommandInteraction.eMode.StartInteracting, fetchItem);
								}
							}								
						}
					}
					break;
				case ePlayFetchMode.IgnoreItem:
					{
						// An item fully in use during IgnoreItem means someone has picked it up
						// from where the dog left it.
						bool playerHasTakenItemFromUs = fetchItem != null ? fetchItem.ItemFullyInUse : false;
						// Compares the dog's distance from the owner to 2 using squares; it reads
						// DogOwnersTransform without a null check.
						bool ourMasterHasMovedFromWherePutDown = ((DogOwnersTransform.position - OwnerPositionTracker.position).sqrMagnitude > 4);
						// Returns to searching after the 4-second ignore, when the item is taken,
						// or when the dog is over 2 units from the owner.
						if (playFetchModeTimer >= playFetchInteractionPeriod | playerHasTakenItemFromUs | ourMasterHasMovedFromWherePutDown)
							playFetchModeNew = ePlayFetchMode.FindItemToFetch;
						else
						{
							if (enablePreodicIgnoreItem)
								SetOwnerAsTarget(elapsed, true);
						}
					}
					break;
			}

			if (playFetchModeNew != ePlayFetchMode.None)
			{
				playFetchMode = playFetchModeNew;
				playFetchModeTimer = 0;
			}
			else
				playFetchModeTimer += elapsed;
        }

		// Bespoke Performances
		bool GetPerformanceData(EntityAICommandSetDogCommand.eBespokePerformance performance)
		{
            // Only overwrites the cached data when a collection is assigned; the result reports
            // whatever bespokeAnimationData holds after that.
            if (bespokeAnimations)
				bespokeAnimationData = bespokeAnimations.GetPerformanceData(performance);

			return bespokeAnimationData != null;
		}

		/// <summary>
		/// Runs Start, optional GotoLocation, Performing, then Finished, which rests in Idle.
		/// Finished marks the pending blocking command for completion.
		/// </summary>
		void UpdateBespokePerformance(float elapsed)
		{
			eBespokePerformanceMode bespokePerformanceModeNext = eBespokePerformanceMode.None;
            bool isPerforming = false;
			bool compectionOfAICommand = false;

            // Zeroing the idle timer every frame stops idle-driven sitting, though external sit
            // requests still apply.
            idlingTimer = 0;// No sitting during performance
			switch (bespokePerformanceMode)
			{
				case eBespokePerformanceMode.Start:
					{
						// Captures the start pose that GotoLocation blends from.
						bespokeStartPosition = OwnerPositionTracker.position;
						bespokeStartRotation = OwnerPositionTracker.rotation;

                        navigationInteractionBehaviours.CancelCurrentNavigation();

						// Missing data goes straight to Finished, so a blocking command is still
						// completed rather than left hanging.
						if (GetPerformanceData(bespokePerformanceType) == false)
						{
							DebugManager.PostDebugMessageDialog("Bespoke Animation Not Found", string.Format("{0} not found for {1}", bespokePerformanceType.ToString(), owner.name));
							bespokePerformanceModeNext = eBespokePerformanceMode.Finished;
						}
						else
						{							
							// Look IK is turned off for performances that ask for it and turned
							// back on in Finished.
							if (bespokeAnimationData.disableLookIK)
								iKManagerDog.SetIKLookEnabled(false);
							if (bespokeAnimationData.requiresExactLocation)
								bespokePerformanceModeNext = eBespokePerformanceMode.GotoLocation;
							else
							{
                                SomervilleUtils.AnimatorSetTrigger(animatorControl.animator, bespokeAnimationData.trigger);
                                bespokePerformanceModeNext = eBespokePerformanceMode.Performing;
                            }
						}
					}
					break;
				case eBespokePerformanceMode.GotoLocation:
                    {
						isPerforming = true;
						const float GoToLocationTime = 1;
						// Blends position and rotation over one second; the timer advances after
						// the switch, so the first frame uses 0 and e.g. 0.5 seconds in is
						// halfway.
						if (performanceRoot)
						{
							float lerpVal = bespokePerformanceModeTimer / GoToLocationTime;
							Vector3 pos = Vector3.Lerp(bespokeStartPosition, performanceRoot.position, lerpVal);
							Quaternion rot = Quaternion.Lerp(bespokeStartRotation, performanceRoot.rotation, lerpVal);
							owner.MoveToNewPosition(pos);
							owner.MoveToNewRotation(rot);
						}

						// The animation trigger fires only once the blend time is up, whether or
						// not a location was found.
						if (bespokePerformanceModeTimer >= GoToLocationTime)
						{
                            SomervilleUtils.AnimatorSetTrigger(animatorControl.animator, bespokeAnimationData.trigger);
                            bespokePerformanceModeNext = eBespokePerformanceMode.Performing;                            
						}
                    }
                    break;
				case eBespokePerformanceMode.Performing:
					{
						isPerforming = true;

						// Holds Performing until the timer reaches the data's length, then
						// finishes.
						if (bespokePerformanceModeTimer >= bespokeAnimationData.length)
							bespokePerformanceModeNext = eBespokePerformanceMode.Finished;
					}
					break;
				case eBespokePerformanceMode.Finished:
					{	
						// The null check covers the path where data lookup failed and the dog came
						// straight from Start.
						compectionOfAICommand = true;
                        if (bespokeAnimationData != null && bespokeAnimationData.disableLookIK)
							iKManagerDog.SetIKLookEnabled(true);
						bespokePerformanceModeNext = eBespokePerformanceMode.Idle;// Back to idling state							
					}
					break;
			}

			// Same pattern as the other state machines: zero the timer on a transition, otherwise
			// accumulate.
			if (bespokePerformanceModeNext != eBespokePerformanceMode.None)
			{
				bespokePerformanceMode = bespokePerformanceModeNext;
				bespokePerformanceModeTimer = 0;
			}
			else
				bespokePerformanceModeTimer += elapsed;

			// Cancel AI layer
			if (compectionOfAICommand && pendingCommand_BespokePerformance)
			{
				// The field is cleared before the callback. The callback is invoked only while the
				// owning control box is still executing; otherwise the command is dropped
				// silently.
				EntityAICommand pendingCommand = pendingCommand_BespokePerformance;
				pendingCommand_BespokePerformance = null;

				if (aiManager && aiManager.IsOwningAIControlBoxStillExecuting(pendingCommand ))
				{
					pendingCommand.onCommandComplete(pendingCommand);
					pendingCommand.onCommandComplete = null;
				}				
			}
		}

		/// <summary>
		/// Look IK is switched off on entering Sniffing and back on when leaving it. The timer
		/// restarts even if the same mode is requested again.
		/// </summary>
		void OnNewOverrideAnimationModeWanted(EntityAICommandSetDogCommand.eOverrideAnimationMode newMode, float period)
		{
			if(overrideMode != newMode)
			{
				if (newMode == EntityAICommandSetDogCommand.eOverrideAnimationMode.Sniffing)
					iKManagerDog.SetIKLookEnabled(false);
				else if (overrideMode == EntityAICommandSetDogCommand.eOverrideAnimationMode.Sniffing)
					iKManagerDog.SetIKLookEnabled(true);
			}

			overrideMode = newMode;
			overrideModePeriod = period;
			overrideModeTimer = 0;
		}

		/// <summary>
		/// With a positive period the override expires, e.g. a period of 3 reverts to None after 3
		/// seconds. The layer targets below set exactly one layer to 1, or none for None.
		/// </summary>
		void UpdateAnimationOverrides(float elapsed)
		{
			if (overrideMode != EntityAICommandSetDogCommand.eOverrideAnimationMode.None)
			{
				if (overrideModePeriod > 0)
				{
					overrideModeTimer += elapsed;
					if (overrideModeTimer >= overrideModePeriod)
						OnNewOverrideAnimationModeWanted(EntityAICommandSetDogCommand.eOverrideAnimationMode.None, 0);
				}
			}

			animatorControl.SniffingLayerTarget = overrideMode == EntityAICommandSetDogCommand.eOverrideAnimationMode.Sniffing ? 1 : 0;
			animatorControl.ExcitedLayerTarget = overrideMode == EntityAICommandSetDogCommand.eOverrideAnimationMode.Excited ? 1 : 0;
			animatorControl.ScaredLayerTarget = overrideMode == EntityAICommandSetDogCommand.eOverrideAnimationMode.Scared ? 1 : 0;
		}

		/// <summary>
		/// True when the owner is within 4 units on the ground plane, the dog is in the half-plane
		/// the owner faces, and the dog faces the owner's half-plane (each within 90 degrees).
		/// </summary>
		bool ShouldISmileAtOwner()
		{
            if(!DogOwnersTransform)
                return false;
            
            Vector3 target2Pet = OwnerPositionTracker.position - DogOwnersTransform.position;
            target2Pet.y = 0;
            if(target2Pet.sqrMagnitude > 4 * 4)
                return false;
            target2Pet.Normalize();

            if(Mathf.Abs(Vector3.SignedAngle(target2Pet, DogOwnersTransform.forward, Vector3.up)) > 90)
                return false;

            if(Mathf.Abs(Vector3.SignedAngle(-target2Pet, OwnerPositionTracker.forward, Vector3.up)) > 90)
                return false;
			
            return true;
		}

		float changeIdleTimer = 0;
		float idleAnimationWanted = 0;
        /// <summary>
        /// Alternates idle styles. When the timer runs out at the neutral value (0), it pants (-1)
        /// for 3.67 seconds if allowed and facing the owner; otherwise it checks again next frame.
        /// After panting it returns to 0 for a random 1 to 3 seconds.
        /// </summary>
        void UpdateIdleAnimation(float elapsed)
		{
			bool changedToNewAnimation = false;
			changeIdleTimer -= elapsed;
			if (changeIdleTimer <= 0)
			{
				changeIdleTimer = 0;
				changedToNewAnimation = true;
            }

            if (changedToNewAnimation)
			{
                if (idleAnimationWanted == 0)
                {
                    if (_allowIdlePant && ShouldISmileAtOwner())
                    {
                        idleAnimationWanted = -1;                        
						changeIdleTimer = 3.67f; // Time of update ...
                    }
                }
                else
                {
                    idleAnimationWanted = 0;
                    changeIdleTimer = Random.Range(1f, 3f);
                }
            }
            
			currentIdleAnimation = Utils.ApproachPerFrame(currentIdleAnimation, idleAnimationWanted, elapsed * idleAnimationLerpSpeed);
            animatorControl.SetAnimParam("idle_style", currentIdleAnimation, false);
        }

        // External support ...
        public bool IsIdleWhilstFollowingPlayer()
        {
            // True only while following, idling in the follow state machine, and with no override
            // animation active.
            if (masterMode == eMasterMode.FollowOwner && followMode == eFollowMode.Idling && overrideMode == EntityAICommandSetDogCommand.eOverrideAnimationMode.None)
                return true;
			return false;
        }

		public override bool GetDebug(out string text)
		{
			text = "";
			// A disabled brain produces no text, so the method returns false for it.
			if (masterMode != eMasterMode.DisableBrain)
			{
				text += string.Format("{0}:{1}s ", UnityUtils.AddRichTextColourTag(masterMode.ToString(), Color.green), (int)masterModeTimer);
				if (masterMode == eMasterMode.FollowOwner)
					text += string.Format("[{0}:{1}:{2}s]", followStyle.ToString(), UnityUtils.AddRichTextColourTag(followMode.ToString(), Color.blue), (int)followModeTimer);
			}

            return string.IsNullOrEmpty(text) == false;
		}
	}
}
