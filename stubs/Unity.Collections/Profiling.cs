// Stands in for the Unity engine (Unity.Profiling.ProfilerMarker, ProfilerCategory; UnityEngine.Profiling.Profiler):
// there is no profiler, so markers and samples record nothing.
namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        private readonly string m_Name;

        private ProfilerCategory(string name)
        {
            m_Name = name;
        }

        public static ProfilerCategory Ai
        {
            get { return new ProfilerCategory("AI"); }
        }

        public static ProfilerCategory Audio
        {
            get { return new ProfilerCategory("Audio"); }
        }
    }

    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name)
        {
        }

        public ProfilerMarker(ProfilerCategory category, string name)
        {
        }
    }
}

namespace UnityEngine.Profiling
{
    public sealed class Profiler
    {
        private Profiler()
        {
        }

        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }
}
