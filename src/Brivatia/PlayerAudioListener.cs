using Brivatia;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Listener that follows the player's PositionTracker.
    /// </summary>
    public class PlayerAudioListener : Brivatia.ViewRelativeAudioListener
    {
        private void OnValidate()
        {
        }

        protected override void OnUpdate()
        {
            // Only update when game is ready, game initialisation disables MainPlayerEntity which disables PositionTracker transform
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // Re-read every frame because the player entity can be replaced.
                if (AppManagerSomerville.Helper_PlayerEntity)
                    followTransform = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;

                base.OnUpdate();
            }
        }
    }
}
