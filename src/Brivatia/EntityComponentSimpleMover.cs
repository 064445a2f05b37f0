/*
 * Moves a Unity entity each frame. It picks one of three routes: steering from direct input,
 * handling nav-mesh links (including ladder climbs), or path following through a character mover
 * that is given a speed scale. OnUpdate chooses the route and sets up movement intent;
 * OnPreLateUpdate then reads the animator's root-motion deltas and applies them to the owner, bent
 * along the detected floor, or, while a timeline or animator is in control, applies them from clip
 * offsets directly. Speed overrides, target positions and smoothed velocity, acceleration and
 * turn-rate values are shared state that other components query. Physics and gravity are switched
 * off for ladders and timeline sequences and restored once the animator is back on its main
 * locomotion state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityComponentSimpleMover")]
    public class EntityComponentSimpleMover : EntityComponentBaseMover
    {
        /// <summary>
        /// CurrentMode selects the per-frame route: DrivenByRigidbody makes OnUpdate and
        /// OnPreLateUpdate return at once, ClimbingLadder routes through UpdateLadderInteraction,
        /// and only OnFoot allows direct-control movement, floor sticking and new off-mesh links.
        /// </summary>
        public enum eMode { None, OnFoot, ClimbingLadder, DrivenByRigidbody }

        /// <summary>
        /// Computed on demand by GetHighLevelState; Idle takes priority whenever the mover is idle
        /// or about to become idle, so a decelerating runner already reports Idle.
        /// </summary>
        public enum eHighLevelState { None, Idle, Walking, Running }

        /// <summary>
        /// Set each measured frame by UpdateSmoothVelocityParameters from the smoothed speed of
        /// DesiredFinalTargetPosition; below 0.01 units per second the target counts as stationary.
        /// </summary>
        public enum eTargetMode { None, TargetIsStationary, TargetIsMoving }

        /// <summary>
        /// _60Percent caps both walk and run at 60% of normal speed; Idle scales movement to zero so
        /// the mover holds its place.
        /// </summary>
        public enum eOverrideSpeedMode { None, Custom, ForceSlow, ForceFast, LockedToTargetPosition, _60Percent, Idle }

        /// <summary>
        /// UsingLink is set when an off-mesh link starts and makes UpdateNavMeshLink skip normal
        /// path following until FinishNavLink sets NotInUse again.
        /// </summary>
        public enum eNavMeshLinkMode { None, NotInUse, UsingLink }

        [Header("Override default settings here")]
        [SerializeField] public CharacterMoverSettings characterSettings = null;
        [Header("If this object can ever be moved just by physics then supply the rigidbody here")]
        [SerializeField] public Rigidbody ourRigidbody = null;
        [Header("To use root motion you need to supply an EntityComponentAnimatorControl which will be fed the speed parameters")]
        [SerializeField] public EntityComponentAnimatorControl entityComponentAnimatorControl = null;
        [Header("With DirectControl raycasts are used to prevent walking into collisions")]
        [SerializeField] public bool useCollisionDetectionInDirectControl = false;
        [SerializeField] public LayerMask collisionLayerMask;
        [Header("Here we specify speed used when in ForceSlow and ForceFast override speed mode from AI command")]
        [SerializeField] public float _slowMovementScale = 0.5f;
        /// <summary>
        /// Copied into both walk and run scales for ForceFast; 1.4 gives 40% more speed.
        /// </summary>
        [SerializeField] public float _fastMovementScale = 1.4f;
        [Header("Can we use ladders etc to get around?")]
        [SerializeField] public bool allowLadderInteraction = true;

        [Header("Heights at which character will dismount ladder - at bottom & top")]
        [SerializeField] public float ladderBottomDismountHeight = 0.55f;
        /// <summary>
        /// While climbing, a dismount starts once HeightUpLadder reports the climber at or below
        /// this distance from the ladder top.
        /// </summary>
        [SerializeField] public float ladderTopDismountHeight = 2.1f;
        /// <summary>
        /// Passed to CalcIdealUserBasePosition on every climbing frame to place the climber
        /// relative to the ladder zone's front.
        /// </summary>
        [SerializeField] public float distanceFromZoneFrontWhenOnLadder = -0.6f;

        /// <summary>
        /// When true, OnUpdate starts the frame with root motion off, so deltas still feed the
        /// reported speed but do not move the owner; direct control, ladder frames and the
        /// post-link wait turn it back on for their frame.
        /// </summary>
        public bool ExternallyDisableRootMotion { get; set; } = false;

        public eMode CurrentMode { get; set; } = eMode.OnFoot;

        /// <summary>
        /// Set true by OnOwnerInitialised; while false, OnUpdate only zeroes the animator's target
        /// speed, and the override-mode timer stops advancing.
        /// </summary>
        public bool FeatureEnabled { get; set; }

        /// <summary>
        /// Speed used only by the non-root-motion path: direct control writes a signed magnitude
        /// here and UpdateAnimation moves forward by it; ExtractRootMotion also blocks motion when
        /// it is zero under direct control.
        /// </summary>
        protected float currentSpeed = 0f;
        protected bool hasTarget = false;
        protected float targetYaw = 0f;
        protected bool yawActive = false;
        /// <summary>
        /// Keeps OnReachedTarget from firing more than once per target; cleared by a new target at
        /// a different position from lastTargetReached, by cancels and by natural stops.
        /// </summary>
        protected bool lastTargetSetHasBeenReached = false;

        public bool applyGravity = true;
        public bool usePhysics = true;

        /// <summary>
        /// Local pose a child animator is returned to after root motion is stripped from it;
        /// OnOwnerComponentsInitialised captures it right after zeroing the child's local position.
        /// </summary>
        private Vector3 modelOffset = Vector3.zero;

        protected EntityComponentInteractionController interactionController = null;
        protected EntityComponentHiveMindUser hiveMindUser = null;
        protected EntityComponentAINavigationInteractionBehaviours interactionBehaviours = null;


        /// <summary>
        /// Root-motion speed follows whether the character mover is used, so a subclass that
        /// reports false switches to UpdateAnimation's speed-driven movement.
        /// </summary>
        public bool UseRootMotionSpeed => WeUseCharacterMoverComponent;

        public bool IsUnderHiveMindControl() => hiveMindUser && hiveMindUser.IsUnderHiveMindControl;

        public bool AutoSlowOnCollisionAhead { get; set; } = true;
        public NavMeshUser NavMeshUser { get; set; } = null;
        private Vector3 lastNavMeshPositionUsed = Vector3.zero;

        Vector3 lastDirectionTarget = new Vector3();

        public bool CurrentlyLockedToPartnerHandHold => characterMover != null && characterMover.CurrentlyLockedToPartnerHandHold;
        /// <summary>
        /// Reads zero unless locked to a partner hand hold, so callers need no separate lock check.
        /// </summary>
        public float PullingAtTangentHandHold => (characterMover == null || !characterMover.CurrentlyLockedToPartnerHandHold) ? 0f : characterMover.HandHoldPartnerIsPullingAtTangent;
        public float FloorPitchAngle { get; protected set; } = 0f;

        public bool DisableHeadTurning() => characterMover != null && characterMover.DisableHeadTurning();

        public bool IsIdleWithNoPendingMovesLeft() => characterMover != null && characterMover.IsIdleWithNoPendingMovesLeft();
        public bool IsCharacterMoverIdle() => characterMover != null && characterMover.IsIdle;

        /// <summary>
        /// Set by SetDirectControl; while true, OnUpdate skips nav-mesh and path following and
        /// steers from directControlInput, whose x and z give the direction and whose magnitude
        /// gives the speed.
        /// </summary>
        bool directControlEnabled = false;
        Vector3 directControlInput = new Vector3();

        /// <summary>
        /// Ladder direction of travel; set with currentLadderShape by
        /// TriggerStartInteraction_Ladder and flipped by strong opposite input during direct
        /// control.
        /// </summary>
        bool interactionTravellingUp = false;
        ShapeCuboid currentLadderShape = null;
        public Vector3 SmoothFinalTargetCurrentVelocity { get; protected set; } = Vector3.zero;
        /// <summary>
        /// Set once a dismount is requested; from then on the climber is no longer snapped to the
        /// ladder and waits for the animator to reach main locomotion before going OnFoot.
        /// </summary>
        bool returnToOnFootMode = false;
        eNavMeshLinkMode navMeshLinkMode = eNavMeshLinkMode.NotInUse;
        float navMeshLinkTimer = 0f;
        Vector3 navMeshLinkTargetPosition = new Vector3();
        /// <summary>
        /// Records that this component turned physics and gravity off for a ladder or timeline, so
        /// UpdateAutoInteractions restores the configured usePhysics and applyGravity only in that
        /// case.
        /// </summary>
        bool gravityHasBeenDisabled = false;
        /// <summary>
        /// Set on leaving a ladder; while it is set and the owner is on the nav mesh, OnUpdate
        /// keeps root motion on but does not feed the character mover, until the animator is back
        /// on main locomotion.
        /// </summary>
        bool disableNavTillBackInLocoState = false;
        int debugReportedOnNavMesh = -1;

        int targetPositionIsStationaryCounter = 0;
        Vector3 targetPositionStationaryStore = new Vector3();

        /// <summary>
        /// Created in OnOwnerInitialised when WeUseCharacterMoverComponent is true; members that
        /// test that flag instead of null assume initialisation has already run.
        /// </summary>
        CharacterMoverBase characterMover = null;

        /// <summary>
        /// Subclasses may return false to drop the character mover, which also disables root-motion
        /// speed and makes the idle queries report idle.
        /// </summary>
        protected virtual bool WeUseCharacterMoverComponent => true;

        EntityComponentTimelineUser timelineUser = null;
        bool timelineInControl = false;

        public bool IsTimeLineControllingUs => timelineInControl;
        /// <summary>
        /// Backing store; reads go through OverrideSpeedMode, which can report ForceSlow in its
        /// place.
        /// </summary>
        private eOverrideSpeedMode _overrideSpeedMode = eOverrideSpeedMode.None;
        /// <summary>
        /// Set only when this component turned the character controller off for a timeline, so it
        /// re-enables only a controller it disabled itself.
        /// </summary>
        private bool timelineHasDisabledCharacterController = false;
        /// <summary>
        /// Decided in OnUpdate, consumed and cleared in OnPreLateUpdate, so each frame needs that
        /// call order; an early return for an inactive object still leaves the value assigned just
        /// before it.
        /// </summary>
        private bool ApplyRootMotionThisFrame { get; set; } = false;

        /// <summary>
        /// Leash used by direct control: an owner farther than ExternalAnchorRadius from
        /// ExternalAnchorPoint is moved back onto that circle.
        /// </summary>
        public bool HasExternalAnchor { get; set; } = false;
        public Vector3 ExternalAnchorPoint { get; set; } = new Vector3();
        public float ExternalAnchorRadius { get; set; } = new float();

        /// <summary>
        /// Set by other code to send ExtractRootMotion down the timeline-style path for one frame;
        /// that path reads timelineUser, so an EntityComponentTimelineUser must exist, and it
        /// clears this flag afterwards.
        /// </summary>
        public bool animatorInControl { get; set; } = false;

        /// <summary>
        /// Forwarded only when a character mover exists; otherwise the call has no effect.
        /// </summary>
        public void SetTargetIsMidPath(bool targetIsMidPath)
        {
            if (characterMover != null)
            {
                characterMover.TargetIsMidPath = targetIsMidPath;
            }
        }

        /// <summary>
        /// Speed factor for path navigation; subclasses may override it, and by default it matches
        /// CurrentMovementScale.
        /// </summary>
        public virtual float PathMovementScale => CurrentMovementScale;

        public virtual Vector3 GetPositionForPathNavigation => OwnerPositionTracker.position;

        /// <summary>
        /// With a temporary slow-down in Custom mode, the walk scale is replaced: a custom walk
        /// scale of 1.3 reads as 1, and 0.5 reads as 0.75; every other case returns the stored walk
        /// scale.
        /// </summary>
        public float CurrentMovementScale
        {
            get
            {
                if (TemporarySlowDownWanted && OverrideSpeedMode == eOverrideSpeedMode.Custom)
                {
                    return CurrentMovementScaleWalk > 1f ? 1f : 0.75f;
                }
                else
                {
                    return CurrentMovementScaleWalk;
                }
            }
        }

        /// <summary>
        /// Length in seconds of the ramp from 1 to the custom scale; OnUpdate uses it only in
        /// Custom mode.
        /// </summary>
        protected float OverrideSpeedModeTransitionPeriod { get; set; } = 0f;

        protected float CurrentMovementScaleWalk { get; set; } = 1f;
        protected float CurrentMovementScaleRun { get; set; } = 1f;
        protected float CurrentAccelerationScale { get; set; } = 1f;
        public bool TemporarySlowDownWanted { get; set; } = false;

        public eOverrideSpeedMode OverrideSpeedMode
        {
            get
            {
                // A temporary slow-down reports None and ForceFast as ForceSlow; Custom,
                // _60Percent, Idle and LockedToTargetPosition are returned as stored.
                return (TemporarySlowDownWanted && (_overrideSpeedMode == eOverrideSpeedMode.None ||
                        _overrideSpeedMode == eOverrideSpeedMode.ForceFast)) ?
                        eOverrideSpeedMode.ForceSlow :
                        _overrideSpeedMode;
            }

            protected set
            {
                // The override timer restarts only on a real change, so re-issuing the current
                // mode does not restart a Custom ramp.
                if (value != _overrideSpeedMode)
                {
                    _overrideSpeedMode = value;
                    TimeInCurrentOverrideSpeedMode = 0f;
                }
            }
        }

        /// <summary>
        /// Advanced by elapsed in OnUpdate only while FeatureEnabled is true.
        /// </summary>
        protected float TimeInCurrentOverrideSpeedMode { get; set; } = 0f;

        public bool IgnoreNavMeshNavigation { get; set; } = false;

        public void CancelAnySlowSpeedOverride()
        {
            // Covers a reported ForceSlow and any mode whose scale is below 1 (_60Percent, Idle,
            // slow Custom); TemporarySlowDownWanted is not cleared, so ForceSlow can still be
            // reported afterwards.
            if (OverrideSpeedMode == eOverrideSpeedMode.ForceSlow || CurrentMovementScale < 1f)
            {
                SetMovementScale(eOverrideSpeedMode.None, 1f);
            }
        }

        /// <summary>
        /// Nav-mesh handling needs a NavMeshUser that reports being on the mesh, and
        /// IgnoreNavMeshNavigation can turn it off.
        /// </summary>
        bool NavigateUsingNavMesh => !IgnoreNavMeshNavigation && NavMeshUser != null && NavMeshUser.IsOnNavMesh();

        public bool RotationAllowed { get; set; } = true;

        /// <summary>
        /// Also called from OnReset, so it must be repeatable: an existing character mover is
        /// reused and reinitialised, component lookups are refreshed, timeline control is dropped
        /// and FeatureEnabled is turned back on.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            if (WeUseCharacterMoverComponent)
            {
                if (characterMover == null)
                {
                    characterMover = new CharacterMoverRootMotion();
                }

                characterMover.Initialise(characterSettings, _owner.PositionTracker);
            }
            
            interactionController = owner.GetEntityComponent<EntityComponentInteractionController>();
            hiveMindUser = owner.GetEntityComponent<EntityComponentHiveMindUser>();
            interactionBehaviours = owner.GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
            timelineUser = owner.GetEntityComponent<EntityComponentTimelineUser>();
            timelineInControl = false;

            FeatureEnabled = true;
        }

        public override void OnOwnerComponentsInitialised()
        {
            base.OnOwnerComponentsInitialised();

            // A child animator's local position is forced to zero and then captured, so
            // modelOffset is zero after this step.
            if (entityComponentAnimatorControl && entityComponentAnimatorControl.AnimatorIsOnChildGameObject)
            {
                if (entityComponentAnimatorControl.animator.transform.localPosition != Vector3.zero)
                {
                    entityComponentAnimatorControl.animator.transform.localPosition = Vector3.zero;
                }

                modelOffset = entityComponentAnimatorControl.animator.transform.localPosition;
            }

            // Sends the configured physics and gravity choices to the owner; the ladder and
            // timeline paths repeat these two calls when they hand control back.
            this.owner.SetPhysicsWanted(usePhysics);
            this.owner.SetGravityWanted(applyGravity);
        }

        public override void OnReset()
        {
            // Only the target flag and initialisation are reset; CurrentMode, speed overrides and
            // direct control keep their values.
            if (hasTarget)
            {
                hasTarget = false;
            }

            OnOwnerInitialised(owner);
        }

        /// <summary>
        /// Switching on makes the rigidbody non-kinematic and disables the character controller,
        /// and switching off does the reverse; the mode goes back to OnFoot only if it was
        /// DrivenByRigidbody, so turning physics off does not end a ladder climb.
        /// </summary>
        public void SetRigidbodyControl(bool rigidbodyWanted)
        {
            if (ourRigidbody == null)
            {
                return;
            }

            if (rigidbodyWanted)
            {
                if (CurrentMode != eMode.DrivenByRigidbody)
                {
                    CurrentMode = eMode.DrivenByRigidbody;
                }
            }
            else
            {
                if (CurrentMode == eMode.DrivenByRigidbody)
                {
                    CurrentMode = eMode.OnFoot;
                }
            }

            ourRigidbody.isKinematic = !rigidbodyWanted;
            var characterControllerHelper = owner.characterControllerHelper;

            if (characterControllerHelper != null)
            {
                characterControllerHelper.controller.enabled = !rigidbodyWanted;
            }
        }

        /// <summary>
        /// With valid off-mesh link data it tests the link's start and then its end, lifted 0.1,
        /// against "ladder_zone" shapes; otherwise it tests just above the owner's feet, then a
        /// point rotated to 1 ahead and 0.5 down.
        /// </summary>
        bool TestIsInLadderZone(out ShapePrimitive shape, out bool nearerFootOfLadder)
        {
            bool isInLadderZone = false;
            nearerFootOfLadder = true;
            var offset = new Vector3(0f, 0.1f, 0f);

            if (NavMeshUser != null && NavMeshUser.offMeshLinkDataValid)
            {
                isInLadderZone = ShapeManager.IsInside("ladder_zone", NavMeshUser.offMeshLinkData.startPos + offset, out shape);

                if (!isInLadderZone)
                {
                    isInLadderZone = ShapeManager.IsInside("ladder_zone", NavMeshUser.offMeshLinkData.endPos + offset, out shape);
                }
            }
            else
            {
                isInLadderZone = ShapeManager.IsInside("ladder_zone", OwnerPositionTracker.position + new Vector3(0f, 0.1f, 0f), out shape);

                if (!isInLadderZone)
                {
                    Vector3 directionalOffset = OwnerPositionTracker.rotation * new Vector3(0f, -0.5f, 1f);
                    isInLadderZone = ShapeManager.IsInside("ladder_zone", OwnerPositionTracker.position + directionalOffset, out shape);
                }
            }

            if (isInLadderZone)
            {
                // Compares the owner's height with the zone's centre: an owner at y 0 beside a
                // zone centred at y 2 is at the foot and will climb up.
                nearerFootOfLadder = OwnerPositionTracker.position.y < shape.transform.position.y;
            }

            return isInLadderZone;
        }

        /// <summary>
        /// Speed-driven movement for movers without root motion: it moves along the flattened
        /// forward by elapsed times currentSpeed, so speed 0.5 for 0.1 s moves 0.05.
        /// </summary>
        void UpdateAnimation(float elapsed)
        {
            if (!UseRootMotionSpeed && currentSpeed != 0f)
            {
                Vector3 motion = owner.PositionTracker.forward;
                motion.y = 0f;
                Vector3 movement = elapsed * currentSpeed * motion;
                DoPositionUpdate(movement);
            }
        }

        /// <summary>
        /// Priority order each frame: rigidbody mode skips everything; ladder and gravity-restore
        /// handling runs next; direct control returns early; an active nav-mesh link or the
        /// post-ladder wait returns before the mover; only after that are the mover, target-reached
        /// check and velocity tracking updated.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            // In this mode the owner is reacting directly to physics and we
            // can't make metrics about locomotions at the moment.
            if (CurrentMode == eMode.DrivenByRigidbody)
            {
                return;
            }

            // Assigned before the active-object check so OnPreLateUpdate always sees a value for
            // this frame, even when the rest of the update is skipped.
            ApplyRootMotionThisFrame = UseRootMotionSpeed && !ExternallyDisableRootMotion;

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (!FeatureEnabled)
            {
                entityComponentAnimatorControl.SetTargetSpeedMS(0f);
                return;
            }
            else
            {
                TimeInCurrentOverrideSpeedMode += elapsed;
            }

            // Runs before the mode branches, so a climb already under way advances even on frames
            // where direct control returns straight after.
            UpdateAutoInteractions(elapsed);

            if (directControlEnabled)
            {
                UpdateDirectControl(elapsed);
                // Direct control applies root motion whatever ExternallyDisableRootMotion says for
                // this frame.
                ApplyRootMotionThisFrame = true;
                return;
            }
            else if (NavigateUsingNavMesh)
            {
                // Starting a link may switch to ClimbingLadder; UpdateNavMeshLink then returns
                // true for as long as the link is in use, and finishes a non-ladder link on the
                // same frame because the mode is still OnFoot.
                AttemptStartNavMeshLink();

                if (UpdateNavMeshLink(elapsed))
                {
                    return;
                }

                if (disableNavTillBackInLocoState)
                {
                    ApplyRootMotionThisFrame = true;
                    return;
                }
            }

            if (WeUseCharacterMoverComponent)
            {
                characterMover.RotationAllowed = RotationAllowed;

                // Uses the reported mode, so TemporarySlowDownWanted alone is enough to ask the
                // mover for slow movement.
                bool forceSlow = OverrideSpeedMode == eOverrideSpeedMode.ForceSlow;
                float scale = CurrentMovementScale;

                // Custom mode ramps linearly from 1 to the target scale: target 0.5 with a 2 s
                // period, 0.5 s in, gives x = 0.25 and scale = (0.5 - 1) * 0.25 + 1 = 0.875; a
                // period of 0 skips the ramp.
                if (OverrideSpeedMode == eOverrideSpeedMode.Custom && TimeInCurrentOverrideSpeedMode < OverrideSpeedModeTransitionPeriod)
                {
                    var x = TimeInCurrentOverrideSpeedMode / OverrideSpeedModeTransitionPeriod;
                    scale = (CurrentMovementScale - 1f) * x + 1f;
                }

                characterMover.OnUpdate(elapsed, forceSlow, scale, this);
            }

            // Arrival needs the mover idle or becoming idle and the sub-target within 1 unit
            // horizontally; the reached flag stops this from firing every idle frame.
            if (!lastTargetSetHasBeenReached && IsIdleOrBecomingIdle() && IsCurrentTargetWithinRange(OwnerPositionTracker.position, 1f, true))
            {
                OnReachedTarget();
            }

            // Skipped on frames that returned early above, so the smoothed values and their
            // snapshots are not refreshed during direct control, active links or the post-ladder
            // wait.
            UpdateSmoothVelocityParameters(elapsed);
        }

        /// <summary>
        /// Without a character mover both idle queries report idle.
        /// </summary>
        public virtual bool IsIdleNow() => !WeUseCharacterMoverComponent || characterMover.IsIdle;
        public virtual bool IsIdleOrBecomingIdle() => !WeUseCharacterMoverComponent || characterMover.IsIntendingIdle;

        public virtual eHighLevelState GetHighLevelState()
        {
            if (IsIdleOrBecomingIdle())
            {
                return eHighLevelState.Idle;
            }
            else if (WeUseCharacterMoverComponent && characterMover.IsRunning())
            {
                return eHighLevelState.Running;
            }
            else
            {
                return eHighLevelState.Walking;
            }
        }

        /// <summary>
        /// Root motion is applied here, after the animator has produced its deltas, and the flag is
        /// cleared so a frame without OnUpdate does not apply motion again.
        /// </summary>
        public override void OnPreLateUpdate(float elapsed)
        {
            base.OnPreLateUpdate(elapsed);

            // When driven by rigidbody the rigidbody update will effect our position
            // so we shouldn't change it ourselves.
            if (CurrentMode == eMode.DrivenByRigidbody)
            {
                ApplyRootMotionThisFrame = false;
                return;
            }

            ExtractRootMotion(elapsed, ApplyRootMotionThisFrame);
            ApplyRootMotionThisFrame = false;
        }

        bool ShouldStickToFloor()
        {
            // Only on foot with gravity in use is the owner pulled to the detected floor height;
            // ladders and timelines leave height to the animation.
            return CurrentMode == eMode.OnFoot && this.owner.IsGravityInUse;
        }

        /// <summary>
        /// Returning on zero elapsed avoids dividing by zero when the speed is reported at the end;
        /// the timeline or animator route places the owner from an offset pose, and the normal
        /// route adds floor-corrected deltas.
        /// </summary>
        void ExtractRootMotion(float elapsed, bool applyRootMotion)
        {
            if (elapsed == 0f)
            {
                return;
            }

            if (entityComponentAnimatorControl && entityComponentAnimatorControl.animator)
            {
                Animator animator = entityComponentAnimatorControl.animator;

                Vector3 positionOffset = OwnerPositionTracker.position;
                Quaternion rotationOffset = OwnerPositionTracker.rotation;

                // During a timeline lerp-in, deltas build on the timeline's snap pose, not the
                // current pose, so the owner converges on where the clip expects it.
                if (timelineInControl && timelineUser.lerpInDuration > 0f)
                {
                    // If lerping then take our position from the target position on the timeline.
                    positionOffset = timelineUser.snapToPosition;
                    rotationOffset = timelineUser.snapToRotation;
                }

                Vector3 deltaPosition = animator.deltaPosition;
                Quaternion deltaRotation = animator.deltaRotation;

                // Under direct control with zero speed, root motion is blocked so idle animation
                // cannot drift the character.
                bool disableMovement = CurrentMode == eMode.OnFoot && directControlEnabled && currentSpeed == 0f;

                if (interactionController && interactionController.IsMovementDisabled())
                {
                    disableMovement = true;
                }

                if (timelineInControl || animatorInControl)
                {
                    // Timeline controlled so use the delta directly.
                    bool hasStartOffset = false;

                    // The first clip offset whose time window contains the current playable time
                    // replaces the base pose and is then removed so it applies only once; breaking
                    // right after the removal keeps the foreach enumerator valid.
                    if (timelineUser.clipOffsets != null)
                    {
                        foreach (EntityComponentTimelineUser.ClipOffsetData data in timelineUser.clipOffsets)
                        {
                            if (timelineUser.CurrentPlayableTime >= data.clipStart && timelineUser.CurrentPlayableTime < data.clipEnd)
                            {
                                positionOffset = data.position;
                                rotationOffset = data.rotation;

                                // removeStartOffset drops this frame's animator delta so the owner
                                // lands exactly on the stored pose; otherwise the owner takes the
                                // animator's world pose below.
                                if (data.removeStartOffset)
                                {
                                    deltaPosition = Vector3.zero;
                                    deltaRotation = Quaternion.identity;
                                }
                                else
                                {
                                    hasStartOffset = true;
                                }

                                timelineUser.clipOffsets.Remove(data);
                                break;
                            }
                        }
                    }

                    // Mirrors the timeline's request to disable the character controller, enabling
                    // it again only if this component was the one that disabled it.
                    if (owner.IsUsingCharacterControllerComponent)
                    {
                        if (timelineUser.CharacterControllerDisabledByTimeline)
                        {
                            if (owner.characterControllerHelper.controller.enabled)
                            {
                                timelineHasDisabledCharacterController = true;
                                owner.characterControllerHelper.controller.enabled = false;
                            }
                        }
                        else
                        {
                            if (timelineHasDisabledCharacterController)
                            {
                                timelineHasDisabledCharacterController = false;
                                owner.characterControllerHelper.controller.enabled = true;
                            }
                        }
                    }

                    if (hasStartOffset)
                    {
                        owner.MoveToNewPosition(animator.transform.position, false);
                        owner.MoveToNewRotation(animator.transform.rotation);
                    }
                    else
                    {
                        Vector3 newPosition = positionOffset + deltaPosition;
                        Quaternion newRotation = rotationOffset * deltaRotation;

                        if (timelineInControl)
                        {
                            timelineUser.snapToPosition = newPosition;
                            timelineUser.snapToRotation = newRotation;

                            // Within the lerp window (lerp duration plus 0.1 s of playable time)
                            // movement is capped per frame: maxPositionLerp 2 at 0.05 s moves at
                            // most 0.1 toward the pose, while snapToPosition keeps the uncapped
                            // pose so the goal keeps advancing.
                            if (timelineUser.lerpInDuration > 0f && timelineUser.CurrentPlayableTime <= (timelineUser.lerpInDuration + 0.1f))
                            {
                                // Then calculate how much to lerp to the desired position.
                                // If this is the first sample of a sequenced the character has been teleported
                                // to the start position of the first curve, so is up to a keyframe away from where they are supposed to be.
                                timelineUser.CalculateLerpRates();
                                newPosition = Vector3.MoveTowards(OwnerPositionTracker.position, newPosition, timelineUser.maxPositionLerp * elapsed);
                                newRotation = Quaternion.RotateTowards(OwnerPositionTracker.rotation, newRotation, timelineUser.maxRotationLerp * elapsed);
                            }
                        }

                        owner.MoveToNewPosition(newPosition, false);
                        owner.MoveToNewRotation(newRotation);
                    }

                    // The child animator is reset every controlled frame so its accumulated
                    // transform is not applied twice, and animatorInControl lasts a single frame.
                    animator.transform.localPosition = modelOffset;
                    animator.transform.localRotation = Quaternion.identity;
                    animatorInControl = false;
                }
                else
                {
                    if (applyRootMotion && !disableMovement)
                    {
                        // Without settings both sizes are -1.
                        var floorDetectionBack = characterSettings ? characterSettings.floorDetectionSize.x : -1f;
                        var floorDetectionForward = characterSettings ? characterSettings.floorDetectionSize.y : -1f;

                        if (owner.characterControllerHelper.DoFloorDetection(
                            false,
                            floorDetectionBack,
                            floorDetectionForward,
                            out float floorY,
                            out Vector3 floorNormalPitch))
                        {
                            // Pitch is the floor normal measured against the owner's heading.
                            FloorPitchAngle = Utils.CalcLocalFloorPitch(OwnerPositionTracker.rotation.eulerAngles.y, floorNormalPitch);

                            if (owner.characterControllerHelper.ApplyRootMotionAlongFloor(deltaPosition, FloorPitchAngle, true, false, out Vector3 newPos))
                            {
                                // Sticking shifts the result by the floor gap: floor at 1.2 with
                                // the owner at 1.0 lifts the new position by 0.2.
                                if (ShouldStickToFloor())
                                {
                                    var distanceFromFloor = floorY - OwnerPositionTracker.position.y;
                                    newPos.y = newPos.y + distanceFromFloor;
                                }

                                // The delta is rewritten so the movement applied and the speed
                                // reported below both follow the floor-corrected position.
                                deltaPosition = newPos - OwnerPositionTracker.position;
                            }

                            entityComponentAnimatorControl.SetCurrentGroundPitch(FloorPitchAngle / 100f);
                        }

                        DoPositionUpdate(deltaPosition);
                    }

                    // Root motion has already been added through the owner, so the child's local
                    // drift is discarded and not added to the parent again.
                    if (entityComponentAnimatorControl.AnimatorIsOnChildGameObject)
                    {
                        CancelLocalMovement(false);
                    }
                }

                // Reported speed is delta length per second, e.g. 0.05 over 0.02 s gives 2.5; it
                // is also reported on frames where the delta was not applied.
                entityComponentAnimatorControl.SetCurrentSpeedMS(deltaPosition.magnitude / elapsed);
            }
        }

        /// <summary>
        /// Hands positioning to ExtractRootMotion's timeline route, turning physics and gravity off
        /// and marking them for later restoration.
        /// </summary>
        public void OnTimelineSequenceBegin(BrivatiaSequenceController sequence)
        {
            timelineInControl = true;
            this.owner.SetPhysicsWanted(false);
            this.owner.SetGravityWanted(false);
            gravityHasBeenDisabled = true;
        }

        /// <summary>
        /// Takes control for the sequence only after the given delay, so the first frame of the sequence
        /// does not act on a transform that has just been set from the parent object.
        /// </summary>
        public void OnTimelineSequenceBegin(BrivatiaSequenceController sequence, float delay)
        {
            // Unity stops a coroutine when its object is deactivated, so the handover never
            // happens if that occurs during the delay.
            StartCoroutine(WaitToTakeControlRoutine(sequence, delay));
        }

        private IEnumerator WaitToTakeControlRoutine(BrivatiaSequenceController sequence, float delay)
        {
            yield return new WaitForSeconds(delay);

            OnTimelineSequenceBegin(sequence);
        }
        /// <summary>
        /// Any pose the child animator still holds is added to the owner so the end of the clip is
        /// kept; gravityHasBeenDisabled is cleared here because physics and gravity are restored at
        /// once.
        /// </summary>
        public void OnTimelineSequenceEnd(BrivatiaSequenceController sequence)
        {
            timelineInControl = false;
            
            if (entityComponentAnimatorControl && entityComponentAnimatorControl.AnimatorIsOnChildGameObject)
            {
                CancelLocalMovement(true);
            }

            this.owner.SetPhysicsWanted(usePhysics);
            this.owner.SetGravityWanted(applyGravity);
            gravityHasBeenDisabled = false;
        }

        /// <summary>
        /// The attached Animator may be a child of the EntityComponentSimpleMover's gameobject
        /// and in this case some parameters are passed up to the parent
        /// and the child object may do other things such as apply Root Motion itself.
        /// This function handles stripping off unwanted transform settings from the child object.
        /// </summary>
        void CancelLocalMovement(bool addDeltaToParent)
        {
            // Position drift is measured against modelOffset and moved onto the owner only when
            // addDeltaToParent is set; for rotation, only a local yaw triggers the transfer.
            Animator animator = entityComponentAnimatorControl.animator;

            // If the IGC object needs a position offset then apply there
            if (animator.transform.localPosition - modelOffset != Vector3.zero)
            {
                Vector3 delta = animator.transform.position - OwnerPositionTracker.position;

                if (addDeltaToParent)
                {
                    owner.MoveToNewPosition(owner.WorldPosition + delta, false);
                }

                animator.transform.localPosition = modelOffset;
            }

            if (animator.transform.localEulerAngles.y != 0f)
            {
                owner.MoveToNewRotation(animator.transform.rotation);
                animator.transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Every position change goes through owner.MoveToNewPosition.
        /// </summary>
        void DoPositionUpdate(Vector3 delta)
        {
            Vector3 newPosition = owner.PositionTracker.position + delta;
            owner.MoveToNewPosition(newPosition, false);
        }

        /// <summary>
        /// Compares squared lengths to avoid a square root: range 2 tests sqrMagnitude against 4;
        /// with no target it reports false.
        /// </summary>
        public bool IsDesiredFinalTargetWithinRange(Vector3 position, float range, bool ignoreY)
        {
            if (hasTarget)
            {
                float sqrRange = range * range;
                Vector3 direction = DesiredFinalTargetPosition - position;

                if (ignoreY)
                {
                    direction.y = 0f;
                }

                return direction.sqrMagnitude <= sqrRange;
            }

            return false;
        }

        /// <summary>
        /// Same test as IsDesiredFinalTargetWithinRange, measured to the current sub-target.
        /// </summary>
        public bool IsCurrentTargetWithinRange(Vector3 position, float range, bool ignoreY)
        {
            if (hasTarget)
            {
                float sqrRange = range * range;
                Vector3 direction = CurrentSubTargetPosition - position;

                if (ignoreY)
                {
                    direction.y = 0f;
                }

                return direction.sqrMagnitude <= sqrRange;
            }

            return false;
        }

        /// <summary>
        /// Horizontal check within 1 unit of the sub-target; unlike the range checks, it does not
        /// look at hasTarget.
        /// </summary>
        public bool VerifyTarget(Vector3 target)
        {
            Vector3 delta = CurrentSubTargetPosition - target;
            delta.y = 0f;

            return delta.sqrMagnitude < 1f;
        }

        /// <summary>
        /// Three targets: the sub-target the mover is heading for now, the reachable end of the
        /// nav-mesh path, and the final position that was asked for.
        /// </summary>
        protected Vector3 CurrentSubTargetPosition { get; private set; } = Vector3.zero;
        protected Vector3 ReachableTargetPosition { get; private set; } = Vector3.zero;
        protected Vector3 DesiredFinalTargetPosition { get; private set; } = Vector3.zero;
        /// <summary>
        /// Sub-target recorded by OnReachedTarget; compared with new targets to decide whether the
        /// reached flag must be cleared.
        /// </summary>
        protected Vector3 lastTargetReached = Vector3.zero;
        public Vector3 CurrentAngularVelocity { get; protected set; } = new Vector3();

        public Vector3 SmoothCurrentVelocity { get; protected set; } = Vector3.zero;
        public Vector3 SmoothAngularVelocity { get; protected set; } = Vector3.zero;
        public float VelocityLastFrame { get; protected set; } = 0f;
        public float SmoothCurrentAcceleration { get; protected set; } = 0f;

        public eTargetMode FinalTargetMode { get; protected set; } = eTargetMode.TargetIsStationary;

        /// <summary>
        /// The zeroed values last only until the next measured frame, when smoothing continues from
        /// zero.
        /// </summary>
        public void ExternallySetTargetIsStationary()
        {
            FinalTargetMode = eTargetMode.TargetIsStationary;
            SmoothFinalTargetCurrentVelocity = Vector3.zero;
            CurrentFinalTargetVelocityMagnitude = 0f;
        }

        public float CurrentFinalTargetVelocityMagnitude { get; protected set; } = 0f;

        /// <summary>
        /// The first call only stores snapshots; after that each call measures velocity by finite
        /// difference and acceleration as the change in speed, both smoothed with SmoothDamp.
        /// </summary>
        protected void UpdateSmoothVelocityParameters(float elapsed)
        {
            var characterForward = OwnerPositionTracker.forward;
            characterForward.y = 0f;
            characterForward.Normalize();

            if (elapsed > 0f)
            {
                Vector3 currentVelocity = Vector3.zero;

                if (lastOrientationValid)
                {
                    currentVelocity = (OwnerPositionTracker.position - lastPosition) / elapsed;
                    SmoothCurrentVelocity = Vector3.SmoothDamp(SmoothCurrentVelocity, currentVelocity, ref _smoothCurrentVelocityVelocity, _smoothCurrentVelocityPeriod);

                    // Local value; the currentSpeed field is left unchanged.
                    float currentSpeed = currentVelocity.magnitude;
                    float speedAcceleration = (currentSpeed - lastVelocity.magnitude) / elapsed;

                    SmoothCurrentAcceleration = Mathf.SmoothDamp(SmoothCurrentAcceleration, speedAcceleration, ref _smoothCurrentAccelerationVelocity, _smoothCurrentAccelerationPeriod);

                    lastVelocity = currentVelocity;
                    VelocityLastFrame = lastVelocity.magnitude;

                    // Target velocity is counted only when a target existed on both frames, so
                    // assigning a new target far away does not register as a fast-moving target.
                    Vector3 finalTargetCurrentVelocity = (hasTarget && lastHasTarget) ? (DesiredFinalTargetPosition - lastTargetPosition) / elapsed : Vector3.zero;
                    SmoothFinalTargetCurrentVelocity = Vector3.SmoothDamp(SmoothFinalTargetCurrentVelocity, finalTargetCurrentVelocity, ref _smoothFinalTargetCurrentVelocityVelocity, _smoothFinalTargetCurrentVelocityPeriod);
                    CurrentFinalTargetVelocityMagnitude = SmoothFinalTargetCurrentVelocity.magnitude;

                    if (CurrentFinalTargetVelocityMagnitude < 0.01f)
                    {
                        FinalTargetMode = eTargetMode.TargetIsStationary;
                    }
                    else
                    {
                        FinalTargetMode = eTargetMode.TargetIsMoving;
                    }

                    // Signed yaw change per second, converted to radians: 9 degrees over 0.05 s is
                    // 180 degrees per second, about 3.14 rad/s.
                    float angle = Vector3.SignedAngle(lastFlatForward, characterForward, Vector3.up) / elapsed;
                    CurrentAngularVelocity = new Vector3(0f, angle * Mathf.Deg2Rad, 0f);
                    SmoothAngularVelocity = Vector3.SmoothDamp(SmoothAngularVelocity, CurrentAngularVelocity, ref _smoothAngularVelocityVelocity, _smoothAngularVelocityPeriod);
                }
            }

            // Snapshots are taken even when elapsed is zero, so the next frame measures from the
            // current pose.
            lastOrientationValid = true;
            lastPosition = OwnerPositionTracker.position;
            lastRotation = OwnerPositionTracker.rotation;
            lastFlatForward = characterForward;
            lastHasTarget = hasTarget;
            lastTargetPosition = DesiredFinalTargetPosition;
        }

        protected bool WeHaveOvershotOurFinalTarget { get; set; } = false;

        float lastDistanceFromFinalTarget = -1f;

        /// <summary>
        /// Overshoot is flagged once, within 0.25 of the reachable target, the distance is larger
        /// than it was on the previous check; only OnReachedTarget clears the flag.
        /// </summary>
        protected void UpdateOvershootDetection(float elapsed)
        {
            bool overshot = false;

            if (lastHasTarget)
            {
                float distanceFromFinalTarget = (OwnerPositionTracker.position - ReachableTargetPosition).magnitude;

                if (distanceFromFinalTarget < 0.25f)
                {
                    if (lastDistanceFromFinalTarget != -1f)
                    {
                        if (distanceFromFinalTarget > lastDistanceFromFinalTarget)
                        {
                            overshot = true;
                        }
                    }

                    lastDistanceFromFinalTarget = distanceFromFinalTarget;
                }
            }

            if (overshot)
            {
                WeHaveOvershotOurFinalTarget = overshot;
            }
        }

        /// <summary>
        /// Input stays in effect until DisableDirectControl, so callers refresh it whenever it
        /// changes.
        /// </summary>
        public void SetDirectControl(Vector3 directInput)
        {
            directControlEnabled = true;
            directControlInput = directInput;
        }

        public void DisableDirectControl()
        {
            directControlEnabled = false;
        }

        void UpdateDirectControl(float elapsed)
        {
            // Direct control acts only on foot; ladder control reads directControlInput separately
            // in UpdateLadderInteraction.
            if (CurrentMode != eMode.OnFoot)
            {
                return;
            }

            float convertedMagnitude = 0f;

            Vector3 normalisedInput = directControlInput;
            normalisedInput.y = 0f;

            if (normalisedInput != Vector3.zero)
            {
                bool canTurn = true;
                bool invert = false;

                // An interaction that forbids turning keeps the current heading and allows
                // movement backwards instead of turning to face the input.
                if (interactionController && interactionController.DoesAnyActiveInteractionPreventTurnAround())
                {
                    canTurn = false;
                    invert = true;
                }

                if (canTurn)
                {
                    // Turns toward the input direction at turnSpeed degrees per second, so 360
                    // covers a half turn in 0.5 s.
                    Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, normalisedInput);
                    owner.PositionTracker.rotation = Quaternion.RotateTowards(owner.PositionTracker.rotation, rotation, elapsed * turnSpeed);
                }

                Vector3 compareRange = owner.PositionTracker.forward;
                compareRange.y = 0f;

                float angle = Vector3.Angle(compareRange, normalisedInput);

                // With turning blocked, input more than 90 degrees from facing uses a negative
                // output range, giving negative speed.
                if (invert)
                {
                    bool facingInwards = Mathf.Abs(angle) > 90f;
                    convertedMagnitude = Utils.RangeToRange(directControlInput.magnitude, 0f, 1f, 0f, facingInwards ? -1f : 1f);
                }
                else
                {
                    // Speed is allowed only once facing within dontMoveWhenFacingAwayAngle of the
                    // input, so the character turns in place first.
                    if (Mathf.Abs(angle) < dontMoveWhenFacingAwayAngle)
                    {
                        convertedMagnitude = Utils.RangeToRange(directControlInput.magnitude, 0f, 1f, 0f, 1f);
                    }
                }
            }

            // Check for ladder zones.
            if (allowLadderInteraction && TestIsInLadderZone(out ShapePrimitive ladderZone, out bool nearerFootOfLadder))
            {
                // From the foot, pushing forward past 0.5 on z starts a climb up; from the top,
                // pulling back past -0.5 starts a climb down; a zone that is not a ShapeCuboid is
                // ignored.
                if (nearerFootOfLadder)
                {
                    // Then transition up
                    if (directControlInput.z > 0.5f)
                    {
                        TriggerStartInteraction_Ladder(ladderZone as ShapeCuboid, true);
                    }
                }
                else
                {
                    // Then transition down
                    if (directControlInput.z < -0.5f)
                    {
                        TriggerStartInteraction_Ladder(ladderZone as ShapeCuboid, false);
                    }
                }
            }

            // Checked only for forward speed, so backing away under blocked turning is not stopped
            // by it.
            if (convertedMagnitude > 0f && useCollisionDetectionInDirectControl)
            {
                if (owner.Helper_CheckForCollisionInFront(collisionLayerMask, 0.5f, 0.25f, out RaycastHit _, HelperEditorSettings.ShowNavigationDebugInfo(owner)))
                {
                    convertedMagnitude = 0f;
                }
            }

            if (CurrentMode == eMode.OnFoot && HasExternalAnchor)
            {
                // Implement the leash for when we're in Direct Control.
                Vector3 delta = OwnerPositionTracker.position - ExternalAnchorPoint;
                float magSqr = delta.sqrMagnitude;

                // Compares squared distances: with radius 3 and the owner 5 away, the owner is
                // moved to 3 along the same direction from the anchor.
                if (magSqr > ExternalAnchorRadius * ExternalAnchorRadius)
                {
                    Vector3 offsetVec = delta.normalized * ExternalAnchorRadius;
                    this.owner.MoveToNewPosition(ExternalAnchorPoint + offsetVec, false);
                }
            }

            // Stored speed moves the owner only through UpdateAnimation when root-motion speed is
            // off; with root motion it only gates ExtractRootMotion.
            currentSpeed = convertedMagnitude;
            UpdateAnimation(elapsed);
        }

        public bool IsGotoCommandYawTurnInProgress
        {
            get
            {
                if (characterMover != null)
                {
                    return characterMover.IsGotoCommandYawTurnInProgress;
                }

                // Without a mover, the turn counts as in progress while more than 1 degree of the
                // target yaw remains.
                return GetTargetYawRemainingTurn(out float yaw) && Mathf.Abs(yaw) > 1f;
            }
        }

        public override bool GetDebug(out string text)
        {
            text = "";

            if (timelineInControl)
            {
                text += UnityUtils.AddRichTextColourTag("[TIMELINE-CONTROLLED]\n", Color.red);
            }

            // With a mover present, only its text and the character-controller warning are
            // reported.
            if (characterMover != null)
            {
                if (owner.characterControllerHelper == null || owner.characterControllerHelper.controller == null || !owner.characterControllerHelper.controller.enabled)
                {
                    text += string.Format(UnityUtils.AddRichTextColourTag($"[Not using CharacterController]\n", Color.red));
                }

                characterMover.GetDebug(out string str);
                text += str;

                return true;
            }

            text += $"{GetHighLevelState().ToString()} ";

            if (NavigateUsingNavMesh)
            {
                text += $"[NavMesh] ";
            }

            if (this.owner.unityCharacterController)
            {
                text += $"[CC] ";

                if (this.owner.unityCharacterController.isGrounded)
                {
                    text += $"[CC:Grounded] ";
                }
            }

            return !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Runs once per link: link data is consumed right away and UsingLink stops it from
        /// starting again; without a ladder the link is finished on the same frame by
        /// UpdateNavMeshLink.
        /// </summary>
        void AttemptStartNavMeshLink()
        {
            if (NavMeshUser != null && NavMeshUser.offMeshLinkDataValid)
            {
                if (navMeshLinkMode == eNavMeshLinkMode.NotInUse)
                {
                    navMeshLinkTargetPosition = NavMeshUser.offMeshLinkData.endPos;

                    if (TestIsInLadderZone(out ShapePrimitive ladderShape, out bool nearerFootOfLadder))
                    {
                        // Being at the foot also sets the direction: from the foot the climb goes
                        // up, from above it goes down.
                        TriggerStartInteraction_Ladder(ladderShape as ShapeCuboid, nearerFootOfLadder);
                    }

                    navMeshLinkMode = eNavMeshLinkMode.UsingLink;
                    NavMeshUser.ClearOffMeshLink();
                }
            }
        }

        void TriggerStartInteraction_Ladder(ShapeCuboid shape, bool doClimbUp)
        {
            // A zone that did not cast to ShapeCuboid arrives as null and leaves the mode
            // unchanged.
            if (shape == null)
            {
                return;
            }

            CurrentMode = eMode.ClimbingLadder;
            currentLadderShape = shape;
            interactionTravellingUp = doClimbUp;

            // Locomotion speed is zeroed and the ladder start animation is chosen by direction;
            // climbing then moves through root motion.
            entityComponentAnimatorControl.SetTargetSpeedMS(0f);
            entityComponentAnimatorControl.SetInteractionSpeed(0f);
            entityComponentAnimatorControl.SetLadderStart(interactionTravellingUp);

            // Physics and gravity stay off until UpdateAutoInteractions sees the animator back on
            // main locomotion after the dismount.
            owner.SetPhysicsWanted(false);
            owner.SetGravityWanted(false);
            gravityHasBeenDisabled = true;

            returnToOnFootMode = false;
        }

        void UpdateLadderInteraction(float elapsed)
        {
            Vector3 position = OwnerPositionTracker.position;
            float interactionSpeed = 1f;

            // Under direct control, any nonzero z input climbs and zero holds still; input past
            // 0.5 the other way reverses direction. Without direct control the climb runs at speed
            // 1.
            if (directControlEnabled)
            {
                interactionSpeed = directControlInput.z != 0f ? 1f : 0f;

                if (!interactionTravellingUp && directControlInput.z > 0.5f)
                {
                    interactionTravellingUp = true;
                    entityComponentAnimatorControl.SetActionContextUp(true);
                }
                else if (interactionTravellingUp && directControlInput.z < -0.5f)
                {
                    interactionTravellingUp = false;
                    entityComponentAnimatorControl.SetActionContextUp(false);
                }

                entityComponentAnimatorControl.SetInteractionSpeed(interactionSpeed);
            }

            entityComponentAnimatorControl.SetInteractionSpeed(interactionSpeed);

            if (!returnToOnFootMode)
            {
                // Until a dismount starts, the climber is snapped to the ideal ladder position and
                // faces the same way as the ladder.
                position = EntityComponentLadderClimber.CalcIdealUserBasePosition(currentLadderShape, distanceFromZoneFrontWhenOnLadder);
                OwnerPositionTracker.rotation = currentLadderShape.transform.rotation;
            }

            // The zone's y scale is treated as its height around its centre: centre y 3 and scale
            // 4 clamp the height between 1 and 5.
            float ladderCeiling = currentLadderShape.transform.localScale.y * 0.5f + currentLadderShape.transform.position.y;
            float ladderFloor = currentLadderShape.transform.localScale.y * -0.5f + currentLadderShape.transform.position.y;
            position.y = Mathf.Clamp(OwnerPositionTracker.position.y, ladderFloor, ladderCeiling);
            OwnerPositionTracker.position = position;

            // Root motion supplies the vertical movement of the climb.
            ApplyRootMotionThisFrame = true;

            // Check for dismount.
            if (!returnToOnFootMode)
            {
                // Only the end the climber is heading toward is checked, so starting a descent
                // near the top does not trigger a top dismount.
                EntityComponentLadderClimber.HeightUpLadder(currentLadderShape, OwnerPositionTracker.position, out float floorHeight, out float topHeight);
                bool requestDismount = false;
                bool dismountAtTop = false;

                if (interactionTravellingUp)
                {
                    if (topHeight <= ladderTopDismountHeight)
                    {
                        requestDismount = true;
                        dismountAtTop = true;
                    }
                }
                else
                {
                    if (floorHeight <= ladderBottomDismountHeight)
                    {
                        requestDismount = true;
                        dismountAtTop = false;
                    }
                }

                if (requestDismount)
                {
                    entityComponentAnimatorControl.SetLadderEnd(dismountAtTop);
                    returnToOnFootMode = true;
                }
            }

            // The mode stays ClimbingLadder until the dismount animation has returned to main
            // locomotion; navigation then waits on disableNavTillBackInLocoState.
            if (returnToOnFootMode && entityComponentAnimatorControl.IsAnimatorBackOnMainLoco())
            {
                CurrentMode = eMode.OnFoot;
                disableNavTillBackInLocoState = true;

                if (navMeshLinkMode == eNavMeshLinkMode.UsingLink)
                {
                    FinishNavLink();
                }
            }
        }

        void FinishNavLink()
        {
            // Completes the link on the NavMeshUser and then moves the owner to the link's end
            // point unless it stands inside a "non_teleport_nav_link" shape.
            NavMeshUser.CompleteOffMeshLink();
            navMeshLinkMode = eNavMeshLinkMode.NotInUse;

            if (!ShapeManager.IsInside("non_teleport_nav_link", OwnerPositionTracker.position))
            {
                owner.OnTeleport(NavMeshUser.offMeshLinkData.endPos, Quaternion.identity, false, true);
            }
        }

        /// <summary>
        /// Called first in every enabled OnUpdate, so ladder movement and restoring gravity happen
        /// before any other movement that frame.
        /// </summary>
        void UpdateAutoInteractions(float elapsed)
        {
            if (CurrentMode == eMode.ClimbingLadder)
            {
                UpdateLadderInteraction(elapsed);
            }

            // Physics and gravity are not restored while a timeline is in control, and are
            // restored only once the animator is on main locomotion.
            if (!timelineInControl && CurrentMode == eMode.OnFoot)
            {
                // Reenable physics & gravity when back on the ground.
                if (gravityHasBeenDisabled && entityComponentAnimatorControl.IsAnimatorBackOnMainLoco())
                {
                    gravityHasBeenDisabled = false;
                    this.owner.SetPhysicsWanted(usePhysics);
                    this.owner.SetGravityWanted(applyGravity);
                }

                if (disableNavTillBackInLocoState && entityComponentAnimatorControl.IsAnimatorBackOnMainLoco())
                {
                    disableNavTillBackInLocoState = false;
                }
            }
        }

        bool UpdateNavMeshLink(float elapsed)
        {
            // Returns true for every frame a link is in use, which stops normal movement; the link
            // finishes once the mode is OnFoot.
            if (navMeshLinkMode == eNavMeshLinkMode.UsingLink)
            {
                if (CurrentMode == eMode.OnFoot)
                {
                    FinishNavLink();
                }

                return true;
            }

            return false;            
        }

        public void KillSpeed()
        {
            currentSpeed = 0f;
        }

        /// <summary>
        /// Always returns true; the answer is the out value. With the default range 0, the current
        /// sub-target must equal the last reached position exactly.
        /// </summary>
        public virtual bool HasReachedCurrentTarget(out bool hasReachedTarget, float withinRange = 0f)
        {
            var allowBuffer = Vector3.Distance(CurrentSubTargetPosition, lastTargetReached) <= withinRange;
            hasReachedTarget = lastTargetSetHasBeenReached && allowBuffer;

            return true;
        }

        /// <summary>
        /// Clears hasTarget, so the within-range checks report false until a new target is set.
        /// </summary>
        protected void OnReachedTarget()
        {
            WeHaveOvershotOurFinalTarget = false;
            lastTargetReached = CurrentSubTargetPosition;

            if (!lastTargetSetHasBeenReached)
            {
                lastTargetSetHasBeenReached = true;
            }

            hasTarget = false;
        }

        public void SetOffMeshLink(OffMeshLinkData _offMeshLinkData, bool isValid = true)
        {
            // New links are ignored while climbing or under rigidbody control.
            if (CurrentMode != eMode.OnFoot || NavMeshUser == null)
            {
                return;
            }

            NavMeshUser.SetOffMeshLink(_offMeshLinkData, isValid);
        }

        /// <summary>
        /// Clears the target and the reached flag, then lets the mover slow down on its own, where
        /// CancelCurrentTarget cancels the mover's target.
        /// </summary>
        public void ComeToNaturalStop()
        {
            hasTarget = false;
            lastTargetSetHasBeenReached = false;

            if (WeUseCharacterMoverComponent)
            {
                characterMover.ComeToNaturalStop();
            }
        }

        public void CancelCurrentTarget(bool onlyCancelHiveMindNav = false)
        {
            // With onlyCancelHiveMindNav the local target and reached flag stay, but the mover's
            // target is still cancelled.
            if (!onlyCancelHiveMindNav)
            {
                hasTarget = false;
                lastTargetSetHasBeenReached = false;
            }

            if (WeUseCharacterMoverComponent)
            {
                characterMover.CancelCurrentTarget();
            }
        }

        public virtual void SetTargetAndSubTarget(bool pathDataValid, Vector3 subTarget, Vector3 reachableTarget, Vector3 finalTarget, float optionalDesiredYaw = 0f, bool yawActive = false)
        {
            // The final target is always stored; when path data is invalid the previous sub-target
            // and reachable target stay active.
            DesiredFinalTargetPosition = finalTarget;

            if (pathDataValid)
            {
                ReachableTargetPosition = reachableTarget;
                _SetTarget(subTarget, true, optionalDesiredYaw, yawActive);
            }
        }

        public bool IsGoingToNavMeshSubTarget()
        {
            Vector3 toNavMesh = ReachableTargetPosition - CurrentSubTargetPosition;
            toNavMesh.y = 0f;

            // True when the sub-target is more than 0.5 horizontally (0.25 squared) from the
            // reachable end; the result allows the mover's floor-check hop.
            return hasTarget && toNavMesh.sqrMagnitude > 0.25f;
        }

        /// <summary>
        /// Stores the target, updates the reached flag and passes the target to the mover;
        /// resending the position last reached keeps the reached flag as it was, so arrival is not
        /// reported again.
        /// </summary>
        void _SetTarget(Vector3 position, bool active, float optionalDesiredYaw = 0f, bool _yawActive = false)
        {
            hasTarget = active;
            CurrentSubTargetPosition = position;
            targetYaw = optionalDesiredYaw;
            yawActive = _yawActive;

            if (hasTarget)
            {
                // Notify we're going somewhere new.
                if (lastTargetReached != position)
                {
                    lastTargetSetHasBeenReached = false;
                }
            }
            else
            {
                lastTargetSetHasBeenReached = false;
            }

            if (WeUseCharacterMoverComponent)
            {
                if (active)
                {
                    // Hop permission and interaction navigation are decided at the moment the
                    // target is set, not re-checked while moving.
                    bool allowFloorCheckHop = IsGoingToNavMeshSubTarget();
                    bool interactionNavInProgress = interactionBehaviours && interactionBehaviours.IsNavToInteractionRequired;

                    characterMover.SetCurrentTarget(interactionNavInProgress, position, optionalDesiredYaw, yawActive, allowFloorCheckHop);
                }
                else
                {
                    characterMover.CancelCurrentTarget();
                }
            }
        }

        public void SetAnchorPoint(bool applyAnchor, Vector3 centre, float radius)
        {
            // The anchor is applied only during direct control.
            HasExternalAnchor = applyAnchor;
            ExternalAnchorPoint = centre;
            ExternalAnchorRadius = radius;
        }

        /// <summary>
        /// Uses the same scale for walking and running.
        /// </summary>
        public virtual void SetMovementScale(eOverrideSpeedMode mode, float customScale, float customOptionalAccelerationScale = -1f, float transitionPeriod = 0f)
        {
            SetWalkRunMovementScales(mode, customScale, customScale, customOptionalAccelerationScale, transitionPeriod);
        }

        public void SetWalkRunMovementScales(eOverrideSpeedMode mode, float customScaleWalk, float customScaleRun, float customOptionalAccelerationScale = -1f, float transitionPeriod = 0f)
        {
            // Setting the mode restarts the override timer when it changes; the transition period
            // is stored for every mode but used only by Custom.
            OverrideSpeedMode = mode;
            OverrideSpeedModeTransitionPeriod = transitionPeriod;

            switch (mode)
            {
                case eOverrideSpeedMode.Custom:
                    {
                        CurrentMovementScaleWalk = customScaleWalk;
                        CurrentMovementScaleRun = customScaleRun;

                        // Passing -1 keeps the current acceleration scale; ForceSlow, ForceFast,
                        // _60Percent and Idle do not change it.
                        if (customOptionalAccelerationScale != -1f)
                        {
                            CurrentAccelerationScale = customOptionalAccelerationScale;
                        }
                    }
                    break;
                case eOverrideSpeedMode.ForceSlow:
                    CurrentMovementScaleWalk = CurrentMovementScaleRun = _slowMovementScale;
                    break;
                case eOverrideSpeedMode.ForceFast:
                    CurrentMovementScaleWalk = CurrentMovementScaleRun = _fastMovementScale;
                    break;
                case eOverrideSpeedMode._60Percent:
                    CurrentMovementScaleWalk = CurrentMovementScaleRun = 0.6f;
                    break;
                case eOverrideSpeedMode.Idle:
                    CurrentMovementScaleWalk = CurrentMovementScaleRun = 0f;
                    break;
                // None and LockedToTargetPosition reach here and reset both speed scales and the
                // acceleration scale to 1.
                default:
                    CurrentMovementScaleWalk = CurrentAccelerationScale = 1f;
                    CurrentMovementScaleRun = CurrentAccelerationScale = 1f;
                    break;
            }
        }

        public virtual Vector3 GetTargetPosition()
        {
            // With no target the result is Vector3.zero, which looks the same as a target at the
            // origin; check HasTarget first.
            if (hasTarget)
            {
                return CurrentSubTargetPosition;
            }

            return Vector3.zero;
        }

        public bool HasTarget
        {
            get { return hasTarget; }
        }

        public bool GetTargetYawRemainingTurn(out float remainingTurn)
        {
            if (!yawActive)
            {
                remainingTurn = 0f;
                return false;
            }

            // DeltaAngle gives the shortest signed turn: heading 350 with target 10 gives 20.
            remainingTurn = Mathf.DeltaAngle(OwnerPositionTracker.eulerAngles.y, targetYaw);
            return true;
        }

        /// <summary>
        /// Requires the character mover to exist.
        /// </summary>
        public bool GetIdealHandHoldingPosition(out Vector3 target)
        {
            return characterMover.GetIdealHandHoldingPosition(out target);
        }

        /// <summary>
        /// Attachments are forwarded only when a mover exists.
        /// </summary>
        public void OnEntityAttached(bool attach, EntityBase child)
        {
            if (characterMover != null)
            {
                characterMover.OnEntityAttached(attach, child);
            }
        }

        /// <summary>
        /// Previous-frame snapshots for UpdateSmoothVelocityParameters; the false flag makes its
        /// first call skip measuring.
        /// </summary>
        bool lastOrientationValid = false;
        Vector3 lastPosition;
        Quaternion lastRotation;
        Vector3 lastFlatForward;
        Vector3 lastVelocity;
        bool lastHasTarget = false;
        Vector3 lastTargetPosition;

        /// <summary>
        /// SmoothDamp velocity states, each paired with its smoothing time; the target-velocity
        /// smoothing uses 0.1 s so it reacts faster than the 0.25 s used for the others.
        /// </summary>
        Vector3 _smoothCurrentVelocityVelocity = Vector3.zero;
        const float _smoothCurrentVelocityPeriod = 0.25f;
        Vector3 _smoothAngularVelocityVelocity = Vector3.zero;
        const float _smoothAngularVelocityPeriod = 0.25f;
        float _smoothCurrentAccelerationVelocity = Vector3.zero.magnitude;
        const float _smoothCurrentAccelerationPeriod = 0.25f;
        Vector3 _smoothFinalTargetCurrentVelocityVelocity = Vector3.zero;
        const float _smoothFinalTargetCurrentVelocityPeriod = 0.1f;


        // For dir turning
        const float turnSpeed = 360f;
        /// <summary>
        /// Direct-control speed stays zero until facing within 30 degrees of the input.
        /// </summary>
        const float dontMoveWhenFacingAwayAngle = 30f;
        const float CurrentMaxSpeed = 1f;
    }
}
