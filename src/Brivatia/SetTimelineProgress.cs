/*
 * A coroutine waits frame by frame until the game and main player are ready. If the reload point
 * test passes, it starts or skips the sequence controller. Then it destroys the component so it
 * acts only once.
 */
using System.Collections;
using UnityEngine;

namespace brivatia
{
    public class SetTimelineProgress : MonoBehaviour
    {
        public bool useForLaterReloadPoints = true;
        public Action action;

        public GameProgressionReloadPoint reloadPoint;

        [Space]
        public BrivatiaSequenceController m_SequenceController;

        IEnumerator Start()
        {
            while (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                yield return null;
            }

            if (ReloadPointValid())
            {
                switch (action)
                {
                    case Action.Start:
                        m_SequenceController.RequestStartPlaying();
                        break;
                    case Action.Stop:
                        m_SequenceController.RequestSkipSequence();
                        break;
                }
            }

            // The component is destroyed even when the test fails, so this instance never reacts
            // to a later reload point.
            Destroy(this);
        }

        /// <summary>
        /// Later mode defers to IsPastReloadPoint. Exact mode requires the active reload point's
        /// name to equal reloadPoint.developerName.
        /// </summary>
        public bool ReloadPointValid()
        {
            if (useForLaterReloadPoints)
            {
                return AppManagerSomerville.singleton.IsPastReloadPoint(reloadPoint);
            }
            else
            {
                return AppManagerSomerville.singleton.GetActiveReloadPointName() == reloadPoint.developerName;
            }
        }

        public enum Action
        {
            Start = 0,
            Stop,
        }

    }
}
