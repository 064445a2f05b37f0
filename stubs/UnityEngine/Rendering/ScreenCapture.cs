// Stands in for the Unity engine (UnityEngine.ScreenCapture): nothing is rendered, so CaptureScreenshot writes no file.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize) { }
    }
}
