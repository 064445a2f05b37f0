// Stands in for the Unity engine (UnityEngine.Screen, Resolution, FullScreenMode): a 1920x1080 display with one
// resolution; SetResolution keeps the size and mode asked for. No window is opened.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct Resolution
    {
        private int m_Width;
        private int m_Height;

        internal Resolution(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public override string ToString()
        {
            return m_Width + " x " + m_Height;
        }
    }

    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;
        private static FullScreenMode s_Mode = FullScreenMode.Windowed;

        public static int width
        {
            get { return s_Width; }
        }

        public static int height
        {
            get { return s_Height; }
        }

        public static bool fullScreen
        {
            get { return s_Mode != FullScreenMode.Windowed; }
        }

        /// <summary>The display's one resolution (its native size, which the window size starts at).</summary>
        public static Resolution[] resolutions
        {
            get { return new Resolution[] { new Resolution(1920, 1080) }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // As in Unity on PC, the bool form's full screen is a borderless full-screen window.
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            if (width > 0 && height > 0)
            {
                s_Width = width;
                s_Height = height;
            }
            s_Mode = fullscreenMode;
        }
    }
}
