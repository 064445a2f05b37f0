/*
 * Each frame, in the editor as well as in play mode, adds elapsed time times speed to a float and
 * writes it to propertyID through this renderer's MaterialPropertyBlock. Other renderers that
 * share the material are not changed. Awake caches the renderer and copies its existing block so
 * other per-renderer values are kept.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    [RequireComponent(typeof(Renderer))]
    public class CustomShaderTimer : MonoBehaviour
    {
        public string propertyID;
        public float speed;
        float timer;

        Renderer renderer;
        MaterialPropertyBlock propertyBlock;
        /// <summary>
        /// Created on first access, so the block exists whichever of Awake or Update touches it
        /// first.
        /// </summary>
        MaterialPropertyBlock PropertyBlock
        {
            get
            {
                if (propertyBlock == null)
                {
                    propertyBlock = new MaterialPropertyBlock();
                }
                return propertyBlock;
            }
        }
        void Awake()
        {
            renderer = GetComponent<Renderer>();
            renderer.GetPropertyBlock(PropertyBlock);
        }

        void Update()
        {
            // The timer is never reset. For example, speed 2 at 60 frames per second adds about
            // 0.033 each frame, or 2 per second.
            timer += Time.deltaTime * speed;
            PropertyBlock.SetFloat(propertyID, timer);
            renderer.SetPropertyBlock(PropertyBlock);
        }
    }
}
