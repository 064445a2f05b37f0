/*
 * Supplies a culling radius that FrustumLightControl uses in place of the light's range.
 */
using UnityEngine;

namespace brivatia
{
    public class FrustumLightSphereOverride : MonoBehaviour
    {
        public float _radius;

        void Start()
        {
        }
    }
}
