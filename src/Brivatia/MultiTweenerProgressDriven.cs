/*
 * Drives the inherited tween from a game-progress marker. While playing, and once the game is
 * ready, anim eases toward 1 when the marker is met and toward 0 otherwise, and then the base
 * class applies it.
 */
using UnityEngine;

namespace brivatia
{
    public class MultiTweenerProgressDriven : MultiTweener
    {
        [Header( "Progress Flags control the animation" )]
        public GameProgressionMarker animationOnProgress;

        public float animationPeriod = 1f; //how long to move to destination

        private float timer; //local timer for animation

        public override void OnUpdate( float elapsed )
        {
            bool shouldAnimate = false;

            if ( Application.isPlaying )
            {
                if ( !AppManagerSomerville.IsGameReady )
                {
                    //wait for game
                    return;
                }

                if ( AppManagerSomerville.singleton.gameStatus.CheckGameProgress( animationOnProgress ) )
                {
                    shouldAnimate = true;
                }
            }

            // The step is elapsed / animationPeriod, so a full sweep takes animationPeriod
            // seconds; outside play mode the target is 0.
            timer = Utils.ApproachPerFrame( timer, shouldAnimate ? 1f : 0f, elapsed / animationPeriod );
            anim = timer;

            base.OnUpdate( elapsed );
        }
    }
}
