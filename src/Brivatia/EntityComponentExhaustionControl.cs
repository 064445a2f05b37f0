/*
 * Drives a character's exhaustion value and its animator from running speed. On each update it
 * eases a private level toward 1 while the character runs faster than its exhaustion threshold,
 * and toward 0 otherwise. It writes that level to an animator float and fires an exhausted trigger
 * once the level passes 0.9, subject to a retrigger delay. It also reports the game status's
 * player exhaustion as debug text.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentExhaustionControl : EntityComponent
    {
        [Header("To disable player getting exhausted clear this")]
        public bool enableAutoExhaustion;
        [Header("Who is getting exhausted?")]
        public StateDrivenCharacterBase stateDrivenCharacterBase;

        [Header("This curve describes how much energy character loses from running")]
        public AnimationCurve runEnergyBurnRateCurve;
        public float burnRateScale = 1.0f;

        [Header("Period of time the runEnergyCurve is over")]
        public float runCurvePeriod = 8f;

        [Header("This curve describes energy recovery when resting")]
        public AnimationCurve energyRecoveryRateCurve;
        public float recoveryRateScale = 1.0f;

        [Header("Period of time the energyRecoveryRateCurve is over")]
        public float recoveryCurvePeriod = 8f;

        [Header("Character animator exhaustion parameter name")]
        public string animatorParamName = "exhaustion_level";
        public string animatorParamTriggerName = "trigger_exhausted_anim";

        [Header("Time after a previous exhausted time before playing")]
        public float timeBeforeAnimCanRetrigger = 6f;



        bool triggerExhaustedAnim;
        private float energyUsage;
        private float energyUsageLerpRate = 4f;

        /// <summary>
        /// timeSinceActive grows on every update and is zeroed whenever the character is barely
        /// exhausted, falling or not on foot. The trigger therefore needs that many seconds of
        /// on-foot activity at a raised level.
        /// </summary>
        float timeSinceActive;
        float timeSinceInactive;

        private float exhaustionLevel;
        /// <summary>
        /// Damping velocity that Mathf.SmoothDamp carries between calls; it must persist from one
        /// update to the next.
        /// </summary>
        private float velocity;

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            // A missing character and a cleared enable flag both leave the level and the animator
            // untouched.
            if (!stateDrivenCharacterBase)
            {
                return;
            }

            if (!enableAutoExhaustion)
            {
                return;   
            }
            
            float exhaustionTargetAmount = 0f;
            float exhaustionTargetTime;

            if (stateDrivenCharacterBase.currentForwardSpeed > stateDrivenCharacterBase.becomeExhaustedWhenAboveSpeed)
            {
                exhaustionTargetAmount = 1f;
                // The smoothing time shrinks as the level nears its target. Running at level 0.25
                // with runCurvePeriod 8 gives (1-0.25)*8 = 6 s, while resting at 0.25 with
                // recoveryCurvePeriod 8 gives 0.25*8 = 2 s. The 0.1 floor keeps the time positive
                // at both ends.
                exhaustionTargetTime = Mathf.Max(0.1f, (1f - exhaustionLevel) * runCurvePeriod);
            }
            else
            {
                // Mathf.SmoothDamp called without a delta argument uses Time.deltaTime rather than
                // elapsed, and its result is clamped to 0..1.
                exhaustionTargetTime = Mathf.Max(0.1f, exhaustionLevel * recoveryCurvePeriod);
            }

            // Smoothly damp exhaustion level
            exhaustionLevel = Mathf.Clamp01(Mathf.SmoothDamp(exhaustionLevel, exhaustionTargetAmount, ref velocity, exhaustionTargetTime));

            // Calc whether exhausted and when
            if (exhaustionLevel > 0.9f && timeSinceActive > timeBeforeAnimCanRetrigger)
            {
                // Requires a level above 0.9 and timeSinceActive past timeBeforeAnimCanRetrigger
                // (6 s by default). Zeroing the counter makes the next trigger wait another full
                // delay.
                stateDrivenCharacterBase.ikManager.owningAnimator.SetTrigger(animatorParamTriggerName);
                timeSinceActive = 0;
                triggerExhaustedAnim = true;
            }

            // Runs after the trigger check, so on this update it only delays later triggers;
            // afterwards the counter restarts from this update's elapsed.
            if (exhaustionLevel < 0.1 || stateDrivenCharacterBase.IsFalling || stateDrivenCharacterBase.CurrentHighLevelAction != StateDrivenCharacterBase.eHighLevelAction.OnFoot)
            {
                timeSinceActive = 0f;
            }

            // Also if you reduce running speed, optimize for NOT playing exhausted by resetting the pending trigger
            if (exhaustionLevel < 0.1f && triggerExhaustedAnim && stateDrivenCharacterBase.ikManager.owningAnimator.GetBool(animatorParamTriggerName))
            {
                // A trigger still pending in the animator is cleared once the level drops under
                // 0.1, so a trigger this component set does not play late.
                stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animatorParamTriggerName);
                triggerExhaustedAnim = false;
            }
            
            timeSinceActive += elapsed;
            stateDrivenCharacterBase.ikManager.owningAnimator.SetFloat(animatorParamName, this.exhaustionLevel);
        }

        /// <summary>
        /// Lowers the shared player exhaustion by delta, clamped to 0..1, and writes it back only
        /// when the value actually changes.
        /// </summary>
        private void UpdateEnergy(float delta)
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                float newEnergyLevel = Mathf.Clamp(AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.exhaustionLevel - delta, 0f, 1f);
                if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.exhaustionLevel != newEnergyLevel)
                {
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.exhaustionLevel = newEnergyLevel;
                }
            }
        }

        public override bool GetDebug(out string text)
        {
            text = "";

            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                float exhaustion = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.exhaustionLevel * 100f;
                // Both values are shown as whole percentages truncated by the int cast; for
                // example, 0.456 shows as 45.
                text = string.Format("{0}% {1}%", (int)(energyUsage * 100), (int)exhaustion);
            }

            // Without a ready game and player, the text stays empty and gets no prefix.
            if (!string.IsNullOrEmpty(text))
            {
                text = string.Format("Exhaustion:[{0}]", text);
                return true;
            }
            
            return true;
        }
    }
}
