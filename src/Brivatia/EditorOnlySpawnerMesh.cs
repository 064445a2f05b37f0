using brivatia;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// This is added at design time to EntitySpawner gameObjects
    /// It holds no other purpose and is just used to make it easy to find these gameObjects in Scene view
    /// </summary>
    public class EditorOnlySpawnerMesh : MonoBehaviour
    {
    }
}
