/*
 * Dissolves a helmet when a named event fires. OnOwnerInitialised registers for the event and
 * caches the renderer's material and the "_Collapse" property ID. Each event starts a coroutine
 * that ramps that float from 0 to 1 over dissolveDuration. FireEvent raises the same event from
 * the inspector's context menu for testing. The listener is removed when the owner is destroyed.
 */
using System.Collections;
using UnityEngine;

namespace brivatia {
    public class EntityComponentKyleHelmetController : EntityComponent {
        public float dissolveDuration = 1f;

        int helmetCollapsePropertyID;

        EventData kyleHelmetDissolveEvent;
        Material material;

        public override void OnOwnerInitialised(EntityBase _owner) {
            base.OnOwnerInitialised(_owner);

            kyleHelmetDissolveEvent = EventManager.CreateEventData("Kyle_HelmetDissolve");
            EventManager.AddEventListener(kyleHelmetDissolveEvent, OnKyleHelmetDissolveEvent, null);

            MeshRenderer headRenderer = GetComponent<MeshRenderer>();
            if (headRenderer != null) {
                // Reading .material gives this renderer its own material instance, so the dissolve
                // affects only this helmet.
                material = headRenderer.material;
            }

            helmetCollapsePropertyID = Shader.PropertyToID("_Collapse");
        }

        [ContextMenu("FIRE EVENT")]
        public void FireEvent() {
            EventManager.FireEvent(gameObject, kyleHelmetDissolveEvent);
        }

        public override void OnOwnerDestroyed() {
            EventManager.RemoveEventListener(kyleHelmetDissolveEvent, null);
        }

        void OnKyleHelmetDissolveEvent() {
            if (material == null) {
                // Without a renderer there is no material, so the event is ignored.
                return;
            }
            StartCoroutine(HelmetDissolveCoroutine());
        }

        IEnumerator HelmetDissolveCoroutine() {
            float t = 0f;

            // A dissolveDuration of zero or less skips the loop and leaves the property untouched.
            while (t < dissolveDuration) {
                t += Time.deltaTime;

                // Lerp clamps its factor, so a last frame that overshoots, such as t = 1.02 with a
                // duration of 1, still writes exactly 1.
                material.SetFloat(helmetCollapsePropertyID, Mathf.Lerp(0f, 1f, t / dissolveDuration));

                yield return null;
            }
        }
    }
}
