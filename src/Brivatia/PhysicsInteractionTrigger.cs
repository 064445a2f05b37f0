using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// This script will disable physic elements until an interaction
	/// is used or a new item is spawned.
	/// Useful for items in the level waiting to be the item of focus (e.g. in the pigs bath
	/// level)
	/// </summary>
	public class PhysicsInteractionTrigger : MonoBehaviour
	{
		public enum eType
		{
			None,
			BecomeNonInteractablePhysicsItem
		}

		[Header("When does this transformation occur - leave blank to trigger on activate")]
		public ZoneBase zone;

		[Header("CharacterItemInteractionBase item or spawner")]
		public Object target;

		CharacterItemInteractionBase interaction;

		void Update()
		{		
			// Waits until the game is ready and unpaused, and resolves the target lazily until it
			// exists.
			if (!AppManagerSomerville.IsGameReadyAndNotPausedOrShuttingDown)
            {                    
                return;
            }		
            if (interaction == null)
            {				
                interaction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(target);

				if (!interaction)
				{
					return;
				}																				
			}

			// No activating if someone is using it...
			if (interaction.IsInUse)
			{
				return;
			}

			// No zone means trigger right away once the item is free.
			if (zone == null || zone.IsInside(interaction.OurPosition))
			{		
				OnTrigger();
			}
		}

		void OnTrigger()
		{
			// Only want this to happen once.
			enabled = false;

			// put physics into non interactable state
			var rigidBody = interaction.GetComponentInChildren<Rigidbody>();

			if (rigidBody)
			{
				// Physics takes over: non-kinematic, with gravity, and woken so it falls at once.
				rigidBody.isKinematic = false;
				rigidBody.useGravity = true;
				rigidBody.WakeUp();
			}

			// turn off some features like velocity restrictions
			var remove = new List<MonoBehaviour>();

			// Any component not found is null and skipped in the loop.
			remove.Add(interaction.GetComponentInChildren<RestrictToPath>());
			remove.Add(interaction.GetComponentInChildren<TrackItem>());
			remove.Add(interaction.GetComponentInChildren<SimpleSliderComponent>());
			remove.Add(interaction.GetComponentInChildren<FloorTraveller>());

			for (int i = 0; i < remove.Count; i++)
			{
				if (remove[i])
				{
					remove[i].enabled = false;
				}
			}
		}
	}
}
