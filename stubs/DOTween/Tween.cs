// Stands in for DOTween (DG.Tweening.Tween): the state of a tween that the project's yield instructions
// (src/DG/Tweening/DOTweenCYInstruction.cs) read. Nothing in src/ creates a tween (no DOTween.To, DO* shortcut or
// Sequence call), so no tween ever plays; a Tween only reports its state.

namespace DG.Tweening
{
    public abstract class Tween
    {
        /// <summary>True while the tween is alive (false once it is killed).</summary>
        public bool active;

        /// <summary>True once the tween has started playing.</summary>
        public bool playedOnce;

        /// <summary>The time elapsed in the current loop, in seconds.</summary>
        public float position;

        private int m_CompletedLoops;
        private bool m_IsComplete;

        public int CompletedLoops()
        {
            return m_CompletedLoops;
        }

        public bool IsComplete()
        {
            return m_IsComplete;
        }
    }
}
