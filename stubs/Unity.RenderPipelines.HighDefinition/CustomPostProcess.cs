// Stands in for the High Definition Render Pipeline package (UnityEngine.Rendering.HighDefinition
// CustomPostProcessVolumeComponent, CustomPostProcessInjectionPoint, CustomPassVolume, CustomPass,
// FullScreenCustomPass, HDUtils): the classes src derives from or sets up; no pass is ever run and nothing is blitted.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.HighDefinition
{
    public enum CustomPostProcessInjectionPoint
    {
        AfterOpaqueAndSky = 0,
        BeforePostProcess = 1,
        AfterPostProcess = 2,
        BeforeTAA = 3
    }

    public abstract class CustomPostProcessVolumeComponent : VolumeComponent
    {
        public virtual CustomPostProcessInjectionPoint injectionPoint { get { return CustomPostProcessInjectionPoint.AfterPostProcess; } }

        public virtual void Setup() { }

        public abstract void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination);

        public virtual void Cleanup() { }
    }

    [Serializable]
    public abstract class CustomPass
    {
    }

    [Serializable]
    public class FullScreenCustomPass : CustomPass
    {
        public Material fullscreenPassMaterial;
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public List<CustomPass> customPasses = new List<CustomPass>();
    }

    public static class HDUtils
    {
        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination) { }
        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination, Material material, int pass) { }
    }
}
