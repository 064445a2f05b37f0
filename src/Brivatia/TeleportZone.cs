/*
 * Moves the player to a destination transform when the player is inside the zone and facing the
 * same way as the zone. Optional flags keep chosen axes of the player's own position.
 */
using UnityEngine;
namespace brivatia
{
	[RequireComponent(typeof(ZoneBase))]
	public class TeleportZone : MonoBehaviour
	{
		[SerializeField] ZoneBase zone;
		[SerializeField] Transform destination;
		[SerializeField] bool ignoreX = false, ignoreY = false, ignoreZ = false;

        private void Update()
        {
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
				return;

			Transform player = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform;
            
			// A positive dot between the player's forward and the zone's forward means a player
			// leaving the zone backwards is not moved.
			if (zone.IsInside(player.position) && Vector3.Dot(player.forward, transform.forward) > 0)
            {
				Vector3 newPosition = destination.position;

				// Each ignore flag keeps the player's own coordinate on that axis, for example
				// keeping height over a sloped floor.
				if (ignoreX)
					newPosition.x = player.position.x;

                if (ignoreY)
                    newPosition.y = player.position.y;

                if (ignoreZ)
                    newPosition.z = player.position.z;

                player.position = newPosition;
            }
        }

		void OnValidate()
		{
			// Editor-time fill-in: if no zone is assigned, the first ZoneBase on this object or
			// its children is used.
			if (!zone)
				zone = GetComponentInChildren<ZoneBase>();
		}
	}
}
