// Stands in for the Unity engine (UnityEngine.Rendering.ShadowCastingMode, LightProbeUsage): renderer and draw-call
// settings, kept as set.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4
    }
}
