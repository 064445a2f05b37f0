// Stands in for the Unity engine (UnityEngine.Time): advanced by the stand-in player loop (EngineLoop); the
// frame times given to the loop count as real time.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_FixedTime;
        internal static double s_RealTime;
        internal static double s_LevelLoadTime;
        internal static bool s_InFixedStep;
        static float s_DeltaTime;
        static float s_UnscaledDeltaTime;
        static float s_FixedDeltaTime = 0.02f;
        static float s_TimeScale = 1f;
        static float s_MaximumDeltaTime = 1f / 3f;
        static int s_FrameCount;

        /// <summary>Scaled, capped frame time; inside FixedUpdate it answers fixedDeltaTime, as in Unity.</summary>
        public static float deltaTime
        {
            get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        /// <summary>Scaled time since the start; inside FixedUpdate it answers fixedTime, as in Unity.</summary>
        public static float time
        {
            get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
        }

        public static float fixedTime
        {
            get { return (float)s_FixedTime; }
        }

        /// <summary>
        /// This advances only by the frame times given to BeginFrame, unlike Unity, where it
        /// follows the wall clock and also moves within a frame.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)s_RealTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)((s_InFixedStep ? s_FixedTime : s_Time) - s_LevelLoadTime); }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = Math.Max(0.0001f, value); }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_TimeScale = Math.Min(value, 100f);
            }
        }

        public static float maximumDeltaTime
        {
            get { return s_MaximumDeltaTime; }
            set { s_MaximumDeltaTime = Math.Max(0.0001f, value); }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        internal static void BeginFrame(float frameTime)
        {
            frameTime = Math.Max(0f, frameTime);
            s_FrameCount++;
            s_UnscaledDeltaTime = frameTime;
            s_RealTime += frameTime;
            s_DeltaTime = Math.Min(frameTime, s_MaximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        /// <summary>True (and fixedTime advanced) while fixed steps are owed to catch up with time.</summary>
        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime <= s_Time + 1e-7)
            {
                s_FixedTime += s_FixedDeltaTime;
                return true;
            }
            return false;
        }

        internal static void LevelLoaded()
        {
            s_LevelLoadTime = s_Time;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_FixedTime = 0;
            s_RealTime = 0;
            s_LevelLoadTime = 0;
            s_InFixedStep = false;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            s_MaximumDeltaTime = 1f / 3f;
            s_FrameCount = 0;
        }
    }
}
