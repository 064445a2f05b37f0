/*
 * Drives an AI stalker enemy's per-frame behaviour. It picks a target, watches it by line of
 * sight, follows it, and launches jump or long-range attacks, while steering where the stalker's
 * head looks. OnUpdate is the hub: it applies beam visuals, resolves freeze requests, finds the
 * target, steps the sub-state machine through UpdateStalkingMode, and then updates the look
 * target. Commands arrive through RunAICommand and mostly just set fields or request flags, which
 * OnUpdate consumes later. Synchronous commands are parked in pending fields and completed from
 * OnUpdate once their sequence or long attack has ended.
 */
using System;
using System.Collections.Generic;
using CallbackContainers;
using DG.Tweening;
using Brivatia;
using UnityEngine;

namespace brivatia
{
  /// <summary>
  /// Extends the shared AI behaviours component. Any command not handled here falls through to the
  /// base class.
  /// </summary>
  public class EntityComponentAIStalkerBrain : EntityComponentAIBaseBehaviours
  {
    /// <summary>
    /// When true, spotting the target by line of sight switches on activelyFollowingTarget, so the
    /// navigation keeps chasing the target's position.
    /// </summary>
    [Header("What type of hunter is this Stalker?")]
    public bool startToFollowPlayerIfYouSeeThem;
    public enum eGeneralBehaviourStyle
    {
      None=0,
      StalkingPrey=1,
      Skittish=2,
    }
    public enum eAttackStyle
    {
      None               = 0,
      ShortDistanceJumpAttack   = 1,
      LongDistanceAttack = 2,
    }

    /// <summary>
    /// Sub-states stepped by UpdateStalkingMode. None is never stored: it is the "stay in the
    /// current state" result from the per-state update methods.
    /// </summary>
    protected enum eStalkTargetSubState
    {
      None,
      Stalking,
      PerformingJumpAttack,
      FinishedJumpAttack,
      PerformingLongRangeAttack,
      FinishedLongRangeAttack,
      Idle
    };

    public enum eLongDistanceAttackStyle
    {
      KillPlayerIfTheyDontEvadeInTime=0, // DEFAULT
      PlayerCannotEvade=1,
      NoDamageToPlayer=2,
    };
    
    public EntityComponentAIStalkerBrain.eAttackStyle  attackStyle;
    
    /// <summary>
    /// Jump attack range in world units. It is compared squared, so 14 becomes 196 against the
    /// squared distance.
    /// </summary>
    [Header("Stalker jump attack value overrides")] 
    public float attackTargetWhenInRange = 14.0f;

    [Header("This is how we navigate around")] 
    public EntityComponentAINavigationInteractionBehaviours navigationInteractionBehaviours;
    public EntityComponentStalkerAnimator stalkerAnimator;
    public BaseStalker stalkerComponent;
    public EntityComponentSurfaceSnakerMover surfaceSnakerMover;
    /// <summary>
    /// Starts at Idle, which UpdateStalkingMode handles the same way as Stalking.
    /// </summary>
    protected EntityComponentAIStalkerBrain.eStalkTargetSubState stalkTargetSubState = EntityComponentAIStalkerBrain.eStalkTargetSubState.Idle;

    /// <summary>
    /// Resolved lazily in OnUpdate from optionalTarget, or else from the player's position tracker.
    /// Once set it is not re-resolved while it stays non-null.
    /// </summary>
    private Transform TargetsTransform { get; set; }
    /// <summary>
    /// Supplies the list of look targets and per-target time ranges used by UpdateLookingAtTargets.
    /// It is set by the SetTargetData command.
    /// </summary>
    protected StalkerTargetData activeStalkerTargetData { get; set; }

    [Header("Long Range Attack Data")] 
    public Transform optionalLongRangeAttackPoint;
    public StalkerLongRangeAttack defaultLongRangeAttack;
    /// <summary>
    /// Either a spawned copy of a prefab or the scene object passed in directly.
    /// UpdateLongRangeAttackSubState polls it until it reports it has finished.
    /// </summary>
    private StalkerLongRangeAttack longRangeAttackInstance;
    public EntityComponentAIStalkerBrain.eAttackStyle CurrentAttackStyle { get; set; }
    
    [Header("When not under special orders do we look at something")] 
    public GameObject defaultIdleLookAtTarget;
    /// <summary>
    /// Counts how long the idle look target has been the chosen target. It is reset to zero
    /// whenever another target wins. The look smoothing uses it to speed up over the first second.
    /// </summary>
    private float defaultLookTimer = 0.0f;

    public LOSDetector losDetector;
    
    /// <summary>
    /// -1 means no look target has been chosen yet from activeStalkerTargetData. The first update
    /// then picks a starting index.
    /// </summary>
    private int lookIndex = -1;
    /// <summary>
    /// Each offset is added to the target's position and tested separately. A hit on any one of
    /// them counts as the target being seen.
    /// </summary>
    public List<Vector3> targetLOSOffsets;

    public bool IsFrozen { get; protected set; } = false;

    public bool CheckForPlayerUsingRedCharge { get; set; }
    
    [Header("This is how we enable/disable the beam visuals")]
    public GameObject beamVisualsParent;
    public BeamMeshGenerator[] beamMeshGenerators;
    
