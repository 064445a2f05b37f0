// Stands in for the High Definition Render Pipeline package (UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData,
// HDCamera, ScalableSettingLevelParameter): camera settings are kept; nothing renders.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum SMAAQualityLevel
        {
            Low = 0,
            Medium = 1,
            High = 2
        }

        public SMAAQualityLevel SMAAQuality = SMAAQualityLevel.High;
    }

    /// <summary>The camera an HDRP pass renders for.</summary>
    public class HDCamera
    {
        public Camera camera;
    }

    /// <summary>Only imported (using static) by src; no member is used.</summary>
    public class ScalableSettingLevelParameter
    {
    }
}
