using Brivatia;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Allows the designer to setup restrictions on player actions per item. E.g. when dragging
	/// a box the player will not pick it up, may not run and will not interact
	/// </summary>
	public class InteractionDataRestrictions : InteractionData
	{	
		[Header("Path can be left empty if you set restrictToUsersPath and will be set at runtime upon interaction")]
		[Tooltip("Add path restrictions here")]
		[AddButton(AddTo.Self)]
		public RestrictToPath restrictToPath;

        [Header("What restrictions apply when interacting with this item")]
        public List<PlayerStatus.ePlayerAction> restrictedActions;

        [Header("To keep this item on the path the user is on set this and supply a RestrictToPath")]
        public bool restrictToUsersPath = true;

        public bool IsActionRestricted( PlayerStatus.ePlayerAction action )
        {
            // Throws if restrictedActions is null.
            return restrictedActions.Contains( action );
        }

		/// <summary>
		/// Restricts the item to the path the user is currently on, or clears the path
		/// when the user is not on one. Perfect for items being dragged around the world.
		/// </summary>
		public void UpdatePathRestrictions(EntityComponentInteractionController interactionController)
		{
			// Needs the flag, a RestrictToPath and a controller; otherwise the existing path is
			// left unchanged.
			if(restrictToUsersPath && restrictToPath && interactionController)
			{
				// Clearing to null when the user has no path releases the restriction instead of
				// keeping a stale one.
				if(interactionController.IsRestrictedToPathOrZone( out var position, out var path) && path)
				{
					restrictToPath.path = path;
				}
				else
				{
					restrictToPath.path = null;
				}
			}
		}
	}
}
