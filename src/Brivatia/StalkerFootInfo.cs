/*
 * Plain value record of a foot contact: point, surface normal, surface material and ground
 * collider.
 */
using UnityEngine;

namespace Brivatia
{
    public struct StalkerFootInfo
    {
        public Vector3 position;
        public Vector3 normal;
        public brivatia.SurfaceMaterialAsset surfaceMaterial;
        public Collider groundCollider;
    }
}
