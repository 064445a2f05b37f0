/*
 * A spawnable item whose spawn handling defers to the base class and whose Update only fetches the
 * player transform once the game and main player are ready.
 */
using UnityEngine;

namespace brivatia
{
    public class ChasingDrone : SpawnableItem
    {
        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
        }

        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            var player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
        }
    }
}
