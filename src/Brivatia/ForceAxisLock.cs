/*
 * Pins this object's world position on each chosen axis to the value it had at Start. The position
 * is rewritten every frame, and unlocked axes stay free.
 */
using UnityEngine;

namespace brivatia
{
    public class ForceAxisLock : MonoBehaviour
    {
        [SerializeField] private bool lockPositionX;
        [SerializeField] private bool lockPositionY;
        [SerializeField] private bool lockPositionZ;

        private Transform my;
        private float originalX;
        private float originalY;
        private float originalZ;

        private void Start() {
            my = transform;
            // Captured in world space, so locked axes hold even when a parent moves.
            originalX = my.position.x;
            originalY = my.position.y;
            originalZ = my.position.z;
        }

        private void Update()
        {
            // Starting from the current position keeps any movement on unlocked axes. Only flagged
            // components are overwritten.
            Vector3 newPos = my.position;

            if(lockPositionX)
                newPos.x = originalX;

            if(lockPositionY)
                newPos.y = originalY;

            if(lockPositionZ)
                newPos.z = originalZ;

            my.position = newPos;
        }
    }
}
