/*
 * Council variant of the drone communication animation that drives three drone renderers, one per
 * charge colour, each with its own smoothed brightness. SetBrightness raises only the renderer
 * matching currentPower and returns the other two to defaultBrightness. The base class's
 * OnLateUpdate then calls AnimateBrightness to ease every renderer toward its target.
 */
using Brivatia;
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    public class EntityComponentCouncilCommunicationAnimation : EntityComponentDroneCommunicationAnimation
    {
        public Brivatia.DroneRenderer blueDroneRenderer;
        public Brivatia.DroneRenderer redDroneRenderer;
        public Brivatia.DroneRenderer purpleDroneRenderer;
        
        float currentBrightnessBlue;
        float currentBrightnessRed;
        float currentBrightnessPurple;
        
        float targetBrightnessBlue;
        float targetBrightnessRed;
        float targetBrightnessPurple;
        
        float brightnessBlendVelocityBlue;
        float brightnessBlendVelocityRed;
        float brightnessBlendVelocityPurple;
        
        /// <summary>
        /// base.Start runs first so the animator layers and currentPower are set up; all three
        /// channels then start at rest on the default.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            currentBrightnessBlue = defaultBrightness;
            currentBrightnessRed = defaultBrightness;
            currentBrightnessPurple = defaultBrightness;
            targetBrightnessBlue = defaultBrightness;
            targetBrightnessRed = defaultBrightness;
            targetBrightnessPurple = defaultBrightness;
            brightnessBlendVelocityBlue = 0;
            brightnessBlendVelocityRed = 0;
            brightnessBlendVelocityPurple = 0;
        }

        /// <summary>
        /// Every call first returns all targets to default, so a power change moves the highlight
        /// instead of leaving the previous colour lit. Example: with currentPower RedCharge and
        /// target 5, red aims at 5 while blue and purple ease back to 1. With currentPower None,
        /// all three stay at default.
        /// </summary>
        protected override void SetBrightness(float target)
        {
            targetBrightnessBlue = defaultBrightness;
            targetBrightnessRed = defaultBrightness;
            targetBrightnessPurple = defaultBrightness;
            
            switch (currentPower)
            {
                case CommunicationSequence.Power.BlueCharge:
                    targetBrightnessBlue = target;
                    break;
                case CommunicationSequence.Power.RedCharge:
                    targetBrightnessRed = target;
                    break;
                case CommunicationSequence.Power.PurpleCharge:
                    targetBrightnessPurple = target;
                    break;
            }
        }
        
        protected override void ResetBrightness()
        {
            targetBrightnessBlue = defaultBrightness;
            targetBrightnessRed = defaultBrightness;
            targetBrightnessPurple = defaultBrightness;
        }
        
        /// <summary>
        /// Each colour keeps its own velocity so the three eases don't disturb one another; all
        /// three renderers are written every late update, so all three references must be assigned.
        /// </summary>
        protected override void AnimateBrightness(float deltaTime)
        {
            AnimateBrightnessValue(deltaTime, ref currentBrightnessBlue, targetBrightnessBlue, ref brightnessBlendVelocityBlue);
            AnimateBrightnessValue(deltaTime, ref currentBrightnessRed, targetBrightnessRed, ref brightnessBlendVelocityRed);
            AnimateBrightnessValue(deltaTime, ref currentBrightnessPurple, targetBrightnessPurple, ref brightnessBlendVelocityPurple);
            
            blueDroneRenderer.communicationBrightnessModifier = currentBrightnessBlue;
            redDroneRenderer.communicationBrightnessModifier = currentBrightnessRed;
            purpleDroneRenderer.communicationBrightnessModifier = currentBrightnessPurple;
        }
        
        /// <summary>
        /// SmoothDamp with no speed cap gets close to the target in about brightnessBlendDuration,
        /// 0.1 s by default, stepping by the caller's deltaTime.
        /// </summary>
        void AnimateBrightnessValue(float deltaTime, ref float current, float target,
            ref float velocity)
        {
            current = Mathf.SmoothDamp(current, target, ref velocity, brightnessBlendDuration, float.PositiveInfinity, deltaTime);
        }
    }
}
