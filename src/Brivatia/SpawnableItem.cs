using AK.Wwise;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Any item to be spawned from a BaseSpawner should extend this class, this is because when the spawner restores the spawn it needs to know about this objects state - such as its position when it was spawned.
    /// </summary>
    public class SpawnableItem : MonoBehaviour
    {
        /// <summary>
        /// Override default editor icon, when null the entity component icon is used
        /// </summary>
        public Texture overrideIcon;

        /// <summary>
        /// Orientate a mesh in the editor properly
        /// </summary>
        [UnityEngine.HeaderAttribute("This is only required if the skinned mesh T pose is not orientated correctly")]
        public Transform editorMeshRenderOffset;

        public Vector3 editorIconOffset;

        /// <summary>
        /// Editor only, turn it off if you don't want the generic icon to show up!
        /// </summary>
        [UnityEngine.HeaderAttribute("Editor Only")]
        public bool useEditorIcon = true;

        /// <summary>
        /// In the editor you can choose to omit certain renderers from being included in the spawner or context menu
        /// </summary>
        [UnityEngine.HeaderAttribute("If you don't want to show all meshes state the ones to show here")]
        public List<string> onlyShowThisGeometryInSpawner;

        public bool hasPartnerAsset
        {
            get;
            set;
        }

        public int editorPartneredAssetId
        {
            get;
            set;
        }

        /// <summary>
        /// Invoked by the spawner
        /// </summary>
        /// <param name="hidden">Is it hidden</param>
        public virtual void OnSpawned(bool hidden)
        {
            // The pose captured here is what ResetToSpawnedState restores. Moving the item before
            // this call changes the reset point.
            onSpawnPosition = transform.position;
            onSpawnRotation = transform.rotation;
            onSpawnHidden = hidden;
            wasSpawned = true;

            // Only hiding is applied on spawn. A visible spawn leaves the current state untouched.
            if (hidden)
            {
                SetHidden(hidden);
            }
        }

        private void OnDestroy()
        {
            OnDestroyed();
        }

        public virtual void OnDestroyed()
        {

        }

        /// <summary>
        /// Restore when the spawner restores this spawn
        /// </summary>
        public virtual void ResetToSpawnedState()
        {
            // Transforms are written only when they differ, which avoids needless transform
            // changes.
            if (transform.position != onSpawnPosition)
            {
                transform.position = onSpawnPosition;
            }
            if (transform.rotation != onSpawnRotation)
            {
                transform.rotation = onSpawnRotation;
            }

            var rb = GetComponentInChildren<Rigidbody>();
            if (rb)
            {
                // The first child rigidbody is put to sleep so it does not carry motion past the
                // reset.
                rb.Sleep();
            }

            // Always reapplied, so a reset can unhide as well as hide.
            SetHidden(onSpawnHidden);
        }

        public virtual void SetHidden(bool hidden)
        {
        }

        private Vector3 onSpawnPosition = Vector3.zero;
        private Quaternion onSpawnRotation;
        private bool onSpawnHidden;
        private bool wasSpawned = false;
    }
}
