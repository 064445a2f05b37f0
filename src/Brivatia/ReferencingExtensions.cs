using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// ReferencingUtils lookups called on the reference itself.
    /// </summary>
    public static class ReferencingExtensions
    {
        /// <summary>
        /// Same as ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId.
        /// </summary>
        public static T ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<T>(this Object unityObject, bool ignoreError = false) where T : Component
        {
            return ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<T>(unityObject, ignoreError);
        }
    }
}
