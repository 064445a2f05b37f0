// Stands in for the Unity engine (UnityEngine.ParticleSystemRenderer): the renderer of a particle system; the
// members the code uses come from Renderer.
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
    }
}
