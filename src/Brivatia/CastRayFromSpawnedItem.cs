/*
 * Each frame casts a ray from a resolved origin transform, offset in the origin's local space, and
 * moves hitPosObject to the hit point. The origin is resolved once through ReferencingUtils and
 * cached. Until it resolves, and until the game and main player are ready, nothing happens.
 */
using UnityEngine;

namespace brivatia
{
    public class CastRayFromSpawnedItem : MonoBehaviour
    {
        public bool showDebug;
        [SerializeField]
        private UnityEngine.Object rayOrigin;
        [SerializeField]
        private Vector3 localOffset;
        [SerializeField]
        private float maxDistance = 50f;
        [Space]
        public LayerMask layerMask = 1 << 8 | 1 << 11 | 1 << 16;
        [SerializeField]
        private Transform hitPosObject;

        private Transform _rayOrigin;

        private void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if (!_rayOrigin)
            {
                _rayOrigin = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(rayOrigin);
                if (!_rayOrigin)
                {
                    return;
                }
            }

            // The offset is rotated by the origin's rotation, so it follows the origin as the
            // origin turns.
            Vector3 rayStart = _rayOrigin.position + _rayOrigin.rotation * localOffset;

            var hit = Physics.Raycast(rayStart, _rayOrigin.forward, out var hitData, maxDistance, layerMask);
            if (hit)
            {
                // With no hit, hitPosObject keeps its last position.
                hitPosObject.position = hitData.point;
            }

            if (showDebug)
            {
                // Red marks a hit. Green marks a miss drawn to the full maxDistance.
                DebugManager.DrawArrow(rayStart, hit ? hitData.point : _rayOrigin.forward * maxDistance + rayStart, hit ? Color.red : Color.green);
            }
        }

        #region Non-gameplay
        void Reset()
        {
            // Editor Reset defaults the marker to this object's own transform.
            hitPosObject = transform;
        }
        #endregion
    }
}
