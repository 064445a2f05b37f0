// Stands in for the Unity engine (UnityEngine.QualitySettings): the quality level and vSync count set are kept;
// nothing is rendered. The level names are those of a new Unity project.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int s_Level = s_Names.Length - 1;
        private static int s_VSyncCount = 1;

        public static string[] names
        {
            get { return (string[])s_Names.Clone(); }
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index >= 0 && index < s_Names.Length)
            {
                s_Level = index;
            }
        }

        public static int vSyncCount
        {
            get { return s_VSyncCount; }
            set { s_VSyncCount = value < 0 ? 0 : (value > 4 ? 4 : value); }
        }
    }
}
