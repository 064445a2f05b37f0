/*
 * Draws an entity's navigation route each frame. The owner's NavMeshAgent path corners become the
 * trail, with a yellow arrow down onto each corner and a red arrow onto the final target. The
 * trail is hidden whenever no owner, NavMeshUser or agent is present.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace brivatia
{
    public class DebugTrailMakerEntity : DebugTrailMaker
    {
        protected EntityBase owner;


        /// <summary>
        /// Replaces the base buildNow behaviour entirely.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            OnUpdateAI();
        }

        public void SetOwner(EntityBase _owner)
        {
            owner = _owner;
        }

        void OnUpdateAI()
        {
            bool visible = false;
            if (owner)
            {
                NavMeshUser navMeshUser = owner.NavMeshUser;
                if (navMeshUser != null)
                {
                    if (navMeshUser.GetFinalTargetInUse(out Vector3 targetPosition))
                    {
                        // The arrow starts one unit above the target and points down to it.
                        DebugManager.DrawArrow(targetPosition + Vector3.up, targetPosition, Color.red, 0f);
                    }

                    NavMeshAgent navMeshAgent = navMeshUser.NavMeshAgent;
                    if (navMeshAgent)
                    {
                        List<Vector3> positions = new List<Vector3>();

                        for (int i = 0; i < navMeshAgent.path.corners.Length; ++i)
                        {
                            Vector3 corner = navMeshAgent.path.corners[i];
                            positions.Add(corner);

                            DebugManager.DrawArrow(corner + Vector3.up, corner, Color.yellow, 0f);
                        }

                        SetPositions(positions, 0.25f);
                        // Shown whenever an agent exists, even if its path has no corners.
                        visible = true;
                    }
                }
            }

            SetVisible(visible);
        }
    }

}
