/*
 * Default rope collider: it never reports a collision, returns the node centre unchanged and draws
 * nothing.
 */
using UnityEngine;

namespace brivatia
{
    public class RoughRopeColliderBase : MonoBehaviour
    {
        public virtual bool IsNodeColliding(Vector3 centre, float radius, out Vector3 nonCollidingCentre)
        {
            nonCollidingCentre = centre;
            return false;
        }

        public virtual void OnDrawDebug(Material debugMaterial, Mesh sphereMesh)
        {
        }
    }
}
