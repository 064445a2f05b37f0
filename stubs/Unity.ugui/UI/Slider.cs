// Stands in for the Unity UI package (UnityEngine.UI.Slider): the value is kept between the minimum and maximum,
// and a change of it is sent to onValueChanged, as in Unity.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private float m_Value;

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        private void Set(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }
}
