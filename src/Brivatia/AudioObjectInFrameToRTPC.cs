/*
 * Sends an RTPC that is 1 while the object's cached position projects inside a central box of the
 * main camera's viewport. The value fades linearly to 0 at the viewport edge and is 0 behind the
 * camera. It is sent only on change, globally or on the object registered at Start.
 */
using UnityEngine;
using AK.Wwise;

namespace brivatia
{
    public class AudioObjectInFrameToRTPC : MonoBehaviour
    {
        [Header("Screen Setup")]
        public Vector2 frameCentralArea = new Vector2(0.8f, 0.8f);

        [Header("RTPC Setup")]
        [Tooltip("The RTPC to send the in-frame value to.")]
        public RTPC inFrameAmountRtpc;

        [Tooltip("Is this a global RTPC, or local to the object it is placed on?")]
        public bool isGlobal;

        [Header("Optional")]
        [Tooltip("Optional GameObject to use instead of the gameobject this component is attached to. It's fine to leave this null. If using with entities, it is advised to set this to the root game object of the entity.")]
        public GameObject overrideGameObject;

        private AudioObject audioObject;
        private float prevInFrameAmount = 0f;


        public float cachedInFrameAmount => prevInFrameAmount;

        void OnValidate()
        {
            // Ensure the central area is within the valid range of 0 to 1
            frameCentralArea.x = Mathf.Clamp01(frameCentralArea.x);
            frameCentralArea.y = Mathf.Clamp01(frameCentralArea.y);
        }

        void Start()
        {
            // Register returns null without a manager, and then Update does nothing.
            audioObject = AudioObjectManager.Register(overrideGameObject ? overrideGameObject : gameObject);
        }

        private void OnDestroy()
        {
            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
            }
        }

        void Update()
        {
            Camera mainCamera = Camera.main;
            if (mainCamera && audioObject != null)
            {
                // Uses the AudioObject's cached position, which AudioObject.Update refreshes only
                // when the transform moves.
                Vector3 viewportPosition = mainCamera.WorldToViewportPoint(audioObject.position);

                float targetValue = 0;
                // Check if object is within the camera's view
                if (viewportPosition.z >= 0)
                {
                    // (x, y) is inside the frame's central area
                    Vector2 adjustedViewportPosition = (Vector2) viewportPosition - Vector2.one * 0.5f;
                    Vector2 centralAreaHalfSize = frameCentralArea * 0.5f;

                    // Check if adjustedViewportPosition is within the central area
                    Vector2 normalisedPosition = new Vector2(Mathf.Abs(adjustedViewportPosition.x),
                                                      Mathf.Abs(adjustedViewportPosition.y)) -
                                                  centralAreaHalfSize;
                    // The distance past the central box is divided by the band width. With area
                    // 0.8, a viewport x of 0.95 gives (0.45 - 0.4) / 0.1 = 0.5, so the value is
                    // 0.5. Points inside the box come out negative and clamp to 1.
                    normalisedPosition /= Vector2.one * 0.5f - centralAreaHalfSize;


                    targetValue = 1.0f - Mathf.Clamp01(Mathf.Max(normalisedPosition.x, normalisedPosition.y));
                }

                if (targetValue != prevInFrameAmount)
                {
                    SetRTPC.SetValueWithParameters(targetValue, inFrameAmountRtpc, isGlobal,
                        audioObject);
                }

                // Recorded every frame so the next comparison is against the latest computed
                // value.
                prevInFrameAmount = targetValue;
            }
        }

        void OnDrawGizmosSelected()
        {
        }
    }
}
