/*
 * Animates a drone's charge-colour communication. A caller invokes UpdateSequence each frame with
 * lists of powers and durations, and a state machine steps through an intro, then a light-in, hold
 * and light-out for each power, then an outro. Along the way it sets one animator layer weight per
 * colour and starts or stops the matching particles. OnUpdate separately blends the shared
 * Communication layer in or out, and the sequence waits on the communicationEnabled flag that this
 * blend sets. OnLateUpdate eases the renderer's brightness toward the target the sequence chose,
 * and the two events report each power as it begins and ends.
 */
using Brivatia;
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
   public class EntityComponentDroneCommunicationAnimation : EntityComponent
   {
      public Animator visualsAnimator;
      public DroneRenderer droneRenderer;
      
      public DroneCommunicationStates droneCommunicationStates;
      public AnimationCurve communicationModeBlendIn;
      public AnimationCurve communicationModeBlendOut;
      public AnimationCurve tickBlendIn;
      public AnimationCurve tickBlendOut;

      public ParticleSystem redParticleSystem;
      public ParticleSystem blueParticleSystem;
      public ParticleSystem purpleParticleSystem;
      
      public CommunicationSequence.Power currentPower;
      
      /// <summary>
      /// Scales sequence time for repeating players: at 3, every blend and hold passes three times
      /// faster.
      /// </summary>
      public float repeatingPlayerSpeed = 3f;
      public float repeatingPlayerBrightnessMultiplier = 0.25f;
      public float lastPowerBrightnessMultiplier = 5f;
      
      protected float defaultBrightness = 1f;
      protected float brightnessBlendDuration = 0.1f;
      /// <summary>
      /// Hold length per duration unit; Start replaces it from droneCommunicationStates when one is
      /// assigned.
      /// </summary>
      float tickDuration = 0.5f;
      
      enum eSequenceMode
      {
         Idle,
         Intro,
         LightIntro,
         LightTick,
         LightOutro,
         Outro
      }
      eSequenceMode SequenceMode { get; set; }
      float communicationBlendTimer;
      float timer;
      int index;
      float lightBlendAnim;
      float currentBrightness;
      float targetBrightness;
      float brightnessBlendVelocity;
      /// <summary>
      /// enableCommunication is the requested state; communicationEnabled becomes true only when
      /// the blend-in completes and false when the blend-out completes.
      /// </summary>
      bool enableCommunication;
      bool communicationEnabled;
      
      int visualsAnimatorCommunicationLayer;
      int visualsAnimatorBlueChargeLayer;
      int visualsAnimatorRedChargeLayer;
      int visualsAnimatorPurpleChargeLayer;
      
      public event System.Action<CommunicationSequence.Power> communicationPowerStarted;
      public event System.Action<CommunicationSequence.Power> communicationPowerFinished;
      
      protected virtual void Start()
      {
         if (droneCommunicationStates != null)
         {
            tickDuration = droneCommunicationStates.m_QuestionState_SequenceTickDurationMultiplier;
         }
         // Layer indices are cached once, so the animator needs layers with these names.
         visualsAnimatorCommunicationLayer = visualsAnimator.GetLayerIndex("Communication");
         visualsAnimatorBlueChargeLayer = visualsAnimator.GetLayerIndex("BlueCharge");
         visualsAnimatorRedChargeLayer = visualsAnimator.GetLayerIndex("RedCharge");
         visualsAnimatorPurpleChargeLayer = visualsAnimator.GetLayerIndex("PurpleCharge");
         
         communicationBlendTimer = 0f;
         brightnessBlendVelocity = 0f;
         currentBrightness = 1f;
         targetBrightness = 1f;
         currentBrightness = defaultBrightness;
         currentPower = CommunicationSequence.Power.None;
      }
      
      public override void OnUpdate(float deltaTime)
      {
         UpdateCommunicationLayer(deltaTime);
      }

      public override void OnLateUpdate(float deltaTime)
      {
         AnimateBrightness(deltaTime);
      }
      
      /// <summary>
      /// Returns true on the frame the outro finishes. sequence must be non-empty, since Intro
      /// reads sequence[0], and durations needs an entry for every index of sequence. Timing uses
      /// Time.deltaTime, not the deltaTime passed to OnUpdate.
      /// </summary>
      public bool UpdateSequence(CommunicationSequence.Power[] sequence, float[] durations, bool startSequence, bool isRepeatingPlayer)
      {
         bool complete = false;

         if (startSequence)
         {
            // Restarting mid-sequence first reports the interrupted power as finished.
            if (currentPower != CommunicationSequence.Power.None)
            {
               communicationPowerFinished?.Invoke(currentPower);
            }
            
            index = 0;
            timer = 0f;
            SequenceMode = eSequenceMode.Intro;
            currentPower = CommunicationSequence.Power.None;
         }
         
         var speedToPlayAt = isRepeatingPlayer?repeatingPlayerSpeed:1f;
         timer += Time.deltaTime * speedToPlayAt;
         float lightIntensity = 0f;

         // Computed before the switch, so during LightIntro it refers to the power being lit.
         bool isLastPowerInSequence = index == sequence.Length - 1;
         
         switch (SequenceMode)
         {
            case eSequenceMode.Intro:
               lightIntensity = 0f;
               // Called every frame in Intro but acts only on the first call; the sequence waits
               // here until the Communication layer has fully blended in.
               StartCommunication();
               ResetBrightness();
               
               if (communicationEnabled)
               {
                  currentPower = sequence[index];
                  communicationPowerStarted?.Invoke(currentPower);
                  SequenceMode = eSequenceMode.LightIntro;
                  timer = 0f;
               }
               break;
            
            case eSequenceMode.LightIntro:
               lightIntensity = timer / CurveDuration(tickBlendIn);
               
               // Repeating players dim to 0.25 of default and the last power of a non-repeating
               // sequence is boosted to 5 times default. Other powers keep the default left by
               // Intro or by the previous LightOutro.
               if (isRepeatingPlayer)
               {
                  SetBrightness(defaultBrightness * repeatingPlayerBrightnessMultiplier);
               }
               else if (isLastPowerInSequence)
               {
                  SetBrightness(defaultBrightness * lastPowerBrightnessMultiplier);
               }
               
               // Once the in-curve has run its full span, particles start (not for repeating
               // players) and the matching animation restarts from time zero.
               if (lightIntensity > 1f)
               {
                  lightIntensity = 1f;
                  
                  ToggleParticles(currentPower, !isRepeatingPlayer);
                  ResetCommunicationAnimationTime(isRepeatingPlayer);
                  
                  SequenceMode = eSequenceMode.LightTick;
                  timer = 0f;
               }
               break;

            case eSequenceMode.LightTick:
               lightIntensity = 1f;
               // Hold time scales the sequence's duration by tickDuration; e.g. duration 2 with
               // tickDuration 0.5 holds 1 s of sequence time, about 0.33 s of real time for a
               // repeating player at speed 3.
               var currentTime = durations[index]*tickDuration;
               if (timer >= currentTime)
               {
                  ToggleParticles(currentPower, false);
                  SequenceMode = eSequenceMode.LightOutro;
                  timer = 0f;
               }
               break;

            case eSequenceMode.LightOutro:
               // Intensity falls from 1 to 0 over the out-curve's span.
               lightIntensity = 1f - (timer / CurveDuration(tickBlendOut));
               ResetBrightness();

               if (lightIntensity < 0f)
               {
                  lightIntensity = 0f;
                  
                  // Moves to the next power without passing back through Intro, so the
                  // Communication layer stays up between powers.
                  index++;
                  
                  communicationPowerFinished?.Invoke(currentPower);
                  if (index < sequence.Length)
                  {
                     currentPower = sequence[index];
                     communicationPowerStarted?.Invoke(currentPower);
                     SequenceMode = eSequenceMode.LightIntro;
                  }
                  else
                  {
                     currentPower = CommunicationSequence.Power.None;
                     SequenceMode = eSequenceMode.Outro;
                  }
                  
                  timer = 0f;
               }
               break;

            case eSequenceMode.Outro:
               lightIntensity = 0f;
               // Waits here until the Communication layer has blended out; StopCommunication
               // raises communicationPowerFinished with currentPower, which is already None at
               // this point.
               StopCommunication();
               if (!communicationEnabled)
               {
                  ToggleParticles(currentPower, false);
                  currentPower = CommunicationSequence.Power.None;
                  timer = 0f;
                  complete = true;
               }
               break;
         }
         
         // LightOutro evaluates the out-curve at 1 - intensity so it plays forward from its first
         // key, while other modes use the in-curve. Only the current power's layer receives this
         // weight and the others are zeroed, so at most one charge layer is visible.
         lightBlendAnim = SequenceMode == eSequenceMode.LightOutro ?
            EvaluateCurveNormalised(tickBlendOut, 1f - lightIntensity) :
            EvaluateCurveNormalised(tickBlendIn, lightIntensity);
         
         visualsAnimator.SetLayerWeight(visualsAnimatorBlueChargeLayer, currentPower == CommunicationSequence.Power.BlueCharge ? lightBlendAnim : 0f);
         visualsAnimator.SetLayerWeight(visualsAnimatorRedChargeLayer, currentPower == CommunicationSequence.Power.RedCharge ? lightBlendAnim : 0f);
         visualsAnimator.SetLayerWeight(visualsAnimatorPurpleChargeLayer, currentPower == CommunicationSequence.Power.PurpleCharge ? lightBlendAnim : 0f);
         
         return complete;
      }

      protected virtual void SetBrightness(float target)
      {
         targetBrightness = target;
      }
      
      protected virtual void ResetBrightness()
      {
         targetBrightness = defaultBrightness;
      }
      
      protected virtual void AnimateBrightness(float deltaTime)
      {
         // The velocity field carries between frames so the ease stays continuous when the target
         // changes.
         currentBrightness = Mathf.SmoothDamp(currentBrightness, targetBrightness, ref brightnessBlendVelocity, brightnessBlendDuration, Mathf.Infinity, deltaTime);
         droneRenderer.communicationBrightnessModifier = currentBrightness;
      }
      
      //Communication animation
      public void StartCommunication()
      {
         // Acts only on a stop-to-start request: the blend timer restarts and communicationEnabled
         // is cleared, so UpdateCommunicationLayer runs the blend-in from the curve's start even
         // if a blend-out was still in progress.
         if (!enableCommunication)
         {
            if (communicationEnabled)
            {
               communicationEnabled = false;
            }

            communicationBlendTimer = 0f;
            enableCommunication = true;
         }
      }
      public void StopCommunication()
      {
         // Acts only on a start-to-stop request, restarting the blend timer for the blend-out.
         if (enableCommunication)
         {
            communicationBlendTimer = 0f;
            enableCommunication = false;
            communicationPowerFinished?.Invoke(currentPower);
         }
      }

      void UpdateCommunicationLayer(float deltaTime)
      {
         // The timer runs in every state, and StartCommunication and StopCommunication zero it, so
         // it measures time since the last request.
         communicationBlendTimer += deltaTime;
         
         if (enableCommunication) //Blend In
         {
            if (!communicationEnabled)
            {
               // Normalised blend-in progress; past 1 it clamps and marks the layer fully in,
               // after which the weight is no longer written.
               float time = communicationBlendTimer / CurveDuration(communicationModeBlendIn);
               if (time > 1f)
               {
                  time = 1f;
                  communicationEnabled = true;
               }
               
               float blend = EvaluateCurveNormalised(communicationModeBlendIn, time);
               visualsAnimator.SetLayerWeight(visualsAnimatorCommunicationLayer, blend);
            }
         }
         else //Blend Out
         {
            if (communicationEnabled)
            {
               // Progress runs from 1 down to 0, and the curve is evaluated at 1 - time so the
               // blend-out curve plays forward from its first key.
               float time = 1f - (communicationBlendTimer / CurveDuration(communicationModeBlendOut));
               if (time < 0f)
               {
                  time = 0f;
                  communicationEnabled = false;
               }
               
               float blend = EvaluateCurveNormalised(communicationModeBlendOut, 1f - time);
               visualsAnimator.SetLayerWeight(visualsAnimatorCommunicationLayer, blend);
            }
         }
      }

      void ResetCommunicationAnimationTime(bool isRepeatingPlayer)
      {
         if (isRepeatingPlayer)
         {
            // Restarts the state at normalised time 0 on the Communication layer, so each power
            // replays the animation from its beginning.
            visualsAnimator.Play("RepeatingResponse", visualsAnimatorCommunicationLayer, 0f);
         }
         else
         {
            visualsAnimator.Play("AskingQuestion", visualsAnimatorCommunicationLayer, 0f);
         }
      }
      
      void ToggleParticles(CommunicationSequence.Power power, bool enable)
      {
         // Power None matches no system, so nothing is toggled; Play and Stop are only called when
         // the playing state actually changes.
         ParticleSystem sys = null;
         if (power == CommunicationSequence.Power.BlueCharge) sys = blueParticleSystem;
         if (power == CommunicationSequence.Power.RedCharge) sys = redParticleSystem;
         if (power == CommunicationSequence.Power.PurpleCharge) sys = purpleParticleSystem;
         
         if (sys != null)
         {
            if (enable && !sys.isPlaying)
            {
               sys.Play();
            }
            if (!enable && sys.isPlaying)
            {
               sys.Stop();
            }
         }
      }
      
      static float EvaluateCurveNormalised(AnimationCurve curve, float t)
      {
         // Maps t from 0..1 onto the curve's key-time span; e.g. keys from 0.2 to 1.2 with t = 0.5
         // evaluate at 0.7. The curve needs at least one key.
         t = Unity.Mathematics.math.lerp(curve[0].time, curve[curve.length-1].time, t);
         return curve.Evaluate(t);
      }
      
      static float CurveDuration(AnimationCurve curve)
      {
         // Time between the first and last key, used as the length of each blend.
         return curve[curve.length-1].time - curve[0].time;
      }
   }
}
