// Stands in for the Scriptable Render Pipeline core package (UnityEngine.Rendering.VolumeParameter<T> and the
// parameter kinds used): a value (and its override state) kept and read back. ClampedFloatParameter clamps on set.
using System;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        protected T m_Value;
        /// <summary>
        /// Kept but never readable here; in the package overrideState is public and decides whether
        /// the value takes part in blending.
        /// </summary>
        private bool m_OverrideState;

        public VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
    }

    [Serializable]
    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        private readonly float min;
        private readonly float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get { return m_Value; }
            set { m_Value = Math.Max(min, Math.Min(max, value)); }
        }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class TextureParameter : VolumeParameter<Texture>
    {
        public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }
}
