/*
 * Slides a drawer linearly from its spawn position by drawerMovement times openness, without using
 * the animation curve.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableDrawer : OpenableBase
    {
        [SerializeField] private Vector3 drawerMovement = Vector3.forward;
        [SerializeField] private Transform drawerHinge;

        private Vector3 startPos;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            // Captured here because every position AnimateOpenable sets is an offset from it.
            startPos = drawerHinge.localPosition;
        }

        protected override void AnimateOpenable()
        {
            drawerHinge.localPosition = startPos + drawerMovement * openness;
        }
    }
}
