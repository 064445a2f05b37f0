using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Yield instructions for use in coroutines that wait on DOTween tween state.
    /// </summary>
    public static class DOTweenCYInstruction
    {
        #region Classes

        /// <summary>
        /// Waits until a Tween has finished playing
        /// </summary>
        public class WaitForCompletion : CustomYieldInstruction
        {
            private readonly Tween t;

            /// <summary>
            /// True while the tween is active, false as soon as it's killed
            /// </summary>
            public override bool keepWaiting => t.active && !t.IsComplete();
            /// <summary>
            /// Waits until a Tween has finished playing
            /// </summary>
            public WaitForCompletion(Tween tween)
            {
                t = tween;
            }
        }

        /// <summary>
        /// Waits until a Tween is rewound </summary>
        public class WaitForRewind : CustomYieldInstruction
        {
            private readonly Tween t;

            /// <summary>
            /// True while the tween is active, false as soon as it's killed
            /// </summary>
            public override bool keepWaiting
            {
                // Waits until the tween has played at least once and is back at position 0 on its
                // first loop; a tween that has not started yet keeps the wait going.
                get { return t.active && (!t.playedOnce || t.position * (t.CompletedLoops() + 1) > 0); }
            }

            /// <summary>
            /// Waits until a Tween is rewound
            /// </summary>
            public WaitForRewind(Tween tween)
            {
                t = tween;
            }
        }

        /// <summary>
        /// Waits until a Tween is killed
        /// </summary>
        public class WaitForKill : CustomYieldInstruction
        {
            private readonly Tween t;

            /// <summary>
            /// True while the tween is active, false as soon as it's killed
            /// </summary>
            public override bool keepWaiting => t.active;
            /// <summary>
            /// Waits until a Tween is killed
            /// </summary>
            public WaitForKill(Tween tween)
            {
                t = tween;
            }
        }

        /// <summary>
        /// Waits until a tween has an elapsed loops higher than the one passed
        /// </summary>
        public class WaitForElapsedLoops : CustomYieldInstruction
        {
            private readonly Tween t;
            private readonly int elapsedLoops;

            /// <summary>
            /// True while the tween is active, false as soon as it's killed
            /// </summary>
            public override bool keepWaiting => t.active && t.CompletedLoops() < elapsedLoops;
            /// <summary>
            /// Waits until a tween has an elapsed loops higher than the one passed
            /// </summary>
            public WaitForElapsedLoops(Tween tween, int elapsedLoops)
            {
                t = tween;
                this.elapsedLoops = elapsedLoops;
            }
        }

        /// <summary>
        /// Waits until a tween has a position higher than the one passed
        /// </summary>
        public class WaitForPosition : CustomYieldInstruction
        {
            private readonly Tween t;
            private readonly float position;

            /// <summary>
            /// True while the tween is active, false as soon as it's killed
            /// </summary>
            public override bool keepWaiting
            {
                // Position is multiplied by completed loops + 1, so the target applies across
                // loops. Example: position 0.5 with one loop done gives 1.0.
                get { return t.active && t.position * (t.CompletedLoops() + 1) < position; }
            }

            /// <summary>
            /// Waits until a tween has a position higher than the one passed
            /// </summary>
            public WaitForPosition(Tween tween, float position)
            {
                t = tween;
                this.position = position;
            }
        }

        /// <summary>
        /// Waits until a tween has started
        /// </summary>
        public class WaitForStart : CustomYieldInstruction
        {
            private readonly Tween t;

            /// <summary>
            /// True while the tween is active, false as soon as it's killed
            /// </summary>
            public override bool keepWaiting => t.active && !t.playedOnce;
            /// <summary>
            /// Waits until a tween has started
            /// </summary>
            public WaitForStart(Tween tween)
            {
                t = tween;
            }
        }

        #endregion
    }
}
