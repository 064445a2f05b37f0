/*
 * Asset for one stalker variant: the model prefab to instantiate, plus the snaker radius and eye
 * level that the model initialiser copies onto the owner's movers.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    [CreateAssetMenu(fileName = "StalkerVariant", menuName = "_Somerville/StalkerVariant", order = 1)]
    public class StalkerVariant : ScriptableObject
    {
        public GameObject modelPrefab;
        public float snakerRadius;
        public float eyeLevel;
    }
}
