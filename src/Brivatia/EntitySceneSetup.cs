/*
 * Holds a serializable reference to the versioned entity set; the component carries data only.
 */
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu( "brivatia/Deprecated/EntitySceneSetup" )]
    public class EntitySceneSetup : MonoBehaviour
    {
        [System.Serializable]
        public class EntityData
        {
            public AssetTagID id;
            public bool inUse; // Deprecated
        }

        public VersionedEntities versionedEntities;
    }
}
