// Stands in for Cinemachine 2 (Cinemachine.CinemachineBlendDefinition, CinemachineBlenderSettings): how a brain
// blends from one camera to the next (a style and a time), and the custom blends between named cameras.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style
        {
            Cut,
            EaseInOut,
            EaseIn,
            EaseOut,
            HardIn,
            HardOut,
            Linear,
            Custom,
        }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
        }

        /// <summary>The blend weight of the incoming camera at a fraction t (0..1) of the blend time.</summary>
        internal float Evaluate(float t)
        {
            t = Mathf.Clamp01(t);
            switch (m_Style)
            {
                case Style.Cut:
                    return 1f;
                case Style.EaseIn:
                    return t * t;
                case Style.EaseOut:
                    return 1f - (1f - t) * (1f - t);
                case Style.HardIn:
                    return t * t * t;
                case Style.HardOut:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case Style.Linear:
                    return t;
                default:
                    return t * t * (3f - 2f * t);
            }
        }
    }

    public class CinemachineBlenderSettings : ScriptableObject
    {
        private const string kBlendFromAnyCameraLabel = "**ANY CAMERA**";

        [Serializable]
        public struct CustomBlend
        {
            public string m_From;
            public string m_To;
            public CinemachineBlendDefinition m_Blend;
        }

        public CustomBlend[] m_CustomBlends = new CustomBlend[0];

        /// <summary>The custom blend from one camera to another, by name (exact names first, then the any-camera label).</summary>
        internal bool TryGetBlend(string fromCameraName, string toCameraName, out CinemachineBlendDefinition blend)
        {
            string[,] keys = new string[,]
            {
                { fromCameraName, toCameraName },
                { kBlendFromAnyCameraLabel, toCameraName },
                { fromCameraName, kBlendFromAnyCameraLabel },
            };
            for (int k = 0; k < keys.GetLength(0); ++k)
            {
                foreach (CustomBlend custom in m_CustomBlends)
                {
                    if (custom.m_From == keys[k, 0] && custom.m_To == keys[k, 1])
                    {
                        blend = custom.m_Blend;
                        return true;
                    }
                }
            }
            blend = default(CinemachineBlendDefinition);
            return false;
        }
    }
}
