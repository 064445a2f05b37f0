/*
 * When selected, draws a yellow sphere-cast gizmo from this object along its local up axis, using
 * length and radius.
 */
using UnityEngine;

namespace brivatia
{
    public class TestRayCast : MonoBehaviour
    {
        public float length = 2, radius = 1;

        void OnDrawGizmosSelected()
        {
            var origin = this.transform.position;
            var dir = this.transform.rotation * Vector3.up;
            DebugManager.DrawSphereCast(origin, dir, radius, length, Color.yellow, Vector3.zero, false);
        }
    }
}
