// Stands in for the Unity engine (UnityEngine.TerrainCollider): a collider kind the code tests for; the
// terrain's height data is not read, so its bounds are a point at the object.
namespace UnityEngine
{
    public class TerrainCollider : Collider
    {
    }
}
