/*
 * Coordinates a drone's visible behaviour through a single mode value: callers set MasterMode
 * directly or through PlaySequence, Stop and Blink, and OnUpdate applies it. Each update copies
 * the rolling mover's smoothed velocities to the renderer and eases the cleaning light's cone. It
 * also compares the mode with the one seen last frame to fire animator exit and entry transitions.
 * While a sequence plays, it steps the communication animation until that reports completion, then
 * drops back to Idle. Communication power events are relayed so listeners need only subscribe
 * here.
 */
using Brivatia;
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
   public class EntityComponentDroneCore : EntityComponent
   {
      public enum eMode
      {
         None,
         Idle,
         CleaningSediment,
         ScanningPOI,
         PlayingSequence,
         Frozen,
         Sleeping,
      }
      public enum eBlinkStyle
      {
         Once,
         Twice
      }

      public CommunicationSequence CurrentSequence { get; private set; }

      /// <summary>
      /// Read straight from the communication animation, so it reflects the power currently lit.
      /// </summary>
      public CommunicationSequence.Power currentPower => communicationAnimation.currentPower;

      [Space]
      public EntityComponentRollingMover rollingMover;
      public EntityComponentDroneCommunicationAnimation communicationAnimation;

      public DroneRenderer droneRenderer;
      public Animator keyframeSourceAnimator;
      public Animator visualsAnimator;
      public Rigidbody droneRigidbody;
      
      [Header("Transforms for copying from the keyframe animations to the visuals")]
      public Transform keyframeSourceTransform;
      public Transform keyframeTargetTransform;
      
      [Header("Visuals for cleaning/scanning")]
      public GameObject cleaningSedimentVisuals;
      public GameObject scanningPOIVisuals;
      
      [Header("Lights")]
      public Light cleaningLight;
      [MinMax(10f, 180f)]
      public Vector2 cleaningLightAngleRange = new Vector2(27f, 120f);
      public float cleaningLightDefaultAngle = 27f;
      float _targetCleaningLightAngle;
      
      public event System.Action<CommunicationSequence.Power> communicationPowerStarted;
      public event System.Action<CommunicationSequence.Power> communicationPowerFinished;

      void Start()
      {
         communicationAnimation.communicationPowerStarted += OnCommunicationPowerStarted;
         communicationAnimation.communicationPowerFinished += OnCommunicationPowerFinished;
      }
      
      void OnCommunicationPowerStarted(CommunicationSequence.Power communicationPower) { communicationPowerStarted?.Invoke(communicationPower); }
      void OnCommunicationPowerFinished(CommunicationSequence.Power communicationPower) { communicationPowerFinished?.Invoke(communicationPower); }

      /// <summary>
      /// Clamped on write; e.g. 200 becomes 120 with the default range.
      /// </summary>
      public float targetCleaningLightAngle { get => _targetCleaningLightAngle; set => _targetCleaningLightAngle = Mathf.Clamp(value, cleaningLightAngleRange.x, cleaningLightAngleRange.y); }
      void UpdateCleaningLightConeAngle(float deltaTime)
      {
         if (cleaningLight)
         {
            // Outside CleaningSediment the cone returns to cleaningLightDefaultAngle.
            var target = MasterMode == eMode.CleaningSediment? _targetCleaningLightAngle : cleaningLightDefaultAngle;
            // The step per second equals the range width, 93 degrees by default, so a full sweep
            // takes about one second.
            var animSpeed = cleaningLightAngleRange.y - cleaningLightAngleRange.x;
            cleaningLight.spotAngle = Utils.ApproachPerFrame(cleaningLight.spotAngle, target, animSpeed*deltaTime);
         }
      }

      /// <summary>
      /// Setting this does nothing at once; OnUpdate compares it with lastMasterMode, so several
      /// changes between two updates count as one switch from the old mode to the final one.
      /// </summary>
      public eMode MasterMode { get; set; } = eMode.Idle;
      eMode lastMasterMode = eMode.Idle;
      /// <summary>
      /// Set by PlaySequence so a new sequence restarts even when MasterMode was already
      /// PlayingSequence and no switch is seen.
      /// </summary>
      bool restartSequence;
      
      public override void OnUpdate(float deltaTime)
      {
         droneRenderer.velocity = rollingMover.SmoothCurrentVelocity;
         droneRenderer.angularVelocity = rollingMover.SmoothAngularVelocity;
         
         UpdateCleaningLightConeAngle(deltaTime);
         
         bool switched = MasterMode != lastMasterMode;
         if (switched)
         {
            ModeSwitched(lastMasterMode, MasterMode);
            lastMasterMode = MasterMode;
         }
         
         if (MasterMode == eMode.PlayingSequence)
         {
            // switched restarts the sequence from its start. Calling PlaySequence while already
            // playing does not count as a switch, but it also restarts the new sequence from its start.
            bool restart = switched || restartSequence;
            restartSequence = false;
            // The sequence data is read from CurrentSequence every frame, so it must be set before
            // PlayingSequence is entered.
            if (communicationAnimation.UpdateSequence(CurrentSequence.sequence, CurrentSequence.durations, restart, false))
            {
               // If UpdateSequence returns true it means the sequence finished, so we should move back to idle
               MasterMode = eMode.Idle;
            }
         }

         // The Velocity parameter is the mover's speed as a fraction of MaxSpeed; e.g. 2 over a
         // max of 4 gives 0.5.
         visualsAnimator.SetFloat("Velocity", rollingMover.currentVelocity.magnitude / rollingMover.MaxSpeed);
      }
      
      /// <summary>
      /// Undoes the old mode's animator and visual state before applying the new one; None and Idle
      /// have nothing to undo.
      /// </summary>
      void ModeSwitched(eMode lastMode, eMode newMode)
      {
         switch (lastMode)
         {
            case eMode.PlayingSequence:   visualsAnimator.SetTrigger("CommunicationIdle");    break;
            case eMode.Frozen:            visualsAnimator.SetBool("Frozen", false);           break;
            case eMode.Sleeping:          visualsAnimator.SetTrigger("OpenEye");              break;
            case eMode.CleaningSediment:
               visualsAnimator.SetBool("Cleaning", false);
               Utils.EnsureActive(cleaningSedimentVisuals, false);
               break;
            case eMode.ScanningPOI:
               Utils.EnsureActive(scanningPOIVisuals, false);
               break;
         }
         switch (newMode)
         {
            case eMode.Idle:                       break;
            case eMode.PlayingSequence:   visualsAnimator.SetTrigger("CommunicationAskQuestion");   break;
            case eMode.Frozen:            visualsAnimator.SetBool("Frozen", true);                  break;
            case eMode.Sleeping:          visualsAnimator.SetTrigger("CloseEye");                   break;
            case eMode.CleaningSediment:
               visualsAnimator.SetBool("Cleaning", true);
               Utils.EnsureActive(cleaningSedimentVisuals, true);
               break;
            case eMode.ScanningPOI:
               Utils.EnsureActive(scanningPOIVisuals, true);
               break;
         }
      }

      public void PlaySequence(CommunicationSequence powerSequence)
      {
         // A null sequence only posts a message and leaves the mode unchanged.
         if(powerSequence == null)
         {
            DebugManager.PostDebugMessageDialog("Null Sequence", $"Drone {GetOwner().name} has been told to play null Sequence!", "ok");
         }
         else
         {
            CurrentSequence = powerSequence;
            restartSequence = true;
            MasterMode = eMode.PlayingSequence;
         }
      }

      /// <summary>
      /// The switch is applied on the next update, which fires the CommunicationIdle trigger if a
      /// sequence was playing; UpdateSequence then simply stops being called.
      /// </summary>
      public void Stop()
      {
         MasterMode = eMode.Idle;
      }
      
      public bool IsPlaying()
      {
         return MasterMode == eMode.PlayingSequence;
      }
      
      public void Blink(eBlinkStyle style = eBlinkStyle.Once)
      {
         // Blinks are ignored in every mode except Idle.
         if (MasterMode != eMode.Idle)
            return;
         
         switch (style)
         {
            case eBlinkStyle.Once:     visualsAnimator.SetTrigger("Blink");       break;
            case eBlinkStyle.Twice:    visualsAnimator.SetTrigger("BlinkTwice");  break;
         }
      }
      
      void OnDrawGizmos()
      {
      }
   }
}
