// Stands in for the Unity engine (UnityEngine.Cursor): the visibility set is kept and read back; nothing is shown.
namespace UnityEngine
{
    public static class Cursor
    {
        private static bool s_Visible = true;

        public static bool visible
        {
            get { return s_Visible; }
            set { s_Visible = value; }
        }
    }
}