    public bool disableBeam;
    public bool beamRaycasts;
    
    /// <summary>
    /// Synchronous commands are kept here until their work ends, and then their onCommandComplete
    /// callback is invoked from OnUpdate.
    /// </summary>
    protected EntityAICommand pendingCommand;
    protected EntityAICommand pendingPlaySequenceCommand;
    protected EntityAICommand pendingLongAttackCommand;
    /// <summary>
    /// Set by the FinishedLongRangeAttack sub-state and cleared when a new long attack is
    /// triggered. It lets OnUpdate complete pendingLongAttackCommand.
    /// </summary>
    private bool longAttackEnded = false;

    [Header("If not attacking the player set target here")]
    public UnityEngine.Object optionalTarget;

    private bool TargetCanBeAttacked { get; set; } = true;
    private EntityComponentStalkerAttackTarget stalkerAttackTarget;

    private float subStateTimer = 0;
    public bool attackIgnoreGeoBlockers = false;
    private float lookTimer;
    protected bool activelyFollowingTarget = false;
    protected bool hasHadPlayerInLOS = false;
    /// <summary>
    /// The freeze and unfreeze requests are consumed and cleared once per frame in
    /// UpdateFreezeUnfreezeRequests. If both are set in the same frame, freeze wins.
    /// </summary>
    private bool requestFreeze;
    private bool requestUnfreeze;
    private float defrostingTimer = 0.0f;
    private float defrostPeriod = 8.0f;
    public float playerFreezeRange = 4.0f;
    public GameObject stalkerLensFlare;
    /// <summary>
    /// Set by OnSetLookCommand. It outranks POI, data-driven and idle look targets, but not the
    /// target during a jump attack.
    /// </summary>
    private bool hasLookAtOverride;
    private Transform lookAtOverrideTarget;

