using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Easing curves picked in the inspector. Values follow the usual easing order (Linear, InSine,
    /// OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, ... InExpo)
    /// with only the curves in use named, so (EaseTypes)9, the default APC sweep, is InOutCubic.
    /// Ease, the CSS "ease" curve, comes after that list. Different spellings of one curve share
    /// its value.
    /// </summary>
    public enum EaseTypes
    {
        Linear = 0,
        easeOutSine = 2,
        EaseOutSine = easeOutSine,
        easeInOutSine = 3,
        EaseInOutSine = easeInOutSine,
        easeInCubic = 7,
        OutCubic = 8,
        EaseOutCubic = OutCubic,
        InOutCubic = 9,
        InExpo = 16,
        Ease = 31,
    }

    /// <summary>
    /// Evaluates the easing curves: 0 at t = 0, 1 at t = 1.
    /// </summary>
    public static class Ease
    {
        /// <summary>
        /// The eased value of t, clamped to 0..1 first.
        /// </summary>
        public static float GetValue(EaseTypes type, float t)
        {
            t = Mathf.Clamp01(t);
            switch (type)
            {
                case EaseTypes.easeInCubic:
                    return t * t * t;
                case EaseTypes.OutCubic:
                {
                    float f = 1f - t;
                    return 1f - f * f * f;
                }
                case EaseTypes.InOutCubic:
                {
                    if (t < 0.5f)
                    {
                        return 4f * t * t * t;
                    }
                    float f = -2f * t + 2f;
                    return 1f - f * f * f * 0.5f;
                }
                case EaseTypes.easeOutSine:
                    return Mathf.Sin(t * Mathf.PI * 0.5f);
                case EaseTypes.easeInOutSine:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
                case EaseTypes.InExpo:
                    return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case EaseTypes.Ease:
                    return CubicBezier(0.25f, 0.1f, 0.25f, 1f, t);
                default:
                    return t;
            }
        }

        /// <summary>
        /// The eased value of time over duration (time / duration, clamped to 0..1).
        /// </summary>
        public static float GetValue(EaseTypes type, float time, float duration)
        {
            return GetValue(type, duration > 0f ? time / duration : 1f);
        }

        /// <summary>
        /// A CSS-style timing curve from (0,0) to (1,1) with control points (x1,y1) and (x2,y2),
        /// solved for x = t.
        /// </summary>
        static float CubicBezier(float x1, float y1, float x2, float y2, float t)
        {
            float u = t;
            for (int i = 0; i < 8; ++i)
            {
                float x = Bezier(x1, x2, u) - t;
                float slope = BezierSlope(x1, x2, u);
                if (Mathf.Abs(x) < 1e-5f || slope == 0f)
                {
                    break;
                }
                u = Mathf.Clamp01(u - x / slope);
            }
            return Bezier(y1, y2, u);
        }

        static float Bezier(float p1, float p2, float u)
        {
            float v = 1f - u;
            return 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u;
        }

        static float BezierSlope(float p1, float p2, float u)
        {
            float v = 1f - u;
            return 3f * v * v * p1 + 6f * v * u * (p2 - p1) + 3f * u * u * (1f - p2);
        }
    }
}
