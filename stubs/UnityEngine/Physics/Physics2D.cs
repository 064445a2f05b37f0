// Stands in for the Unity engine (UnityEngine.Physics2D): only the setting the code reads, kept.
namespace UnityEngine
{
    public static class Physics2D
    {
        private static Vector2 gravityValue = new Vector2(0f, -9.81f);

        public static Vector2 gravity
        {
            get { return gravityValue; }
            set { gravityValue = value; }
        }
    }
}
