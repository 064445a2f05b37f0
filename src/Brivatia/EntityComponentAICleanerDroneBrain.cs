/*
 * A per-drone mode state machine drives a cleaner drone. When sizing data is set, each OnUpdate
 * grows the drone with the sediment it has consumed, then calls the handler for CurrentMode, which
 * returns None to stay or the next mode, and OnNewMode applies the side effects of entering that
 * mode. Handlers fill a shared look target by ref, which is then overridden by commanded looks,
 * POI looks and conversation animator data before the look transform is steered. Commands from
 * RunAICommand switch modes directly; non-async ones wait in pending fields until OnUpdate sees
 * their goal met and calls onCommandComplete. Group index, count and conversation state come from
 * the AIGroupControlCleanerDrones property, which must be assigned before OnUpdate does more than
 * toggle the talker POI.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
	public class EntityComponentAICleanerDroneBrain : EntityComponentAIBaseBehaviours
	{
		/// <summary>
		/// Damping period fed to both the pitch and yaw of the LerpingLooker when no quick look is
		/// requested; a smaller period settles the look faster.
		/// </summary>
		[Header("This is how we determine how fast a drone turns to look at something")]
		public float normalLookDampingPeriod = 0.2f;
		/// <summary>
		/// Used in place of the normal period while rapidLookWanted is set by a SetQuickLooking
		/// command, and dropped again on SetNormalLooking.
		/// </summary>
		public float quickLookDampingPeriod = 0.05f;

		/// <summary>
		/// Counts down to the next blink. A value of -1 means no gap is scheduled, so a fresh gap
		/// is drawn first: 0.5 to 1 s in IdlePhysicsMode, otherwise 4 to 8 s. When the countdown
		/// reaches zero a random entry of blinkStyles plays; with three Once and one Twice, a
		/// double blink comes one time in four. Called once per OnUpdate after the mode has been
		/// settled.
		/// </summary>
		private void UpdateBlinking(float elapsed)
		{
			if (this.nextBlinkTimer == -1f)
			{
				if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.IdlePhysicsMode)
				{
					this.nextBlinkTimer = UnityEngine.Random.Range(this.blinkGapInPhysicsModeRange.x, this.blinkGapInPhysicsModeRange.y);
				}
				else
				{
					this.nextBlinkTimer = UnityEngine.Random.Range(this.blinkGapRange.x, this.blinkGapRange.y);
				}
			}
			this.nextBlinkTimer -= elapsed;
			if (this.nextBlinkTimer <= 0f)
			{
				this.droneCore.Blink(this.blinkStyles[UnityEngine.Random.Range(0, this.blinkStyles.Length)]);
				// Back to -1 so the next call draws a new gap using whatever mode the drone is in
				// at that moment.
				this.nextBlinkTimer = -1f;
			}
		}

		/// <summary>
		/// Zero rather than -1 skips drawing a gap, so the next UpdateBlinking subtracts elapsed,
		/// finds the timer at or below zero and blinks straight away.
		/// </summary>
		private void ForceBlink()
		{
			this.nextBlinkTimer = 0f;
		}

		/// <summary>
		/// Re-fetches the rolling mover and drone core after the base reset, and gives the shared
		/// orbit yaw a random start between 0 and 360 degrees so separate drones begin their orbit
		/// maths at different angles.
		/// </summary>
		public override void OnReset()
		{
			base.OnReset();
			this.rollingMover = this.owner.GetEntityComponent<EntityComponentRollingMover>();
			this.droneCore = this.owner.GetEntityComponent<EntityComponentDroneCore>();
			this.CurrentOrbitYaw = UnityEngine.Random.value * 360f;
		}

		/// <summary>
		/// Caches the POI manager and the DroneCommunicationStates found under the owner, then
		/// turns rigidbody control off. rollingMover is only fetched in OnReset, so the
		/// SetPhysicsMode call does nothing if OnReset has not yet run.
		/// </summary>
		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);
			this.poiManager = this.owner.GetEntityComponent<EntityComponentPOIManager>();
			this.droneComms = this.owner.gameObject.GetComponentInChildren<DroneCommunicationStates>();
			this.SetPhysicsMode(false);
		}

		/// <summary>
		/// Passes the flag to the rolling mover's SetRigidbodyControl; OnNewMode passes true only
		/// for IdlePhysicsMode and WakingFromIdle. Without a rolling mover the call is skipped.
		/// </summary>
		private void SetPhysicsMode(bool physicMode)
		{
			if (this.rollingMover)
			{
				this.rollingMover.SetRigidbodyControl(physicMode);
			}
		}

		/// <summary>
		/// Returns the transform the entity's IK manager exposes as its look-at point, or null when
		/// the entity is null, has no IK manager, or the manager exposes none; callers treat null
		/// as nothing to look at.
		/// </summary>
		private Transform FindEntityLookAtTransform(EntityBase entity)
		{
			if (entity)
			{
				EntityComponentIKManagerBase ikManager = entity.GetEntityComponent<EntityComponentIKManagerBase>();
				if (ikManager && ikManager.MyLookAtMeTransform)
				{
					return ikManager.MyLookAtMeTransform;
				}
			}
			return null;
		}

		/// <summary>
		/// Sets or clears the commanded look override read each OnUpdate. The target is first
		/// resolved as an entity and its IK look point used; failing that it is resolved as a plain
		/// Transform. radius of zero or less means always look; a positive radius means look only
		/// while the target is within that distance of the drone. A null target clears the flag,
		/// while a non-null target that resolves to neither leaves the flag as it was.
		/// </summary>
		public void OnSetLookCommand(UnityEngine.Object lookAtTarget, float radius = 0f)
		{
			if (lookAtTarget)
			{
				EntityBase entity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(lookAtTarget, false);
				if (entity)
				{
					this.lookAtOverrideTarget = this.FindEntityLookAtTransform(entity);
					if (this.lookAtOverrideTarget)
					{
						this.hasLookAtOverride = true;
						this.lookAtOverrideTargetRange = radius;
						return;
					}
				}
				// Fallback for targets that are not entities, or whose entity exposes no IK look
				// point.
				Transform lookTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(lookAtTarget, false);
				if (lookTransform)
				{
					this.hasLookAtOverride = true;
					this.lookAtOverrideTarget = lookTransform;
					this.lookAtOverrideTargetRange = radius;
					return;
				}
			}
			else
			{
				this.hasLookAtOverride = false;
			}
		}

		/// <summary>
		/// Executes look commands and cleaner-drone commands once they are ready to fire, and sets
		/// instantCommand to say whether the caller may treat them as complete now. Non-async
		/// PlaySequence, GoExaminePOI and GoCleanTarget commands are held in pending fields and
		/// completed later by OnUpdate. Commands this class does not handle fall through to the
		/// base behaviours, while handled ones go to debug housekeeping. In debug mode
		/// cleaner-drone commands are only acknowledged, not executed.
		/// </summary>
		public override bool RunAICommand(EntityAICommand command, ref bool instantCommand, bool debug = false)
		{
			bool result = false;
			if (command.ReadyToFire || debug)
			{
				if (!debug)
				{
					EntityAICommandSetLook setLookCommand = command as EntityAICommandSetLook;
					if (setLookCommand != null)
					{
						// Quick and normal looking change only the damping period. Every other
						// SetLook action goes through OnSetLookCommand, and only SetLookAt passes
						// a target, so the remaining actions clear the override.
						if (setLookCommand.action == EntityAICommandSetLook.eAction.SetQuickLooking || setLookCommand.action == EntityAICommandSetLook.eAction.SetNormalLooking)
						{
							this.rapidLookWanted = (setLookCommand.action == EntityAICommandSetLook.eAction.SetQuickLooking);
						}
						else
						{
							this.OnSetLookCommand((setLookCommand.action == EntityAICommandSetLook.eAction.SetLookAt) ? setLookCommand.Target : null, 0f);
						}
						instantCommand = true;
						result = true;
					}
					else
					{
						EntityAICommandSetCleanerDroneCommand droneCommand = command as EntityAICommandSetCleanerDroneCommand;
						if (droneCommand != null)
						{
							switch (droneCommand.command)
							{
								case EntityAICommandSetCleanerDroneCommand.eCommand.DisableBrain:
									this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.DisableBrain);
									instantCommand = true;
									break;
								case EntityAICommandSetCleanerDroneCommand.eCommand.EnableCleaningMode:
									this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean);
									instantCommand = true;
									break;
								case EntityAICommandSetCleanerDroneCommand.eCommand.CuriouslyFollowPlayer:
									this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget);
									instantCommand = true;
									break;
								case EntityAICommandSetCleanerDroneCommand.eCommand.InvestigatePOIsOnly:
									this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.FindPOITarget);
									instantCommand = true;
									break;
								case EntityAICommandSetCleanerDroneCommand.eCommand.BeamMeUp:
									this.StartBeamUpMode(droneCommand.beamEndLocation);
									instantCommand = true;
									break;
								case EntityAICommandSetCleanerDroneCommand.eCommand.SetLookAtOverride:
									this.OnSetLookCommand(droneCommand.lookAtTarget, droneCommand.lookAtTargetOnlyWhenWithinRadius);
									instantCommand = true;
									break;
								case EntityAICommandSetCleanerDroneCommand.eCommand.ClearLookAtOverride:
									this.OnSetLookCommand(null, 0f);
									instantCommand = true;
									break;
								// A non-async sequence is held pending with instantCommand false,
								// so the caller waits until OnUpdate finds the comms idle with no
								// forced sequence left. The comms are forced into the
								// Asking_Question state with the requested sequence; with no comms
								// component the pending command completes on the next update.
								case EntityAICommandSetCleanerDroneCommand.eCommand.PlaySequence:
									if (!command.AsyncCommand)
									{
										this.pendingPlaySequenceCommand = command;
									}
									instantCommand = command.AsyncCommand;
									if (this.droneComms)
									{
										this.droneComms.ForceOverrideState = CommunicationStatesBase.State.Asking_Question;
										this.droneComms.ForceSequence = droneCommand.sequence;
									}
									break;
								case EntityAICommandSetCleanerDroneCommand.eCommand.StartFidgeting:
									this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.Fidgeting);
									instantCommand = true;
									break;
								// A positive override replaces defrostPeriod, and the new value
								// stays in effect for later freezes too; zero or less keeps the
								// current period.
								case EntityAICommandSetCleanerDroneCommand.eCommand.Freeze:
									this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.Frozen);
									if (droneCommand.overrideDefrostPeriod > 0f)
									{
										this.defrostPeriod = droneCommand.overrideDefrostPeriod;
									}
									instantCommand = true;
									break;
								case EntityAICommandSetCleanerDroneCommand.eCommand.Unfreeze:
									this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.Defrosting);
									instantCommand = true;
									break;
								// currentPOITarget must be set before the mode change because
								// OnNewMode draws the investigation length from that POI. The
								// drone goes straight to ScanPOITarget, skipping FindPOITarget,
								// and a held command completes as soon as the mode leaves
								// ScanPOITarget. An unresolved POI completes at once with a debug
								// dialog.
								case EntityAICommandSetCleanerDroneCommand.eCommand.GoExaminePOI:
									this.currentPOITarget = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<DronePOIBase>(droneCommand.poiToExamine, false);
									if (this.currentPOITarget)
									{
										if (!command.AsyncCommand)
										{
											this.pendingExaminePOICommand = command;
										}
										instantCommand = command.AsyncCommand;
										this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget);
									}
									else
									{
										instantCommand = true;
										DebugManager.PostDebugMessageDialog("Drone POI not found", string.Format("No such POI for {0} to examine!", this.GetOwner().name), "ok", null);
									}
									break;
								// The resolved target is stored both as the external target
								// UpdateFindTargetToClean steers to and as the pending target
								// whose Level reaching zero completes the command; a null resolve
								// clears both. Any target this cleaner already holds loses its
								// InUseBy claim first, so it is not left marked as in use. Bad
								// target data is reported and then repaired through DoValidateData
								// before the mode changes.
								case EntityAICommandSetCleanerDroneCommand.eCommand.GoCleanTarget:
									{
										AICleanerTarget cleanerTarget = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<AICleanerTarget>(droneCommand.targetToClean, false);
										this.externallyCommandedCleanerTarget = cleanerTarget;
										this.pendingCleanerTarget = cleanerTarget;
										if (cleanerTarget)
										{
											if (this.userCleaner.ActiveTarget)
											{
												this.userCleaner.ActiveTarget.InUseBy = null;
											}
											this.userCleaner.ActiveTarget = cleanerTarget;
											this.userCleaner.ActiveTarget.InUseBy = this.userCleaner;
											int validationCode = this.userCleaner.ActiveTarget.IsDataValid();
											if (validationCode < 0)
											{
												DebugManager.PostDebugMessageDialog("AICleanerTarget", string.Format("GoCleanTarget - AICleanerTarget {0} has bad data - Code {1} !", this.userCleaner.ActiveTarget.name, validationCode), "ok", null);
												this.userCleaner.ActiveTarget.DoValidateData();
											}
											if (!command.AsyncCommand)
											{
												this.pendingCleanTargetCommand = command;
											}
											instantCommand = command.AsyncCommand;
											this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean);
										}
										else
										{
											instantCommand = true;
											DebugManager.PostDebugMessageDialog("AICleanerTarget not found", string.Format("No such Target for {0} to clean!", this.GetOwner().name), "ok", null);
										}
										break;
									}
							}
							// Set for every cleaner-drone command, including values the switch
							// does not list, so none of them reach the base class.
							result = true;
						}
					}
				}
				else if (command is EntityAICommandSetCleanerDroneCommand)
				{
					// Debug runs claim cleaner-drone commands without acting on them, which keeps
					// the base class from trying them.
					result = true;
				}
			}
			if (!result)
			{
				result = base.RunAICommand(command, ref instantCommand, debug);
			}
			else
			{
				this.DoDebugHouseKeeping(debug, result, command);
			}
			return result;
		}

		/// <summary>
		/// Freezing always zeroes the defrost timer, so a freeze while already frozen restarts the
		/// full defrostPeriod. Unfreezing acts only from Frozen and moves to Defrosting, which
		/// returns to CuriousFollowingTarget on its next update.
		/// </summary>
		public void OnExternalFreezeCommand(bool freeze)
		{
			if (freeze)
			{
				this.defrostingTimer = 0f;
				if (this.CurrentMode != EntityComponentAICleanerDroneBrain.eMasterMode.Frozen)
				{
					this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.Frozen);
					return;
				}
			}
			else if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.Frozen)
			{
				this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.Defrosting);
			}
		}

		/// <summary>
		/// Saves the current mode so ExternallyRestoreSavedMode can return to it. A second call
		/// before restoring saves the mode set by the first call, so the earlier mode is lost.
		/// </summary>
		public void ExternallySetNewMode(EntityComponentAICleanerDroneBrain.eMasterMode new_mode)
		{
			this.storedMode = this.CurrentMode;
			this.OnNewMode(new_mode);
		}

		/// <summary>
		/// Restores once and then clears the saved mode; with nothing saved (None, the enum's
		/// default) the call does nothing.
		/// </summary>
		public void ExternallyRestoreSavedMode()
		{
			if (this.storedMode != EntityComponentAICleanerDroneBrain.eMasterMode.None)
			{
				this.OnNewMode(this.storedMode);
				this.storedMode = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			}
		}

		/// <summary>
		/// Applies the entry side effects of the new mode, then records it, zeroes modeTimer and
		/// sets rigidbody control, which is on only for IdlePhysicsMode and WakingFromIdle. Comms
		/// listening is enabled only on entering CuriousFollowingTarget and stopped on any other
		/// mode. Entering the mode the drone is already in reruns all of this, so its timers
		/// restart.
		/// </summary>
		private void OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode new_mode)
		{
			bool physicsMode = false;
			switch (new_mode)
			{
				case EntityComponentAICleanerDroneBrain.eMasterMode.DisableBrain:
					// Stops following and removes this cleaner's claim on its active target before
					// dropping the target.
					this.navigationInteractionBehaviours.SetFollowTarget(null, false);
					if (this.userCleaner && this.userCleaner.ActiveTarget)
					{
						this.userCleaner.ActiveTarget.InUseBy = null;
						this.userCleaner.ActiveTarget = null;
					}
					break;
				// Clearing the blink timer makes the next blink use the short physics-mode gap.
				// isSleeping holds back the wake-up sequence in UpdateIdlePhysicsMode until the
				// body has been moving long enough.
				case EntityComponentAICleanerDroneBrain.eMasterMode.IdlePhysicsMode:
					this.nextBlinkTimer = -1f;
					physicsMode = true;
					this.isSleeping = true;
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.WakingFromIdle:
					physicsMode = true;
					break;
				// Fidgeting wanders around the position held at entry; a zero timer makes
				// UpdateFidgeting choose its first offset on the next update.
				case EntityComponentAICleanerDroneBrain.eMasterMode.Fidgeting:
					this.NextFidgetTimer = 0f;
					this.FidgetDistance = Vector3.zero;
					this.FidgetCentre = this.OwnerPositionTracker.position;
					break;
				// Stops the drone core and any navigation; the defrost timer restarts from zero
				// each time Frozen is entered.
				case EntityComponentAICleanerDroneBrain.eMasterMode.Frozen:
					this.defrostingTimer = 0f;
					this.droneCore.Stop();
					this.navigationInteractionBehaviours.CancelCurrentNavigation(false);
					break;
				// Draws the investigation length from the current POI's range; UpdateScanPOITarget
				// compares modeTimer against it.
				case EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget:
					this.currentPOIInvestigationPeriod = UnityEngine.Random.Range(this.currentPOITarget.investigationPeriodRange.x, this.currentPOITarget.investigationPeriodRange.y);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget:
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.FindPOITarget:
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.BeingBeamedUp:
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.IdlingInGroup:
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.JumpingBackFromTargetAsGroupStartled:
					break;
			}
			if (new_mode == EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget)
			{
				this.SetDroneCommsListening(true);
			}
			else
			{
				this.SetDroneCommsListening(false);
			}
			this.CurrentMode = new_mode;
			// modeTimer measures time spent in the current mode and is read by the POI, wake-up
			// and scan handlers.
			this.modeTimer = 0f;
			this.SetPhysicsMode(physicsMode);
		}

		/// <summary>
		/// True only when a nav position can be found near the point and it lies no farther than
		/// max_distance_off_navmesh from it, using the navigation behaviours' query filter.
		/// </summary>
		private bool IsThisAValidPlaceToGo(Vector3 position, float max_distance_off_navmesh)
		{
			Vector3 validPosition;
			float distanceOffNavmesh;
			float secondaryDistance;
			return NavMeshUser.GetValidNavPosition(this.navigationInteractionBehaviours.NavMeshQueryfilter, position, out validPosition, out distanceOffNavmesh, out secondaryDistance, max_distance_off_navmesh) && distanceOffNavmesh <= max_distance_off_navmesh;
		}

		/// <summary>
		/// Runs the per-frame pipeline in a fixed order: talker POI, sediment growth, charge
		/// detection, mode handler, POI look override, movement and look steering, drone core mode,
		/// pending command completion, idle and frozen visuals, blinking. The handler must run
		/// before the look code because it supplies has_look_target and look_target, and pending
		/// commands are checked after any mode change so they see the new mode. Nothing after the
		/// talker POI runs until the group controller is set and the game and main player are
		/// ready.
		/// </summary>
		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);
			// The talker POI is active only while this drone is the talker of a running group
			// conversation. It is handled before the readiness check, so with no group the state
			// comes out false and the POI is switched off.
			if (this.POIWhenMainTalker)
			{//set off by conversation
				bool state = this.AIGroupControlCleanerDrones && this.AIGroupControlCleanerDrones.ConversationIsInProgress && this.AmIMainTalker();
				Utils.EnsureActive(this.POIWhenMainTalker.gameObject, state);
			}
			if (this.AIGroupControlCleanerDrones == null || !AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				return;
			}
			// Growth advances only while cleaning: SedimentConsumed moves toward 1 by elapsed
			// times the group's growth rate. With a rate of 0.1 and 60 frames per second it gains
			// about 0.0017 per frame, so filling from empty takes about 10 s.
			if (scalingTransform && this.AIGroupControlCleanerDrones)
			{
				if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget)
				{
					float dynamicGrowthIncreaseWhenCleaning = this.AIGroupControlCleanerDrones._defaultGrowthIncreaseWhenCleaning;
					this.SedimentConsumed = Utils.ApproachPerFrame(this.SedimentConsumed, 1f, elapsed * dynamicGrowthIncreaseWhenCleaning);
				}
				// The fill level optionally passes through the group's growth curve, is mapped
				// from 0..1 onto the empty..full sizes, and is multiplied by DefaultSizeScale. For
				// example, sizes 0.5 and 1.5 with half the sediment and no curve give a uniform
				// scale of 1.0.
				float newVal = this.SedimentConsumed;
				if (this.AIGroupControlCleanerDrones.useGrowthScaleCurve)
				{
					newVal = this.AIGroupControlCleanerDrones.growthScaleCurve.Evaluate(newVal);
				}
				newVal = Utils.RangeToRange(newVal, 0f, 1f, this.AIGroupControlCleanerDrones._sizeWhenEmpty, this.AIGroupControlCleanerDrones._sizeWhenFull);
				newVal *= this.DefaultSizeScale;
				this.scalingTransform.localScale = new Vector3(newVal, newVal, newVal);
			}
			if (this.AIGroupControlCleanerDrones == null)
			{
				return;
			}
			// is_charging_one_arm is set whenever the player's charge power is in any state other
			// than None; is_charging_both_arms also needs the player within
			// maxDistanceWeSeePlayerChargeFrom, compared as squared distances. dist_to_player_sq
			// stays -1 when there is no player.
			bool is_charging_one_arm = false;
			bool is_charging_both_arms = false;
			EntityBase entity = AppManagerSomerville.Helper_PlayerEntity;
			float dist_to_player_sq = -1f;
			if (entity)
			{
				Vector3 dir_to_player = entity.WorldPosition - this.OwnerPositionTracker.position;
				dist_to_player_sq = dir_to_player.sqrMagnitude;
				EntityComponentChargePower cached_EntityComponentChargePower = entity.cached_EntityComponentChargePower;
				if (cached_EntityComponentChargePower && cached_EntityComponentChargePower.CurrentState != EntityComponentChargePower.State.None)
				{
					is_charging_one_arm = true;
					cached_EntityComponentChargePower.CurrentChargeTime();
					float maxDistanceWeCanSpotAndReactToplayer = this.AIGroupControlCleanerDrones.maxDistanceWeSeePlayerChargeFrom;
					if (dist_to_player_sq < maxDistanceWeCanSpotAndReactToplayer * maxDistanceWeCanSpotAndReactToplayer)
					{
						is_charging_both_arms = true;
					}
				}
			}
			EntityComponentAICleanerDroneBrain.eMasterMode new_mode = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			bool has_look_target = false;
			Vector3 look_target = Vector3.zero;
			float look_target_size = 1f;
			// Once following on idle is allowed and the player comes within the group's spotting
			// distance, the latch turns on. Nothing in this class turns it off, and from then on
			// idle outcomes lead to CuriousFollowingTarget instead of resting.
			if (entity)
			{
				if (allowFollowPlayerWhenIdle && !this._returnToFollowingPlayerWhenIdle && dist_to_player_sq < AIGroupControlCleanerDrones.maxDistanceWeCanSpotAndStartFollowingPlayerAt * AIGroupControlCleanerDrones.maxDistanceWeCanSpotAndStartFollowingPlayerAt)
				{
					this._returnToFollowingPlayerWhenIdle = true;

				}
			}
			// Each handler returns None to stay in the mode or the mode to switch to. Modes
			// without a case here, such as DisableBrain, BeingBeamedUp and
			// JumpingBackFromTargetAsGroupStartled, only accumulate modeTimer.
			EntityComponentAICleanerDroneBrain.eMasterMode currentMode = this.CurrentMode;
			switch (currentMode)
			{
				case EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean:
					new_mode = this.UpdateFindTargetToClean(elapsed, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget:
					new_mode = this.UpdateCleanTarget(elapsed, ref has_look_target, ref look_target, ref look_target_size);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.FindPlayerToScan:
					new_mode = this.UpdateFindScanTarget(elapsed, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.ScanTarget:
					new_mode = this.UpdateScanTarget(elapsed, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget:
					new_mode = this.UpdateCuriousFollowingTarget(elapsed, is_charging_one_arm, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.FindPOITarget:
					new_mode = this.UpdateFindPOITarget(elapsed, is_charging_both_arms, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget:
					new_mode = this.UpdateScanPOITarget(elapsed, is_charging_both_arms, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.IdlePhysicsMode:
					new_mode = this.UpdateIdlePhysicsMode(elapsed, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.WakingFromIdle:
					new_mode = this.UpdateWakingFromIdle(elapsed, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.IdlingInGroup:
					new_mode = this.UpdateIdlingInGroup(elapsed, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.Fidgeting:
					new_mode = this.UpdateFidgeting(elapsed, ref has_look_target, ref look_target);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.Frozen:
					new_mode = this.UpdateFrozenMode(elapsed, true);
					break;
				case EntityComponentAICleanerDroneBrain.eMasterMode.Defrosting:
					new_mode = this.UpdateFrozenMode(elapsed, false);
					break;
			}
			// modeTimer grows only on frames that keep the mode; a switch resets it inside
			// OnNewMode. UpdateIdlingInGroup switches mode itself and returns None, so that
			// frame's elapsed is added to the freshly reset timer.
			if (new_mode == EntityComponentAICleanerDroneBrain.eMasterMode.None)
			{
				this.modeTimer += elapsed;
			}
			else
			{
				this.OnNewMode(new_mode);
			}
			// hasPOIOverride is recomputed every frame. A POI look from the manager is used only
			// when no commanded look override is set, the drone is not cleaning or scanning, POIs
			// are enabled for the group, and the group is neither walked-away nor huddling. It
			// reuses lookAtOverrideTarget with range 0, meaning no distance limit.
			if (this.poiManager)
			{
				this.hasPOIOverride = false;
				bool ignore_poi_override = this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget || this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget || this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.ScanTarget || this.AIGroupControlCleanerDrones.IsPOIDisabled();
				if (this.AIGroupControlCleanerDrones.CurrentMasterMode == AIGroupControlCleanerDrones.eMasterMode.PlayerWalkedAwayFromConversation || this.AIGroupControlCleanerDrones.CurrentMasterMode == AIGroupControlCleanerDrones.eMasterMode.HuddleAfterBeingDispersedByPlayer)
				{
					ignore_poi_override = true;
				}
				Transform poi_look;
				if (!ignore_poi_override && !this.hasLookAtOverride && this.poiManager.GetCurrentPOILook(out poi_look))
				{
					this.hasPOIOverride = true;
					this.lookAtOverrideTarget = poi_look;
					this.lookAtOverrideTargetRange = 0f;
				}
			}

			// Movement and looking are skipped in IdlePhysicsMode and WakingFromIdle, where
			// rigidbody control or the wake-up rotation blend moves the drone instead.
			if (this.CurrentMode != eMasterMode.IdlePhysicsMode && this.CurrentMode != eMasterMode.WakingFromIdle)
			{
				// Local animation such as jumps runs on localAnimationParent when it is set,
				// otherwise on this transform; gravity on the rolling mover is off while
				// DroneMovement reports a jump.
				this.droneMovement.DoUpdate(elapsed, this.localAnimationParent ? this.localAnimationParent : base.transform);
				if (this.rollingMover)
				{
					this.rollingMover.GravityEnabled = !this.droneMovement.IsJumping();
				}
				if (this.lookAtTargetParent)
				{

					// radius starts at LookMaximumRange (8), so look targets supplied by the mode
					// handler farther than 8 m from the look transform are ignored. An override
					// target that passes its own range check sets radius to 0, which removes that
					// limit.
					float radius = LookMaximumRange;
					Quaternion look_rot = Quaternion.identity;
					if (this.hasLookAtOverride || this.hasPOIOverride)
					{
						if (this.lookAtOverrideTarget != null)
						{
                            Vector3 dir_to_target = this.lookAtOverrideTarget.position - OwnerPositionTracker.position;
							// Range of zero or less means always look; otherwise squared distances
							// are compared, so range 5 accepts a target 4 m away (16 < 25) but not
							// one 6 m away (36).
							if (this.lookAtOverrideTargetRange <= 0f || dir_to_target.sqrMagnitude < this.lookAtOverrideTargetRange * this.lookAtOverrideTargetRange)
							{
								has_look_target = true;
								look_target = this.lookAtOverrideTarget.position;
                                radius = 0f;
                            }
						}
					}
					if (has_look_target)
					{
						Vector3 dir_to_target = look_target - this.lookAtTargetParent.position;
						float distSq = dir_to_target.sqrMagnitude;
                        // Targets closer than about 0.32 m (squared distance 0.1) are skipped, so
                        // LookRotation is never given a near-zero direction. The light angle is
                        // twice atan(size / distance) in degrees: size 1 at 2 m gives 2 × 26.6,
                        // about 53 degrees.
                        if (distSq > 0.1f)
						{
                            if (radius <= 0f || distSq < radius * radius)
                            {
                                // look_rot is expressed in the parent's space so it can be
                                // assigned to localRotation; it stays identity when no target
                                // passes the checks.
                                look_rot = Quaternion.Inverse(this.lookAtTargetParent.parent.rotation) * Quaternion.LookRotation(dir_to_target, Vector3.up);
                                this.droneCore.targetCleaningLightAngle = Mathf.Rad2Deg * Mathf.Atan(look_target_size / dir_to_target.magnitude) * 2f;
                            }
						}
					}
					// Animator data may replace the look target after the range checks above. On
					// the LerpingLooker path, conversation shakes, nods and looks are therefore
					// not bound by the 8 m limit; the RotateTowards path uses only look_rot,
					// computed before this call.
					this.UpdateCommunicationLookOverrides(elapsed, ref has_look_target, ref look_target);
					if (!this.__useNewLookCode)
					{
						// Turns at most 720 degrees per second toward look_rot.
						this.lookAtTargetParent.localRotation = Quaternion.RotateTowards(this.lookAtTargetParent.localRotation, look_rot, elapsed * LookRotationRate);
					}
					else
					{
                        // The LerpingLooker is added on first use and then reused; pitch and yaw
                        // share one damping period chosen by rapidLookWanted.
                        if (!this.lerpingLooker)
                        {
                            this.lerpingLooker = base.gameObject.AddComponent<LerpingLooker>();
                            lerpingLooker.restrictAngleRange = false;
                            lerpingLooker.ignoreParentYaw = true;
						}
						if (this.lerpingLooker)
						{
							float dampRate = this.rapidLookWanted ? this.quickLookDampingPeriod : this.normalLookDampingPeriod;
							this.lerpingLooker.pitchDampPeriod = dampRate;
							this.lerpingLooker.yawDampPeriod = dampRate;
							// The eye offset follows the drone's size: at scale 1.5 it sits 0.255
							// above the look transform.
							this.lerpingLooker.eyeOffset.y = scalingTransform.localScale.y * 0.17f;
							if (has_look_target)
							{
								this.lerpingLooker.SetTarget(look_target, this.lookAtTargetParent);
							}
							else
							{
								this.lerpingLooker.SetTarget(null, this.lookAtTargetParent);
							}

						}
                        
                    }
				}
				// Orbit yaw advances only here, so it holds still during the idle physics modes.
				this.UpdateOrbitLogic(elapsed);
			}
			// The drone core is pushed only into cleaning, POI scanning or frozen modes, and never
			// while it is playing a sequence. Idle is never pushed from here, so leaving those
			// modes does not reset the core's MasterMode in this method.
			if (this.droneCore)
			{
				EntityComponentDroneCore.eMode new_drone_mode = EntityComponentDroneCore.eMode.Idle;
				if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget)
				{
					new_drone_mode = EntityComponentDroneCore.eMode.CleaningSediment;
				}
				else if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget)
				{
					new_drone_mode = EntityComponentDroneCore.eMode.ScanningPOI;
				}
				else if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.Frozen)
				{
					new_drone_mode = EntityComponentDroneCore.eMode.Frozen;
				}
				if (new_drone_mode != EntityComponentDroneCore.eMode.Idle && this.droneCore.MasterMode != EntityComponentDroneCore.eMode.PlayingSequence)
				{
					this.droneCore.MasterMode = new_drone_mode;
				}
			}
			// A held sequence completes when there are no comms, or when the comms have no forced
			// sequence left and are idle. The field is cleared before the callback runs, so a
			// callback that issues a new sequence command keeps its own pending entry; the
			// delegate is then nulled.
			if (this.pendingPlaySequenceCommand && (this.droneComms == null || (this.droneComms.ForceSequence == null && this.droneComms.IsIdle())))
			{
				EntityAICommand command = this.pendingPlaySequenceCommand;
				this.pendingPlaySequenceCommand = null;
				command.onCommandComplete(command);
				command.onCommandComplete = null;
			}
			// Examine completes as soon as the mode is no longer ScanPOITarget, whether the scan
			// finished or something else changed the mode.
			if (this.pendingExaminePOICommand && this.CurrentMode != EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget)
			{
				EntityAICommand examineCommand = this.pendingExaminePOICommand;
				this.pendingExaminePOICommand = null;
				examineCommand.onCommandComplete(examineCommand);
				examineCommand.onCommandComplete = null;
			}
			// Clean completes on leaving both the find and clean modes, or while still in them
			// once the commanded target's Level is exactly 0.
			if (this.pendingCleanTargetCommand)
			{
				bool done = this.CurrentMode != EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget && this.CurrentMode != EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean;
				if (!done && this.pendingCleanerTarget && this.pendingCleanerTarget.Level == 0f)
				{
					done = true;
				}
				if (done)
				{
					EntityAICommand cleanCommand = this.pendingCleanTargetCommand;
					this.pendingCleanTargetCommand = null;
					cleanCommand.onCommandComplete(cleanCommand);
					cleanCommand.onCommandComplete = null;
					this.pendingCleanerTarget = null;
				}
			}
			// enabledWhenIdle and enabledWhenNotIdle are kept opposite each other every frame.
			bool is_idle = this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.IdlePhysicsMode || this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.WakingFromIdle;
			Utils.EnsureActive(this.enabledWhenIdle, is_idle);
			Utils.EnsureActive(this.enabledWhenNotIdle, !is_idle);
			// While frozen or defrosting, the frozen object is switched off on frames where
			// SlowToFastBlink, given the defrost timer and period, returns true, which makes it
			// flicker.
			bool is_frozen = this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.Frozen || this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.Defrosting;
			if (is_frozen && Utils.SlowToFastBlink(this.defrostingTimer, this.defrostPeriod))
			{
				is_frozen = false;
			}
			Utils.EnsureActive(this.enabledWhenFrozen, is_frozen);
			this.UpdateBlinking(elapsed);
			if (has_look_target && this.rollingMover)
			{
				Vector3 flat_dir = look_target - this.OwnerPositionTracker.position;
				flat_dir.y = 0f;
				Vector3.SignedAngle(UnityEngine.Vector3.forward, flat_dir, UnityEngine.Vector3.up);
			}
		}

		/// <summary>
		/// These public entry points switch mode immediately and do not save the previous mode,
		/// unlike ExternallySetNewMode.
		/// </summary>
		public void StartCleaning()
		{
			this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean);
		}

		public void StartPOIInvestigateMode()
		{
			this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.FindPOITarget);
		}

		public void StartScanningPlayerMode()
		{
			this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.FindPlayerToScan);
		}

		public void StartCuriousFollowingMode()
		{
			this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget);
		}

		/// <summary>
		/// Sends the drone back to RestPosition when it has nothing to clean, and turns off
		/// DroneMovement's jumping and jerking before entering physics idle; nothing in this class
		/// turns them back on.
		/// </summary>
		public void StartInIdlePhysicsMode()
		{
			this.returnToRestPositionOnIdle = true;
			this.droneMovement.EnabledJumping = false;
			this.droneMovement.EnabledJerking = false;
			this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.IdlePhysicsMode);
		}

		/// <summary>
		/// Requests the beam-up through the owner's beam-up component, cancels navigation and
		/// enters BeingBeamedUp, which has no per-frame handler. It returns false without a mode
		/// change when the component is missing (after an error dialog) or is already beaming.
		/// </summary>
		public bool StartBeamUpMode(UnityEngine.Object beamTarget)
		{
			EntityComponentBeamUpTarget beamUpTarget = this.owner.GetEntityComponent<EntityComponentBeamUpTarget>();
			if (beamUpTarget && !beamUpTarget.IsBeingBeamedUp)
			{
				beamUpTarget.RequestBeamUp(beamTarget);
				this.navigationInteractionBehaviours.CancelCurrentNavigation(false);
				this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.BeingBeamedUp);
				return true;
			}
			if (!beamUpTarget)
			{
				DebugManager.PostErrorDialog("AI Command Failed", string.Format("No BeamMeUp component for entity {0}", this.owner.name), "ok", true);
			}
			return false;
		}

		/// <summary>
		/// Clears the cleaner's active target and returns to FindTargetToClean, which searches
		/// afresh on its next update.
		/// </summary>
		public void OnCleaningCompleted(AICleanerTarget targetCleaned)
		{
			this.userCleaner.ActiveTarget = null;
			this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean);
		}

		/// <summary>
		/// Returns a 0.2 m offset at a yaw of 305 × index + 90 degrees. Index 0 points along world
		/// +X, and each later index steps a further 305 degrees (in effect −55), so index 1 lands
		/// at 35 degrees.
		/// </summary>
		private Vector3 SnakeFollowExtraOffset(int index)
		{
			return Quaternion.AngleAxis(305f * index + 90f, Vector3.up) * Vector3.forward * 0.2f;
		}

		/// <summary>
		/// Returns the point 3 m from the target (5 m during a conversation) along a fixed world
		/// yaw of 50 degrees, whatever way the target faces.
		/// </summary>
		private Vector3 GetOrbitCentre(Transform target)
		{
			float target_radius = _orbit_centre_following_player;
			if (this.ConversationInProgress())
			{
				target_radius += _conversation_radius;
			}
			Quaternion world_yaw = Quaternion.AngleAxis(WORLD_FOLLOW_YAW, Vector3.up);
			Vector3 follow_pos = world_yaw * new Vector3(0f, 0f, target_radius);
			return target.position + follow_pos;
		}
		/// <summary>
		/// Fixed world heading shared by the orbit centre and curious-following maths, so the group
		/// gathers on the same world side of its target.
		/// </summary>
		private const float WORLD_FOLLOW_YAW = 50f;
		/// <summary>
		/// Outer and inner ring radii around the orbit centre; index bits choose between them.
		/// </summary>
		private const float orbit_radius_1 = 1f;
		private const float orbit_radius_2 = 0.5f;
		private const float _orbit_centre_following_player = 3f;
		private const float _conversation_radius = 2f;

		/// <summary>
		/// Uses the same centre as GetOrbitCentre and places each drone on a ring around it. Odd
		/// indices mirror the shared orbit yaw so neighbours circle in opposite directions, indices
		/// are spread by 360 / count, and bit 2 picks the 0.5 m ring over the 1 m ring. Example:
		/// count 4, index 3 and orbit yaw 10 give −10 + 270 = 260 degrees on the 0.5 m ring.
		/// Returns false without a group or without an index for this cleaner.
		/// </summary>
		private bool GetCuriouslyFollowingPosition(Transform target, ref Vector3 target_position, ref bool has_look_target, ref Vector3 look_target)
		{
			float target_radius = _orbit_centre_following_player;
			if (this.ConversationInProgress())
			{
				target_radius += _conversation_radius;
			}
			int index;
			int max_count;
			if (this.AIGroupControlCleanerDrones)
			{
				if (this.AIGroupControlCleanerDrones.GetMyIndex(this.userCleaner, out index, out max_count))
				{
					float yaw = this.CurrentOrbitYaw;
					if ((index & 1) == 1)
					{
						yaw = -yaw;
					}
					yaw += (float)(index * 360 / max_count);
					float target_radius_2 = ((index & 2) == 2) ? orbit_radius_2 : orbit_radius_1;
					Quaternion world_yaw = Quaternion.AngleAxis(WORLD_FOLLOW_YAW, Vector3.up);
					Vector3 follow_pos = world_yaw * new Vector3(0f, 0f, target_radius);
					Vector3 centre = target.position + follow_pos;
					Vector3 follow_pos2 = new Vector3(0f, 0f, target_radius_2);
					follow_pos2 = Quaternion.AngleAxis(yaw, Vector3.up) * follow_pos2;
					target_position = centre + follow_pos2;
					has_look_target = true;
					look_target = target.position;
					return true;
				}
				return false;
			}
			return false;
		}

		private bool IsInMode(List<EntityComponentAICleanerDroneBrain.eMasterMode> modes)
		{
			return modes.Contains(this.CurrentMode);
		}

		/// <summary>
		/// Steers navigation to a spot around target and aims the look at it. In the task modes
		/// listed below, each drone takes its own angle using the mirrored orbit yaw plus a 360 /
		/// count share, at distanceFromTarget, pushed 30% farther for indices with bit 2 set. In
		/// other modes the group controller supplies the position and may also supply the look.
		/// Returns false for a null target or when no placement is available.
		/// </summary>
		private bool FollowAndLookAt(Transform target, float distanceFromTarget, ref bool has_look_target, ref Vector3 look_target)
		{
			if (target == null)
			{
				return false;
			}
			// Modes in which the drone works out its own spot around the target rather than asking
			// the group for one.
			List<EntityComponentAICleanerDroneBrain.eMasterMode> list = new List<EntityComponentAICleanerDroneBrain.eMasterMode>();
			list.Add(EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean);
			list.Add(EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget);
			list.Add(EntityComponentAICleanerDroneBrain.eMasterMode.FindPlayerToScan);
			list.Add(EntityComponentAICleanerDroneBrain.eMasterMode.ScanTarget);
			list.Add(EntityComponentAICleanerDroneBrain.eMasterMode.FindPOITarget);
			list.Add(EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget);
			int myIndex;
			int count;
			Vector3 offset;
			if (this.IsInMode(list))
			{
				if (!this.AIGroupControlCleanerDrones || !this.AIGroupControlCleanerDrones.GetMyIndex(this.userCleaner, out myIndex, out count))
				{
					return false;
				}
				float yaw = this.CurrentOrbitYaw;
				if ((myIndex & 1) == 1)
				{
					yaw = -yaw;
				}
				yaw += (float)(myIndex * 360 / count);
				if ((myIndex & 2) == 2)
				{
					distanceFromTarget *= 1.3f;
				}
				// For an orbit POI whose arc is under 360 degrees, the full-circle yaw is squeezed
				// into the arc and centred on the POI's arc yaw. Example: arc 90, arc yaw 0 and
				// drone yaw 180 map to 45 within the arc, then 45 − 45 = 0 degrees.
				if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget && this.currentPOITarget && this.currentPOITarget.style == DronePOIBase.eStyle.OrbitInvestigation && this.currentPOITarget.orbitArc < 360f)
				{
					yaw = Utils.NormaliseDegrees360(yaw);
					yaw = Utils.RangeToRange(yaw, 0f, 360f, 0f, this.currentPOITarget.orbitArc);
					yaw += this.currentPOITarget.GetArcYaw() - this.currentPOITarget.orbitArc * 0.5f;
				}
				offset = new Vector3(0f, 0f, distanceFromTarget);
				offset = Quaternion.AngleAxis(yaw, Vector3.up) * offset;
				// The offset is in world axes and relative to the target object, so the follow
				// point moves with the target.
				this.navigationInteractionBehaviours.SetFollowTarget(target.gameObject, offset, false, 0f);
				has_look_target = true;
				look_target = target.position;

				// While scanning a POI, the look goes to its optional look-at object, or else to
				// the POI itself, instead of the followed transform, which may be a separate
				// investigation point.
				if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget && this.currentPOITarget)
				{
					look_target = this.currentPOITarget.optionalLookAtTarget ? this.currentPOITarget.optionalLookAtTarget.transform.position : this.currentPOITarget.transform.position;
				}
				return true;
			}
			else
			{
				// Outside the task modes the group decides the position; the offset from the
				// target can be bent by a main-talker roll-around animation before navigation gets
				// it.
				Vector3 followPosition = Vector3.zero;
				if (!this.AIGroupControlCleanerDrones.GetGroupManagedFollowingPosition(this, ref followPosition, ref has_look_target, ref look_target))
				{
					return false;
				}
				Vector3 followOffset = followPosition - target.position;
				this.UpdateCommunicationLocoOverrides(ref followOffset);
				this.navigationInteractionBehaviours.SetFollowTarget(target.gameObject, followOffset, false, 0f);
				if (!has_look_target)
				{
					has_look_target = true;
					look_target = target.position;
				}
				return true;
			}
		}

		/// <summary>
		/// Orbit-style POIs are followed at their orbitRadius around the POI. Other styles go to
		/// investigationPointForDrone at distance 0, and this fails when that point is missing.
		/// </summary>
		private bool FollowAndLookAtPOI(ref bool has_look_target, ref Vector3 look_target)
		{
			if (this.currentPOITarget == null)
			{
				return false;
			}
			if (this.currentPOITarget.style == DronePOIBase.eStyle.UseSpecificInvestigationPoint && this.currentPOITarget.investigationPointForDrone == null)
			{
				return false;
			}
			Transform followTarget = (this.currentPOITarget.style == DronePOIBase.eStyle.OrbitInvestigation) ? this.currentPOITarget.transform : this.currentPOITarget.investigationPointForDrone;
			float distanceFromTarget = (this.currentPOITarget.style == DronePOIBase.eStyle.OrbitInvestigation) ? this.currentPOITarget.orbitRadius : 0f;
			return this.FollowAndLookAt(followTarget, distanceFromTarget, ref has_look_target, ref look_target);
		}

		/// <summary>
		/// Alternates orbiting on and off. While on, CurrentOrbitYaw grows by 30 degrees per
		/// second, and each phase lasts a random 2 to 4 s. nextOrbitChangePeriod starts at 0, so
		/// the first call with positive elapsed already flips orbiting on.
		/// </summary>
		private void UpdateOrbitLogic(float elapsed)
		{
			this.orbitTimer += elapsed;
			if (this.orbitOn)
			{
				this.CurrentOrbitYaw += elapsed * this.orbitRate;
			}
			if (this.orbitTimer > this.nextOrbitChangePeriod)
			{
				this.orbitTimer = 0f;
				this.orbitOn = !this.orbitOn;
				Vector2 range = this.orbitOn ? this.orbitOnRange : this.orbitOffRange;
				this.nextOrbitChangePeriod = UnityEngine.Random.Range(range.x, range.y);
			}
		}

		/// <summary>
		/// Picks a spot 3 m from the active target's nav position at this drone's yaw
		/// (currentCleanerYaw plus a 360 / count share), follows it, and returns CleanTarget once
		/// within 3 m of the follow target. prevNavPosition is recorded here so UpdateCleanTarget
		/// can spot later movement of the target.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateMoveToTargetToClean(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (!this.userCleaner || this.userCleaner.ActiveTarget == null || !this.AIGroupControlCleanerDrones)
			{
				return result;
			}
			float yaw = this.currentCleanerYaw;
			int myIndex;
			int count;
			if (this.AIGroupControlCleanerDrones.GetMyIndex(this.userCleaner, out myIndex, out count))
			{
				yaw += (float)(myIndex * 360 / count);
			}
			Vector3 offset = new Vector3(0f, 0f, KeepDistanceFromCleaningTarget);
			offset = Quaternion.AngleAxis(yaw, Vector3.up) * offset;
			Vector3 cleaningSpot = this.userCleaner.ActiveTarget.navPosition + offset;
			this.prevNavPosition = this.userCleaner.ActiveTarget.navPosition;
			// A spot more than 3 m off the navmesh turns the yaw by 15 degrees for the next frame,
			// so the drone sweeps a full circle around the target in 24 frames until a reachable
			// side is found. The failure counter wraps to 0 after 100 tries.
			if (!this.IsThisAValidPlaceToGo(cleaningSpot, 3f))
			{
				this.cleaningSpotNotOnNavCounter += 1f;
				this.currentCleanerYaw += 15f;
				if (this.cleaningSpotNotOnNavCounter > 100f)
                {
                    this.cleaningSpotNotOnNavCounter = 0f;
				}
				return result;
			}
			this.cleaningSpotNotOnNavCounter = 0f;
			// Moving nav positions are followed as a fixed world point that UpdateCleanTarget
			// refreshes when the position changes; static ones are followed relative to the target
			// object.
			if (this.userCleaner.ActiveTarget.canNavPositionMove)
			{
				this.navigationInteractionBehaviours.SetFollowTarget(cleaningSpot);
			}
			else
			{
				this.navigationInteractionBehaviours.SetFollowTarget(this.userCleaner.ActiveTarget.gameObject, offset, false, 0f);
			}
			if (this.navigationInteractionBehaviours.WithinRangeOfTarget(CleanerReachDistance, true))
			{
				// Claims the target on arrival, and reports and repairs bad data before cleaning
				// starts.
				this.userCleaner.ActiveTarget.InUseBy = this.userCleaner;
				int validationCode = this.userCleaner.ActiveTarget.IsDataValid();
				if (validationCode < 0)
				{
					DebugManager.PostDebugMessageDialog("AICleanerTarget", string.Format("AICleanerTarget {0} has bad data {1}!", this.userCleaner.ActiveTarget.name, validationCode), "ok", null);
					this.userCleaner.ActiveTarget.DoValidateData();
				}
				result = EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget;
			}
			return result;
		}

		/// <summary>
		/// Chooses the target again every frame. The active target is cleared, then set to the
		/// externally commanded target if there is one, otherwise the group's FindBestTarget is
		/// asked to choose for this cleaner. With no target, navigation stops and the drone either
		/// goes to curious following when the follow latch is set, or walks back to RestPosition
		/// when that option is on and it is more than 1 m away.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateFindTargetToClean(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode ret = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (!this.userCleaner)
			{
				return ret;
			}
			this.userCleaner.ActiveTarget = null;
			if (this.AIGroupControlCleanerDrones)
			{
				// The commanded target is dropped only once this drone reaches it and gets a mode
				// back; until then it wins over the group search.
				if (this.externallyCommandedCleanerTarget)
				{
					this.userCleaner.ActiveTarget = this.externallyCommandedCleanerTarget;
					ret = this.UpdateMoveToTargetToClean(elapsed, ref has_look_target, ref look_target);
					if (ret != eMasterMode.None)
					{
						this.externallyCommandedCleanerTarget = null;
					}
				}
				else if (this.AIGroupControlCleanerDrones.FindBestTarget(this.userCleaner, this.hasLimitedSearchRange, this.cleaningZone, true))
				{
					ret = this.UpdateMoveToTargetToClean(elapsed, ref has_look_target, ref look_target);
				}
			}
			if (!this.userCleaner.ActiveTarget)
			{
				this.navigationInteractionBehaviours.SetFollowTarget(null, false);
				if (this._returnToFollowingPlayerWhenIdle)
				{
					ret = eMasterMode.CuriousFollowingTarget;
				}
				else
				{
					if (this.returnToRestPositionOnIdle)
					{
						if ((this.RestPosition - this.owner.WorldPosition).sqrMagnitude > 1f)
						{
							this.navigationInteractionBehaviours.SetFollowTarget(this.RestPosition);
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Keeps cleaning while the target exists and is enabled: it looks at the target's look
		/// point sized by the target's size, removes liquid sediment at 1 unit per second, and
		/// re-follows moving nav positions. It leaves when the target is gone or disabled, or no
		/// longer accessible from cleaningZone (the claim is released then), going to curious
		/// following or back to searching depending on the follow latch.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateCleanTarget(float elapsed, ref bool has_look_target, ref Vector3 look_target, ref float look_target_size)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (!this.userCleaner.ActiveTarget || !this.userCleaner.ActiveTarget.enabled)
			{
				result = this._returnToFollowingPlayerWhenIdle ? eMasterMode.CuriousFollowingTarget : eMasterMode.FindTargetToClean;
			}
			else
			{
				has_look_target = true;
				look_target = this.userCleaner.ActiveTarget.lookTargetPosition;
				look_target_size = this.userCleaner.ActiveTarget.size;
				if (this.userCleaner.ActiveTarget.shouldCleanLiquidSediment)
				{
					this.userCleaner.ActiveTarget.RemoveAmount(elapsed * 1f);
				}
				if (this.userCleaner.ActiveTarget.canNavPositionMove && this.userCleaner.ActiveTarget.navPosition != this.prevNavPosition)
				{
					this.navigationInteractionBehaviours.SetFollowTarget(this.userCleaner.ActiveTarget.navPosition);
					this.prevNavPosition = this.userCleaner.ActiveTarget.navPosition;
				}
				if (this.cleaningZone)
				{
					bool stop_cleaning = false;
					if (!this.userCleaner.ActiveTarget.AccessableFromZone(this.cleaningZone))
					{
						stop_cleaning = true;
					}
					if (stop_cleaning)
					{
						this.userCleaner.ActiveTarget.InUseBy = null;
						this.userCleaner.ActiveTarget = null;
						result = this._returnToFollowingPlayerWhenIdle ? eMasterMode.CuriousFollowingTarget : eMasterMode.FindTargetToClean;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Moves to 2 m from the player and switches to ScanTarget once within 3 m of the follow
		/// target, resetting the scan timer.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateFindScanTarget(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (AppManagerSomerville.Helper_PlayerEntity && this.FollowAndLookAt(AppManagerSomerville.Helper_PlayerEntity.PositionTracker, KeepDistanceFromScanTarget, ref has_look_target, ref look_target) && this.navigationInteractionBehaviours.WithinRangeOfTarget(ScanReachDistance, false))
			{
				this.scanningTimer = 0f;
				result = EntityComponentAICleanerDroneBrain.eMasterMode.ScanTarget;
			}
			return result;
		}

		/// <summary>
		/// Holds orbiting on while following the player and leaves for curious following after 4 s.
		/// Any frame without a follow placement resets the timer, so the 4 s must be unbroken.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateScanTarget(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (AppManagerSomerville.Helper_PlayerEntity && this.FollowAndLookAt(AppManagerSomerville.Helper_PlayerEntity.PositionTracker, KeepDistanceFromScanTarget, ref has_look_target, ref look_target))
			{
				this.orbitOn = true;
				this.scanningTimer += elapsed;
				if (this.scanningTimer >= ScanTargetPeriod)
				{
					this.orbitOn = false;
					result = EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget;
				}
			}
			else
			{
				this.scanningTimer = 0f;
			}
			return result;
		}

		/// <summary>
		/// Picks a random POI from the group's candidates when none is held, follows it, and starts
		/// scanning once within 3 m. With the follow latch set, it gives up and returns to curious
		/// following after 16 s in the mode without arriving.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateFindPOITarget(float elapsed, bool is_charging_arm_close_enough_to_care, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (this.currentPOITarget == null)
			{
				List<DronePOIBase> poiTargets = this.AIGroupControlCleanerDrones.FindBestPOITargets(this.userCleaner, this.hasLimitedSearchRange, this.poiZone);
				if (poiTargets.Count > 0)
				{
					int index = UnityEngine.Random.Range(0, poiTargets.Count);
					this.currentPOITarget = poiTargets[index];
				}
			}
			if (this.currentPOITarget && this.FollowAndLookAtPOI(ref has_look_target, ref look_target))
			{
				if (this.navigationInteractionBehaviours.WithinRangeOfTarget(3f, false))
				{
					result = EntityComponentAICleanerDroneBrain.eMasterMode.ScanPOITarget;
				}
				else if (this.modeTimer > 16f && _returnToFollowingPlayerWhenIdle)
				{
					if (HelperEditorSettings.DebugShowEntityDebug)
					{
						this.owner.AddDebugAICommandLogging(UnityUtils.AddRichTextColourTag(string.Format("Have not reached {0} after {1}s - give up", this.currentPOITarget.name, (int)this.modeTimer), Color.red));
					}
					this.currentPOITarget = null;
					result = EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget;
				}
			}
			// With the latch set and no POI found, it waits 2 s in the mode before returning to
			// following.
			if (this._returnToFollowingPlayerWhenIdle && this.currentPOITarget == null && result == EntityComponentAICleanerDroneBrain.eMasterMode.None)
			{
				if (this.modeTimer > 2f)
				{
					result = EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget;
				}
			}
			return result;
		}

		/// <summary>
		/// Stays positioned on the POI until modeTimer passes the period drawn on entry, then
		/// forgets the POI and goes to curious following or to a new POI search depending on the
		/// follow latch.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateScanPOITarget(float elapsed, bool is_charging_arm_close_enough_to_care, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			this.FollowAndLookAtPOI(ref has_look_target, ref look_target);
			if (this.modeTimer > this.currentPOIInvestigationPeriod)
			{
				this.currentPOITarget = null;
				result = (this._returnToFollowingPlayerWhenIdle ? EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget : EntityComponentAICleanerDroneBrain.eMasterMode.FindPOITarget);
			}
			return result;
		}

		/// <summary>
		/// Chats can only start in CuriousFollowingTarget, the one mode in which OnNewMode turns
		/// comms listening on.
		/// </summary>
		public bool IsAllowedToStartChat()
		{
			return this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget;
		}

		/// <summary>
		/// Asks the group only whether a conversation is running; the talker index is not needed
		/// here.
		/// </summary>
		private bool ConversationInProgress()
		{
			int talkerIndex;
			return this.AIGroupControlCleanerDrones.ConversationInProgress(out talkerIndex);
		}

		/// <summary>
		/// Keeps comms listening and follows the player at 3 m. During a conversation the look is
		/// forced onto the conversation's human after the follow step. Otherwise the follow latch
		/// is set, and when the lock-on timer is at 0 the drone may break off; cleaning is checked
		/// second and overwrites ret, so it wins over a POI visit.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateCuriousFollowingTarget(float elapsed, bool is_charging_arm, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode ret = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			this.EnsureDroneListening();
			int talkerIndex;
			AIGroupControlCleanerDrones.ConversationDetails conversationDetails;
			if (this.AIGroupControlCleanerDrones.ConversationInProgress(out talkerIndex, out conversationDetails))
			{
				this.FollowAndLookAt(AppManagerSomerville.Helper_PlayerEntity.PositionTracker, KeepDistanceFromCuriousFollowTarget, ref has_look_target, ref look_target);
				has_look_target = true;
				look_target = conversationDetails.human.transform.position;
			}
			else
			{
				this._returnToFollowingPlayerWhenIdle = true;
				if (!this.FollowAndLookAt(AppManagerSomerville.Helper_PlayerEntity.PositionTracker, KeepDistanceFromCuriousFollowTarget, ref has_look_target, ref look_target))
				{
					Debug.Log("GroupFollowTarget has gone!");
					ret = EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean;
				}
				// The lock-on timer counts down by elapsed toward 0 and must reach exactly 0
				// before any break-off is considered.
				if (this._lockedOnFollowingTimer > 0f)
				{
					this._lockedOnFollowingTimer = Utils.ApproachPerFrame(this._lockedOnFollowingTimer, 0f, elapsed);
				}
				if (this._lockedOnFollowingTimer == 0f && this.AIGroupControlCleanerDrones)
				{
					// A break-off locks following for 10 s before the next one; if neither option
					// is taken, the next check comes in a random 2 to 4 s.
					if (this.allowVisitPOIWhenFollowingPlayer && this.AIGroupControlCleanerDrones.FindBestPOITargets(this.userCleaner, this.hasLimitedSearchRange, this.poiZone).Count > 0)
					{
						this._lockedOnFollowingTimer = this._lockedOnFollowingPeriod;
						ret = EntityComponentAICleanerDroneBrain.eMasterMode.FindPOITarget;
					}
					if (this.allowCleaningWhenFollowingPlayer && this.AIGroupControlCleanerDrones.FindBestTarget(this.userCleaner, this.hasLimitedSearchRange, this.cleaningZone, false))
					{
						this._lockedOnFollowingTimer = this._lockedOnFollowingPeriod;
						ret = EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean;
					}
					this._lockedOnFollowingTimer = Mathf.Max(UnityEngine.Random.Range(2f, 4f), this._lockedOnFollowingTimer);
				}
			}
			return ret;

		}

		/// <summary>
		/// Tracks how long the rigidbody has been moving faster than the group's stationary speed,
		/// and how long it has been slower, resetting the other timer each frame. A sleeping drone
		/// wakes after moving for timeMovingToTriggerWakeUpSequence. An awake one that then stays
		/// still for timeStationaryAfterMovingToBecomeActive records its rest pose and starts
		/// WakingFromIdle with a random period. Neither step happens inside
		/// preventWakeUpWhilstInThisZone.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateIdlePhysicsMode(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (this.AIGroupControlCleanerDrones && this.rollingMover && this.rollingMover.ourRigidbody)
			{
				bool is_allowed_to_wake_up_in_this_zone = (!this.AIGroupControlCleanerDrones.preventWakeUpWhilstInThisZone || !this.AIGroupControlCleanerDrones.preventWakeUpWhilstInThisZone.IsInside(this.OwnerPositionTracker.position));
				float slowAsStationarySpeed = this.AIGroupControlCleanerDrones.slowAsStationarySpeed;
				if (this.rollingMover.ourRigidbody.velocity.sqrMagnitude > slowAsStationarySpeed * slowAsStationarySpeed)
				{
					this.nonStationaryRigidbodyTimer += elapsed;
					this.stationaryRigidbodyTimer = 0f;
				}
				else
				{
					this.stationaryRigidbodyTimer += elapsed;
					this.nonStationaryRigidbodyTimer = 0f;
				}
				if (is_allowed_to_wake_up_in_this_zone && this.isSleeping && this.nonStationaryRigidbodyTimer >= this.AIGroupControlCleanerDrones.timeMovingToTriggerWakeUpSequence)
				{
					this.isSleeping = false;
					if (this.AIGroupControlCleanerDrones.showGroupDebug)
					{
						Debug.Log(string.Format("{0} is falling ...", this.owner.name));
					}
				}
				if (is_allowed_to_wake_up_in_this_zone && !this.isSleeping && this.stationaryRigidbodyTimer >= this.AIGroupControlCleanerDrones.timeStationaryAfterMovingToBecomeActive)
				{
					if (this.AIGroupControlCleanerDrones.showGroupDebug)
					{
						Debug.Log(string.Format("{0} has comes to rest ...", this.owner.name));
					}
					this.RestPosition = this.owner.WorldPosition;
					// endRotation turns world forward onto the tracker's current forward and
					// startRotation is the owner's current rotation; UpdateWakingFromIdle blends
					// between the two.
					this.endRotation = Quaternion.FromToRotation(Vector3.forward, this.OwnerPositionTracker.forward);
					this.startRotation = this.owner.WorldRotation;
					this.wakeFromIdlePeriod = UnityEngine.Random.Range(this.AIGroupControlCleanerDrones.wakeUpPeriod.x, this.AIGroupControlCleanerDrones.wakeUpPeriod.y);
					result = EntityComponentAICleanerDroneBrain.eMasterMode.WakingFromIdle;
				}
			}
			return result;
		}

		/// <summary>
		/// Blends rotation by modeTimer / wakeFromIdlePeriod; Quaternion.Lerp clamps t to 1, so
		/// overshooting on the last frame holds endRotation. Once the period has passed, the drone
		/// takes its spiral slot in the group when it has an index, and moves to IdlingInGroup.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateWakingFromIdle(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			float t = this.modeTimer / this.wakeFromIdlePeriod;
			this.owner.MoveToNewRotation(Quaternion.Lerp(this.startRotation, this.endRotation, t));
			if (this.modeTimer >= this.wakeFromIdlePeriod)
			{
				int myIndex;
				int count;
				if (this.AIGroupControlCleanerDrones.GetMyIndex(this.userCleaner, out myIndex, out count))
				{
					this.GroupLocalPosition = this.AIGroupControlCleanerDrones.GetSpiralGroupPosition(myIndex);
				}
				result = EntityComponentAICleanerDroneBrain.eMasterMode.IdlingInGroup;
			}
			return result;
		}

		/// <summary>
		/// Looks at the player while holding RestPosition. Inside the group's no-wake zone it drops
		/// back to IdlePhysicsMode itself and still returns None.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateIdlingInGroup(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (AppManagerSomerville.Helper_PlayerEntity)
			{
				has_look_target = true;
				look_target = AppManagerSomerville.Helper_PlayerEntity.transform.position;
			}
			this.navigationInteractionBehaviours.SetFollowTarget(this.RestPosition);

			if (this.AIGroupControlCleanerDrones.preventWakeUpWhilstInThisZone && this.AIGroupControlCleanerDrones.preventWakeUpWhilstInThisZone.IsInside(this.OwnerPositionTracker.position))
			{
				this.OnNewMode(EntityComponentAICleanerDroneBrain.eMasterMode.IdlePhysicsMode);
			}
			return result;
		}

		/// <summary>
		/// Every 0.5 to 1 s picks a new point 0.5 to 1 m from FidgetCentre in a random direction
		/// and keeps following it; the centre stays where the drone entered the mode.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateFidgeting(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode result = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			this.NextFidgetTimer -= elapsed;
			if (this.NextFidgetTimer <= 0f)
			{
				this.NextFidgetTimer = UnityEngine.Random.Range(this.FidgetPeriodRange.x, this.FidgetPeriodRange.y);
				this.FidgetDistance = new Vector3(0f, 0f, UnityEngine.Random.Range(this.FidgetMovementRange.x, this.FidgetMovementRange.y));
				this.FidgetDistance = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up) * this.FidgetDistance;
			}
			this.navigationInteractionBehaviours.SetFollowTarget(this.FidgetCentre + this.FidgetDistance);
			return result;
		}

		/// <summary>
		/// Frozen counts up to defrostPeriod (8 s unless overridden) and then returns to curious
		/// following; Defrosting returns there on its first update, so it lasts a single frame.
		/// </summary>
		private EntityComponentAICleanerDroneBrain.eMasterMode UpdateFrozenMode(float elapsed, bool isFrozen)
		{
			EntityComponentAICleanerDroneBrain.eMasterMode ret = EntityComponentAICleanerDroneBrain.eMasterMode.None;
			if (isFrozen)
			{
				this.defrostingTimer += elapsed;
				if (this.defrostingTimer >= this.defrostPeriod)
				{
					ret = EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget;
				}
			}
			else
			{
				ret = EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget;
			}
			return ret;

		}

		private EntityComponentAICleanerDroneBrain.eMasterMode _UpdateTemplate_(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			return EntityComponentAICleanerDroneBrain.eMasterMode.None;
		}

		/// <summary>
		/// True only when the group exists, this cleaner has an index, and a conversation is
		/// running with that index as the talker.
		/// </summary>
		private bool AmIMainTalker()
		{
			int myIndex;
			int count;
			int talkerIndex;
			return this.AIGroupControlCleanerDrones && this.AIGroupControlCleanerDrones.GetMyIndex(this.userCleaner, out myIndex, out count) && this.AIGroupControlCleanerDrones.ConversationInProgress(out talkerIndex) && talkerIndex == myIndex;
		}

		/// <summary>
		/// Places the drone on a ring around centre at the shared orbit yaw plus orbitAnim full
		/// turns. Odd indices mirror the yaw and use radius2, even ones use radius1. Example:
		/// orbitAnim 0.25 with orbit yaw 0 gives 90 degrees for even indices and −90 for odd ones.
		/// </summary>
		private bool CalcMySpinOrbitPosition(float orbitAnim, Vector3 centre, float radius1, float radius2, ref Vector3 orbitPosition)
		{
			int index;
			int count;
			if (this.AIGroupControlCleanerDrones && this.AIGroupControlCleanerDrones.GetMyIndex(this.userCleaner, out index, out count))
			{
				float yaw = this.CurrentOrbitYaw;
				yaw += orbitAnim * 360f;
				if ((index & 1) == 1)
				{
					yaw = -yaw;
				}
				float radius = ((index & 1) == 1) ? radius2 : radius1;
				Vector3 offset = new Vector3(0f, 0f, radius);
				offset = Quaternion.AngleAxis(yaw, Vector3.up) * offset;
				orbitPosition = centre + offset;
				return true;
			}
            return false;
		}

		/// <summary>
		/// For the main talker during a roll-around animation, swings the follow offset round a
		/// circle. A vector of SpecialMoveRadius toward the player is rotated by the animation's
		/// progress (clamped 0..1, times 360 degrees), and the unrotated vector is subtracted. The
		/// added offset is therefore zero at start and end and twice the radius halfway through.
		/// </summary>
		private void UpdateCommunicationLocoOverrides(ref Vector3 offset)
		{
			if (!this.CommunicationDataAllowed() || !this.CurrentAnimatorData || !this.AmIMainTalker())
			{
				return;
			}
			if (this.CurrentAnimatorData.specialMove == DroneAnimatorData.eSpecialMove.MainTalkerRollAroundInCircle)
			{
				Vector3 dirToPlayer = AppManagerSomerville.Helper_PlayerEntity.WorldPosition - this.OwnerPositionTracker.position;
				dirToPlayer.y = 0f;
				dirToPlayer.Normalize();
				Vector3 rotatedOffset = Quaternion.AngleAxis(Mathf.Clamp01(this.currentAnimatorDataTimer / this.CurrentAnimatorData.SpecialMovePeriod) * 360f, Vector3.up) * dirToPlayer * this.CurrentAnimatorData.SpecialMoveRadius;
				offset += rotatedOffset - dirToPlayer * this.CurrentAnimatorData.SpecialMoveRadius;
				return;
			}
		}

		/// <summary>
		/// Advances the animator data timer whenever data is set, even when communication looks are
		/// not allowed, so the animation's time keeps running. Shakes and nods apply to every drone
		/// for the Everybody variants and only to the main talker otherwise. Other data can aim the
		/// look up at the player's IK point or down at a point 0.5 m from the drone toward the
		/// player.
		/// </summary>
		private void UpdateCommunicationLookOverrides(float elapsed, ref bool has_look_target, ref Vector3 look_target)
		{
			if (!this.CurrentAnimatorData)
			{
				return;
			}
			this.currentAnimatorDataTimer += elapsed;
			if (!this.CommunicationDataAllowed())
			{
				return;
			}
			if (this.CurrentAnimatorData.specialMove == DroneAnimatorData.eSpecialMove.MainTalkerHeadShake || this.CurrentAnimatorData.specialMove == DroneAnimatorData.eSpecialMove.EverybodyHeadShake)
			{
				if (this.CurrentAnimatorData.specialMove == DroneAnimatorData.eSpecialMove.EverybodyHeadShake || this.AmIMainTalker())
				{
					float specialMoveAngle = this.CurrentAnimatorData.SpecialMoveAngle;
					// The 0..1 oscillation maps onto the range from minus half to plus half of
					// SpecialMoveAngle around the formation's follow-behind angle plus 180
					// degrees. An angle of 40 sweeps ±20 degrees, aiming at a point 1 m from the
					// drone.
					float oscillation = Utils.Oscillate01(this.currentAnimatorDataTimer, this.CurrentAnimatorData.SpecialMovePeriod);
					Quaternion rotation = Quaternion.AngleAxis(this.AIGroupControlCleanerDrones.formationManager.followBehindWorldAngle + 180f - specialMoveAngle * 0.5f + oscillation * specialMoveAngle, Vector3.up);
					look_target = rotation * Vector3.forward + this.OwnerPositionTracker.position;
					has_look_target = true;
					return;
				}
			}
			else if (this.CurrentAnimatorData.specialMove == DroneAnimatorData.eSpecialMove.MainTalkerHeadNod || this.CurrentAnimatorData.specialMove == DroneAnimatorData.eSpecialMove.EverybodyHeadNod)
			{
				if (this.CurrentAnimatorData.specialMove == DroneAnimatorData.eSpecialMove.EverybodyHeadNod || this.AmIMainTalker())
				{
					Vector3 flatDirToPlayer = AppManagerSomerville.Helper_PlayerEntity.WorldPosition - this.OwnerPositionTracker.position;
					flatDirToPlayer.y = 0f;
					flatDirToPlayer.Normalize();
					float nodAngle = this.CurrentAnimatorData.SpecialMoveAngle;
					float nodOscillation = Utils.Oscillate01(this.currentAnimatorDataTimer, this.CurrentAnimatorData.SpecialMovePeriod);
					// The nod oscillates by the same rule about the flat direction to the player,
					// and the result is aimed at a point 8 m out.
					Quaternion nodRotation = Quaternion.AngleAxis(-nodAngle * 0.5f + nodOscillation * nodAngle, flatDirToPlayer);
					look_target = Quaternion.FromToRotation(Vector3.forward, flatDirToPlayer) * (nodRotation * Vector3.forward * 8f);
					look_target += this.OwnerPositionTracker.position;
					DebugManager.DrawArrow(this.OwnerPositionTracker.position, look_target, UnityEngine.Color.red, 0f, true, false);
					has_look_target = true;
					return;
				}
			}
			else
			{
				// Look styles other than the two below leave the look target unchanged.
				switch (this.CurrentAnimatorData.lookStyle)
				{
					case DroneAnimatorData.eLookStyle.LookUpAtPlayer:
						{
							Transform trans = this.FindEntityLookAtTransform(AppManagerSomerville.Helper_PlayerEntity);
							if (trans)
							{
								look_target = trans.position;
								has_look_target = true;
							}
							return;
						}
					case DroneAnimatorData.eLookStyle.LookDownAtFloor:
						{
							Vector3 dirToPlayer = AppManagerSomerville.Helper_PlayerEntity.WorldPosition - this.OwnerPositionTracker.position;
							look_target = dirToPlayer.normalized * 0.5f + this.OwnerPositionTracker.position;
							has_look_target = true;
							return;
						}
				}
			}
		}

		/// <summary>
		/// Animator-driven looks and moves apply only while curiously following and while the group
		/// is either in conversation or following behind the player.
		/// </summary>
		private bool CommunicationDataAllowed()
		{
			return this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget && (this.AIGroupControlCleanerDrones.CurrentMasterMode == AIGroupControlCleanerDrones.eMasterMode.InConversation || this.AIGroupControlCleanerDrones.CurrentMasterMode == AIGroupControlCleanerDrones.eMasterMode.FollowingBehindPlayer);
		}

		/// <summary>
		/// Activating replaces any current data and restarts its timer. Deactivating clears the
		/// data only if it is still the current data, so a late stop for older data does not cancel
		/// newer data.
		/// </summary>
		public void SetDroneAnimatorData(DroneAnimatorData animatorData, bool active)
		{
			if (active)
			{
				this.CurrentAnimatorData = animatorData;
				this.currentAnimatorDataTimer = 0f;
				return;
			}
			if (this.CurrentAnimatorData == animatorData)
			{
				this.CurrentAnimatorData = null;
			}
		}

		/// <summary>
		/// Called every curious-following frame; whenever the comms have fallen idle, listening is
		/// re-armed, which resets and re-awakens the sequence.
		/// </summary>
		private void EnsureDroneListening()
		{
			if (!this.droneComms)
			{
				return;
			}
			bool isIdle = this.droneComms.IsIdle();
			if (isIdle)
			{
				if (HelperEditorSettings.DebugShowCommunications)
				{
					Debug.Log("Drone found to be idle ... " + this.owner.name);
				}
				this.SetDroneCommsListening(true);
			}
		}

		/// <summary>
		/// Enabling always resets the comms to Idle, clears the attention signal and awakens the
		/// sequence, even when already listening. Disabling stops the sequence only if listening
		/// was on. A missing comms component raises an error dialog on each call, and OnNewMode
		/// makes one on every mode change.
		/// </summary>
		private void SetDroneCommsListening(bool enable)
		{
			if (!this.droneComms)
			{
				DebugManager.PostErrorDialog("DroneComms Missing", string.Format("{0} has no DroneComms component", this.owner.name), "ok", true);
				return;
			}
			if (enable)
			{
				this.listeningToPlayerComms = true;
				if (HelperEditorSettings.DebugShowCommunications)
				{
					Debug.Log(string.Format("{0} SetDroneCommsListening={1}", this.owner.name, enable));
				}
				this.droneComms.ResetCommunicationSequence(CommunicationStatesBase.State.Idle);
				this.droneComms.m_SignalAttention = false;
				this.droneComms.AwakeCommunicationSequence(true);
				return;
			}
			if (this.listeningToPlayerComms)
			{
				this.listeningToPlayerComms = false;
				this.droneComms.StopCommunicationSequence();
				if (HelperEditorSettings.DebugShowCommunications)
				{
					Debug.Log(string.Format("{0} SetDroneCommsListening={1}", this.owner.name, enable));
				}
			}
		}

		private string GetDroneCommsDebug()
		{
			string debugText = "";
			if (this.droneComms)
			{
				string commsDebug;
				this.droneComms.GetCommsDebug(out commsDebug);
				debugText += commsDebug;
			}
			return debugText;
		}

		/// <summary>
		/// Shows the one-based index over the count. Group mode and comms detail are added only for
		/// the current talker, which is drawn white, or for index 0 when no conversation is
		/// running.
		/// </summary>
		public void DoDebugUI(TMPro.TextMeshPro ui)
		{
			UnityEngine.Color color = UnityEngine.Color.grey;
			string text = "";
			int myIndex;
			int count;
			if (this.AIGroupControlCleanerDrones && this.AIGroupControlCleanerDrones.GetMyIndex(this.userCleaner, out myIndex, out count))
			{
				bool showGroupInfo = false;
				text = string.Format("{0}/{1}", myIndex + 1, count);
				int talkerIndex;
				if (this.AIGroupControlCleanerDrones.ConversationInProgress(out talkerIndex))
				{
					if (talkerIndex == myIndex)
					{
						showGroupInfo = true;
						color = UnityEngine.Color.white;
					}
				} else if (myIndex == 0)
				{
					showGroupInfo = true;
				}
				if (showGroupInfo)
				{
					text += string.Format(" GroupMode:{0}\n", UnityUtils.AddRichTextColourTag(this.AIGroupControlCleanerDrones.CurrentMasterMode.ToString(), Color.green));
					text += this.GetDroneCommsDebug();
				}
			}
			ui.color = color;
			ui.text = text;
		}

        /// <summary>
        /// Builds a multi-line summary of group, sequence, mode, follow flags, comms and animator
        /// data; returns false only when nothing was added.
        /// </summary>
        public override bool GetDebug(out string text)
        {
            text = "";
            string groupDebug;
            if (this.AIGroupControlCleanerDrones)
            {
                if (this.AIGroupControlCleanerDrones.GetDebug(this, out groupDebug))
                {
                    text += $"{groupDebug}\n";
                }

            }
            if (droneCore && droneCore.IsPlaying())
            {
                text += $"[Communication:{droneCore.CurrentSequence.name}]";
            }

            if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.DisableBrain)
            {
                text += string.Format("Mode:{0}:{1:0.0}s ", UnityUtils.AddRichTextColourTag(this.CurrentMode.ToString(), Color.yellow), (int)this.modeTimer);
            }
            else
            {
                text += string.Format("Mode:{0}:{1:0.0}s ", UnityUtils.AddRichTextColourTag(this.CurrentMode.ToString(), Color.green), (int)this.modeTimer);
                if (this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean || this.CurrentMode == EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget)
                {
                    string recog = userCleaner.ActiveTarget ? userCleaner.ActiveTarget.name : "NoCleanerTarget";
                    text += string.Format("[{0}]", recog);
                }
            }
            if (_returnToFollowingPlayerWhenIdle || allowVisitPOIWhenFollowingPlayer || allowCleaningWhenFollowingPlayer)
            {
                text += "\n";
                if (allowCleaningWhenFollowingPlayer)
                {
                    text += string.Format(UnityUtils.AddRichTextColourTag("[+CanCleanSediment]", Color.yellow));
                }
                if (allowVisitPOIWhenFollowingPlayer)
                {
                    text += string.Format(UnityUtils.AddRichTextColourTag("[+CanVisitPOI]", Color.cyan));
                }
                if (_returnToFollowingPlayerWhenIdle)
                {
                    text += string.Format(UnityUtils.AddRichTextColourTag("[+FollowPlayerOnIdle]", Color.green));
                }
                text += "\n";
            }
            text += this.GetDroneCommsDebug();
            if (this.CurrentAnimatorData)
            {
                text += UnityUtils.AddRichTextColourTag($"[CurrentAnimatorData:{CurrentAnimatorData.debugName}{(int)currentAnimatorDataTimer}s]", Color.green);
            }

            return !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Blink gaps in seconds, as min and max for Random.Range; the physics-mode gap is much
        /// shorter than the normal 4 to 8 s.
        /// </summary>
        [Header("Blinking")]
		private Vector2 blinkGapInPhysicsModeRange = new Vector2(0.5f, 1f);

		private Vector2 blinkGapRange = new Vector2(4f, 8f);

		/// <summary>
		/// Weighted pick list: repeating an entry raises its chance, giving three Once to one
		/// Twice.
		/// </summary>
		private EntityComponentDroneCore.eBlinkStyle[] blinkStyles = new EntityComponentDroneCore.eBlinkStyle[]
		{
			EntityComponentDroneCore.eBlinkStyle.Once,
			EntityComponentDroneCore.eBlinkStyle.Once,
			EntityComponentDroneCore.eBlinkStyle.Once,
			EntityComponentDroneCore.eBlinkStyle.Twice
		};

		/// <summary>
		/// Receives every follow target, cancel and range check made by the mode handlers.
		/// </summary>
		[Header("This is how we navigate around")]
		public EntityComponentAINavigationInteractionBehaviours navigationInteractionBehaviours;

		/// <summary>
		/// Assigned from outside; until it is set, OnUpdate returns right after the talker POI
		/// step.
		/// </summary>
		public AIGroupControlCleanerDrones AIGroupControlCleanerDrones { get; set; }

		/// <summary>
		/// This drone's entry in the group; its ActiveTarget and the target's InUseBy claim track
		/// what it is cleaning.
		/// </summary>
		public EntityComponentAIGroupControlUserCleaner userCleaner;

		private EntityComponentPOIManager poiManager;

		[Header("This is how we grow the size of the Drone based on sediment consumption from empty to full")]
		public Transform scalingTransform;

		[Header("Where we perform local animations - such as drone jump")]
		public Transform localAnimationParent;

		[Header("If we want something to always face our target set this transform")]
		public Transform lookAtTargetParent;

		[Header("Set a POI here to enable if we are the talker")]
		public POIBase POIWhenMainTalker;

		/// <summary>
		/// Seconds to the next blink, or -1 when a new gap must be drawn; it starts at 0, so the
		/// first update blinks at once.
		/// </summary>
		private float nextBlinkTimer;

		/// <summary>
		/// Passed to the group's cleaning and POI searches.
		/// </summary>
		[Header("Set this above 0 to limit how far this drone will find new cleaning targets")]
		public float hasLimitedSearchRange;

		[Header("Add a zone to limit cleaning to a specific area")]
		public ZoneBase cleaningZone;

		[Header("Add a zone to limit poi investigation to a specific area")]
		public ZoneBase poiZone;

		public bool returnToRestPositionOnIdle;

		public const float restCloseEnoughRange = 0.5f;

		private float modeTimer;

		public GameObject enabledWhenInFindTargetMode;

		public GameObject enabledWhenInCleanTargetMode;

		public GameObject enabledWhenInScanTargetMode;

		public GameObject enabledWhenInScanPOITargetMode;

		public GameObject enabledWhenIdle;

		public GameObject enabledWhenNotIdle;

		public GameObject enabledWhenFrozen;

		/// <summary>
		/// Non-null while a non-async command waits for OnUpdate to complete it through
		/// onCommandComplete.
		/// </summary>
		protected EntityAICommand pendingPlaySequenceCommand;

		protected EntityAICommand pendingExaminePOICommand;

		protected EntityAICommand pendingCleanTargetCommand;

		/// <summary>
		/// Target forced by GoCleanTarget; it wins over the group search until the drone reaches
		/// it.
		/// </summary>
		protected AICleanerTarget externallyCommandedCleanerTarget;

		/// <summary>
		/// Watched for Level 0 to complete a held clean command, and cleared when that command
		/// completes.
		/// </summary>
		protected AICleanerTarget pendingCleanerTarget;

		private EntityComponentDroneCore droneCore;

		private DronePOIBase currentPOITarget;

		private float currentPOIInvestigationPeriod;

		/// <summary>
		/// Reach and spacing distances in world units used by the cleaning, scanning and
		/// curious-follow handlers.
		/// </summary>
		private const float CleanerReachDistance = 3f;

		private const float KeepDistanceFromCleaningTarget = 3f;

		private const float KeepDistanceFromCuriousFollowTarget = 3f;

		private const float KeepDistanceFromScanTarget = 2f;

		/// <summary>
		/// Degrees per second for the RotateTowards look path.
		/// </summary>
		private const float LookRotationRate = 720f;

		/// <summary>
		/// Look targets from mode handlers farther than this from the look transform are ignored.
		/// </summary>
		private const float LookMaximumRange = 8f;

		private float scanningTimer;

		private const float ScanReachDistance = 3f;

		/// <summary>
		/// Seconds of unbroken scanning before leaving ScanTarget.
		/// </summary>
		private const float ScanTargetPeriod = 4f;

		private bool orbitOn;

		private float orbitTimer;

		private float nextOrbitChangePeriod;

		private Vector3 prevNavPosition;

		private EntityComponentRollingMover rollingMover;

		private DroneMovement droneMovement = new DroneMovement();

		/// <summary>
		/// Degrees per second added to CurrentOrbitYaw while orbiting is on.
		/// </summary>
		private float orbitRate = 30f;

		private Vector2 orbitOffRange = new Vector2(2f, 4f);

		private Vector2 orbitOnRange = new Vector2(2f, 4f);

		/// <summary>
		/// Starting angle for the cleaning spot; it is stepped by 15 degrees whenever the spot is
		/// off the navmesh, and the new angle is kept.
		/// </summary>
		private float currentCleanerYaw = -80f;

		private float currentAnimatorDataTimer;

		private float stationaryRigidbodyTimer;

		private float nonStationaryRigidbodyTimer;

		private GameObject myHideTarget;

		private bool isSleeping;

		private float wakeFromIdlePeriod;

		private float idleTimer;

		private Vector3 idlePosition;

		private Quaternion startRotation = Quaternion.identity;

		private Quaternion endRotation = Quaternion.identity;

		/// <summary>
		/// Commanded look override, kept across frames until cleared by a look command.
		/// </summary>
		private bool hasLookAtOverride;

		/// <summary>
		/// POI look override, recomputed every frame; it shares lookAtOverrideTarget with the
		/// commanded override.
		/// </summary>
		private bool hasPOIOverride;

		private Transform lookAtOverrideTarget;

		private bool rapidLookWanted;

		private int myLemmingIndex = -1;

		/// <summary>
		/// Zero or less means the override target is looked at from any distance.
		/// </summary>
		private float lookAtOverrideTargetRange = -1f;

		private LerpingLooker lerpingLooker;

		/// <summary>
		/// Chooses the LerpingLooker path over the RotateTowards path.
		/// </summary>
		private bool __useNewLookCode = true;

		/// <summary>
		/// Latch that sends idle outcomes to CuriousFollowingTarget; it is set when the player is
		/// spotted or while curiously following.
		/// </summary>
		private bool _returnToFollowingPlayerWhenIdle;

		/// <summary>
		/// Counts down to the next chance to break off from following; _lockedOnFollowingPeriod (10
		/// s) is the lock applied after a break-off.
		/// </summary>
		private float _lockedOnFollowingTimer;

		private float _lockedOnFollowingPeriod = 10f;

		/// <summary>
		/// Fill level from 0 to 1 that drives the drone's size; it grows only in CleanTarget.
		/// </summary>
		[Range(0f, 1f)]
		public float SedimentConsumed;

		public float DefaultSizeScale { get; set; } = 1f;

		/// <summary>
		/// Starts as DisableBrain, which has no per-frame handler, so the drone stays inert until a
		/// mode is set.
		/// </summary>
		public EntityComponentAICleanerDroneBrain.eMasterMode CurrentMode { get; protected set; } = EntityComponentAICleanerDroneBrain.eMasterMode.DisableBrain;

		public Vector3 RestPosition { get; set; }

		public Vector3 GroupLocalPosition { get; set; }

		/// <summary>
		/// Shared orbit yaw in degrees, randomised on reset and advanced by UpdateOrbitLogic; the
		/// ring placement methods add per-index offsets to it.
		/// </summary>
		public float CurrentOrbitYaw { get; protected set; }

		private DroneAnimatorData CurrentAnimatorData { get; set; }

		/// <summary>
		/// Flags set from outside: the first two let a curiously following drone break off to clean
		/// or to visit POIs, and the third lets the follow latch turn on when the player comes
		/// near.
		/// </summary>
		public bool allowCleaningWhenFollowingPlayer { get; set; }

		public bool allowVisitPOIWhenFollowingPlayer { get; set; }

		public bool allowFollowPlayerWhenIdle { get; set; }

		private float NextFidgetTimer { get; set; }

		private Vector3 FidgetCentre;

		private Vector3 FidgetDistance;

		private Vector2 FidgetMovementRange = new Vector2(0.5f, 1f);

		private Vector2 FidgetPeriodRange = new Vector2(0.5f, 1f);

		/// <summary>
		/// Seconds Frozen lasts; a Freeze command with a positive override replaces it.
		/// </summary>
		private float defrostPeriod = 8f;

		private float defrostingTimer;

		private float cleaningSpotNotOnNavCounter;

		private bool listeningToPlayerComms;

		private EntityComponentAICleanerDroneBrain.eMasterMode storedMode;

		public DroneCommunicationStates droneComms { get; protected set; }

		/// <summary>
		/// Values are explicit. None means no change when a handler returns it, and nothing saved
		/// when held in storedMode.
		/// </summary>
		public enum eMasterMode
		{
			None = 0,
			DisableBrain = 1,
			FindTargetToClean = 2,
			CleanTarget = 3,
			FindPlayerToScan = 4,
			ScanTarget = 5,
			CuriousFollowingTarget = 6,
			FindPOITarget = 7,
			ScanPOITarget = 8,
			BeingBeamedUp = 9,
			IdlePhysicsMode = 10,
			WakingFromIdle = 11,
			IdlingInGroup = 12,
			Fidgeting = 13,
			JumpingBackFromTargetAsGroupStartled = 14,
			Frozen = 15,
			Defrosting = 16
		}
	}
}