    /// <summary>
    /// First checks the squared range to the target, then casts a ray from the target, raised 0.5
    /// up, toward the stalker over the gap minus one unit. The shortening keeps the ray from
    /// reaching the stalker's own end. Any hit on the LOS detector's layers blocks the attack. Gaps
    /// of 2 units or less skip the ray. With attackIgnoreGeoBlockers set, or with no detector, only
    /// the range decides.
    /// </summary>
    private bool CheckJumpAttackIsNotBlockedByCollision()
    {
      if ((TargetsTransform.position - OwnerPositionTracker.position).sqrMagnitude > this.attackTargetWhenInRange * this.attackTargetWhenInRange)
        return false;
      if (this.losDetector && !attackIgnoreGeoBlockers)
      {
        float distance = (this.OwnerPositionTracker.position - this.TargetsTransform.position).magnitude;
        if (distance > 2.0)
        {
          distance -= 1f;
          Vector3 rayOffset = new Vector3(0.0f, 0.5f, 0.0f);
          RaycastHit hitInfo;
          if (Physics.Raycast(new Ray(
                this.TargetsTransform.position + rayOffset,
                (this.OwnerPositionTracker.position - this.TargetsTransform.position).normalized), out hitInfo, distance,
              this.losDetector.rayCastLayerMask.value))
          {
            // Red arrow from the ray start to the blocking point, for debugging.
            DebugManager.DrawArrow(this.TargetsTransform.position + rayOffset,
              hitInfo.point,
              Color.red, 0.0f, true, false);
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Returns false without a detector. An empty targetLOSOffsets list also gives false, because
    /// no point is ever tested.
    /// </summary>
    private bool IsTargetDetectedByLOS()
    {
      if (!this.losDetector)
        return false;
      for (int index = 0; index < this.targetLOSOffsets.Count; ++index)
      {
        if (this.losDetector.IsDetected(this.TargetsTransform.position + this.targetLOSOffsets[index], out Vector3 _))
          return true;
      }
      return false;
    }
    
    /// <summary>
    /// Runs while Idle or Stalking and returns the next sub-state, or None to stay. A queued
    /// long-range attack request takes priority over every target check and is consumed here.
    /// </summary>
    protected EntityComponentAIStalkerBrain.eStalkTargetSubState UpdateStalkingSubState(float elapsed)
    {
      if (requestTriggerLongRangeAttack != null)
      {
        HelperSetLook(EntityAICommandSetLook.eAction.SetLookAt, AppManagerSomerville.Helper_PlayerEntity);
        DoStartLongRangeAttack(requestTriggerLongRangeAttack);
        requestTriggerLongRangeAttack = null;
        return EntityComponentAIStalkerBrain.eStalkTargetSubState.PerformingLongRangeAttack;
      }
      // With no resolved target, all attack logic is skipped and only the follow-speed override
      // below can apply.
      if ( TargetsTransform)
      {
        // All three must hold. If the target has no stalker attack target component, or an attack
        // on it is already running, or attacks are disabled this frame, the brain falls back to
        // Idle, does no spotting and does not follow.
        bool canAttackTarget = stalkerAttackTarget && !stalkerAttackTarget.IsAttackInProgress && TargetCanBeAttacked;
        bool targetSpotted = false;
        if (canAttackTarget)
        {
          // Line of sight is only tested when the stalker either follows on sight or has an attack
          // style. With both off, the target is never spotted.
          if ((this.startToFollowPlayerIfYouSeeThem || this.CurrentAttackStyle != EntityComponentAIStalkerBrain.eAttackStyle.None) && this.IsTargetDetectedByLOS())
          {
            targetSpotted = true;
            if (!this.hasHadPlayerInLOS)
            {
              this.hasHadPlayerInLOS = true;
            }

            // Spotting the target turns the head toward it through the same override used by look
            // commands.
            this.OnSetLookCommand(this.TargetsTransform.gameObject);
            if (this.startToFollowPlayerIfYouSeeThem && !this.activelyFollowingTarget)
            {
              this.activelyFollowingTarget = true;
            }
          }
          if (targetSpotted && this.CurrentAttackStyle == EntityComponentAIStalkerBrain.eAttackStyle.LongDistanceAttack)
          {
            DoStartLongRangeAttack(defaultLongRangeAttack);
            return EntityComponentAIStalkerBrain.eStalkTargetSubState.PerformingLongRangeAttack;
          }
          // A jump attack also needs the target in range with no geometry in the way, and is
          // suppressed while the editor debug immortality flag is on.
          if (targetSpotted && this.CurrentAttackStyle == EntityComponentAIStalkerBrain.eAttackStyle.ShortDistanceJumpAttack &&
              this.CheckJumpAttackIsNotBlockedByCollision() && !HelperEditorSettings.DebugPlayerIsImmortal)
          {
            DoStartJumpAttack(true);
            return EntityComponentAIStalkerBrain.eStalkTargetSubState.PerformingJumpAttack;
          }
          // Re-sends the target's current position every frame, so the navigation keeps tracking a
          // moving target.
          if (this.activelyFollowingTarget)
          {
            this.navigationInteractionBehaviours.SetFollowTarget(this.TargetsTransform.position);
          }
        }
        else
        {
          return EntityComponentAIStalkerBrain.eStalkTargetSubState.Idle;
        }
      }
      // Applies a custom movement scale while following. A value of 0 or below leaves the mover's
      // speed alone.
      if (this.activelyFollowingTarget && this.OverrideSpeedUpWhenSpotPlayer > 0f)
      {
        // Set from outside this component. Only positive values have any effect, through the
        // follow check in UpdateStalkingSubState.
        this.navigationInteractionBehaviours.simpleMover.SetMovementScale(EntityComponentSimpleMover.eOverrideSpeedMode.Custom, this.OverrideSpeedUpWhenSpotPlayer, -1f, 0f);
      }
      return EntityComponentAIStalkerBrain.eStalkTargetSubState.None;
    }
    
    public float OverrideSpeedUpWhenSpotPlayer { get; set; }

    private float poiTimer;
    private float poiIgnorePeriod;
    private bool allowStalkerBrainSetLookFromPOIManager = true;

    /// <summary>
    /// Range in seconds for the random delay before a POI look is obeyed. A new delay is rolled
    /// each frame while no POI look is available.
    /// </summary>
    private Vector2 poiDelayRange = new Vector2(0.5f, 1.5f);
    
    /// <summary>
    /// Creates the look proxy object once, under the owner's parent. The animator's look-at is
    /// pointed at this proxy, so the head moves smoothly instead of snapping between targets.
    /// </summary>
    public override void OnOwnerInitialised(EntityBase _owner)
    {
      base.OnOwnerInitialised(_owner);

      if (lerpedLookGameObject == null)
      {
        lerpedLookGameObject = new GameObject(String.Format("{0}_lerping_look_target", this.name));
        lerpedLookGameObject.transform.SetParent(this.owner.transform.parent);
      }
    }

    private GameObject lerpedLookGameObject;

    private EntityComponentStalkerCore stalkerCore;
    private EntityComponentPOIManager poiManager;
    /// <summary>
    /// Caches the core and POI manager components from the owner on every reset. Either may be
    /// missing, and all later uses check them first.
    /// </summary>
    public override void OnReset()
    {
      base.OnReset();
      stalkerCore = this.owner.GetEntityComponent<EntityComponentStalkerCore>();
      poiManager = this.owner.GetEntityComponent<EntityComponentPOIManager>();
    }

    /// <summary>
    /// The only place where the attack style and the follow-on-sight flag change together. Neither
    /// call here starts following by itself.
    /// </summary>
    public void SetAttackStyle(EntityComponentAIStalkerBrain.eAttackStyle style, bool followPlayerWhenSpotted)
    {
      this.CurrentAttackStyle = style;
      this.startToFollowPlayerIfYouSeeThem = followPlayerWhenSpotted;
    }
    
    /// <summary>
    /// Handles look commands and stalker commands only when the command is ready to fire. A command
    /// that is not ready, or that does not match, falls through to the base class. In debug mode,
    /// these two command types are marked handled without running, so the base class does not see
    /// them either.
    /// </summary>
    public override bool RunAICommand(EntityAICommand command, ref bool instantCommand, bool debug = false)
    {
      bool handled = false;
      if (command.ReadyToFire || debug)
      {
        if (!debug)
        {
          switch (command)
          {
            case EntityAICommandSetLook entityAiCommandSetLook:
              // Any action other than SetLookAt clears the look override.
              this.OnSetLookCommand(entityAiCommandSetLook.action==EntityAICommandSetLook.eAction.SetLookAt ? entityAiCommandSetLook.Target : null);
              instantCommand = true;
              handled = true;
              break;
            case EntityAICommandSetStalkerCommand asEntityAiCommandSetStalkerCommand:
              switch (asEntityAiCommandSetStalkerCommand.command)
              {
                case EntityAICommandSetStalkerCommand.eCommand.DisableBrain:
                  this.SetAttackStyle(EntityComponentAIStalkerBrain.eAttackStyle.None, false);
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.FollowTargetAndAttackOnSight:
                  this.optionalTarget = asEntityAiCommandSetStalkerCommand.target;
                  // Unlike AttackTargetOnSight, this sets following on at once rather than waiting
                  // for the target to be spotted.
                  this.SetAttackStyle(EntityComponentAIStalkerBrain.eAttackStyle.ShortDistanceJumpAttack, true);
                  activelyFollowingTarget = true;
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.FollowTargetButDontAttack:
                  this.optionalTarget = asEntityAiCommandSetStalkerCommand.target;
                  this.SetAttackStyle(EntityComponentAIStalkerBrain.eAttackStyle.None, true);
                  activelyFollowingTarget = true;
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.AttackTargetOnSight:
                  // Switches the target, but TargetsTransform is only re-resolved in OnUpdate
                  // while it is null. An already resolved transform stays in use.
                  this.optionalTarget = asEntityAiCommandSetStalkerCommand.target;
                  this.SetAttackStyle(EntityComponentAIStalkerBrain.eAttackStyle.ShortDistanceJumpAttack, false);
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.SetTargetData:
                  this.activeStalkerTargetData = asEntityAiCommandSetStalkerCommand.targetData;
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.Freeze:
                  // Only flags the request. The actual freeze happens in the next OnUpdate.
                  this.requestFreeze = true;
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.Unfreeze:
                  this.requestUnfreeze = true;
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.PlaySequence:
                  // A synchronous command is held until the stalker core leaves PlayingSequence.
                  // An async one reports itself instant and completes right away.
                  if (!command.AsyncCommand)
                  {
                    this.pendingPlaySequenceCommand = command;
                  }
                  instantCommand = command.AsyncCommand;
                  if (stalkerCore)
                  {
                    stalkerCore.PlaySequence(asEntityAiCommandSetStalkerCommand.sequence);
                  }
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.UseShortRangeJumpAttack:
                  this.SetAttackStyle(EntityComponentAIStalkerBrain.eAttackStyle.ShortDistanceJumpAttack, true);
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.UseLongRangeAttack:
                  this.SetAttackStyle(EntityComponentAIStalkerBrain.eAttackStyle.LongDistanceAttack, false);
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.TriggerLongRangeAttack:
                  // The request is only consumed by UpdateStalkingSubState, so it waits until the
                  // brain is in the Idle or Stalking sub-state.
                  this.longAttackEnded = false;
                  if (!command.AsyncCommand)
                  {
                    this.pendingLongAttackCommand = command;
                  }
                  // Falls back to the default long-range attack when the command does not supply
                  // its own.
                  this.requestTriggerLongRangeAttack = (!asEntityAiCommandSetStalkerCommand.overrideDefaultLongRangeAttack) 
                    ? defaultLongRangeAttack
                    : asEntityAiCommandSetStalkerCommand.overrideDefaultLongRangeAttack;
                  instantCommand = command.AsyncCommand;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.DisableBeamLight:
                  this.disableBeam = true;
                  instantCommand = true;
                  break;
                case EntityAICommandSetStalkerCommand.eCommand.EnableBeamLight:
                  this.disableBeam = false;
                  instantCommand = true;
                  break;
              }
              handled = true;
              break;
          }
        }
        else if (command is EntityAICommandSetLook || command is EntityAICommandSetStalkerCommand)
        {
          //have done this special handling as has to deal with other debug commands internally so skip standard handling
          handled = true;
        }
        }

      if (!handled)
      {
        // Reached when the command was not ready, was of another type, or when running in debug
        // mode for other command types.
        handled = base.RunAICommand(command, ref instantCommand, debug);
      }
      else
      {
        this.DoDebugHouseKeeping(debug, handled, command);
      }
      return handled;
    }

    /// <summary>
    /// Entry point for freezing from outside the command system. Like the commands, it only queues
    /// a request for the next update.
    /// </summary>
    public void OnExternalFreezeCommand(bool freeze)
    {
      if (freeze)
      {
        this.requestFreeze = true;
        return;
      }
      this.requestUnfreeze = true;
    }
    
    /// <summary>
    /// While red-charge checking is on and the player is within playerFreezeRange, for example 4
    /// units, compared as 16 squared, a RedBurst freezes an unfrozen stalker and a BlueCharge
    /// unfreezes a frozen one. Then the queued requests are applied and both flags are cleared.
    /// </summary>
    void UpdateFreezeUnfreezeRequests(float elapsed)
    {
      if (this.CheckForPlayerUsingRedCharge)
      {
        var playerEntity = AppManagerSomerville.Helper_PlayerEntity;
        if (playerEntity)
        {
          float freezeRangeSq = this.playerFreezeRange * this.playerFreezeRange;
          if ((playerEntity.WorldPosition - this.owner.WorldPosition).sqrMagnitude <= freezeRangeSq)
          {
            EntityComponentChargePower component =
              playerEntity.GetEntityComponent<EntityComponentChargePower>();
            if (component)
            {
              if (!this.IsFrozen)
              {
                if (component.CurrentState ==
                    EntityComponentChargePower.State.RedBurst)
                {
                  this.requestFreeze = true;
                }
              }
              else if (component.CurrentState ==
                       EntityComponentChargePower.State.BlueCharge)
              {
                this.requestUnfreeze = true;
              }
            }
          }
        }
      }
      if (this.requestFreeze)
      {
        this.DoSetFrozen(true);
        if (this.stalkerLensFlare)
        {
          // The lens flare is hidden while frozen and shown again when the stalker thaws.
          this.stalkerLensFlare.SetActive(false);
        }
      }
      else if (this.requestUnfreeze)
      {
        this.DoSetFrozen(false);
        if (this.stalkerLensFlare)
        {
          this.stalkerLensFlare.SetActive(true);
        }
      }
      this.requestFreeze = false;
      this.requestUnfreeze = false;
    }
    
    /// <summary>
    /// Does nothing if the state is unchanged. Otherwise it pushes the new state to the mover, the
    /// stalker body and the animator before recording it.
    /// </summary>
    private void DoSetFrozen(bool wantFrozen)
    {
      if (this.IsFrozen == wantFrozen)
      {
        return;
      }
      if (this.surfaceSnakerMover)
      {
        this.surfaceSnakerMover.SetFrozen(wantFrozen);
      }
      if (this.stalkerComponent)
      {
        if (wantFrozen)
        {
          this.stalkerComponent.Freeze();
        }
        else
        {
          this.stalkerComponent.UnFreeze();
        }
      }
      if (this.stalkerAnimator)
      {
        this.stalkerAnimator.SetFrozen(wantFrozen);
      }
      this.IsFrozen = wantFrozen;
    }

    /// <summary>
    /// Per-frame driver. The order matters: freeze requests are applied before the early return, so
    /// a frozen stalker can still be unfrozen. While frozen, target resolution, the state machine,
    /// pending command completion and look updates all pause.
    /// </summary>
    public override void OnUpdate(float elapsed)
    {
      base.OnUpdate(elapsed);
      if (this.beamVisualsParent)
      {
        // Beam visuals are shown only when the beam is enabled and the stalker is not frozen.
        Utils.EnsureActive(this.beamVisualsParent, 
        (!this.disableBeam) 
        && (!this.IsFrozen));
      }
      if (this.beamMeshGenerators != null && this.beamMeshGenerators.Length != 0)
      {
        for (int index = 0; index < this.beamMeshGenerators.Length; ++index)
        {
          this.beamMeshGenerators[index].useRaycasts = this.beamRaycasts;
        }
      }
      this.UpdateFreezeUnfreezeRequests(elapsed);
      if (this.IsFrozen)
      {
        return;
      }
      if (this.TargetsTransform == null)
      {
        if (this.optionalTarget != null)
        {
          this.TargetsTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<UnityEngine.Transform>(this.optionalTarget, false);
        }
        else if (AppManagerSomerville.Helper_PlayerEntity)
        {
          this.TargetsTransform = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
        }
        // The attack target component is looked up only when the target is first resolved. Targets
        // without an EntityBase leave it null, and then no attacks or following happen.
        if (this.TargetsTransform)
        {
          EntityBase component = this.TargetsTransform.gameObject.GetComponent<EntityBase>();
          if (component)
          {
            this.stalkerAttackTarget = component.GetEntityComponent<EntityComponentStalkerAttackTarget>();
          }
        }
      }
      // Player targets are re-checked every frame, while an explicit optionalTarget is always
      // attackable.
      if (this.optionalTarget == null)
      {
        this.TargetCanBeAttacked = false;
        if (AppManagerSomerville.IsGameAndMainPlayerReady && 
            !AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied() && 
            AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase && 
            !AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.IsFalling)
        {
          this.TargetCanBeAttacked = true;
        }
      }
      else
      {
        this.TargetCanBeAttacked = true;
      }
      this.UpdateStalkingMode(elapsed);
      if (stalkerCore)
      {
        // Forces the core back to Idle each frame unless it is playing a sequence, so a sequence
        // keeps control until it ends.
        EntityComponentStalkerCore.eMode masterMode = EntityComponentStalkerCore.eMode.Idle;
        if (stalkerCore.MasterMode != EntityComponentStalkerCore.eMode.PlayingSequence)
        {
          stalkerCore.MasterMode = masterMode;
        }
      }
      if (this.pendingPlaySequenceCommand)
      {
        // Completes the parked synchronous PlaySequence once no sequence is playing, or
        // immediately if there is no core. The callback is cleared after invoking it so it cannot
        // fire twice.
        if (this.stalkerCore == null || !(this.stalkerCore.MasterMode ==
                                                               EntityComponentStalkerCore.eMode.PlayingSequence))
        {
          EntityAICommand pendingPlaySequenceCommand = this.pendingPlaySequenceCommand;
          this.pendingPlaySequenceCommand = null;
          pendingPlaySequenceCommand.onCommandComplete.Invoke(pendingPlaySequenceCommand);
          pendingPlaySequenceCommand.onCommandComplete = null;
        }
      }

      if (this.pendingLongAttackCommand && this.longAttackEnded)
      {
        EntityAICommand pendingLongAttackCommand = this.pendingLongAttackCommand;
        this.pendingLongAttackCommand = null;
        pendingLongAttackCommand.onCommandComplete.Invoke(pendingLongAttackCommand);
        pendingLongAttackCommand.onCommandComplete = null;
      }
      UpdateLookingAtTargets(elapsed);
    }

    /// <summary>
    /// Rolls a random hold time from the current target's time range. Targets beyond the end of the
    /// time-range list hold for 1 second.
    /// </summary>
    private void ResetLookTime()
    {
      if (this.lookIndex < this.activeStalkerTargetData.timeRangesAtLookTargets.Count)
      {
        Vector2 timeRange = this.activeStalkerTargetData.timeRangesAtLookTargets[this.lookIndex];
        this.lookTimer = UnityEngine.Random.RandomRange(timeRange.x, timeRange.y);
      }
      else
        this.lookTimer = 1f;
    }

    /// <summary>
    /// A POI look is only obeyed after it has been continuously available for the randomly rolled
    /// ignore period, so brief POIs are ignored.
    /// </summary>
    private bool IsPoiLookWanted(out Transform target)
    {
      bool wanted = false;
      if (this.poiTimer >= this.poiIgnorePeriod && this.poiManager &&
          this.poiManager.GetCurrentPOILook(out target))
        wanted = true;
      else
        target = null;
      return wanted;
    }

    /// <summary>
    /// Chooses one look target per frame by layered priority. Later rules override earlier ones:
    /// data-driven targets, then a POI, then the idle target if nothing else, then a look override,
    /// then the target itself during a jump attack. The result is eased onto the look proxy.
    /// </summary>
    private void UpdateLookingAtTargets(float elapsed)
    {
      bool lookingAtDefaultTarget = false;
      // The local copy of the index before stepping lets a change of target be detected and
      // announced with its selection event.
      int lookIndex = this.lookIndex;
      Transform target = null;
      Transform look;
      if (this.poiManager && this.poiManager.GetCurrentPOILook(out look))
      {
        this.poiTimer += elapsed;
      }
      else
      {
        this.poiTimer = 0.0f;
        this.poiIgnorePeriod = UnityEngine.Random.RandomRange(this.poiDelayRange.x, this.poiDelayRange.y);
      }
      if (this.activeStalkerTargetData != null &&
          this.activeStalkerTargetData.TotalTargets > 0)
      {
        this.lookTimer -= elapsed;
        if (this.lookIndex == -1)
        {
          this.lookIndex = 0;
          if (this.activeStalkerTargetData.mode == StalkerTargetData.eMode.LookAtTargetsRandomly)
            this.lookIndex = UnityEngine.Random.RandomRange(0, this.activeStalkerTargetData.TotalTargets);
          this.ResetLookTime();
        }
        if (this.lookTimer <= 0.0)
        {
          if (this.activeStalkerTargetData.mode == StalkerTargetData.eMode.LookAtTargetsRandomly)
            this.lookIndex += UnityEngine.Random.RandomRange(1, this.activeStalkerTargetData.TotalTargets);
          else
            ++this.lookIndex;
          if (this.lookIndex >= this.activeStalkerTargetData.TotalTargets)
            this.lookIndex = 0;
          this.ResetLookTime();
        }
        target = this.activeStalkerTargetData.GetLookTarget(this.lookIndex);
        if (lookIndex != this.lookIndex)
        {
          EventData targetSelected =
            this.activeStalkerTargetData.GetEventOnTargetSelected(
              this.lookIndex);
          if (targetSelected)
          {
            EventManager.FireEvent((this.owner).gameObject, targetSelected);
          }
        }
      }
      if (this.allowStalkerBrainSetLookFromPOIManager && this.poiManager &&
          this.IsPoiLookWanted(out look))
        target = look;
      if (target == null &&
          this.defaultIdleLookAtTarget)
      {
        target = this.defaultIdleLookAtTarget.transform;
        lookingAtDefaultTarget = true;
      }
      if (this.hasLookAtOverride && this.lookAtOverrideTarget != null)
      {
        target = this.lookAtOverrideTarget;
        lookingAtDefaultTarget = false;
      }
      if (this.stalkTargetSubState ==
          EntityComponentAIStalkerBrain.eStalkTargetSubState.PerformingJumpAttack &&
          this.TargetsTransform)
      {
        target = this.TargetsTransform;
        lookingAtDefaultTarget = false;
      }

      if (lookingAtDefaultTarget)
      {
        defaultLookTimer += elapsed;
      }
      else
      {
        defaultLookTimer = 0f;
      }
      if (this.stalkerAnimator
          && stalkerAnimator.stalker)
      {
        if (target)
        {
          Vector3 position = target.position;
          float stepFraction = 1.0f;
          // Only the idle target, held for under a second, is eased by the remapped timer. Any
          // other target keeps defaultLookTimer at 0 and so uses the value mapped from 0.
          if (this.defaultLookTimer < 1.0)
          {
            stepFraction = Utils.RangeToRange(this.defaultLookTimer / 1f, 0.0f, 1f, 0.1f, 1f);
          }
          // MoveTowards with a fraction of the remaining gap. A fraction of 1 over a gap of 10
          // moves the full 10 and lands on the target.
          float stepDistance = (this.lerpedLookGameObject.transform.position - position).magnitude * stepFraction;
          position = Vector3.MoveTowards(lerpedLookGameObject.transform.position, position, stepDistance);
          this.lerpedLookGameObject.transform.position = position;
        }
        // Re-assigned every frame, even with no target, in which case the proxy stays where it
        // was.
        this.stalkerAnimator.stalker.lookAt = lerpedLookGameObject;
      }
    }

    /// <summary>
    /// Steps the current sub-state. Any non-None result replaces the state and resets
    /// subStateTimer, while None keeps the state and accumulates time. Returning Idle from Idle
    /// therefore also resets the timer.
    /// </summary>
    public void UpdateStalkingMode(float elapsed)
    {
      EntityComponentAIStalkerBrain.eStalkTargetSubState stalkTargetSubState = EntityComponentAIStalkerBrain.eStalkTargetSubState.None;
      switch (this.stalkTargetSubState)
      {
        case EntityComponentAIStalkerBrain.eStalkTargetSubState.Idle:
          stalkTargetSubState = this.UpdateStalkingSubState(elapsed);
          break;
        case EntityComponentAIStalkerBrain.eStalkTargetSubState.Stalking:
          stalkTargetSubState = this.UpdateStalkingSubState(elapsed);
          break;
        case EntityComponentAIStalkerBrain.eStalkTargetSubState.PerformingJumpAttack:
          stalkTargetSubState = this.UpdateJumpAttackSubState(elapsed);
          break;
        case EntityComponentAIStalkerBrain.eStalkTargetSubState.FinishedJumpAttack:
          // A finished jump attack always kills the player and then returns to Idle.
          AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
          stalkTargetSubState = EntityComponentAIStalkerBrain.eStalkTargetSubState.Idle;
          break;
        case EntityComponentAIStalkerBrain.eStalkTargetSubState.PerformingLongRangeAttack:
          stalkTargetSubState = this.UpdateLongRangeAttackSubState(elapsed);
          break;
        case EntityComponentAIStalkerBrain.eStalkTargetSubState.FinishedLongRangeAttack:
          // Flags the end for OnUpdate to complete any synchronous trigger command, and drops the
          // look override set when the attack started.
          this.longAttackEnded = true;
          HelperSetLook(EntityAICommandSetLook.eAction.CancelLookAt, null);
          stalkTargetSubState = EntityComponentAIStalkerBrain.eStalkTargetSubState.Idle;
          break;
      }
      if (stalkTargetSubState != EntityComponentAIStalkerBrain.eStalkTargetSubState.None)
      {
        this.stalkTargetSubState = stalkTargetSubState;
        this.subStateTimer = 0f;
      }
      else
      {
        this.subStateTimer += elapsed;
      }
    }

    /// <summary>
    /// Prefabs are spawned at the stalker's position and have their start point set to the LOS
    /// detector. Non-prefab scene objects are reused as they are. The attack starts from
    /// optionalLongRangeAttackPoint when set, or else from the detector, navigation stops, and the
    /// animator plays an instant or a charged shot to match the attack.
    /// </summary>
    private void DoStartLongRangeAttack(StalkerLongRangeAttack attackPrefab)
    {
      if (UnityUtils.IsObjectAPrefab(attackPrefab.gameObject))
      {
        this.longRangeAttackInstance =
          AppManagerSomerville.Helper_SpawnMaster<StalkerLongRangeAttack>(attackPrefab, this.OwnerPositionTracker.position,
            Quaternion.identity, null);
        if (this.longRangeAttackInstance)
        {
          this.longRangeAttackInstance.startPoint = losDetector.transform;
        }
      }
      else
      {
        this.longRangeAttackInstance = attackPrefab;
      }
      longRangeAttackInstance.TriggerStart(optionalLongRangeAttackPoint ? optionalLongRangeAttackPoint : losDetector.transform);
      this.navigationInteractionBehaviours.CancelCurrentNavigation(false);
      if (this.longRangeAttackInstance.isInstant)
      {
        this.stalkerAnimator.TriggerInstantShot();
      }
      else
      {
        this.stalkerAnimator.TriggerChargeShot();
      }
    }

    /// <summary>
    /// A missing instance counts as finished, so the brain cannot stay stuck in this sub-state. A
    /// finished instance is told it is finished once before leaving the state.
    /// </summary>
    protected EntityComponentAIStalkerBrain.eStalkTargetSubState UpdateLongRangeAttackSubState(float elapsed)
    {
      bool finished = false;
      if (this.longRangeAttackInstance == null ||
          this.longRangeAttackInstance.HasAttackFinished())
      {
        finished = true;
        if (this.longRangeAttackInstance)
        {
          this.longRangeAttackInstance.TriggerFinished();
        }
      }
      return !finished ? EntityComponentAIStalkerBrain.eStalkTargetSubState.None : EntityComponentAIStalkerBrain.eStalkTargetSubState.FinishedLongRangeAttack;
    }

    /// <summary>
    /// Stops navigation and notifies the target, when it has the component, and the animator. The
    /// killPlayer argument is not read here.
    /// </summary>
    private void DoStartJumpAttack(bool killPlayer)
    {
      this.navigationInteractionBehaviours.CancelCurrentNavigation(false);
      if (this.stalkerAttackTarget)
      {
        this.stalkerAttackTarget.OnStartAttack(this);
      }
      this.stalkerAnimator.OnStartAttack(this.TargetsTransform, this.stalkerAttackTarget);
    }
    
    /// <summary>
    /// The animator's attack update returning true marks the end of the jump. FinishedJumpAttack
    /// then kills the player.
    /// </summary>
    protected EntityComponentAIStalkerBrain.eStalkTargetSubState UpdateJumpAttackSubState(float elapsed)
    {
      return !this.stalkerAnimator.OnAttackUpdate(elapsed) ? EntityComponentAIStalkerBrain.eStalkTargetSubState.None : EntityComponentAIStalkerBrain.eStalkTargetSubState.FinishedJumpAttack;
    }

    /// <summary>
    /// Resolves the object both as a transform and as an entity. An entity with an IK manager is
    /// looked at through its look-at-me transform rather than its root. A null argument only clears
    /// the override flag and leaves the old target stored.
    /// </summary>
    private void OnSetLookCommand(UnityEngine.Object lookAtTarget)
    {
      if (lookAtTarget)
      {
        Transform target = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(lookAtTarget, false);
        EntityBase component = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(lookAtTarget, false);
        if (component)
        {
          EntityComponentIKManagerBase entityComponent = component.GetEntityComponent<EntityComponentIKManagerBase>();
          if (entityComponent)
            target = entityComponent.MyLookAtMeTransform.transform;
        }
        if (target)
        {
          this.hasLookAtOverride = true;
          this.lookAtOverrideTarget = target;
        }
      }
      else
      {
        this.hasLookAtOverride = false;
      }
    }

    private StalkerLongRangeAttack requestTriggerLongRangeAttack;

    /// <summary>
    /// Only SetLookAt and LookAtPlayerAndPlayerLookAtMe set a target. Every other action clears the
    /// override. Always returns true.
    /// </summary>
    public bool HelperSetLook(EntityAICommandSetLook.eAction lookAction, UnityEngine.Object lookTarget)
    {
      bool setsTarget = lookAction == EntityAICommandSetLook.eAction.SetLookAt || lookAction == EntityAICommandSetLook.eAction.LookAtPlayerAndPlayerLookAtMe;
      this.OnSetLookCommand(setsTarget ? lookTarget : null);
      return true;
    }

    /// <summary>
    /// Builds a debug summary of the sub-state, its time, whether the current attack style is
    /// blocked, sighting and follow flags, and the current POI or look-target index. The first line
    /// is never empty, so it returns true.
    /// </summary>
    public override bool GetDebug(out string text)
    {
      text = "";
      text += string.Format("StalkerBrain:{0} @{1:0}s", this.stalkTargetSubState.ToString(),
        this.subStateTimer);
      if (this.CurrentAttackStyle == EntityComponentAIStalkerBrain.eAttackStyle.ShortDistanceJumpAttack ||
          this.CurrentAttackStyle == EntityComponentAIStalkerBrain.eAttackStyle.LongDistanceAttack)
      {
        text += string.Format("\n[{0}-{1}]", this.CurrentAttackStyle.ToString(),
          ((this.CurrentAttackStyle != EntityComponentAIStalkerBrain.eAttackStyle.ShortDistanceJumpAttack
            ? (this.IsTargetDetectedByLOS() ? 1 : 0)
            : (this.CheckJumpAttackIsNotBlockedByCollision() ? 1 : 0)) != 0) 
            ? "" : "BLOCKED");
      }

      text += string.Format("\n[{0}:{1}]",
        this.hasHadPlayerInLOS
          ? UnityUtils.AddRichTextColourTag("WeHaveSeenPlayer", Color.green)
          : "NotSeenPlayerYet",
        this.activelyFollowingTarget ? "activelyFollowingTarget" : "HopingToSpotPlayer");
      Transform target;
      if (this.IsPoiLookWanted(out target))
        text += string.Format("\n[POI:{0}]", target.name);
      else if (this.activeStalkerTargetData != null)
        text += string.Format("\n[LookTargets:{0}/{1}]", this.lookIndex + 1,
          this.activeStalkerTargetData.lookTargets.Count);
      return !string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// Shows or hides the stalker body, including inactive children, and sets the surface snaker's
    /// debug visibility to the opposite state.
    /// </summary>
    public void OnSetVisibility(bool show)
    {
      BaseStalker stalker =
        (this.owner).gameObject.GetComponentInChildren<BaseStalker>(true);
      if (stalker)
      {
        stalker.gameObject.SetActive(show);
      }
      SurfaceSnaker snaker =
        (this.owner).gameObject.GetComponentInChildren<SurfaceSnaker>(true);
      if (snaker)
      {
        snaker.SetDebugVisibility(!show);
      }
    }
  }
}
