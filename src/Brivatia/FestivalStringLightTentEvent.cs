/*
 * Implements the game event interface for a target area and a movable pole, with Update driving
 * UpdateGameEventState once per frame.
 */
using UnityEngine;

namespace brivatia
{
    public class FestivalStringLightTentEvent : MonoBehaviour, IGameEvent
    {
        public ShapeCuboid m_TargetArea;
        public Transform m_MoveablePole;


        public void Complete()
        {
        }

        public void SetToEndState()
        {
        }

        public void SetToStartState()
        {
        }

        public void UpdateGameEventState()
        {
        }

        void Update()
        {
            UpdateGameEventState();
        }
    }
}
