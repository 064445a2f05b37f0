/*
 * Once the game and main player are ready, moves this object every frame onto the zone point
 * closest to the player entity.
 */
using UnityEngine;

namespace brivatia {
	public class DebugClosestPointToJohn : MonoBehaviour {
		[SerializeField] private ZoneBase zone;

		void Update() {
			if (AppManagerSomerville.IsGameAndMainPlayerReady) {
				var otherPos = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position;
				transform.position = zone.GetClosestPoint(otherPos);
			}
		}
	}
}
