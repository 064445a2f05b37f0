/*
 * Component limited to one per GameObject; its Start and OnDestroy bodies are empty.
 */
using UnityEngine;

namespace brivatia
{
    [DisallowMultipleComponent]
    public class SpatialAudioObject : MonoBehaviour
    {
        void Start()
        {
        }

        void OnDestroy()
        {
        }
    }
}
