/*
 * Computes a jump arc from this object to m_Target using ProjectileMath. In edit mode the arc is
 * drawn as gizmos, recomputed every draw. At Awake the arc points are cached as offsets from the
 * object's position at that moment. FindClosestDirection then reads that cached arc. It needs
 * Awake to have run and m_Target to be assigned, and it ignores any later movement of either
 * object.
 */
using UnityEngine;

namespace brivatia
{
    public class ParabolaController : MonoBehaviour
    {
        public Transform m_Target;
        public int m_Iterations = 10; //The amount of iterations in the parabola we post
        public float m_Speed = 10;
        /// <summary>
        /// Filled once in Awake and never rebuilt.
        /// </summary>
        private Vector2[] m_ArcPoints;
        private Vector2 m_ArcOrigin;

        /// <summary>
        /// Draws only outside play mode. The first line has zero length because oldPosition starts
        /// at point 0.
        /// </summary>
        void OnDrawGizmos()
        {
            if (Application.isPlaying)
                return;

            Vector2 jumpVelocity = new Vector2(0, 0);
            ProjectileMath.JumpVelocityNoCollisions(m_Speed, (Vector2)this.transform.position, (Vector2)m_Target.position, true, out jumpVelocity);
            Vector2[] positionArray = ProjectileMath.ProjectileArcPoints(m_Iterations, m_Speed, Vector2.Distance(this.transform.position, m_Target.position), Physics2D.gravity.magnitude, jumpVelocity);

            Vector2 oldPosition = (Vector2)this.transform.position + positionArray[0];
            for (int i = 0; i < positionArray.Length; i++)
            {
                Vector3 position = (Vector2)this.transform.position + positionArray[i];
                Gizmos.color = new Color(1, 0, 0, 1);
                Gizmos.DrawLine(oldPosition, position);
                Gizmos.DrawSphere(position, 0.01f);
                oldPosition = position;
            }
        }

        void Awake()
        {
            Vector2 jumpVelocity = new Vector2(0, 0);
            //Jump to position
            ProjectileMath.JumpVelocityNoCollisions(m_Speed, (Vector2)this.transform.position, (Vector2)m_Target.position, true, out jumpVelocity);
            m_ArcPoints = ProjectileMath.ProjectileArcPoints(m_Iterations, m_Speed, Vector2.Distance(this.transform.position, m_Target.position), Physics2D.gravity.magnitude, jumpVelocity);
            m_ArcOrigin = this.transform.position;
        }

        /// <summary>
        /// Makes a linear search for the nearest arc point and returns the direction of the segment
        /// leaving it. When the nearest point is the last one, it uses the segment arriving there
        /// instead; with 10 points and nearest index 9, that is point 9 minus point 8. At least two
        /// points are needed.
        /// </summary>
        public Vector2 FindClosestDirection(Vector3 position)
        {
            float distance = 0;
            Vector2 m_Direction = Vector2.one;
            int m_ClosestIndex = 0;
            // Arc points are offsets from where this object stood at Awake, so compare against the
            // offset of position from there.
            Vector2 localPosition = (Vector2)position - m_ArcOrigin;
            for (int i = 0; i < m_ArcPoints.Length; i++)
            {
                // distance starts at 0, so i == 0 forces the first point to seed the search. The
                // strict < keeps the earlier index on ties.
                if (Vector2.Distance(localPosition, m_ArcPoints[i]) < distance || i == 0)
                {
                    distance = Vector2.Distance(localPosition, m_ArcPoints[i]);
                    m_ClosestIndex = i;
                }
            }

            if (m_ClosestIndex == m_ArcPoints.Length - 1)
            {
                m_Direction = Vector3.Normalize(m_ArcPoints[m_ClosestIndex] - m_ArcPoints[m_ClosestIndex - 1]);
            }
            else
            {
                m_Direction = Vector3.Normalize(m_ArcPoints[m_ClosestIndex + 1] - m_ArcPoints[m_ClosestIndex]);
            }

            return m_Direction;
        }
    }
}
