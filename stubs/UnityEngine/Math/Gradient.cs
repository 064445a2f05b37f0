// Stands in for the Unity engine (UnityEngine.Gradient, GradientColorKey, GradientAlphaKey, GradientMode): colour and
// alpha keys over 0..1, evaluated by blending between keys or taking the next key's value.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// A new gradient runs from opaque white to opaque white.
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        [SerializeField] private GradientMode m_Mode = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = SortedColorKeys(value); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = SortedAlphaKeys(value); }
        }

        public GradientMode mode { get { return m_Mode; } set { m_Mode = value; } }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortedColorKeys(colorKeys);
            m_AlphaKeys = SortedAlphaKeys(alphaKeys);
        }

        private static GradientColorKey[] SortedColorKeys(GradientColorKey[] keys)
        {
            GradientColorKey[] k = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
            Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
            return k;
        }

        private static GradientAlphaKey[] SortedAlphaKeys(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] k = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
            Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
            return k;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            GradientColorKey[] ck = m_ColorKeys ?? new GradientColorKey[0];
            if (ck.Length > 0)
            {
                int i = NextKey(ck.Length, j => ck[j].time, time);
                if (i == 0 || m_Mode == GradientMode.Fixed)
                {
                    c = ck[i].color;
                }
                else
                {
                    GradientColorKey a = ck[i - 1];
                    GradientColorKey b = ck[i];
                    float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                    c = Color.Lerp(a.color, b.color, t);
                }
            }
            float alpha = 1f;
            GradientAlphaKey[] ak = m_AlphaKeys ?? new GradientAlphaKey[0];
            if (ak.Length > 0)
            {
                int i = NextKey(ak.Length, j => ak[j].time, time);
                if (i == 0 || m_Mode == GradientMode.Fixed)
                {
                    alpha = ak[i].alpha;
                }
                else
                {
                    GradientAlphaKey a = ak[i - 1];
                    GradientAlphaKey b = ak[i];
                    float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                    alpha = Mathf.Lerp(a.alpha, b.alpha, t);
                }
            }
            return new Color(c.r, c.g, c.b, alpha);
        }

        /// Index of the first key at or after the time, or the last key when all lie before it.
        private static int NextKey(int count, Func<int, float> timeOf, float time)
        {
            for (int i = 0; i < count; i++)
            {
                if (timeOf(i) >= time)
                {
                    return i;
                }
            }
            return count - 1;
        }
    }
}
