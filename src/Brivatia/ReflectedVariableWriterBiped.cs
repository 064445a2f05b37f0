/*
 * Makes the same source-to-target float transfer as its base class, but fades the written value to
 * zero while the biped is in an excluded situation and back up afterwards. Exclusion comes from a
 * BipedExclusionSet when one is assigned. Otherwise it comes from the situation flags and listed
 * animator states in DeprecatedIsEnabled. currentValue persists between frames and moves toward
 * the source value or zero at a rate set by blendOnOffPeriod. The blended value then goes through
 * the base scale, negate and clamp before it is written.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace brivatia
{
	///<summary>
	///<para> Transfers one value to another. These values are anything we can read and write with the ReflectionUtils</para>
	///<para> This class is specific to biped state</para>
	///</summary>
	public class ReflectedVariableWriterBiped : ReflectedVariableWriterBase
	{
        [Header("New Prefab Exclusion Set")]
        public BipedExclusionSet bipedExclusionSet;

        [Header("Biped Specific Control")]
        public StateDrivenCharacterBase stateDrivenCharacterBase;
		public bool disableDuring180 = true;
		public bool disableDuringSwim = true;
		public bool disableDuringFall = true;
		public bool disableDuringClimb = true;
        public bool disableDuringStates = true;

        [System.Serializable]
        public class StateAddress
        {
            public int layerIndex;
            public string stateName;
        }

        public List<StateAddress> states;
        Animator animator = null;

        public EntityComponentInteractionController interactionController { get { return stateDrivenCharacterBase.interactionController; } }

		/// <summary>
		/// Reported by IsActive. It stays false until a source read succeeds.
		/// </summary>
		bool isActive = false;
		public float blendOnOffPeriod = 0.5f; //in seconds

		float currentValue = 0;

        void OnValidate()
        {
            // Fills in the character from the parent's children when none is assigned, which needs
            // a parent transform.
            if (stateDrivenCharacterBase == null)
            {
                stateDrivenCharacterBase = transform.parent.GetComponentInChildren<StateDrivenCharacterBase>();
            }
            if (disableDuringStates)
            {
                if (states != null)
                {
                    // A list that exists but is empty gets two default 180 states, on layers 6 and
                    // 7.
                    if (states.Count == 0)
                    {
                        StateAddress state = new StateAddress();
                        state.layerIndex = 6;
                        state.stateName = "old_blended_180";
                        states.Add(state);

                        state = new StateAddress();
                        state.layerIndex = 7;
                        state.stateName = "new_blended_180s";
                        states.Add(state);
                    }
                }
            }
        }

		public override bool IsActive 
		{ 
			get { return isActive; }
		}

		bool DeprecatedIsEnabled()
        {
            bool enabled = true;

            // The checks run in order, and each is skipped once an earlier one has disabled, so
            // the first matching situation decides.
            if(enabled && disableDuring180 && stateDrivenCharacterBase.IsPendingRootMotionYaw)
			{
				enabled = false;
			}
			
			if(enabled && disableDuringSwim && stateDrivenCharacterBase.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.Swimming)
			{
				enabled = false;
			}
			
			if(enabled && disableDuringFall && stateDrivenCharacterBase.IsFalling)
			{
				enabled = false;
			}
			
			if(enabled && disableDuringClimb && stateDrivenCharacterBase.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.ClimbingLadder)
			{
				enabled = false;
			}

			if (enabled && disableDuringStates && animator)
			{
                for (int i = 0; i < states.Count; i++)
                {
                    var state = states[i];
                    if (!animator.IsInTransition(state.layerIndex))							//if animator is in transition, we assume it will generate glitches if we disable
                    {
                        float weight = animator.GetLayerWeight(state.layerIndex);
                        if (state.layerIndex == 0 || weight > 0)									//If layer weight isn't 0, we ignore the check (state can be disabled, but don't care because animation won't be used anyway).
                        {
                            //Prefer StringToHash to the string-based variant (they have the same value)
                            int hash = Animator.StringToHash(animator.GetLayerName(state.layerIndex) + "." + state.stateName);

                            // Compares only the layer's current state. The first match disables
                            // and stops the scan.
                            if (animator.GetCurrentAnimatorStateInfo(state.layerIndex).fullPathHash == hash)
                            {
                                enabled = false;
                                break;
                            }
                        }
                    }
                }
			}

			return enabled;
		}

		protected override void OnUpdate(float elapsed)
		{
			bool enabled = true;

            if(bipedExclusionSet != null)
            {
                enabled = !bipedExclusionSet.IsExcluded(stateDrivenCharacterBase, interactionController, animator);
            }
            else
            {
                enabled = DeprecatedIsEnabled();
            }

            // The animator is looked up among the parent's children only after the exclusion test.
            // On the first update the state checks therefore run without it.
            if (animator == null)
            {
                animator = transform.parent.GetComponentInChildren<Animator>();
            }

            float value;
			if(sourceObject && targetObject && GetSourceValue(out value))
			{
				isActive = enabled;
				
				// While excluded the target is zero, so the output fades out instead of cutting
				// off. isActive only changes when the source read succeeds.
				float target = isActive ? value : 0f;
				
				// A period of zero or less snaps straight to the target instead of dividing by it.
				if(blendOnOffPeriod <= 0f)
				{
					currentValue = target;
				}
				else
				{
					// The step is elapsed divided by blendOnOffPeriod, so a larger period
					// blends slower.
					currentValue = Utils.ApproachPerFrame(currentValue, target, elapsed / blendOnOffPeriod);
				}
				
				// The blend happens before scaling, so currentValue stays in source units.
				value = ConvertSourceToTargetValue(currentValue);
				ReflectionUtils.SetAsFloat(targetObject, variableNameTarget, value);
			}
		}
	}
}
