/*
 * Drives an AI entity toward targets and interactions. RunAICommand turns incoming commands into
 * state: a follow target (an object, a position or a path), a goto stage, an interaction intent, a
 * speed override, a look override or leading settings. OnUpdate then advances that state each
 * frame. It tracks how still the target is, walks an anchor point along any path target and
 * refreshes the NavMeshUser. It then either forwards direct-control input or calls DoFollow, which
 * works out the wanted point and passes it, with the nav mesh's next waypoint, to the SimpleMover.
 * Synchronous goto and interaction commands are kept in fields, and OnUpdate invokes their
 * onCommandComplete callback once the stage machine or the interaction controller reports
 * completion. OnOwnerInitialised must run before OnUpdate, because it creates the NavMeshUser that
 * the update dereferences without a check.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using Brivatia.MathUtils;

namespace brivatia
{
    /// <summary>
    /// Adds navigation, goto, follow, path, leading, look and interaction handling on top of the
    /// base AI behaviours. currentMode decides which of activeTargetObject, activeTargetPosition or
    /// the direct-control input is meaningful; in mode None most queries report no target.
    /// </summary>
    public class EntityComponentAINavigationInteractionBehaviours : EntityComponentAIBaseBehaviours
    {
        [Header("Only set these when debugging the nav code etc")]
        public GameObject debugTargetTest;
        /// <summary>
        /// PathBase found on a synchronous goto command's target. The EnsureGotoTriggeredPath stage
        /// waits for it to become valid, then starts following it with SetupCurrentPath.
        /// </summary>
        private PathBase gotoPathFromCommand;
        private string debugCurrentActiveTargetObjectName = "";
        

        [Header("Here you can specify some goto target offsets")]
        public Vector3 worldLeftOffsetForCommunication = new Vector3(-1.0f, 0.0f, 2.0f);
        public Vector3 worldRightOffsetForCommunication = new Vector3(1.0f, 0.0f, 2.0f);

        // Nav Agent Base Settings
        public enum eAgentType
        {
            Humanoid = 0,
            Drone = 1,
            Dog = 2,
            Child = 3,
            SurfaceHugger = 4,
        }

        [Header("NPC's use a SimpleMover")]
        public EntityComponentSimpleMover simpleMover;

        [Header("NPC's need this to interact")]
        public EntityComponentInteractionController interactionController;
        public EntityComponentAINavigationInteractionBehaviours.eAgentType navAgentType;

        /// <summary>
        /// Built from navAgentType in OnOwnerInitialised. UpdateNavAgentType later rewrites only
        /// its agentTypeID.
        /// </summary>
        private NavMeshQueryFilter navMeshQueryfilter;

        private bool updateNavAgentType = false;

        protected GameObject activeTargetObject;
        /// <summary>
        /// Point to head for in object mode when the target is not a path. It is the target
        /// position plus any offset, optionally pushed out to the minimum distance. It is rebuilt
        /// by UpdateActiveTargetObjectBestFollowPosition from SetFollowTarget and from every
        /// DoFollow.
        /// </summary>
        protected Vector3 bestTargetObjectPosition;
        protected Vector3 activeTargetPosition;
        /// <summary>
        /// Final facing for position targets. It is only honoured while
        /// activeTargetPositionFinalYawValid is set, which the plain SetFollowTarget(Vector3)
        /// clears.
        /// </summary>
        protected bool activeTargetPositionFinalYawValid;
        protected float activeTargetPositionFinalYaw;

        /// <summary>
        /// Cached stand-off point for MinimumDistanceFromTarget. It is kept between frames so the
        /// point does not slide every frame, and is recomputed only when the owner leaves a
        /// one-unit band around the wanted distance.
        /// </summary>
        protected bool LastMinimumDistanceFromTargetValid;
        protected Vector3 LastMinimumDistanceFromTarget;

        private bool useOffsetFromActiveTarget;
        private Vector3 offsetFromActiveTarget;
        /// <summary>
        /// Yaw, in degrees, used to rotate offsetFromActiveTarget around the up axis.
        /// UpdateOffsetYaw moves it toward the target's yaw at yawOffsetLerpRate instead of
        /// snapping.
        /// </summary>
        private float currentOffsetYaw;
        /// <summary>
        /// Starts true, so the first rotated SetFollowTarget does not snap currentOffsetYaw. Only a
        /// switch from an unrotated follow to a rotated one takes the target's current yaw at once.
        /// </summary>
        private bool useOffsetRotatedToTargetYaw = true;

        protected CharacterItemInteractionBase interactionRequired;

        /// <summary>
        /// Path-following state. currentDistanceAlongPath is a linear distance along currentPath,
        /// and currentTargetOnPath is the point at that distance, which GetTargetPosition returns
        /// instead of the object position.
        /// </summary>
        private bool currentTargetIsPath;
        private PathBase currentPath;
        private Vector3 currentTargetOnPath;
        private bool hasReachedEndOfPath;
        private float currentDistanceAlongPath;
        /// <summary>
        /// Default pause range for leading. When not leading and characterSettings exist, the
        /// per-character walk or run values replace it.
        /// </summary>
        private float pausePathWhenOutOfRange = 4.0f;
        /// <summary>
        /// Speed, in path units per second, at which the path anchor point moves ahead while the
        /// owner keeps up with it.
        /// </summary>
        private const float _PathTraversalSpeed = 8.0f;

        private DebugTrailMakerEntity debugTrailMakerEntity;

        public bool IsNavToInteractionRequired
        {
            get
            {
                return interactionRequired != null;
            }
        }

        /// <summary>
        /// Called every frame from OnUpdate. The trail component is added once, the first time it
        /// is needed; afterwards it is only shown or hidden and enabled or disabled, never removed.
        /// </summary>
        public void RequestDebugTrail(bool active)
        {
            if (active)
            {
                if (!debugTrailMakerEntity)
                {
                    debugTrailMakerEntity = gameObject.AddComponent<DebugTrailMakerEntity>();
                    debugTrailMakerEntity.SetOwner(owner);
                }

                debugTrailMakerEntity.SetVisible(true);
                debugTrailMakerEntity.enabled = true;
            }
            else
            {
                if (debugTrailMakerEntity)
                {
                    debugTrailMakerEntity.SetVisible(false);
                    debugTrailMakerEntity.enabled = false;
                }
            }
        }

        protected NavMeshUser navMeshUser;

        /// <summary>
        /// Returns null until OnOwnerInitialised has created the NavMeshUser, so callers must check
        /// it before use.
        /// </summary>
        public NavMeshAgent navMeshAgent 
        { 
            get 
            { 
                if (navMeshUser == null)
                {
                    return null;
                }
                
                return navMeshUser.NavMeshAgent;
            }
        }

        public NavMeshUser NavMeshUser
        {
            get
            {
                return navMeshUser;
            }

        }

        [Header("If we use a NavMesh what agent type should we use?")]
        public bool useNavMeshAgent = true;

        [Header("Nav Agent Data")]
        public float navAgentRadius = -1.0f;

        /// <summary>
        /// None means no navigation target. ActiveTargetPositionValid follows activeTargetPosition.
        /// ActiveTargetObjectValid follows activeTargetObject, its offset or its path.
        /// DirectControl forwards player-style input and is reset to None again at the end of each
        /// update.
        /// </summary>
        protected enum eMode
        {
            None,
            ActiveTargetPositionValid,
            ActiveTargetObjectValid,
            DirectControl
        }


        /// <summary>
        /// Set only by the offset overload of SetFollowTarget; the other overloads reset it to
        /// zero. A positive value makes UpdateActiveTargetObjectBestFollowPosition hold the owner
        /// this far from the target instead of on it.
        /// </summary>
        protected float MinimumDistanceFromTarget { get; set; }
        protected eMode currentMode;
        private PlayerCharacterInputState directControlPrimaryInput;
        private Vector3 directControlFloorAlignedInput;

        /// <summary>
        /// Only read in object mode, through HasOptionalEndUpFacingYaw; position targets use
        /// activeTargetPositionFinalYawValid instead.
        /// </summary>
        protected bool EndUpFacingTargetYaw { get; set; }

        protected bool NavMeshSetupComplete { get; set; }

        protected EntityAICommand pendingGoToCommand;

        private eGotoStage currentGotoStage;

        /// <summary>
        /// The numeric order matters. The path stage moves on with an increment, so
        /// EnsureGotoTriggeredPath (2) must be directly followed by GoingToTarget (3).
        /// GoingToTarget then gives way to the turning stage, which completes the command.
        /// </summary>
        public enum eGotoStage
        {
            None = 0,
            EnsureGotoTriggered = 1,
            EnsureGotoTriggeredPath = 2,
            GoingToTarget = 3,
            AtTargetTurningToFaceCorrectDirection = 4,
        }

        /// <summary>
        /// Seconds since the synchronous goto was accepted. Both EnsureGotoTriggered stages wait
        /// until it passes 0.5 before moving on.
        /// </summary>
        private float gotoTimer;

        protected EntityAICommandInteraction pendingInteractCommand;
        protected EntityComponentAbductionTarget abductionTarget;
        /// <summary>
        /// Reset to zero by every goto command and set only by WithinDistanceOfTargetPosition. A
        /// positive value ends a path early by that many units and lets
        /// IsGotoCommandStillInProgress finish as soon as the mover is within that range.
        /// </summary>
        private float gotoTargetAllowanceRange;

        public bool DebugSetByPatrolPoint { get; set; }

        /// <summary>
        /// Leading state set by EntityAICommandSetLeadingMode. While leading, DoFollow stops or
        /// slows the owner depending on how far the transform being led is from it.
        /// </summary>
        private bool isLeadingTarget;
        private bool isLeadingTargetUpwards;
        private float stopWhenTargetThisFarAway;
        private float slowWhenTargetThisFarAway;
        private bool onlyWhenTargetBehind = true;
        private Transform targetWeAreLeading;
        public bool dontSlowDownForBlockers;

        protected EntityComponentPOIManager poiManager;

        private bool wasDirectControlLastFrame;

        public NavMeshQueryFilter NavMeshQueryfilter
        {
            get
            {
                return navMeshQueryfilter;
            }
        }

        private const float yawOffsetLerpRate = 90.0f; // 90 degrees per second


        /// <summary>
        /// Used squared in the distance tests, so 0.25 compares against a squared distance of
        /// 0.0625.
        /// </summary>
        private float TargetHasBeenReachedRadius
        {
            get { return 0.25f;  }
        }

        /// <summary>
        /// The callbacks are cleared before the references are dropped, so the cancelled commands
        /// never get a completion call. With the fields null, the completion checks in OnUpdate are
        /// skipped.
        /// </summary>
        public void KillAllPendingCommands()
        {
            if (pendingGoToCommand)
            {
                pendingGoToCommand.onCommandComplete = null;
                pendingGoToCommand = null;
            }

            if (pendingInteractCommand)
            {
                pendingInteractCommand.onCommandComplete = null;
                pendingInteractCommand = null; ;
            }
        }

        public void SetRotationAllowed (bool rotationAllowed)
        {
            simpleMover.RotationAllowed = rotationAllowed;
        }

        public void SetMovementScale(EntityComponentSimpleMover.eOverrideSpeedMode mode, float limit = -1.0f, float accelerationScale = -1.0f, float transitionPeriod = 0.0f)
        {
            if (simpleMover)
            {
                simpleMover.SetMovementScale(mode,limit,accelerationScale,transitionPeriod);
            }
        }

        public void SetAnchorPoint(bool apply_restriction, Vector3 anchorCentre, float anchorRadius)
        {
            if (simpleMover)
            {
                simpleMover.SetAnchorPoint(apply_restriction, anchorCentre, anchorRadius);
            }
        }

        /// <summary>
        /// A TargetPositionList takes priority: its best target is chosen relative to the owner's
        /// position tracker. Otherwise the item is resolved straight to a Transform, and the result
        /// is true only when one was found.
        /// </summary>
        public bool TryResolveTarget (Object item, out Transform position)
        {
            TargetPositionList targetPositions = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<TargetPositionList>(item, true);
            if (targetPositions)
            {
                bool TargetFound = targetPositions.GetBestTarget(OwnerPositionTracker.position, out position);

                return TargetFound;
            }

            position = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(item, true);
            return position != null;
        }

        private bool IsUnderHiveMindControl()
        {
            return simpleMover && simpleMover.IsUnderHiveMindControl();
        }

        /// <summary>
        /// Only logs, and only when entity debug is on. The command is run as normal even when the
        /// mover is under hive-mind control.
        /// </summary>
        private void DoCommandCheck (EntityAICommand command)
        {
            if (HelperEditorSettings.DebugShowEntityDebug)
            {
                if (command is EntityAICommandFollowTarget || command is EntityAICommandGoToTarget)
                {
                    if (IsUnderHiveMindControl())
                    {
                        owner.AddDebugAICommandLogging(UnityUtils.AddRichTextColourTag(string.Format("HiveMind CLASH with {0}!", (command.GetType()).ToString()), Color.red));
                    }
                }
            }
        }


        /// <summary>
        /// Default follow offset in the target's yaw frame. FollowOffsetA negates x and
        /// FollowOffsetB negates z, so both flags give (-0.75,0,-0.75).
        /// </summary>
        private Vector3 _followOffset = new Vector3(0.75f, 0.0f, 0.75f);

        /// <summary>
        /// When neither ReadyToFire nor debug is set, nothing here runs and the base class is
        /// tried. In debug mode, commands are only classified, never executed. Each command is
        /// tested against every type in turn with 'as'. instantCommand set to true reports the
        /// command as finished at once; goto and interaction commands copy AsyncCommand into it, so
        /// synchronous ones stay open until OnUpdate invokes their callback. If no type handled the
        /// command, it falls through to the base class.
        /// </summary>
        public override bool RunAICommand(EntityAICommand command, ref bool instantCommand,bool debug = false)
        {
            bool ran = false;

            if (command.ReadyToFire || debug)
            {
                if (!debug)
                {
                    // HIVE MIND CLASH CHECK!
                    DoCommandCheck(command);

                    // A follow replaces any goto or interaction still in flight, so their
                    // callbacks are dropped rather than invoked.
                    EntityAICommandFollowTarget followTarget = command as EntityAICommandFollowTarget;
                    if (followTarget != null)
                    {
                        // Cancel existing goto
                        if (pendingGoToCommand || pendingInteractCommand)
                        {
                            if (HelperEditorSettings.DebugShowEntityDebug)
                            {
                                owner.AddDebugAICommandLogging(string.Format("Follow commands cancels pending {0}{1}",
                                    pendingGoToCommand ? " goto command" : "",
                                    pendingInteractCommand ? " interact command" : ""));
                            }

                            KillAllPendingCommands();
                        }

                        // Only MaintainMinimumDistanceFromTarget supplies a stand-off distance;
                        // every other style follows with zero.
                        float minimumDistance = (followTarget.style == EntityAICommandFollowTarget.eFollowStyle.MaintainMinimumDistanceFromTarget) ? followTarget.minimumDistanceFromTarget : 0.0f;

                        Transform targetTransform;
                        // If the target cannot be resolved, ran stays false and the command falls
                        // through to the base class.
                        if (TryResolveTarget(followTarget.Target, out targetTransform))
                        {
                            EntityComponentAIDogBrain targetDog = null;
                            bool bentoFollowPlayer = targetTransform == AppManagerSomerville.Helper_PlayerEntity.PositionTracker;

                            if (targetDog)
                            {
                                if (HelperEditorSettings.DebugShowEntityDebug)
                                {
                                    owner.AddDebugAICommandLogging("Bento follow player intercepted ... changing to FollowOwner mode instead.");
                                }

                                targetDog.OnNewMode(EntityComponentAIDogBrain.eMasterMode.FollowOwner);
                                instantCommand = true;
                                ran = true;
                            }                    
                            else if (followTarget.style == EntityAICommandFollowTarget.eFollowStyle.WhereWeAreNow || minimumDistance > 0.0f)
                            {
                                // Follow the target's own position with no offset and no yaw
                                // rotation, optionally kept at minimumDistance from it.
                                SetFollowTarget(targetTransform.gameObject, Vector3.zero, false, minimumDistance);
                                instantCommand = true;
                                ran = true;
                            }
                            else
                            {
                                Vector3 offset = _followOffset;

                                if (followTarget.style == EntityAICommandFollowTarget.eFollowStyle.BentoFamilyFollowPosition)
                                {
                                    offset = EntityAICommandFollowTarget.BentoFamilyFollowOffset;
                                }
                                else if (followTarget.style == EntityAICommandFollowTarget.eFollowStyle.FollowBehind2m || followTarget.style == EntityAICommandFollowTarget.eFollowStyle.FollowBehind4m)
                                {
                                    // The offset is rotated by the target's yaw, so (0,0,-2) stays
                                    // two units behind the target whichever way it turns.
                                    float dist = followTarget.style == EntityAICommandFollowTarget.eFollowStyle.FollowBehind2m ? 2 : 4;
                                    offset = new Vector3(0.0f, 0.0f, -dist);
                                }
                                else
                                {
                                    // The style is tested as a bit mask here, so FollowOffsetA and
                                    // FollowOffsetB can combine to mirror the default offset on
                                    // both axes.
                                    if ((followTarget.style & EntityAICommandFollowTarget.eFollowStyle.FollowOffsetA) == EntityAICommandFollowTarget.eFollowStyle.FollowOffsetA)
                                    {
                                        offset.x = -offset.x;
                                    }

                                    if ((followTarget.style & EntityAICommandFollowTarget.eFollowStyle.FollowOffsetB) == EntityAICommandFollowTarget.eFollowStyle.FollowOffsetB)
                                    {
                                        offset.z = -offset.z;
                                    }
                                }

                                SetFollowTarget(targetTransform.gameObject, offset, true);
                                instantCommand = true;
                                ran = true;
                            }
                        }
                    }

                    EntityAICommandGoToTarget goToTargetCommand = command as EntityAICommandGoToTarget;
                    if (goToTargetCommand != null)
                    {
                        gotoTargetAllowanceRange = 0.0f;


                        Transform targetTransform;
                        if (TryResolveTarget(goToTargetCommand.Target, out targetTransform))
                        {
                            Vector3 offset = Vector3.zero;
                            // One unit in the target's yaw frame: InFrontOfTarget gives (0,0,1)
                            // and LeftSideOfTarget gives (-1,0,0). The offset overload of
                            // SetFollowTarget rotates these by default.
                            float distanceAwayFromTarget = 1;

                            if (goToTargetCommand.style != EntityAICommandGoToTarget.eGotoStyle.EndUpFacingTargetsWayButStandOnPlayer)
                            {
                                if (goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.InFrontOfTarget)
                                {
                                    offset = new Vector3(0.0f, 0.0f, distanceAwayFromTarget);
                                }
                                else if (goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.BehindTarget)
                                {
                                    offset = new Vector3(0.0f, 0.0f, -distanceAwayFromTarget);
                                }
                                else if (goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.RightSideOfTarget)
                                {
                                    offset = new Vector3(distanceAwayFromTarget, 0, 0);
                                }
                                else if (goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.LeftSideOfTarget)
                                {
                                    offset = new Vector3(-distanceAwayFromTarget, 0, 0);
                                }
                            }

                            if (goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.BestPositionForShowingMyCommunicationToTarget)
                            {
                                // The sign of the target's forward.x selects the side. A target
                                // whose forward has x = -0.3 gets worldLeftOffsetForCommunication.
                                offset = targetTransform.forward.x < 0 ? worldLeftOffsetForCommunication : worldRightOffsetForCommunication;
                                SetFollowTarget(targetTransform.gameObject, offset, false);
                            }
                            else if (goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.WorldLeftForCommunication || goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.WorldRightForCommunication)
                            {
                                offset = goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.WorldLeftForCommunication ? worldLeftOffsetForCommunication : worldRightOffsetForCommunication;
                                SetFollowTarget(targetTransform.gameObject, offset, false);
                            }
                            else if (goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.EndUpFacingTargetsWayButStandOnPlayer)
                            {
                                // No offset: the owner goes onto the target itself and may end up
                                // facing the target's yaw.
                                SetFollowTarget(targetTransform.gameObject, goToTargetCommand.EndUpFacingTargetYaw);
                            }
                            else if (goToTargetCommand.style == EntityAICommandGoToTarget.eGotoStyle.WithinDistanceOfTargetPosition)
                            {
                                gotoTargetAllowanceRange = goToTargetCommand.AllowanceRange;

                                SetFollowTarget(targetTransform.gameObject, goToTargetCommand.EndUpFacingTargetYaw);
                            }
                            else
                            {
                                SetFollowTarget(targetTransform.gameObject, offset);
                            }

                            // A synchronous goto stores the command, looks for a path on the
                            // target, clears the old nav goal and restarts the stage machine with
                            // the timer at zero.
                            if (!command.AsyncCommand)
                            {
                                // If this is an async command we will fire and forget.
                                pendingGoToCommand = goToTargetCommand;
                                gotoPathFromCommand = targetTransform ? targetTransform.GetComponent<PathBase>() : null;
                                ClearPreviousNavData();
                                if (gotoPathFromCommand != null)
                                {
                                    currentGotoStage = eGotoStage.EnsureGotoTriggeredPath;
                                }
                                else
                                {
                                    currentGotoStage = eGotoStage.EnsureGotoTriggered;
                                }

                                gotoTimer = 0.0f;
                            }



                            instantCommand = command.AsyncCommand;
                            ran = true;
                        }
                    }

                    EntityAICommandTeleport teleport = command as EntityAICommandTeleport;
                    if (teleport != null)
                    {
                        Transform targetTransform;
                        if (TryResolveTarget(teleport.Target, out targetTransform))
                        {
                            owner.OnTeleport(targetTransform, teleport.SetTargetRotation);
                            instantCommand = true;
                            ran = true;
                        }
                    }

                    // When the character normalises speed, a custom scale is turned into one of
                    // three fixed modes. For example, 0.6 becomes WalkOnly (ForceSlow), 1.5
                    // becomes GoFasterThanNormal, and exactly 1.0 becomes NormalMovement.
                    EntityAICommandSetSpeedLimit cmd_speed = command as EntityAICommandSetSpeedLimit;
                    if (cmd_speed != null)
                    {

                        EntityAICommandSetSpeedLimit.eMode mode = cmd_speed.mode;
                        if (simpleMover && simpleMover.characterSettings && simpleMover.characterSettings.normaliseCharacterSpeed && mode == EntityAICommandSetSpeedLimit.eMode.SetCustomMovementScale)
                        {
                            if (cmd_speed.movementScale < 1.0f)
                            {
                                mode = EntityAICommandSetSpeedLimit.eMode.WalkOnly;
                            }
                            else if (cmd_speed.movementScale > 1.0f)
                            {
                                mode = EntityAICommandSetSpeedLimit.eMode.GoFasterThanNormal;
                            }
                            else
                            {
                                mode = EntityAICommandSetSpeedLimit.eMode.NormalMovement;
                            }
                            owner.AddDebugAICommandLogging($"{owner.name} {mode.ToString()} {cmd_speed.movementScale}");
                        }


                        if (mode == EntityAICommandSetSpeedLimit.eMode.WalkOnly)
                        {
                            SetMovementScale(EntityComponentSimpleMover.eOverrideSpeedMode.ForceSlow,-1f,-1f,0f);
                        }
                        else if (mode == EntityAICommandSetSpeedLimit.eMode.SetCustomMovementScale)
                        {
                            SetMovementScale(EntityComponentSimpleMover.eOverrideSpeedMode.Custom, cmd_speed.movementScale, -1f, cmd_speed.transitionPeriod);
                        }
                        else if (mode == EntityAICommandSetSpeedLimit.eMode.GoFasterThanNormal)
                        {
                            SetMovementScale(EntityComponentSimpleMover.eOverrideSpeedMode.ForceFast, -1f, -1f, 0f);
                        }
                        else
                        {
                            SetMovementScale(EntityComponentSimpleMover.eOverrideSpeedMode.None, -1f, -1f, 0f);
                        }
                        instantCommand = true;
                        ran = true;
                    }
                    
                    EntityAICommandInteraction cmd_interact = command as EntityAICommandInteraction;
                    if (cmd_interact != null)
                    {
                        // A null interaction is still passed on; SetInteractionRequired then just
                        // sets or clears the intent without a target value.
                        CharacterItemInteractionBase interaction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(cmd_interact.Target);

                        SetInteractionRequired(cmd_interact.mode, interaction, cmd_interact.SetInteractionValue);

                        // Only synchronous interaction commands are tracked; OnUpdate completes
                        // them once the interaction controller reports the item fully in use or
                        // released.
                        if (!command.AsyncCommand)
                        {
                            pendingInteractCommand = cmd_interact;
                        }

                        instantCommand = command.AsyncCommand;
                        ran = true;
                    }

                    EntityAICommandGroupCommand cmd_group = command as EntityAICommandGroupCommand;
                    if (cmd_group != null)
                    {
                        // Before the game is ready, only a debug dialog is posted. The command is
                        // still reported as run and instant, so it does not block the command
                        // queue.
                        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                        {
                            string msg = string.Format("EntityAICommandGroupCommand used on {0} before game setup - HiveMinds not ready yet!", owner.name);
                            DebugManager.PostDebugMessageDialog("EntityAICommandGroupCommand", msg);
                        }
                        else
                        {
                            HiveMind hm = cmd_group.hiveMind;
                            EntityComponentHiveMindUser hmu = owner.GetEntityComponent<EntityComponentHiveMindUser>();
                            switch (cmd_group.mode)
                            {
                                case EntityAICommandGroupCommand.eMode.JoinHiveMindGroup:
                                    hm.membership.ManuallyChangeMembership(hmu, true);
                                    break;
                                case EntityAICommandGroupCommand.eMode.LeaveHiveMindGroup:
                                    hm.membership.ManuallyChangeMembership(hmu, false);
                                    break;
                            }
                        }

                        instantCommand = true;
                        ran = true;
                    }

                    EntityAICommandSetLook cmd_look = command as EntityAICommandSetLook;
                    if (cmd_look != null)
                    {
                        // POI enable and disable only toggle the POI manager's flag. Every other
                        // look action goes through HelperSetLook, and a failed look leaves ran
                        // false so the base class is tried.
                        if (cmd_look.action == EntityAICommandSetLook.eAction.DisableLookingAtPOIs || cmd_look.action == EntityAICommandSetLook.eAction.EnableLookingAtPOIs)
                        {
                            ran = true;
                            instantCommand = true;

                            if (poiManager) poiManager.ExternallyDisabled = cmd_look.action == EntityAICommandSetLook.eAction.DisableLookingAtPOIs;
                        }
                        else 
                        {
                            bool look = HelperSetLook(cmd_look.action,cmd_look.Target);
                            instantCommand = true;
                            ran = look;
                        }
                    }

                    EntityAICommandSetLeadingMode cmd_lead = command as EntityAICommandSetLeadingMode;
                    if (cmd_lead != null)
                    {
                        // Stores every leading parameter at once. Any other mode turns leading off
                        // and drops the led transform, while the distance values are left as they
                        // were.
                        if (cmd_lead.mode == EntityAICommandSetLeadingMode.eMode.LeadingTarget)
                        {
                            isLeadingTarget = true;
                            isLeadingTargetUpwards = cmd_lead.subMode == EntityAICommandSetLeadingMode.eSubmode.LeadTargetUpwards;
                            stopWhenTargetThisFarAway = cmd_lead.stopWhenTargetThisFarAway;
                            slowWhenTargetThisFarAway = cmd_lead.slowWhenTargetThisFarAway;
                            onlyWhenTargetBehind = cmd_lead.onlyWhenTargetBehind;
                            dontSlowDownForBlockers = cmd_lead._dontSlowDownForBlockers;
                            targetWeAreLeading = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(cmd_lead.target);
                        }
                        else
                        {
                            isLeadingTarget = false;
                            targetWeAreLeading = null;
                        }


                        instantCommand = true;
                        ran = true;
                    }
                }
                else
                {
                    // Debug mode only reports which command types this component would handle and
                    // whether they would be instant; no state is changed.
                    if (command is EntityAICommandFollowTarget)
                    {
                        ran = true;
                    }
                    else if (command is EntityAICommandGoToTarget)
                    {
                        ran = true;
                    }
                    else if (command is EntityAICommandTeleport)
                    {
                        instantCommand = true;
                        ran = true;
                    }
                    else if (command is EntityAICommandSetSpeedLimit)
                    {
                        ran = true;
                    }
                    else if (command is EntityAICommandInteraction)
                    {
                        ran = true;
                    }
                    else if (command is EntityAICommandGroupCommand)
                    {
                        instantCommand = true;
                        ran = true;
                    }
                    else if (command is EntityAICommandSetLook)
                    {
                        instantCommand = true;
                        ran = true;
                    }
                    else if (command is EntityAICommandSetLeadingMode)
                    {
                        instantCommand = true;
                        ran = true;
                    }
                }
            }

            if (!ran)
            {
                ran = base.RunAICommand(command, ref instantCommand,debug);
            }
            else
            {
                DoDebugHouseKeeping(debug, ran, command);
            }

            return ran;
        }

 
        private List<Vector3> debugTargetHistory = new List<Vector3>() ;

        /// <summary>
        /// True only when an agent exists and has been placed on the nav mesh. When false, DoFollow
        /// steers straight at the target point instead of asking the nav mesh.
        /// </summary>
        private bool NavigateUsingNavMesh
        {
            get
            {
                return navMeshAgent && navMeshAgent.isOnNavMesh;
            }
        }


        /// <summary>
        /// A teleport through a nav link keeps the current target. Any other teleport cancels
        /// navigation, and the log line is written only when a target was active.
        /// </summary>
        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
            if (navMeshUser != null)
            {
                navMeshUser.OnOwnerTeleported();
            }

            if (!isNavLinkTeleport)
            {
                if (currentMode == eMode.ActiveTargetObjectValid || currentMode == eMode.ActiveTargetPositionValid)
                {
                    Debug.Log(string.Format("OnTeleport {0} - clearing active target", owner.name));
                }

                CancelCurrentNavigation();
                if (HelperEditorSettings.DebugShowEntityDebug) owner.AddDebugAICommandLogging(string.Format("Teleported - Current Nav Cancelled"));
            }


        }


        /// <summary>
        /// Requires OnOwnerInitialised to have created navMeshUser. It keeps the NavMeshUser, the
        /// field and the query filter on the same agent type.
        /// </summary>
        public void UpdateNavAgentType(EntityComponentAINavigationInteractionBehaviours.eAgentType type)
        {
            navMeshUser.UpdateNavAgentType(type);
            navAgentType = type;
            navMeshQueryfilter.agentTypeID = brivatia.NavMeshUser.GetUnityNavAgentTypeId(navAgentType);
            updateNavAgentType = true;
        }

        /// <summary>
        /// Fills in sibling components that were not assigned, then builds the query filter and a
        /// NavMeshUser rooted at the owner's position tracker using navAgentType and
        /// navAgentRadius.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            if (interactionController == null)
            {
                interactionController = owner.GetEntityComponent<EntityComponentInteractionController>();
            }

            abductionTarget = owner.GetEntityComponent<EntityComponentAbductionTarget>();

            poiManager = owner.GetEntityComponent<EntityComponentPOIManager>();

            // NavMeshUsage
            navMeshQueryfilter = NavMeshUser.CreateQueryFilter(navAgentType);
            navMeshUser = new NavMeshUser();
            navMeshUser.OnInitialise(OwnerPositionTracker.gameObject, navAgentType, navAgentRadius);
          

        }

        private void DoSetMode(eMode newMode)
        {
            if (currentMode != newMode)
            {
                currentMode = newMode;
            }
        }

        /// <summary>
        /// Clears the navigation target here, then lets the mover decelerate instead of cancelling
        /// its motion outright.
        /// </summary>
        public void ComeToNaturalStop()
        {
            CancelFollowTarget();
            simpleMover.ComeToNaturalStop();
        }

        /// <summary>
        /// Resets mode, path and nav goal, but leaves the mover's current target alone; callers
        /// such as CancelCurrentNavigation and ComeToNaturalStop handle the mover separately.
        /// </summary>
        private void CancelFollowTarget()
        {
            DoSetMode(eMode.None);
            currentTargetIsPath = false;

            TargetIsMainPlayer = false;
            navMeshUser.ClearTarget();
        }
        private bool TargetIsMainPlayer { get; set; }

        /// <summary>
        /// TargetIsMainPlayer turns on the wall check in
        /// UpdateActiveTargetObjectBestFollowPosition, so it must be refreshed each time
        /// activeTargetObject or the mode changes.
        /// </summary>
        private void CheckIfTargetIsPlayer()
        {
            bool isPlayer = currentMode == eMode.ActiveTargetObjectValid && activeTargetObject == AppManagerSomerville.Helper_PlayerEntity.gameObject;

            if (TargetIsMainPlayer != isPlayer)
            {
                TargetIsMainPlayer = isPlayer;
            }
        }

        /// <summary>
        /// Switches to position mode and clears any final yaw and stand-off distance. A path left
        /// over from an earlier target is ignored, because GetTargetPosition reads paths only in
        /// object mode.
        /// </summary>
        public void SetFollowTarget (Vector3 target)
        {
            MinimumDistanceFromTarget = 0;
            activeTargetObject = null;
            activeTargetPosition = target;
            activeTargetPositionFinalYawValid = false;
            DoSetMode(eMode.ActiveTargetPositionValid);
        }

        public void SetFollowTarget(Vector3 target, float finalYaw)
        {
            SetFollowTarget(target);
            activeTargetPositionFinalYaw = finalYaw;
            activeTargetPositionFinalYawValid = true;
        }

        /// <summary>
        /// Offset follow of an object. A null target sets mode None. The best follow position is
        /// computed at once, so GetTargetPosition is correct before the next DoFollow.
        /// </summary>
        public void SetFollowTarget(GameObject target, Vector3 offset, bool _useOffsetRotatedToTargetYaw = true, float minimumDistanceFromTarget = 0.0f)
        {
            // Switching from an unrotated follow to a rotated one takes the target's current yaw
            // at once; otherwise the offset would start from a stale yaw and sweep round at 90
            // degrees per second.
            if (target && _useOffsetRotatedToTargetYaw && !useOffsetRotatedToTargetYaw)
            {
                currentOffsetYaw = target.transform.rotation.eulerAngles.y;
            }


            activeTargetObject = target;
            useOffsetFromActiveTarget = true;
            useOffsetRotatedToTargetYaw = _useOffsetRotatedToTargetYaw;
            offsetFromActiveTarget = offset;
            MinimumDistanceFromTarget = minimumDistanceFromTarget;
            LastMinimumDistanceFromTargetValid = false;
            EndUpFacingTargetYaw = false;
            DoSetMode(target ? eMode.ActiveTargetObjectValid : eMode.None);
            if (currentMode == eMode.ActiveTargetObjectValid)
            {
              debugCurrentActiveTargetObjectName = target.name;
            }

            // Offset targets never use path following, even if the object carries a PathBase.
            if (currentTargetIsPath)
            {
                currentTargetIsPath = false;
            }

            CheckIfTargetIsPlayer();

            UpdateActiveTargetObjectBestFollowPosition();
        }

 
        /// <summary>
        /// Direct follow of an object with no offset. If the object carries a valid PathBase, path
        /// following starts, unless the same path is already active, so re-issuing a path does not
        /// restart it from distance zero.
        /// </summary>
        public void SetFollowTarget (GameObject target,bool _endUpFacingTargetYaw = false)
        {
            DebugSetByPatrolPoint = false;

            MinimumDistanceFromTarget = 0;
            activeTargetObject = target;
            useOffsetFromActiveTarget = false;
            EndUpFacingTargetYaw = _endUpFacingTargetYaw;
            DoSetMode(target ? eMode.ActiveTargetObjectValid : eMode.None);

            PathBase path = null;
            if (target)
            {
                path = target.GetComponent<PathBase>();
                if (path)
                {
                    if (path.PathIsValid)
                    {
                        if (!currentTargetIsPath || currentPath != path)
                        {
                            SetupCurrentPath(path);
                        }
                    }
                }
            }

            if (currentTargetIsPath && !path)
            {
                currentTargetIsPath = false;
            }

            CheckIfTargetIsPlayer();
        }

        /// <summary>
        /// Starts the anchor at distance zero and places currentTargetOnPath on the path's first
        /// point.
        /// </summary>
        private void SetupCurrentPath (PathBase path)
        {
            hasReachedEndOfPath = false;

            currentTargetIsPath = true;
            currentPath = path;
            currentDistanceAlongPath = 0.0f;
            currentPath.Optimised_FindPointAtLinearDistance(currentDistanceAlongPath, out currentTargetOnPath);
        }

        /// <summary>
        /// Returns the target transform's forward and yaw in object mode, and world forward with
        /// yaw 0 otherwise; the result tells which case applied.
        /// </summary>
        private bool CalcFullTargetFacingDirection (out Vector3 forward, out float yaw)
        {
            if (currentMode == eMode.ActiveTargetObjectValid)
            {

                forward = activeTargetObject.transform.forward;
                yaw = activeTargetObject.transform.eulerAngles.y;
                return true;
            }

            forward = Vector3.forward;
            yaw = 0.0f;

            return false;
        }

        private bool TargetPositionIsColliding { get; set; }

        /// <summary>
        /// Builds bestTargetObjectPosition from the target position, the offset (rotated by
        /// currentOffsetYaw or added in world axes) and the optional stand-off, then flags a wall
        /// clash when the main player is the target. Positions and path targets are left untouched.
        /// </summary>
        private void UpdateActiveTargetObjectBestFollowPosition()
        {
            TargetPositionIsColliding = false;

            if (currentMode == eMode.ActiveTargetObjectValid && !currentTargetIsPath)
            {
                Vector3 target = activeTargetObject.transform.position;

                if (useOffsetFromActiveTarget)
                {
                    if (useOffsetRotatedToTargetYaw)
                    {
                        target += (Quaternion.AngleAxis(currentOffsetYaw, Vector3.up) * offsetFromActiveTarget);
                    }
                    else
                    {
                        target += offsetFromActiveTarget;
                    }
                }

                // Band of plus or minus one unit. With a minimum distance of 3, the cached point
                // stays while the owner is between 2 and 4 units from the followed point (squared
                // 4 to 16). Owner at (10,0,0) and target at the origin gives a squared distance of
                // 100, so a new point is made at (3,0,0). If owner and target coincide, the
                // normalised vector is zero and the point is the target itself.
                if (MinimumDistanceFromTarget > 0.0f)
                {
                    // Move out target point to maintain this distance from us.
                    if (LastMinimumDistanceFromTargetValid)
                    {

                        float d = 1.0f;
                        float minDist = MinimumDistanceFromTarget - d;
                        float minSqDist = minDist * minDist;
                        float maxDist = MinimumDistanceFromTarget + d;
                        float maxSqDist = maxDist * maxDist;

                        float sqDist = (OwnerPositionTracker.position - target).sqrMagnitude;
                        if (sqDist < minSqDist || sqDist > maxSqDist)
                        {

                            LastMinimumDistanceFromTargetValid = false;
                        }
                    }

                    if (!LastMinimumDistanceFromTargetValid)
                    {
                        Vector3 vec = (OwnerPositionTracker.position - target);
                        vec.y = 0.0f;
                        target += vec.normalized * MinimumDistanceFromTarget;

                        LastMinimumDistanceFromTarget = target;
                        LastMinimumDistanceFromTargetValid = true;
                    }

                    target = LastMinimumDistanceFromTarget;
                }

                // Probes a 0.5 radius sphere one unit above the point on the AI collision layers.
                // A hit makes DoFollow cancel the mover's target instead of heading into the wall.
                if (TargetIsMainPlayer && AppManagerSomerville.singleton.gameSettings)
                {
                    // Check our sample position is not inside a wall.
                    Vector3 checkOffsetPosition = new Vector3(target.x, target.y + 1.0f, target.z);
                    float checkRadius = 0.5f;
                    bool inWall = false;
                    if (Physics.CheckSphere(checkOffsetPosition, checkRadius, (int)AppManagerSomerville.singleton.gameSettings.AICheckForCollisionsLayerMask))
                    {
                        inWall = true;
                    }

                    if (inWall)
                    {
                        TargetPositionIsColliding = true;
                    }
                }

                bestTargetObjectPosition = target;
            }
        }

        /// <summary>
        /// Object mode returns the path anchor or the best follow position; any other mode returns
        /// activeTargetPosition, which holds its last value even in mode None.
        /// </summary>
        private Vector3 GetTargetPosition()
        {
            if (currentMode == eMode.ActiveTargetObjectValid)
            {
                if (currentTargetIsPath)
                {
                    return currentTargetOnPath;
                }
                else
                {
                    return bestTargetObjectPosition;
                }
            }
            else
            {
                return activeTargetPosition;
            }
        }
        /// <summary>
        /// A negative range uses the 0.25 reached radius. flatDistance ignores height, so a target
        /// 0.2 units away but 3 units above counts as reached.
        /// </summary>
        public bool WithinRangeOfTarget(float range = -1.0f, bool flatDistance = false)
        {
            if (currentMode != eMode.ActiveTargetObjectValid && currentMode != eMode.ActiveTargetPositionValid)
            {
                return false;
            }

            if (range < 0.0f)
            {
                range = TargetHasBeenReachedRadius;
            }

            Vector3 targetPos = GetTargetPosition();
            Vector3 to_goal = targetPos - OwnerPositionTracker.position;

            if (flatDistance)
            {
                to_goal.y = 0.0f;
            }

            return (to_goal.sqrMagnitude <= range * range); // There is a small amount of range required because the sub targets used in FollowPosition aren't precision tested
        }

        /// <summary>
        /// Checks run in order. A path still running is in progress. A finished path with an
        /// allowance is done. A non-path target with an allowance is done once the mover says it is
        /// within range. Otherwise the mover decides if it accepts the target: reached and
        /// stationary is done, reached but moving is still in progress. The final fallback is being
        /// 0.25 or more away.
        /// </summary>
        private bool IsGotoCommandStillInProgress
        {
            get
            {
                if (currentMode != eMode.ActiveTargetObjectValid && currentMode != eMode.ActiveTargetPositionValid)
                {
                    return false;
                }

                if (currentTargetIsPath)
                {
                    if (hasReachedEndOfPath)
                    {
                        if (gotoTargetAllowanceRange > 0.0f)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (gotoTargetAllowanceRange > 0.0f)
                {
                    if (simpleMover.IsDesiredFinalTargetWithinRange(OwnerPositionTracker.position, gotoTargetAllowanceRange, true))
                    {
                        return false;
                    }
                }

                Vector3 targetPos = GetTargetPosition();

                // Lets query the simple mover if there is one
                if (simpleMover && simpleMover.VerifyTarget(targetPos))
                {
                    bool stationaryTarget;
                    if (simpleMover.HasReachedCurrentTarget(out stationaryTarget))
                    {
                        if (!stationaryTarget)
                        {
                            return true;
                        }

                        return false;
                    }
                }

                Vector3 to_goal = targetPos - OwnerPositionTracker.position;

                return (to_goal.sqrMagnitude >= TargetHasBeenReachedRadius * TargetHasBeenReachedRadius);
            }
        }


        /// <summary>
        /// Skipped while the target has stood within 0.25 of one spot for a second, so small turns
        /// of a waiting target do not swing the offset. Otherwise it moves at most 90 degrees per
        /// second along the shortest turn. For example, with elapsed 0.1 the step is 9 degrees, so
        /// from 350 toward 10 (delta +20) it goes to 359.
        /// </summary>
        private void UpdateOffsetYaw (float elapsed)
        {
            if (!useOffsetRotatedToTargetYaw || activeTargetObject == null)
            {
                return;
            }

            if (HasTargetBeenInSameSpotForAWhile(1.0f))
            {
                return;
            }

            Vector3 targetForward;
            float targetYaw;
            CalcFullTargetFacingDirection(out targetForward, out targetYaw);

            float distToLerp = (elapsed * yawOffsetLerpRate);
            float delta = Mathf.DeltaAngle(currentOffsetYaw, targetYaw);

            if (distToLerp >= Mathf.Abs(delta))
            {
                currentOffsetYaw = targetYaw;
            }
            else
            {
                currentOffsetYaw += delta > 0.0f ? distToLerp : -distToLerp;
            }

        }

        /// <summary>
        /// The anchor advances at 8 units per second only while the owner is within the pause
        /// range, so it waits for a lagging owner. With a range of 4, an owner 5 units away
        /// (squared 25, not below 16) holds the anchor. The end counts as reached at LinearDistance
        /// minus the allowance: a 20-unit path with an allowance of 2 ends at 18.
        /// </summary>
        private void UpdateFollowPathLogic (float elapsed)
        {
            if (!currentTargetIsPath)
            {
                return;
            }

            Vector3 currentNavAgentPosition = simpleMover.GetPositionForPathNavigation;
            float DistFromPathToMe = (currentTargetOnPath - currentNavAgentPosition).sqrMagnitude;
            float pauseRange = pausePathWhenOutOfRange;

            if (!isLeadingTarget && simpleMover.characterSettings)
            {
                pauseRange = simpleMover.GetHighLevelState() == EntityComponentSimpleMover.eHighLevelState.Running ? simpleMover.characterSettings._pausePathWhenOutOfRangeRun : simpleMover.characterSettings._pausePathWhenOutOfRangeWalk;
            }

            if (!hasReachedEndOfPath && DistFromPathToMe < (pauseRange * pauseRange))
            {
                currentDistanceAlongPath += elapsed * _PathTraversalSpeed;

                // Update anchor target
                currentPath.Optimised_FindPointAtLinearDistance(currentDistanceAlongPath, out currentTargetOnPath);
            }

            if (currentDistanceAlongPath >= (currentPath.LinearDistance - gotoTargetAllowanceRange))
            {
                if (!hasReachedEndOfPath)
                {
                    hasReachedEndOfPath = true;
                }

                // With no allowance, the mover is told its target is now fixed, which lets
                // HasReachedCurrentTarget report a stationary target and the goto finish.
                if (gotoTargetAllowanceRange == 0.0f && simpleMover)
                {
                    simpleMover.ExternallySetTargetIsStationary();
                }
            }

            if (HelperEditorSettings.ShowNavigationDebugInfo(owner))
            {
                DebugManager.DrawCircle(Vector3.up, currentTargetOnPath, 0.35f, 11, Color.white);
            }
        }



        /// <summary>
        /// Order matters. Rest tracking and path stepping come before the nav update, the nav user
        /// is handed to the owner and the mover before any movement, and direct control returns
        /// early before DoFollow and any command completion.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if (HelperEditorSettings.ShowNavigationDebugInfo(owner) || AppManagerSomerville.ActiveDebugEntity == owner)
            {
                RequestDebugTrail(true);
            }
            else
            {
                RequestDebugTrail(false);
            }

            // A destroyed target object drops back to mode None before anything reads its
            // transform.
            if (currentMode == eMode.ActiveTargetObjectValid && activeTargetObject == null)
            {
                SetFollowTarget(null, false);
            }

            UpdateTargetRestLogic(elapsed);


            UpdateFollowPathLogic(elapsed);

            navMeshUser.OnUpdate(elapsed);
            owner.NavMeshUser = navMeshUser;
            if (simpleMover)
            {
                simpleMover.NavMeshUser = navMeshUser;
                // Collision-ahead slowing stays on unless the owner is leading with
                // dontSlowDownForBlockers set.
                simpleMover.AutoSlowOnCollisionAhead = isLeadingTarget && dontSlowDownForBlockers ? false : true;
            }

            UpdateOffsetYaw(elapsed);

            // Here we can set our follow target to a test game object
            if (debugTargetTest)
            {
                // While a debug target is assigned, it replaces whatever target was set, on every
                // frame.
                SetFollowTarget(debugTargetTest);
            }


            // Direct control lasts one frame: the input is forwarded and the mode is reset to
            // None, so SetDirectInput must be called again before each update to keep control.
            if (currentMode == eMode.DirectControl)
            {
                if (interactionController)
                {
                    interactionController.SetDirectControl(directControlPrimaryInput);
                }

                if (simpleMover)
                {
                    bool interactionDisabledMovement = interactionController && interactionController.IsMovementDisabled();
                    simpleMover.SetDirectControl(interactionDisabledMovement ? Vector3.zero : directControlFloorAlignedInput);
                }

                StopDirectInput();

                wasDirectControlLastFrame = true;
                return;
            }
            else if (wasDirectControlLastFrame)
            {
                // If we have just stopped direct control, stop what we are interacting with if needed
                if (interactionRequired)
                {
                    SetInteractionRequired(EntityAICommandInteraction.eMode.StopInteracting, null);
                }

                wasDirectControlLastFrame = false;
            }

            if (simpleMover)
            {
                simpleMover.DisableDirectControl();
            }

            if (interactionController)
            {
                interactionController.DisableDirectControl();
            }

            // Counts updates since a goal was last given to the mover; DoFollow and
            // SetTargetAndSubTarget reset it to zero.
            FramesSinceSetNavAgentGoal++;

            // call simplemover goto
            DoFollow(elapsed);

            if (pendingGoToCommand)
            {
                switch (currentGotoStage)
                {
                    case eGotoStage.GoingToTarget:
                        {
                            bool inProgress = IsGotoCommandStillInProgress;
                            if (!inProgress)
                            {
                                currentGotoStage = eGotoStage.AtTargetTurningToFaceCorrectDirection;
                            }
                        }
                        break;
                    // If the mover has gone idle while still reporting an unfinished turn, the
                    // turn is treated as done, so the command cannot stall forever.
                    case eGotoStage.AtTargetTurningToFaceCorrectDirection:
                        {
                            bool yawTurnComplete = !simpleMover.IsGotoCommandYawTurnInProgress;
                            bool simpleMoverIdle = simpleMover && simpleMover.IsIdleWithNoPendingMovesLeft();
                            if (!yawTurnComplete && simpleMoverIdle)
                            {
                                if (HelperEditorSettings.DebugShowEntityDebug)
                                {
                                    owner.AddDebugAICommandLogging(UnityUtils.AddRichTextColourTag(string.Format("Error {0} is idle - instead of finishing turning!", owner.name), Color.red));
                                }
                                yawTurnComplete = true;
                            }

                            if (yawTurnComplete)
                            {
                                CancelFollowTarget();

                                // The field is cleared before the callback runs, so the callback
                                // can issue a new goto without it being overwritten or completed
                                // twice.
                                EntityAICommand cmd = pendingGoToCommand;
                                pendingGoToCommand = null;
                                cmd.onCommandComplete.Invoke(cmd);
                                cmd.onCommandComplete = null;
                            }
                        }
                        break;
                    case eGotoStage.EnsureGotoTriggeredPath:
                        {
                            // While the path is not yet valid, the timer keeps running, so once it
                            // loads the 0.5 second wait has usually already passed.
                            if (gotoPathFromCommand && !gotoPathFromCommand.PathIsValid)
                            {
                                // Wait until the path loads
                            }
                            else
                            {
                                if (gotoTimer > 0.5f)
                                {
                                    if (gotoPathFromCommand)
                                    {
                                        SetupCurrentPath(gotoPathFromCommand);
                                    }

                                    currentGotoStage++;
                                }
                            }
                        }
                        break;
                    case eGotoStage.EnsureGotoTriggered:
                        {
                            if (gotoTimer > 0.5f)
                            {
                                currentGotoStage = eGotoStage.GoingToTarget;
                            }
                        }
                        break;
                }

                // The timer advances after the switch, so the first update after the command
                // always sees zero and waits.
                gotoTimer += elapsed;
            }

            // Completes when nothing is required and nothing is in use, or when the required item
            // is fully in use and the controller has no remaining target. Any other combination
            // keeps the command pending.
            if (pendingInteractCommand)
            {
                bool interactionInProgress = false;
                if (interactionController && interactionRequired )
                {
                    interactionInProgress = interactionController.IsItemInUseByCharacter(interactionRequired) && interactionRequired.ItemFullyInUse;
                }

                bool weInteractionComplete = false;
                if ((interactionRequired && interactionInProgress) || (!interactionRequired && !interactionInProgress))
                {
                    if (!interactionRequired)
                    {
                        weInteractionComplete = true;
                    }
                    else
                    {
                        weInteractionComplete = !interactionController.HasRemainingInteractionTarget();
                    }
                }

                if (weInteractionComplete)
                {
                    // For SetInteractionToValueThenFinish the owner also releases the item and
                    // stops navigating before the callback; other modes leave the interaction
                    // running.
                    if (pendingInteractCommand.mode == EntityAICommandInteraction.eMode.SetInteractionToValueThenFinish)
                    {
                        interactionController.SetIntent(null);
                        SetInteractionRequired(EntityAICommandInteraction.eMode.StopInteracting, null);
                        CancelFollowTarget();
                    }

                    EntityAICommandInteraction cmd = pendingInteractCommand;
                    pendingInteractCommand = null;
                    cmd.onCommandComplete.Invoke(cmd);
                    cmd.onCommandComplete = null;
                }
            }

            if (HelperEditorSettings.ShowNavigationDebugInfo(owner) && navMeshUser != null)
            {
                navMeshUser.DrawDebugNavPath();
            }
        }

        private bool DebugMovementSuspendedDueToTargetBehind { get; set; }
        /// <summary>
        /// Recomputes the target point, then chooses between straight steering (off the nav mesh)
        /// and nav mesh steering. An abduction that prevents movement, or a missing target object,
        /// ends following at once. An unfinished synchronous goto in its turning stage also stops
        /// new goals from being issued.
        /// </summary>
        protected virtual void DoFollow(float elapsed)
        {
            DebugMovementSuspendedDueToTargetBehind = false;
            bool isPathNotFinished = currentTargetIsPath && !hasReachedEndOfPath;
            UpdateActiveTargetObjectBestFollowPosition();

            bool timeLineControllingUs = simpleMover && simpleMover.IsTimeLineControllingUs;

            if (abductionTarget && abductionTarget.IsPreventingMovement())
            {
                SetFollowTarget(null);
                return;
            }

            if (interactionController)
            {
                // While the required item is not yet in use and no timeline controls the mover,
                // the owner is sent, every frame, to the item's ideal location and yaw. This
                // switches to position mode and replaces any object target.
                if (!timeLineControllingUs && interactionRequired && !interactionController.IsItemInUseByCharacter(interactionRequired))
                {
                    // Need to go to interaction
                    Vector3 position;
                    Quaternion rotation;
                    interactionRequired.GetIdealInteractionLocation(out position, out rotation);
                    float targetYaw = rotation.eulerAngles.y;
                    SetFollowTarget(position, targetYaw);
                }
            }

            // Without a usable nav mesh, the target point is passed as sub-target, reachable
            // target and final target alike, so the mover steers straight at it.
            if (!NavigateUsingNavMesh)
            {
                if (currentMode == eMode.ActiveTargetObjectValid || currentMode == eMode.ActiveTargetPositionValid)
                {
                    Vector3 targetPos = GetTargetPosition();
                    SetTargetAndSubTarget(true, targetPos, targetPos, targetPos);
                }

                return;
            }

            // Follow target with nav mesh
            bool isOnOffMeshLink = false;
            if (currentMode == eMode.ActiveTargetObjectValid || currentMode == eMode.ActiveTargetPositionValid)
            {

                if (currentMode == eMode.ActiveTargetObjectValid && !activeTargetObject)
                {
                    // The gameobject we were tracking has disappeared
                    DoSetMode(eMode.None);
                    return;
                }

                // Once the goto has reached the turning stage, no further goals are set, so the
                // mover can finish its turn in place.
                if (pendingGoToCommand)
                {
                    // Wait until all goto initialisation is completed
                    if (currentGotoStage != eGotoStage.EnsureGotoTriggeredPath && currentGotoStage != eGotoStage.EnsureGotoTriggered && currentGotoStage != eGotoStage.GoingToTarget)
                    {
                        return;
                    }
                }

                Vector3 targetPos = GetTargetPosition();

                bool targetPositionIsColliding = false;
                bool temporarySlowDown = false;
                if (TargetPositionIsColliding)
                {
                    targetPositionIsColliding = true;
                }

                // targetIsBehind ends up true when the led transform is further toward the
                // destination than the owner. Upward leading tests height instead; otherwise the
                // flat direction to the destination is rotated onto +z and a positive z for the
                // led transform counts. If onlyWhenTargetBehind is off, it stays false and the
                // distance checks always apply.
                if (isLeadingTarget && targetWeAreLeading)
                {
                    // We want to stop when the target is behind us
                    bool targetIsBehind = false;
                    Vector3 navDirection;
                    Vector3 nextTarget;
                    bool gotNextTarget = navMeshUser.GetNextDirectionTargetFromNavMesh(out navDirection, out nextTarget);

                    if (onlyWhenTargetBehind && gotNextTarget)
                    {
                        Vector3 targetToUse = currentTargetIsPath ? currentPath.EndPoint() : GetTargetPosition();
                        if (isLeadingTargetUpwards)
                        {
                            targetIsBehind = (targetWeAreLeading.transform.position.y > OwnerPositionTracker.position.y);
                        }
                        else
                        {
                            Vector3 vectorToTarget = targetToUse - OwnerPositionTracker.position;
                            vectorToTarget.y = 0.0f;
                            if (vectorToTarget.sqrMagnitude > 0.01f)
                            {
                                Quaternion remap = Quaternion.FromToRotation(vectorToTarget.normalized, Vector3.forward);
                                Vector3 relativeTargetPosition = remap * (targetWeAreLeading.transform.position - OwnerPositionTracker.position);
                                targetIsBehind = relativeTargetPosition.z > 0.0f;
                            }
                        }
                    }

                    if (!targetIsBehind && gotNextTarget)
                    {
                        // With stop at 5 and slow at 3, a led transform 4 units away (squared 16,
                        // at least 9) slows the owner and one 6 units away (squared 36, at least
                        // 25) stops it. Upward leading measures only the height by which the owner
                        // is above the led transform.
                        Vector3 sepVec = OwnerPositionTracker.position - targetWeAreLeading.position;

                        float dist = 0.0f;

                        if (isLeadingTargetUpwards)
                        {
                            dist = sepVec.y > 0.0f ? sepVec.y * sepVec.y : 0.0f;
                        }
                        else
                        {
                            dist = sepVec.sqrMagnitude;
                        }

                        if (dist >= (stopWhenTargetThisFarAway * stopWhenTargetThisFarAway))
                        {
                            // Stopping for the led transform reuses the colliding branch below,
                            // which cancels the mover's target, and reports the path as finished
                            // so the mover does not treat the stop as mid-path.
                            targetPositionIsColliding = true;
                            DebugMovementSuspendedDueToTargetBehind = true;
                            isPathNotFinished = false;
                        }
                        else if (slowWhenTargetThisFarAway > 0.0f && dist >= slowWhenTargetThisFarAway * slowWhenTargetThisFarAway)
                        {
                            temporarySlowDown = true;
                        }
                    }
                }

                if (simpleMover)
                {
                    simpleMover.TemporarySlowDownWanted = temporarySlowDown;
                }

                if (targetPositionIsColliding)
                {
                    // Can not sample nav mesh so our sub target will be whatever is most appropriate below
                    // In this case we will simply head for the target, we are not on the nav mesh
                    // Just let the communication controller do its thing

                    if (simpleMover)
                    {
                        simpleMover.CancelCurrentTarget();
                    }
                }
                else
                {
                    FramesSinceSetNavAgentGoal = 0;

                    if (HelperEditorSettings.ShowNavigationDebugInfo(owner))
                    {
                        DebugManager.DrawArrow(targetPos + new Vector3(0.0f, 2.0f, 0.0f), targetPos, Color.red);
                    }

                    // While on an off-mesh link, the sub-target update is skipped; the link data
                    // goes to the mover further down instead.
                    navMeshUser.SetNavAgentGoal(targetPos);
                    isOnOffMeshLink = navMeshUser.IsOnOffMeshLink();


                    if (!isOnOffMeshLink)
                    {
                        // Grab vectors required for communication controller
                        Vector3 navDirection;
                        Vector3 nextTarget;
                        bool gotNextTarget = navMeshUser.GetNextDirectionTargetFromNavMesh(out navDirection, out nextTarget);

                        SetTargetAndSubTarget (gotNextTarget, navDirection, nextTarget, targetPos);
                    }
                }
            }


            // navMeshAgent is non-null here, because the off-nav-mesh case returned earlier.
            if (simpleMover)
            {
                simpleMover.SetOffMeshLink(navMeshAgent.currentOffMeshLinkData, isOnOffMeshLink);
                simpleMover.SetTargetIsMidPath(isPathNotFinished);
            }
        }

        /// <summary>
        /// Turns the navigation state into a flat stick direction and a speed. Within 0.25 of the
        /// goal with a final yaw more than 1 degree off, it points along that yaw at speed 0.25.
        /// Beyond 0.25 it points at the sub-target, with speed from Utils.RangeToRange over
        /// distance 0 to 2 and speed 0.25 to 1. The result is true only when the speed is positive,
        /// so it is false once the owner is at the goal and facing correctly.
        /// </summary>
        public bool GetControllerInputFromNav(out Vector2 input,out float speed)
        {
            bool valid = false;
            input = Vector2.zero;
            speed = 0.0f;

            Vector3 subTarget;
            Vector3 finalTarget;
            Vector3 reachableTarget;

            if (GetCurrentNavData(out subTarget, out finalTarget, out reachableTarget))
            {
              valid = true;

            }
            else if (!NavigateUsingNavMesh)
            {
              // Off the nav mesh, the sub-target and final target are both the raw target, so the
              // stick points straight at it.
              if (currentMode == eMode.ActiveTargetPositionValid)
              {
                valid = true;
                subTarget = finalTarget = activeTargetPosition;
              }
              else if (currentMode == eMode.ActiveTargetObjectValid)
              {
                valid = true;
                subTarget = finalTarget = activeTargetObject.transform.position;
              }
            }

            if (valid)
            {
              Vector3 fullToGoal = finalTarget - OwnerPositionTracker.position;
              fullToGoal.y = 0.0f;
              float dist = fullToGoal.magnitude;

              Vector3 toGoal = subTarget - OwnerPositionTracker.position;
              toGoal.y = 0.0f;

              // Used to ensure we "finish" pointing in the correct direction!
              Vector3 finalForwardVector = Vector3.zero;

              if (HasOptionalEndUpFacingYaw)
              {
                if (dist <= 0.25f)
                {
                  float optDeltaYaw = Mathf.Abs(Utils.GetMinimumTurn(OwnerPositionTracker.eulerAngles.y, OptionalEndUpFacingYaw));
                  if (optDeltaYaw > 1.0f)
                  {
                    finalForwardVector = (Quaternion.AngleAxis(OptionalEndUpFacingYaw, Vector3.up) * Vector3.forward);
                    input = new Vector2(finalForwardVector.x, finalForwardVector.z);
                    speed = 0.25f;
                  }
                }
              }

              if (dist > 0.25f)
              {
                input = new Vector2(toGoal.x, toGoal.z).normalized;

                speed = Utils.RangeToRange(dist, 0.0f, 2.0f, 0.25f, 1.0f);
                DebugManager.DrawArrow(OwnerPositionTracker.position, subTarget, Color.yellow);
              }

              if (HasOptionalEndUpFacingYaw)
              {
                Vector3 look = (Quaternion.AngleAxis(OptionalEndUpFacingYaw, Vector3.up) * Vector3.forward);
                DebugManager.DrawArrow(OwnerPositionTracker.position, OwnerPositionTracker.position + look, Color.blue);
              }
            }

          return (speed > 0.0f);
        }

        /// <summary>
        /// Off the nav mesh, every output is zero and the result is false; callers must check the
        /// result before using the vectors.
        /// </summary>
        public bool GetCurrentNavData(out Vector3 subTarget, out Vector3 finalTarget, out Vector3 reachable_destination)
        {
            if (NavigateUsingNavMesh)
            {
                return navMeshUser.GetLatestDirections(out subTarget, out finalTarget, out reachable_destination);
            }

            reachable_destination = Vector3.zero;
            subTarget = Vector3.zero;
            finalTarget = Vector3.zero;
            return false;

        }


        public void SetInteractionTargetValue(float targetValue)
        {
            if (interactionController)
            {
                interactionController.SetInteractionTargetValue(targetValue);
            }
        }

        /// <summary>
        /// StartInteracting and SetInteractionToValueThenFinish record the item and set the
        /// controller's intent, and apply the target value only when an item is given. Every other
        /// mode clears the requirement and intent, and stops the given item if one is passed.
        /// </summary>
        public void SetInteractionRequired(EntityAICommandInteraction.eMode mode, CharacterItemInteractionBase item, float optionalTargetValue = -1.0f)
        {
            if (mode == EntityAICommandInteraction.eMode.StartInteracting || mode == EntityAICommandInteraction.eMode.SetInteractionToValueThenFinish)
            {
                interactionRequired = item;

                if (interactionController)
                {
                    interactionController.SetIntent(item);
                    if (item)
                    {
                        interactionController.SetInteractionTargetValue(optionalTargetValue);
                    }
                }
            }
            else
            {
                interactionRequired = null;

                if (interactionController)
                {
                    interactionController.SetIntent(null);
                }

                if (item)
                {
                    interactionController.StopIntent(item);
                }
            }
        }

        /// <summary>
        /// Must be called before each OnUpdate to keep control, because the update resets the mode
        /// after forwarding the input. An invalid input still selects direct control but with zero
        /// movement.
        /// </summary>
        public void SetDirectInput (PlayerCharacterInputState input, Vector3 floorAlignedInputDirection, bool inputValid = true)
        {
            DoSetMode(eMode.DirectControl);
            directControlPrimaryInput = input;
            directControlFloorAlignedInput = (inputValid) ? floorAlignedInputDirection : Vector3.zero;
        }

        public void StopDirectInput()
        {
            DoSetMode(eMode.None);
        }

        private bool HasOptionalEndUpFacingYaw
        {
            get
            {
                if (currentMode == eMode.ActiveTargetObjectValid)
                {
                    return EndUpFacingTargetYaw;
                }
                else if (currentMode == eMode.ActiveTargetPositionValid)
                {
                    return activeTargetPositionFinalYawValid;
                }

                return false;
            }
        }

        /// <summary>
        /// In object mode this reads the target's live yaw, so the final facing follows the target
        /// as it turns; outside either target mode it is zero.
        /// </summary>
        private float OptionalEndUpFacingYaw
        {
            get
            {
                if (currentMode == eMode.ActiveTargetObjectValid)
                {
                    return activeTargetObject.transform.eulerAngles.y;
                }
                else if (currentMode == eMode.ActiveTargetPositionValid)
                {
                    return activeTargetPositionFinalYaw;
                }

                return 0.0f;
            }
        }


        /// <summary>
        /// Passes the final facing yaw along with the targets, so the mover can turn on arrival;
        /// the frame counter is reset even when there is no mover.
        /// </summary>
        protected virtual void SetTargetAndSubTarget(bool pathDataValid, Vector3 subTarget, Vector3 reachableTarget, Vector3 finalTarget)
        {
            FramesSinceSetNavAgentGoal = 0;

            if (simpleMover)
            {

              simpleMover.SetTargetAndSubTarget(pathDataValid, subTarget, reachableTarget, finalTarget, OptionalEndUpFacingYaw, HasOptionalEndUpFacingYaw);
            }
        }

        /// <summary>
        /// SetFollowTarget(null) resolves to the GameObject overload and sets mode None. The flag
        /// is forwarded so the mover may cancel only hive-mind navigation.
        /// </summary>
        public void CancelCurrentNavigation (bool onlyCancelHiveMindNav = false)
        {
            SetFollowTarget(null);
            if (simpleMover)
            {
                simpleMover.CancelCurrentTarget(onlyCancelHiveMindNav);
            }
        }

        /// <summary>
        /// The order of preference is: the target entity's IK look-at transform, then a
        /// LookAtTarget in its children, then its position tracker. A non-entity is tried as a
        /// LookAtTarget and then as a plain Transform.
        /// </summary>
        private Transform ResolveLookTarget(Object targetObject)
        {
            if (!targetObject)
            {
                return null;
            }

            EntityBase targetEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(targetObject);
            if (targetEntity)
            {
                EntityComponentIKManagerBase targetIkManager = targetEntity.GetEntityComponent<EntityComponentIKManagerBase>();
                if (targetIkManager && targetIkManager.MyLookAtMeTransform)
                {
                    // Priority one: Specific look position from ik manager
                    return targetIkManager.MyLookAtMeTransform;
                }
                else
                {
                    LookAtTarget lookAtTarget = targetEntity.GetComponentInChildren<LookAtTarget>();
                    if (lookAtTarget)
                    {

                        // Priority two: Look position defined by "nodes tagged Look in entity prefab
                        return lookAtTarget.GetLookTarget();
                    }
                    else
                    {
                        // Priority three: Default to entity position tracker
                        return targetEntity.PositionTracker;
                    }
                }

            }

            LookAtTarget targetLookAtTarget = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<LookAtTarget>(targetObject);
            if (targetLookAtTarget)
            {
                return targetLookAtTarget.GetLookTarget();
            }

            return ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targetObject);
        }

        /// <summary>
        /// Needs the owner's IK manager; without it nothing changes and the result is false. The
        /// mutual player look sets each side independently, so success is true if either half
        /// worked. Every other action clears the override, and the cancel action also clears the
        /// player's override.
        /// </summary>
        public bool HelperSetLook(EntityAICommandSetLook.eAction lookAction, Object lookTarget)
        {
            bool success = false;
            EntityComponentIKManagerBase ikManager = owner.GetEntityComponent<EntityComponentIKManagerBase>();
            if (ikManager)
            {
                if (lookAction == EntityAICommandSetLook.eAction.SetLookAt)
                {
                    // Resolve from specified target
                    if (lookTarget)
                    {
                        Transform targetTransform = ResolveLookTarget(lookTarget);
                        if (targetTransform)
                        {
                            ikManager.SetForceOverrideLookTargetObject(targetTransform.gameObject);
                            success = true;
                        }
                    }
                }
                else if (lookAction == EntityAICommandSetLook.eAction.LookAtPlayerAndPlayerLookAtMe)
                {
                    // Set target to the player me, and player target to me
                    if (AppManagerSomerville.Helper_PlayerEntity)
                    {
                        EntityComponentIKManagerBase playerIkManager = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentIKManagerBase>();

                        if (playerIkManager && ikManager.MyLookAtMeTransform)
                        {
                            playerIkManager.SetForceOverrideLookTargetObject(ikManager.MyLookAtMeTransform.gameObject);
                            success = true;
                        }

                        if (playerIkManager && playerIkManager.MyLookAtMeTransform)
                        {
                            ikManager.SetForceOverrideLookTargetObject(playerIkManager.MyLookAtMeTransform.gameObject);
                            success = true;
                        }
                    }
                }
                else
                {
                    // Reset back to automatic selection
                    ikManager.SetForceOverrideLookTargetObject(null);
                    success = true;

                    if (lookAction == EntityAICommandSetLook.eAction.CancelLookAtPlayerAndPlayerLookAtMe)
                    {
                        // We will also cancel the player cancel request
                        if (AppManagerSomerville.Helper_PlayerEntity)
                        {
                            EntityComponentIKManagerBase playerIkManager = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentIKManagerBase>();
                            if (playerIkManager)
                            {
                                playerIkManager.SetForceOverrideLookTargetObject(null);
                                success = true;
                            }
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// True once the followed object has stayed within 0.25 of its recorded rest position for
        /// at least period seconds.
        /// </summary>
        private bool HasTargetBeenInSameSpotForAWhile (float period)
        {
            return targetsRestPositionSet && targetRestTimer >= period;
        }

        private int FramesSinceSetNavAgentGoal { get; set; }

        private Vector3 targetsRestPosition;
        private float targetRestTimer;
        private bool targetsRestPositionSet;

        /// <summary>
        /// Only tracked in object mode. Each frame the timer grows while the target stays within
        /// 0.25 of the recorded spot. A move of 0.3 clears the record, and the next frame starts a
        /// new rest spot with the timer at zero.
        /// </summary>
        private void UpdateTargetRestLogic (float elapsed)
        {
            if (currentMode != eMode.ActiveTargetObjectValid)
            {
                targetsRestPositionSet = false;

                return;
            }

            Vector3 currentTargetPositionModePosition = activeTargetObject.transform.position;
            if (!targetsRestPositionSet)
            {
                targetRestTimer = 0.0f;
                targetsRestPosition = currentTargetPositionModePosition;
                targetsRestPositionSet = true;
            }
            else
            {
                targetRestTimer += elapsed;

                if ((currentTargetPositionModePosition - targetsRestPosition).magnitude > 0.25f)
                {
                    targetsRestPositionSet = false;
                }
                else
                {
                    // We haven't moved much
                }
            }
        }

        /// <summary>
        /// Builds a one-line rich text status from the nav mesh state, the intended interaction,
        /// the follow or path target, leading, the nav agent and any pending commands. The result
        /// is true only when something was written.
        /// </summary>
        public override bool GetDebug(out string text)
        {
            text = "";

            if (navMeshAgent && !navMeshAgent.isOnNavMesh)
            {
                text += string.Format("[{0}] ", UnityUtils.AddRichTextColourTag("NOT-ON-NAVMESH", Color.red));
            }

            if (DebugSetByPatrolPoint)
            {
                text += string.Format("[{0}] ", UnityUtils.AddRichTextColourTag("PatrolData:SetTarget", Color.blue));
            }

            if (interactionController && interactionController.IntendedInteraction)
            {
                text += string.Format("[Use:{0}] ", UnityUtils.AddRichTextColourTag(interactionController.IntendedInteraction.name, Color.green));
            }

            if (currentMode == eMode.ActiveTargetObjectValid && activeTargetObject)
            {
                if (gotoTargetAllowanceRange > 0.0f)
                {
                    text += string.Format("[{0}]\n", UnityUtils.AddRichTextColourTag(string.Format("TargetAllowance"), Color.cyan));
                }

                if (currentTargetIsPath)
                {
                    text += "[";
                    text += string.Format("{0}:{1} @{2:0.0}m", "OnPath", UnityUtils.AddRichTextColourTag(activeTargetObject.name, Color.yellow), currentDistanceAlongPath);

                    if (hasReachedEndOfPath)
                    {
                        text += UnityUtils.AddRichTextColourTag("ReachedEnd", Color.cyan);
                    }

                    text += "] ";
                }
                else
                {
                    text += string.Format("[{0}:{1}] ", "Follow", UnityUtils.AddRichTextColourTag(activeTargetObject.name, Color.green));
                }

                if (TargetPositionIsColliding)
                {
                    text += UnityUtils.AddRichTextColourTag("[TargetPositionIsColliding]", Color.red);
                }
            }


            if (isLeadingTarget && targetWeAreLeading)
            {
                text += string.Format("[Lead:{0}{1}] ", UnityUtils.AddRichTextColourTag(targetWeAreLeading.name, Color.green), DebugMovementSuspendedDueToTargetBehind ? UnityUtils.AddRichTextColourTag("!WAITING!", Color.yellow) : "");

            }

            if (navMeshUser != null)
            {
                text += string.Format("\n{0}", navMeshUser.GetNavAgentDebug());
            }


            if (pendingGoToCommand)
            {
                text += string.Format("\n[PendingGoto:{0}", currentGotoStage.ToString());

                if (currentGotoStage == eGotoStage.AtTargetTurningToFaceCorrectDirection)
                {
                    float turn;
                    simpleMover.GetTargetYawRemainingTurn(out turn);
                    text += string.Format("Remain:{0}", (int)turn);

                }

                text += "]";
            }

            if (pendingInteractCommand)
            {
                CharacterItemInteractionBase interaction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(pendingInteractCommand.Target);
                text += string.Format("\n[PendingInteract:{0}]", interaction ? interaction.ToString() : "no-interaction-found");
            }

            return !string.IsNullOrEmpty(text);
        }


        /// <summary>
        /// Clears only the NavMeshUser goal; mode, path and mover state are left for the caller to
        /// set.
        /// </summary>
        private void ClearPreviousNavData()
        {
            if (navMeshUser != null)
            {
                navMeshUser.ClearTarget();

                if (HelperEditorSettings.DebugShowEntityDebug)
                {
                    owner.AddDebugAICommandLogging("ClearPreviousNavData");
                }
            }
        }

    }
}
