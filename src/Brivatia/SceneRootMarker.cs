/*
 * Marker component carrying one flag, doNotRelocateThisScene, for the scene it sits in.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class SceneRootMarker : MonoBehaviour
    {
        [Header( "To never relocate this scene after loading set this" )]
        public bool doNotRelocateThisScene;
    }
}
