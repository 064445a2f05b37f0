// Stands in for the Unity engine (UnityEngine.AnimationCurve, Keyframe, WrapMode): keyed curves evaluated as
// cubic Hermite segments from the keys' tangents, with Clamp/Loop/PingPong wrapping before and after the keys.
using System;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public sealed class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] private Keyframe[] m_Curve;
        [SerializeField] private WrapMode m_PreInfinity = WrapMode.ClampForever;
        [SerializeField] private WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve()
        {
            m_Curve = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            SetKeys(keys);
        }

        /// A copy of the keys, sorted by time; setting replaces them all.
        public Keyframe[] keys
        {
            get { return (Keyframe[])Curve.Clone(); }
            set { SetKeys(value); }
        }

        public int length { get { return Curve.Length; } }

        public Keyframe this[int index] { get { return Curve[index]; } }

        public WrapMode preWrapMode { get { return m_PreInfinity; } set { m_PreInfinity = value; } }
        public WrapMode postWrapMode { get { return m_PostInfinity; } set { m_PostInfinity = value; } }

        private Keyframe[] Curve
        {
            get
            {
                if (m_Curve == null)
                {
                    m_Curve = new Keyframe[0];
                }
                return m_Curve;
            }
        }

        private void SetKeys(Keyframe[] keys)
        {
            m_Curve = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        /// Adds a key with tangents smoothed from its neighbours; -1 when a key already has that time.
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index < 0)
            {
                return index;
            }
            Keyframe[] k = m_Curve;
            float tangent = 0f;
            if (index > 0 && index < k.Length - 1)
            {
                tangent = (k[index + 1].value - k[index - 1].value) / (k[index + 1].time - k[index - 1].time);
            }
            else if (index > 0)
            {
                tangent = (k[index].value - k[index - 1].value) / (k[index].time - k[index - 1].time);
            }
            else if (index < k.Length - 1)
            {
                tangent = (k[index + 1].value - k[index].value) / (k[index + 1].time - k[index].time);
            }
            k[index].inTangent = tangent;
            k[index].outTangent = tangent;
            return index;
        }

        public int AddKey(Keyframe key)
        {
            Keyframe[] k = Curve;
            int index = 0;
            while (index < k.Length && k[index].time < key.time)
            {
                index++;
            }
            if (index < k.Length && k[index].time == key.time)
            {
                return -1;
            }
            Keyframe[] n = new Keyframe[k.Length + 1];
            Array.Copy(k, 0, n, 0, index);
            n[index] = key;
            Array.Copy(k, index, n, index + 1, k.Length - index);
            m_Curve = n;
            return index;
        }

        public int MoveKey(int index, Keyframe key)
        {
            RemoveKey(index);
            int newIndex = AddKey(key);
            return newIndex < 0 ? index : newIndex;
        }

        public void RemoveKey(int index)
        {
            Keyframe[] k = Curve;
            if (index < 0 || index >= k.Length)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            Keyframe[] n = new Keyframe[k.Length - 1];
            Array.Copy(k, 0, n, 0, index);
            Array.Copy(k, index + 1, n, index, k.Length - index - 1);
            m_Curve = n;
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = Curve;
            int count = k.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (count == 1)
            {
                return k[0].value;
            }
            float first = k[0].time;
            float last = k[count - 1].time;
            float range = last - first;
            if (time < first)
            {
                time = Wrap(m_PreInfinity, time, first, range);
            }
            else if (time > last)
            {
                time = Wrap(m_PostInfinity, time, first, range);
            }
            if (time <= first)
            {
                return k[0].value;
            }
            if (time >= last)
            {
                return k[count - 1].value;
            }
            int i = 0;
            while (i < count - 2 && time >= k[i + 1].time)
            {
                i++;
            }
            return EvaluateSegment(k[i], k[i + 1], time);
        }

        private static float Wrap(WrapMode mode, float time, float first, float range)
        {
            if (range <= 0f)
            {
                return first;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return first + Mathf.Repeat(time - first, range);
                case WrapMode.PingPong:
                    float t = Mathf.Repeat(time - first, range * 2f);
                    return first + range - Math.Abs(t - range);
                default:
                    return time;
            }
        }

        private static float EvaluateSegment(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            if (dt <= 0f)
            {
                return a.value;
            }
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * a.value + h10 * a.outTangent * dt + h01 * b.value + h11 * b.inTangent * dt;
        }

        public override bool Equals(object o)
        {
            return Equals(o as AnimationCurve);
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            Keyframe[] a = Curve;
            Keyframe[] b = other.Curve;
            if (a.Length != b.Length || m_PreInfinity != other.m_PreInfinity || m_PostInfinity != other.m_PostInfinity)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (!a[i].Equals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return Curve.Length;
        }
    }
}
