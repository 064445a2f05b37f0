/*
 * Each update, reads one chosen value from the GlobalDebug singleton and writes it into a named
 * float on the target object using reflection. It only runs once the game and main player are
 * ready. When a biped exclusion set is assigned, it asks that set whether the player's current
 * state excludes the value. An excluded value is driven to zero instead of its raw value. The
 * output blends toward that target over blendOnOffPeriod and is converted before it is written.
 */
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Transfer any single value from MainPlayer (GlobalDebug) into a variable
    /// </summary>
    public class MainPlayerVariableWriter : ReflectedVariableWriterBase
    {
        [Header("Source (from MainPlayer)")]
        public GlobalDebug.eVariable variable;

        [Header("Exclusions")]
        public BipedExclusionSet bipedExclusionSet;

        /// <summary>
        /// Cached on the first update that needs it, by searching the player's children, and reused
        /// afterwards. It stays null while no exclusion set is assigned.
        /// </summary>
        private Animator animator;
        /// <summary>
        /// Only updated on frames where a source value was read. Early returns and failed reads
        /// leave the previous value in place.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// Blended output that persists between frames. It starts at 0, so the first frames ramp up
        /// from zero instead of jumping.
        /// </summary>
        private float currentValue;
        public float blendOnOffPeriod = 0.5f;

        public override bool IsActive => isActive;
        public override bool GetSourceValue(out float value) => GlobalDebug.Get().GetAsFloat(variable, out value);

        protected override void OnUpdate(float elapsed)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            EntityPlayer entity = AppManagerSomerville.Helper_PlayerEntity;
            if (entity == null)
                return;

            bool isIncluded = true;

            // check biped-based exclusions
            if (bipedExclusionSet)
            {
                if (animator == null)
                {
                    animator = entity.GetComponentInChildren<Animator>();
                    // With no Animator found yet, the whole update is skipped and nothing is
                    // written this frame. The lookup is tried again next frame.
                    if (animator == null)
                        return;
                }

                isIncluded = !bipedExclusionSet.IsExcluded(
                    AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase,
                    AppManagerSomerville.Helper_PlayerInteractionController,
                    animator);
            }

            // fetch variable if it exists
            float rawValue;
            if (targetObject && GetSourceValue(out rawValue))
            {
                isActive = isIncluded;
                // Exclusion does not cut the output at once. The target becomes 0 and the blend
                // below fades toward it.
                float targetValue = isActive ? rawValue : 0f;

                // A zero or negative period snaps straight to the target, which also keeps the
                // division below from using zero.
                if (blendOnOffPeriod <= 0f)
                {
                    currentValue = targetValue;
                }
                else
                {
                    // The step is elapsed divided by blendOnOffPeriod, so a larger period gives a
                    // slower blend. For example, 0.5 at 0.02 s per frame moves by 0.04 per frame.
                    currentValue = Utils.ApproachPerFrame(currentValue, targetValue, elapsed / blendOnOffPeriod);
                }

                // Conversion happens after blending, so the blend runs in source units and only
                // the final value is converted.
                rawValue = ConvertSourceToTargetValue(currentValue);
                ReflectionUtils.SetAsFloat(targetObject, variableNameTarget, rawValue, false);
            }
        }
    }
}
