/*
 * Maps a few character states to animator layers. Each layer blends toward the larger of a
 * script-set weight and a point-of-interest weight. SetState and SetStateFromPOI store those
 * weights, and SetState can also scale the character's walk and run speed. OnUpdate smooths each
 * layer's current weight with separate in and out periods, then writes the layer weight and,
 * optionally, a float parameter with the layer's name. Layer indices are resolved in OnReset, so
 * no layer is driven until that has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace brivatia
{
    public class EntityComponentAnimationLayers : EntityComponent
    {
        public enum eState
        {
            None,
            Injured,
            Nervous,
            Scared,
            Woken_Up,
        }

        [Serializable]
        public class AnimLayer
        {
            /// <summary>
            /// new eState() is None, which GetState callers never match.
            /// </summary>
            public eState animLayer = new eState();
            public string layerName;
            [HideInInspector]
            public int layerIndex = 0;
            [HideInInspector]
            public float currentWeight = 0.0f;
            [HideInInspector]
            public float currentVelocity = 0;
            [Range(0.0f, 1.0f)]
            public float wantedWeight = 0.0f;
            /// <summary>
            /// Has no range limit and is not cleared by DoReset; OnUpdate clamps the final weight
            /// to 0..1.
            /// </summary>
            public float poiWantedWeight = 0.0f;
            public bool overridesSpeed = false;
            [ConditionalHide("overridesSpeed")]
            [Range(0.0f, 1.1f)]
            public float speed = 0;

            public float transitionInPeriod = 0.2f;
            public float transitionOutPeriod = 0.2f;

            /// <summary>
            /// Turned off in OnOwnerInitialised when the animator has no float parameter named
            /// after the layer.
            /// </summary>
            public bool setAnimParameter = true;
        }

        public List<AnimLayer> animStateLayerLists;

        private Animator animator;
        private StateDrivenCharacterBase stateDrivenCharacterbase;

        /// <summary>
        /// Clears only the script-set targets; current weights and POI weights stay, so layers fade
        /// out from where they are.
        /// </summary>
        private void DoReset()
        {
            foreach (AnimLayer animState in this.animStateLayerLists)
            {
                animState.wantedWeight = 0.0f;
            }
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            animator = _owner.GetComponentInChildren<Animator>();
            stateDrivenCharacterbase = _owner.GetComponentInChildren<StateDrivenCharacterBase>();

            if (animStateLayerLists != null && animator)
            {
                foreach (AnimLayer layer in animStateLayerLists)
                {
                    float ignoreThis;
                    // The value read is discarded; only whether the lookup succeeds matters.
                    if (layer.setAnimParameter && !SomervilleUtils.AnimatorGetFloat(animator, layer.layerName, out ignoreThis))
                    {
                        layer.setAnimParameter = false;
                    }
                }
            }

            DoReset();
        }

        /// <summary>
        /// Returns the first layer with a matching state, so later duplicates are never reached.
        /// Returns null while there is no animator.
        /// </summary>
        public AnimLayer GetState(eState animState)
        {
            if (animStateLayerLists != null && animator)
            {
                foreach (AnimLayer layer in this.animStateLayerLists)
                {
                    if ( layer.animLayer == animState ) 
                    {
                        return layer;
                    }
                }
            }

            return null;
        }

        public void SetStateFromPOI( eState animState, float poiWeight )
        {
            // None is filtered out here, so it never matches a layer whose state was left at None.
            AnimLayer anim = (animState == eState.None) ? null : GetState(animState);
            if (anim != null)
            {
                anim.poiWantedWeight = poiWeight;
            }
        }

        public bool SetState(eState animState, float wantedWeight)
        {
            AnimLayer anim = (animState == eState.None) ? null : GetState(animState);
            if (anim != null)
            {
                anim.wantedWeight = wantedWeight;

                if (anim.overridesSpeed && stateDrivenCharacterbase)
                {
                    float baseSpeed = stateDrivenCharacterbase._runTargetSpeed;
                    float speed = Utils.RangeToRange(wantedWeight, 0, 1, baseSpeed, anim.speed);
                    speed = stateDrivenCharacterbase.GetClosestValidSpeed(speed);

                    // The ratio of the derived speed to the run target speed, and 0 when the base
                    // is zero to avoid dividing by zero. For example, base 4 and speed 2 give 0.5,
                    // applied to both the walk and run multipliers.
                    float ratio = baseSpeed == 0 ? 0 : speed / baseSpeed;

                    stateDrivenCharacterbase.userdefWalkSpeedMultiplier = ratio;
                    stateDrivenCharacterbase.userdefRunSpeedMultiplier = ratio;
                }

                // True means a layer was found, whether or not the speed was changed.
                return true;
            }

            return false;
        }

        public override void OnReset()
        {
            DoReset();

            if (animStateLayerLists != null && animator)
            {
                foreach (AnimLayer layer in this.animStateLayerLists)
                {
                     // Re-resolved on every reset, so an animator change is picked up here and not
                     // in OnUpdate.
                     layer.layerIndex = SomervilleUtils.AnimatorGetLayerIndex(animator, layer.layerName);
                }
            }
        }

        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
        }

        public override void OnUpdate(float elapsed)
        {
            //update layers from state
            foreach (AnimLayer animState in this.animStateLayerLists)
            {
                if( animState.layerIndex > 0 )
                {
                    // For example, a wantedWeight of 0.3 and a poiWantedWeight of 0.8 give a
                    // target of 0.8.
                    float wantedWeight = Mathf.Max(animState.wantedWeight, animState.poiWantedWeight);

                    if (!Mathf.Approximately(wantedWeight, animState.currentWeight))
                    {
                        // Rising, or equal, uses the in period; falling uses the out period.
                        float transitionPeriod = (animState.currentWeight <= wantedWeight)
                                    ? animState.transitionInPeriod
                                    : animState.transitionOutPeriod;

                        animState.currentWeight = Mathf.SmoothDamp(
                                    animState.currentWeight, 
                                    wantedWeight, 
                                    ref animState.currentVelocity,
                                    transitionPeriod
                                );
                    }

                    // SmoothDamp only nears its target, so a near-zero value is snapped to 0 to
                    // switch the layer fully off.
                    if (Mathf.Approximately(animState.currentWeight, 0f)) animState.currentWeight = 0;

                    animator.SetLayerWeight(
                             animState.layerIndex, Mathf.Clamp01(animState.currentWeight)
                         );

                    if (animState.setAnimParameter)
                    {
                        animator.SetFloat(animState.layerName, Mathf.Clamp01(animState.currentWeight));
                    }
                }
            }
        }
    }
}
