// Stands in for the Unity engine (UnityEngine.RectTransform): a Transform with a 2D rectangle. Nothing is laid
// out or drawn; src/ sets neither anchors nor pivot, so both stay at the centre (0.5, 0.5) as for a new
// RectTransform, which makes the anchored position the local x/y and the rect's size the size delta.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        // A new RectTransform is 100 x 100, as in Unity.
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        /// <summary>The pivot's position from the anchor point: with centred anchors and pivots, the local x/y.</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 p = localPosition;
                return new Vector2(p.x, p.y);
            }
            set
            {
                Vector3 p = localPosition;
                localPosition = new Vector3(value.x, value.y, p.z);
            }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set
            {
                if (m_SizeDelta.x == value.x && m_SizeDelta.y == value.y)
                {
                    return;
                }
                m_SizeDelta = value;
                SendDimensionsChanged();
            }
        }

        /// <summary>The rectangle in local space, around the centred pivot.</summary>
        public Rect rect
        {
            get { return new Rect(-0.5f * m_SizeDelta.x, -0.5f * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }

        /// <summary>With the anchors together, the size along the axis is the size delta's.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 s = m_SizeDelta;
            if (axis == Axis.Horizontal)
            {
                s.x = size;
            }
            else
            {
                s.y = size;
            }
            sizeDelta = s;
        }

        // As in Unity, the UI components on this object hear of a change of its size.
        private void SendDimensionsChanged()
        {
            foreach (EventSystems.UIBehaviour behaviour in GetComponents<EventSystems.UIBehaviour>())
            {
                if (behaviour != null && behaviour.isActiveAndEnabled)
                {
                    behaviour.SendRectTransformDimensionsChange();
                }
            }
        }
    }
}
