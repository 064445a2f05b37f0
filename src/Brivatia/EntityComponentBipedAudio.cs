using AK.Wwise;
using Brivatia;
using Unity.Mathematics;
using UnityEngine;

namespace brivatia
{
  /// <summary>
  /// Entity component for playing and updating biped audio, such as footsteps and locomotion
  /// blending.
  /// </summary>
  public class EntityComponentBipedAudio : EntityComponent
  {
    #region Private Fields

    // Audio Object.
    private AudioObject audioObject;

    // Owner Animator.
    private Animator ownerAnimator;

    // Master Player Controller.
    private EntityComponentMasterPlayerController masterPlayerController;

    // Footsteps.
    [Header("Footsteps")]
    [SerializeField] private AK.Wwise.Event footstepEvent;
    [SerializeField] private BipedSkeletonRuntimeInstance bipedSkeletonRuntimeInstance;

    [Header("Footstep Materials")]
    [SerializeField] private AK.Wwise.Switch defaultSurfaceMaterial;

    // Locomotion Parameters.
    [Header("Locomotion Parameters")]
    [SeparatorAttribute]
    [SerializeField] private AK.Wwise.RTPC locomotionSpeed;
    [SerializeField] private AK.Wwise.RTPC surfaceSlopeAngle;
    [SerializeField] private AK.Wwise.RTPC locomotionLeanAngle;

    // Sliding.
    [Header("Sliding")]
    [SeparatorAttribute]
    [SerializeField] private AK.Wwise.Event startSlideEvent;
    [SerializeField] private AK.Wwise.Event stopSlideEvent;
    [SerializeField] private AK.Wwise.RTPC slideSpeed;

    // Was the player sliding same time last update?
    private bool wasSliding;

    // Landing.
    [Header("Landing")]
    [SeparatorAttribute]
    [SerializeField] private AK.Wwise.Event landEvent;

    // Liquids - Wetness.
    [Header("Liquids")]
    [SeparatorAttribute]
    [SerializeField] private SetRTPC.Data wetnessParameter;
    // Wetness RTPC setter.
    private SetRTPC wetnessRtpcSetter;
    // Was the player underwater last update?
    private bool wasUnderwater;

    // Liquids - Sediment.
    [SerializeField] private AK.Wwise.RTPC liquidSedimentParameter;
    [Tooltip("When looking for liquid sediment to affect sounds, this will be the radius of the query sphere.")]
    [Min(0f)]
    public float liquidSedimentQueryRange = 0.5f;
    
    // Liquid sediment amount last frame.
    private float previousLiquidSedimentAmount;
    
    // Previous fall time (used for landing).
    private float previousFallTime;

    // Clothing.
    [Header("Clothing")]
    [SeparatorAttribute]
    [SerializeField] private AK.Wwise.Event rightArmClothingEvent;
    [SerializeField] private AK.Wwise.RTPC armSpeedParameter;
    [SerializeField, MinMax(0, 5)] Vector2 armSpeedRange = new Vector2(0, 1);

    // Hips bone (so we can get the local-space position of the arm bone).
    private Transform hipsTransform;
    // Right arm transform.
    private Transform rightArmTransform;
    // Last position of the arm bone relative to the hips, so we can calculate velocity.
    private Vector3 rightArmLastHipRelativePosition;

    // Animation Event Tagging
    [Header("Animation Event Tagging")]
    [SerializeField] private AudioEventFilter animationEventFilter;
    
    // Conveys the locomotion speed parameter.
    private float previousLocomotionSpeed;
    
    // Conveys the slope angle parameter.
    private float previousSlopeAngle;

    // Conveys the arm parameter
    private float previousArmSpeed;
    
    // Conveys the leaning angle
    private float previousLeanAngle;
    
    // Interactions.
    #if UNITY_EDITOR
    [Space(10f)]
    #endif
    [Header("Interactions", order = 0)]
    [InspectorNote("An event that fires when any interaction starts.", order = 1)]
    [SerializeField] private AK.Wwise.Event genericInteractionEvent;
    
    // Interaction Controller.
    private EntityComponentInteractionController interactionController;
    
    // Was an interaction in progress this time last frame?
    private bool wasInteracting;
    
    // Footstep Detector.
    private EntityComponentFootstepDetector footstepDetector;
    
    #endregion Private Fields

    #region Public Properties

    // Dynamic Arm Foley Sound Asset, used for clothing movement swish sounds.
    private SoundAsset dynamicArmFoleySoundAsset;

    // Arm Foley Sound Instance, used for clothing movement swish sounds.
    private ISoundInstance armFoleySoundInstance;
    
    // Dynamic footstep Sound Asset.
    private SoundAsset dynamicFootstepSoundAsset;
    #endregion Properties

