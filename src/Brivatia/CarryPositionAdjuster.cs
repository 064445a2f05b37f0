using UnityEngine;

namespace brivatia {
// Quick and dirty script that lets you adjust when the user holds something if there is a collider
// overlap. IMPORTANT NOTE: If the value returned by CheckSphere is valid when the item is not
// active then useless intersections will prevent placing the item.
// IMPORTANT NOTE: and therefore it is checked for intersections when IsInUse is true.
    public class CarryPositionAdjuster : MonoBehaviour {
        public Vector3 _colliderCheckOffset = new Vector3(0.0f, 1.0f, 0.35f);
        public Vector3 blockedPosition;
        public CharacterItemInteractionSimpleCarry item;
        public MonoBehaviour disableComponentWhenBlocked;
        public float _radius = 0.5f;
        public LayerMask layerMask;
        bool initialise = true;
        Vector3 defaultPosition;
        Vector3 currentOffset;
        Vector3 velocity = Vector3.zero;
        const float smoothTime = 0.1f;

        void Update() {

            if(!item) {
                return;
            }

            // Captures the item's configured carry offset on the first update with an item, as the
            // unblocked position.
            if(initialise) {
                initialise = false;
                defaultPosition = item.carryOnOffset;
                currentOffset = defaultPosition;
            }

            bool valid = true;

            // Overlap is tested only while carried, so geometry near an idle item cannot block
            // placing it.
            if(item.IsInUse) {
                if(Physics.CheckSphere(
                        item.GetCurrentClient().WorldRotation * _colliderCheckOffset + item.GetCurrentClient().WorldPosition, _radius, layerMask.value
                    )) {
                    valid = false;
                }
            }

            Vector3 targetOffset = valid ? defaultPosition : blockedPosition;

            // Eases over about 0.1 seconds rather than snapping between default and blocked
            // offsets.
            currentOffset = Vector3.SmoothDamp(currentOffset, targetOffset, ref velocity, smoothTime);
            item.carryOnOffset = currentOffset;

            if(disableComponentWhenBlocked) {
                // The component stays disabled for as long as the check sphere touches the layer
                // mask.
                disableComponentWhenBlocked.enabled = valid;
            }

        }
    }
}
