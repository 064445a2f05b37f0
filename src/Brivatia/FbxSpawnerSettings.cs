/*
 * Holds name patterns, each paired with a layer mask. FbxSpawner adds a MeshCollider to each
 * renderer whose name contains a pattern.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class FbxSpawnerSettings : MonoBehaviour
    {
        [System.Serializable]
        public class SearchOption
        {
            public string patternMatch;
            public LayerMask layerToUse;
        }

        public List<SearchOption> colliderOptions;
    }
}
