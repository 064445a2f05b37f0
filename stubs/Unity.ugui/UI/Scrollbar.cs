// Stands in for the Unity UI package (UnityEngine.UI.Scrollbar): the value is kept between 0 and 1, and a change
// of it is sent to onValueChanged, as in Unity.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Mathf.Clamp01(value);
                if (m_Value == newValue)
                {
                    return;
                }
                m_Value = newValue;
                onValueChanged.Invoke(newValue);
            }
        }

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
    }
}
