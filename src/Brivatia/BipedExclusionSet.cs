/*
 * Decides from the component's flags whether a character counts as excluded right now. IsExcluded
 * tests, in order, item interaction, a pending root-motion yaw, swimming, falling and ladder
 * climbing. It then optionally checks the current tag or full-path state on animator layers, and
 * returns true on the first match. Tag names are hashed into a cache that OnValidate empties.
 */
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class BipedExclusionSet : MonoBehaviour
	{
		[System.Serializable]
		public class StateAddress
		{
			public int layerIndex;
			public string stateName;
		}

		[Header("Biped Specific Control")]
		public bool disableDuring180 = true;
		public bool disableDuringSwim = true;
		public bool disableDuringFall = true;
		public bool disableDuringClimb = true;

		[Header("Disabled when carrying/dragging/cranking etc")]
		public bool disableDuringItemInteraction = true;

		[Header("Named Animator States")]
		public bool disableDuringStates;
		public List<StateAddress> states;

		[Header("Named Animator Tags")]
		public bool disableDuringTags;
		public List<string> tags;

		/// <summary>
		/// Holds Animator.StringToHash of each entry in tags, in the same order, so index j of both
		/// lists refers to the same tag.
		/// </summary>
		private List<int> hashTags = new List<int>();

		void OnValidate()
		{
			// Emptying the cache makes the next IsExcluded call rehash, because the cache count
			// then differs from tags.Count.
			hashTags.Clear();
		}

		public bool IsExcluded(StateDrivenCharacterBase stateDrivenCharacterBase, EntityComponentInteractionController interactionController, Animator animator)
		{
			// interactionController may be null and is then ignored. stateDrivenCharacterBase is
			// read without a null test.
			if (disableDuringItemInteraction && interactionController && interactionController.IsItemInteractionInProgress)
				return true;

			if (disableDuring180 && stateDrivenCharacterBase.IsPendingRootMotionYaw)
				return true;

			if (disableDuringSwim && stateDrivenCharacterBase.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.Swimming)
				return true;

			if (disableDuringFall && stateDrivenCharacterBase.IsFalling)
				return true;

			if (disableDuringClimb && stateDrivenCharacterBase.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.ClimbingLadder)
				return true;

			if ((disableDuringStates || disableDuringTags) && animator)
			{
				if (disableDuringTags && tags != null && tags.Count > 0)
				{
					if (hashTags.Count != tags.Count)
					{
						hashTags.Clear();
						for (int c = 0; c < tags.Count; c++)
						{
							hashTags.Add(Animator.StringToHash(tags[c]));
						}
					}

					for (int c = 0; c < animator.layerCount; c++)
					{
						float weight = animator.GetLayerWeight(c);
						// Layer 0 is checked whatever its weight. Higher layers with zero weight
						// do not count.
						if (c > 0 && weight <= 0f)
							continue;

						var transParse = animator.GetCurrentAnimatorStateInfo(c);
						int id = transParse.tagHash;

						for (int j = 0; j < tags.Count; j++)
						{
							if (hashTags[j] == id)
							{
								return true;
							}
						}
					}
				}

				if (disableDuringStates)
				{
					for (int c = 0; c < states.Count; c++)
					{
						StateAddress stateAddress = states[c];
						// A layer that is mid-transition is skipped for this entry, so its state
						// does not exclude while it blends in or out.
						if (animator.IsInTransition(stateAddress.layerIndex))
							continue;

						float weight = animator.GetLayerWeight(stateAddress.layerIndex);
						if (stateAddress.layerIndex > 0 && weight <= 0f)
							continue;

						// Unity hashes a full path as LayerName.StateName. For example, layer Base
						// Layer with state Idle gives the hash of Base Layer.Idle. The string is
						// rebuilt on every call.
						int stateHash = Animator.StringToHash(string.Format("{0}.{1}", animator.GetLayerName(stateAddress.layerIndex), stateAddress.stateName));

						var parse = animator.GetCurrentAnimatorStateInfo(states[c].layerIndex);
						int idMatch = parse.fullPathHash;

						if (idMatch == stateHash)
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