    #region Public Methods
    
    public override void OnOwnerInitialised(EntityBase _owner)
    {
      base.OnOwnerInitialised(_owner);

      // Initialise animator
      if (_owner is EntityAnimated)
      {
        ownerAnimator = ((EntityAnimated)_owner).SpawnedAnimatorInstance;

        // Make animation event receivers
        if (ownerAnimator)
        {
          AudioAnimationEventListener.GetOrAddListener(ownerAnimator).AddMessageTarget(gameObject);
        }  
      }

      // Get hips transform, and arm transform, so we can calculate relative positions for clothing.
      if (bipedSkeletonRuntimeInstance)
      {
        // Hips.
        hipsTransform = bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Hips, false).transform;

        // Arm.
        rightArmTransform = bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.RightForeArm, false)
          .transform;

        // Local arm position.
        rightArmLastHipRelativePosition = hipsTransform.InverseTransformPoint(rightArmTransform.position);
      }

      // Listen for footsteps.
      footstepDetector = GetOwner().GetEntityComponent<EntityComponentFootstepDetector>();
      if (footstepDetector)
      {
        footstepDetector.footstepDetectedEvent += OnFootstepDetected;
      }

      // Initialise starting audio object.
      audioObject = AudioObjectManager.Register(_owner.gameObject);

      // Master player controller.
      masterPlayerController = GetOwner().GetEntityComponent<EntityComponentMasterPlayerController>();

      // Wetness RTPC setter.
      wetnessRtpcSetter = new SetRTPC(wetnessParameter, audioObject);

      // Initialise dynamic sound assets.
      dynamicArmFoleySoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(rightArmClothingEvent);
      
      // Arm foley looping sound.
      armFoleySoundInstance = SoundManager.PlaySound(dynamicArmFoleySoundAsset, audioObject.handleId);

      // Initialise dynamic footstep sound asset.
      dynamicFootstepSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(footstepEvent);

      // Initialise parameter values
      armSpeedParameter.SetValue(audioObject.gameObject, 0);

      // Initialise animation event tagging.
      animationEventFilter.Init(audioObject);

