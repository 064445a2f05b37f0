/*
 * Every frame, in edit mode too, packs this object's world position, half its local scale, its
 * softness and its box and negative flags into a metaball record. It then adds that record to the
 * assigned renderer.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class MetaballEntity : MonoBehaviour {
        public MetaballRenderer m_renderer;
        public float m_softness = 1;
        public bool m_negative;
        public bool m_isBox;

        /// <summary>
        /// Kept as a field so that bits in state other than the two flags carry over between
        /// frames.
        /// </summary>
        private MetaballRenderer.MetaballData m_data;

        void Update () {
            if (m_renderer != null) {
                m_data.position = transform.position;
                m_data.halfScale = transform.localScale / 2;
                m_data.softness = m_softness;
                // Each flag is set with OR or cleared with AND-NOT, which leaves the other bits
                // untouched.
                m_data.state = m_isBox ? m_data.state | (int)MetaballRenderer.eFlags.Box : m_data.state & ~(int)MetaballRenderer.eFlags.Box;
                m_data.state = m_negative ? m_data.state | (int)MetaballRenderer.eFlags.Negative : m_data.state & ~(int)MetaballRenderer.eFlags.Negative;
                m_renderer.AddEntity(m_data);
            }
        }
    }
}
