/*
 * Effect that plays while the entity currently using a given interaction has its charge power in
 * chosen states. Candidates can be filtered by the interaction's value and by an object that must
 * be active. Without a client, a passing value or the required object, no charge power is found
 * and the effect stays off.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
	public class EffectDefinitionChargePowerInteraction : EffectDefinitionBase
	{
		public enum eMode { AnyInteractionValue, OnlyWhenInteractionFullyOn, OnlyWhenInteractionNotFullyOn, OnlyWhenInteractionFullyOff }

		[Header("The charge power will be taken from the user of this interaction")]
		public CharacterItemInteractionBase interaction;
		public eMode interactionMode;

		[Header("Only active in certain states?")]
		public List<EntityComponentChargePower.State> active;

		[Header("Should we turn off in certain states?")]
		public List<EntityComponentChargePower.State> deactive;

		[Header("Also requires a gameobject to be active too?")]
		public GameObject optionalGameObjectMustBeActive;
		
		public override bool IsWantedActive()
		{
			EntityComponentChargePower chargePower = null;

			if (AppManagerSomerville.IsGameReady && interaction)
			{
				EntityBase entity = interaction.GetCurrentClient();
			
				if (entity)
				{
					// first check for the current value of the interaction
					bool wanted = true;

					if (interactionMode != eMode.AnyInteractionValue)
					{
						float interactionValue = interaction.GetTransmitterData();

						// The comparisons are exact: at value 1 only FullyOn passes; at 0.5
						// FullyOff and FullyOn fail while NotFullyOn passes; FullyOff needs
						// exactly 0.
						if (interactionValue == 1f)
						{
							// need to be at 100%
							wanted = interactionMode == eMode.OnlyWhenInteractionFullyOn;
						}
						else if (interactionMode == eMode.OnlyWhenInteractionFullyOff)
						{
							wanted = interactionValue == 0f;
						}
						else
						{
							// anything below 100%
							wanted = interactionMode == eMode.OnlyWhenInteractionNotFullyOn;
						}
					}

					if (wanted)
					{
						if (!optionalGameObjectMustBeActive || optionalGameObjectMustBeActive.activeInHierarchy)
						{
							chargePower = entity.cached_EntityComponentInteractionController
									.GetEntityComponentChargePowerInUse();
						}
					}
				}
			}

			if (chargePower)
			{
				EntityComponentChargePower.State state = chargePower.CurrentState;
				// An empty active list allows any state, and deactive overrides it, the same rule
				// as in the other charge effects.
				return (active.Count == 0 || active.Contains(state)) && !deactive.Contains(state);
			}
			else
			{
				return false;
			}
		}
	}
}