      interactionController = GetOwner().GetEntityComponent<EntityComponentInteractionController>();
    }

    public override void OnOwnerDestroyed()
    {
      // Released footstep sound detector.
      footstepDetector = GetOwner().GetEntityComponent<EntityComponentFootstepDetector>();
      if (footstepDetector)
      {
        footstepDetector.footstepDetectedEvent -= OnFootstepDetected;
      }

      // Release arm foley sound instance.
      armFoleySoundInstance?.Stop();

      // Unregister with audio object manager.
      AudioObjectManager.Unregister(audioObject.gameObject);
      audioObject = null;

      base.OnOwnerDestroyed();
    }

    private void AudioAnimationEvent(AudioAnimationEventData audioAnimationEventData)
    {
      var allowPlay = animationEventFilter.CanPlayEvent(audioAnimationEventData.audioEvent);
      if (allowPlay && !audioAnimationEventData.interruptsBreathSequencer)
      {
        // Fire immediate requests, and then report back to the tagging system once
        // confirmed by the sound engine.
        var postEventFlags = AudioEventInterface.DebugFlags.HoldPosition;
        AudioEventInterface.PostEvent(audioAnimationEventData.audioEvent, audioObject, postEventFlags,
          audioObject.position, 0.1f);
      }
    }

    private void OnFootstepDetected(int footIndex, EntityComponentFootstepDetector.FootInfo foot)
    {
      if (foot.justHitGround)
      {
        // Update surface material, via wwise pipeline.
        if (foot.surfaceMaterial)
        {
          foot.surfaceMaterial.AudioSurfaceMaterial.SetValue(audioObject.gameObject);
        }
        else
        {
          defaultSurfaceMaterial.SetValue(audioObject.gameObject);
        }
        
        // Play footstep audio.
        SoundManager.PlaySound(dynamicFootstepSoundAsset, audioObject.handleId);
      }
    }

    public event System.Action startedFallingEvent;
    public event System.Action<float> landedEvent;

    // Updates the gaameObject's rigidbody velocity RTPC for "locomotion_speed" rtpc.
    // RTPC is in m/sec.
    private void UpdateLocomotionSpeedRTPC()
    {
      // Get locomotion speed.
      Vector3 localVelocity = Vector3.zero;
      if (GetOwner().rigidBody)
      {
        localVelocity = GetOwner().rigidBody.velocity;
      }
      else if (GetOwner().unityCharacterController)
      {
        localVelocity = GetOwner().unityCharacterController.velocity;
      }

      // If we are under FPS controllership but on-foot, we want to use the root motion distance velocity.
      // Assume FPS control except for in the exclusionary cases:
      bool assumeFpsControl = true;

      // Exclude non on-foot action.
      // This would only happen in cutscene, but we want cutscene to control locomotion_speed.
      if (masterPlayerController &&
          masterPlayerController.stateDrivenCharacter.CurrentHighLevelAction != StateDrivenCharacterBase.eHighLevelAction.OnFoot)
      {
        assumeFpsControl = false;
      }

      // If we are assuming fps control (from the exclusions above), use animator velocity.
      if (ownerAnimator && true == assumeFpsControl)
      {
        localVelocity = ownerAnimator.velocity;
      }
      
      // Magnitude only:
      float locomotionSpeedValue = localVelocity.magnitude;

      // No need to update if we're already the same.
      if (locomotionSpeedValue != previousLocomotionSpeed)
      {
        // Record for compare.
        previousLocomotionSpeed = locomotionSpeedValue;
        
        // Set parameter.
        locomotionSpeed.SetValue(audioObject.gameObject, previousLocomotionSpeed);
      }
    }
    
    // Update surface slope angle parameter based on detected feet.
    private void UpdateSlopeAngleRTPC()
    {
      float totalAngle = 0;
      if (footstepDetector)
      {
        int footCount = footstepDetector.footCount;

        // Find total.
        for (int footIndex = 0; footIndex < footCount; footIndex++)
        {
          // Detected?
          EntityComponentFootstepDetector.FootInfo foot = footstepDetector.GetFootInfoAtIndex(footIndex);
          totalAngle += foot.slopeAngleRadians * (1f/footCount);   // find average of detected feet.
        }
      }

      // To Degrees
      var slopeAngle = totalAngle * Mathf.Rad2Deg;
      
      // Only send if different:
      if (slopeAngle != previousSlopeAngle)
      {
        // Set.
        surfaceSlopeAngle.SetValue(audioObject.gameObject, slopeAngle);
        
        // Record for comparison.
        previousSlopeAngle = slopeAngle;
      }
    }
    
    private void UpdateLeanAngleRTPC()
    {      
      // Lean angle
      float leanAngle = 0;
      
      // Get a transform for the body
      GameObject bone = bipedSkeletonRuntimeInstance
        ? bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Spine2, false)
        : null;
      if (bone)
      {
        Transform boneTransform = bone.transform;
        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;
        
        // Get the biped's original pose
        if(bipedSkeletonRuntimeInstance.GetBonePreIK(BipedSkeletonDefinition.eBone.Spine2, ref position, ref rotation))
        {
          // Compare it with the current one, to get an angle between 0-360
          leanAngle = Quaternion.Angle(boneTransform.rotation, rotation);
        }
      }
      
      // Only send if different:
      if (leanAngle != previousLeanAngle )
      {
        // Set.
        locomotionLeanAngle.SetValue(audioObject.gameObject, leanAngle);
        
        // Record for comparison.
        previousLeanAngle = leanAngle;
      }
    }

    private void UpdateSliding()
    {
      if (masterPlayerController)
      {
        // Are we sliding?
        bool isSliding = masterPlayerController.stateDrivenCharacter.CurrentHighLevelAction ==
                         StateDrivenCharacterBase.eHighLevelAction.SlipSlide &&
                         !masterPlayerController.stateDrivenCharacter.IsFalling &&
                         masterPlayerController.stateDrivenCharacter.currentState.animatorVars.
                           distance_from_ground <= float.Epsilon;
        
        // Update slide speed.
        if (isSliding)
        {
          slideSpeed.SetValue(audioObject.gameObject, previousLocomotionSpeed);
        }
        
        // Started sliding?
        if (isSliding && !wasSliding)
        {
          AudioEventInterface.PostStartEvent(startSlideEvent, audioObject, AudioEventInterface.DebugFlags.None);
        }
        
        // Stopped sliding?
        else if (wasSliding && !isSliding)
        {
          AudioEventInterface.PostStopEvent(stopSlideEvent, audioObject);
          
          slideSpeed.SetValue(audioObject.gameObject, 0);

        }
        
        // Store for next update.
        wasSliding = isSliding;
      }
    }
    
    private void UpdateLanding()
    {
      if (masterPlayerController)
      {
        // Get current value.
        float fallTime = masterPlayerController.stateDrivenCharacter.timeFalling;
        
        // Landed?
        if (fallTime < previousFallTime)
        {
          // Post Event:
          AudioEventInterface.PostEvent(landEvent, audioObject, AudioEventInterface.DebugFlags.None);

          // Dispatch:
          landedEvent?.Invoke(previousFallTime);
        }
        // Started falling?
        else if (previousFallTime <= 0f && fallTime > 0f)
        {
          startedFallingEvent?.Invoke();
        }

        // Store for next update.
        previousFallTime = fallTime;
      }
    }
    
    private void UpdateWater()
    {
      bool isUnderwater =
        ShapeManager.IsInside("simple_swimming_zone", GetOwner().transform.position);

      // Did we just start?
      if (isUnderwater && !wasUnderwater)
      {
        wetnessRtpcSetter.SetValue();
      }
      // Did we just stop?
      else if (!isUnderwater && wasUnderwater)
      {
        wetnessRtpcSetter.RevertValue();
      }

      wasUnderwater = isUnderwater;
    }

    private void UpdateLiquidSediment()
    {
      if (!liquidSedimentParameter.IsValid())
      {
        return;
      }
      
      // Make query using own position:
      SedimentPuddle.ClosestNodeQueryInput nodeQueryInput = new SedimentPuddle.ClosestNodeQueryInput()
      {
        queryPosition = GetOwner().transform.position,
        filter = SedimentPuddle.ClosestNodeQueryFilter.FilterWaterNodesOnly,
        queryRange = liquidSedimentQueryRange
      };

      float closestFillAmount = 0f;
      SedimentPuddle.ClosestNodeQueryResult queryResult;
      if (EnvironmentalSedimentSystem.GetClosestPuddleNode(nodeQueryInput, out queryResult))
      {
        // Get node state:
        if (queryResult.puddle.GetNodeDynamicState(queryResult.nodeIndex, out SedimentPuddle.NodeDynamicState nodeState))
        {
          // Have a node. Normalize fill amount.
          closestFillAmount = Mathf.Clamp01(nodeState.fill);
        }
      }

      // Update wwise parameter only if different.
      if (closestFillAmount != previousLiquidSedimentAmount)
      {
        SetRTPC.SetValueWithParameters(closestFillAmount, liquidSedimentParameter, false /*isGlobal*/, audioObject);
      }
      
      // Store for next comparison for change:
      previousLiquidSedimentAmount = closestFillAmount;
    }

    private void UpdateClothingMovement()
    {
      if (!hipsTransform || !rightArmTransform)
      {
        return;
      }

      // Local-space arm position.
      Vector3 armPositionHipRelative = hipsTransform.InverseTransformPoint(rightArmTransform.position);
      
      // Velocity in bone-local space.
      Vector3 armVelocityBoneLocal = (armPositionHipRelative - rightArmLastHipRelativePosition) / Time.deltaTime;

      // RTPC value.
      float armSpeedRtpcValue = MathUtils.RemapClamped(armVelocityBoneLocal.magnitude, armSpeedRange.x,
        armSpeedRange.y, 0f, 1f);      

      // No need to update if we're already the same.
      if (armSpeedRtpcValue != previousArmSpeed)
      {
        // Record for compare.
        previousArmSpeed = armSpeedRtpcValue;
        
        // Set parameter.
        armSpeedParameter.SetValue(audioObject.gameObject, previousArmSpeed);
      }

      // Store for next comparison.
      rightArmLastHipRelativePosition = armPositionHipRelative;
    }

    private void UpdateInteraction()
    {
      if (interactionController)
      {
        // Started first current interaction.
        if (!wasInteracting && interactionController.IsItemInteractionInProgress)
        {
          AudioEventInterface.PostEvent(genericInteractionEvent, audioObject, AudioEventInterface.DebugFlags.None);
        }
        
        wasInteracting = interactionController.IsItemInteractionInProgress;
      }
    }
    
    public override void OnUpdate(float elapsed)
    {
      base.OnUpdate(elapsed);

      // Only update if not paused.
      if (elapsed <= 0)
      {
        return;
      }

      UpdateLocomotionSpeedRTPC();
      
      UpdateSlopeAngleRTPC();

      UpdateWater();

      UpdateLiquidSediment();
      
      UpdateLeanAngleRTPC();

      UpdateInteraction();
    }
    
    public override void OnDebugUpdate(float elapsed)
    {
      base.OnDebugUpdate(elapsed);
      
      // Special case for when projects enters limited edit mode.
      // (i.e. calling Main.Edit())
      // Use debug update in order to update locomotion speed.
      if (GetOwner().disableEntityUpdate)
      {
        UpdateLocomotionSpeedRTPC();
      }
    }

    public override void OnLateUpdate(float elapsed)
    {
      base.OnLateUpdate(elapsed);

      // Only update if not paused.
      if (elapsed <= 0)
      {
        return;
      }

      UpdateSliding();

      UpdateLanding();

      UpdateClothingMovement();

      animationEventFilter.Update();
    }
    #endregion Public Methods
  }
}
