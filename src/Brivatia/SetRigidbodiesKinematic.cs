/*
 * Each time it is enabled, sets every listed rigidbody to the configured kinematic state and wakes
 * it, so sleeping bodies resume simulation.
 */
using UnityEngine;

namespace brivatia
{
    public class SetRigidbodiesKinematic : MonoBehaviour
    {
        [SerializeField] private Rigidbody[] rigidbodies;
        [SerializeField] private bool isKinematic;

        private void OnEnable() {
            foreach(var rb in rigidbodies)
            {
                rb.isKinematic = isKinematic;
                rb.WakeUp();
            }
        }
    }
}
