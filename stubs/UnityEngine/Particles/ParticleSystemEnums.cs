// Stands in for the Unity engine (UnityEngine.ParticleSystemStopBehavior, ParticleSystemSimulationSpace,
// ParticleSystemShapeType): Unity's values.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public enum ParticleSystemShapeType
    {
        Cone = 4,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14
    }
}
