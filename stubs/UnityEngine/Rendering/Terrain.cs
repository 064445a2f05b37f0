// Stands in for the Unity engine (UnityEngine.Terrain): a terrain component with no height data, so heights
// sample as 0; draw distances are kept.
namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public float treeDistance { get; set; } = 5000f;
        public float treeBillboardDistance { get; set; } = 50f;

        /// <summary>Height of the terrain surface above its own position: no heights are loaded, so 0.</summary>
        public float SampleHeight(Vector3 worldPosition) { return 0f; }
    }
}
