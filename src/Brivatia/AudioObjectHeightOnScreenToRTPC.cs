/*
 * Feeds an RTPC with the value AudioUtility.NormalisedObjectHeightOnScreen returns for the
 * object's world-space box and the main camera. UpdateWorldBounds turns the local box into
 * worldAabb in the editor hooks and at Start, and every frame only if updateBoundsEveryFrame is
 * set. Update sends only when the value differs from the last one sent, either globally or on the
 * AudioObject registered at Start.
 */
using UnityEngine;
using AK.Wwise;
using Brivatia;
using Unity.Mathematics;

using Bounds = UnityEngine.Bounds;
using Vector3 = UnityEngine.Vector3;

namespace brivatia
{
    public class AudioObjectHeightOnScreenToRTPC : MonoBehaviour
    {
        [Header("Bounding")]
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);


        [Header("RTPC")]
        public RTPC normalisedHeightOnScreenRtpc;

        /// <summary>
        /// When set, no AudioObject is registered, so a null one is passed to SetRTPC.
        /// </summary>
        public bool isGlobal;

        /// <summary>
        /// Without this flag the world bounds are computed only in the editor hooks and at start,
        /// so a moved object keeps stale bounds.
        /// </summary>
        [Tooltip("By default, the bounds of the object are precalculated, which doesn't work for moving objects - tick this if you expect the object to move")]
        public bool updateBoundsEveryFrame;

        /// <summary>
        /// World-space box derived from the local bounds and the transform's matrix; this is the
        /// box Update measures.
        /// </summary>
        [HideInInspector]
        public Bounds worldAabb;

        [Header("Optional")]
        [Tooltip("Optional GameObject to use instead of the gameobject this component is attached to. It's fine to leave this null ")]
        public GameObject overrideGameObject;

        private float prevObjectHeightOnScreen = 0;
        private AudioObject audioObject;

        public Bounds localObb => bounds;
        public float normalisedObjectHeightOnScreen => prevObjectHeightOnScreen;

        public void DoValidate()
        {
            UpdateWorldBounds();
        }


        void Reset()
        {
            UpdateWorldBounds();
        }

        void OnValidate()
        {
            UpdateWorldBounds();
        }

        private void Start()
        {
            // Seeded with -1 so the first Update sends unless the computed value is also -1.
            prevObjectHeightOnScreen = -1f;

            UpdateWorldBounds();

            // Unity's bool conversion falls back to this component's GameObject when the override
            // is unset or destroyed.
            GameObject gameObjectToUse = overrideGameObject ? overrideGameObject : gameObject;
            if (!isGlobal)
            {
                audioObject = AudioObjectManager.Register(gameObjectToUse);
            }
        }

        void OnDestroy()
        {
            if (audioObject != null)
            {
                // Unregisters by the registered object's GameObject, which may be the override.
                AudioObjectManager.Unregister(audioObject.gameObject);
                audioObject = null;
            }
        }


        private void UpdateWorldBounds()
        {
            worldAabb = Bounding.LocalToWorldBounds(transform.localToWorldMatrix, localObb);
        }

        private void Update()
        {
            if (updateBoundsEveryFrame)
            {
                UpdateWorldBounds();
            }

            var value = AudioUtility.NormalisedObjectHeightOnScreen(Camera.main, worldAabb);
            // Skipping equal values avoids a send every frame while the object stays still on
            // screen.
            if (value != prevObjectHeightOnScreen)
            {
                SetRTPC.SetValueWithParameters(value, normalisedHeightOnScreenRtpc, isGlobal,
                    audioObject);
                prevObjectHeightOnScreen = value;
            }
        }

       
    }
}
