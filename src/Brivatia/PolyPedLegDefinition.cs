/*
 * Holds leg setup data: visuals, socket angle and position, and a leg prefab.
 */
using UnityEngine;

namespace brivatia
{
    public class PolyPedLegDefinition : MonoBehaviour
    {
        public GameObject visuals;
        public float socketAngle;
        public Vector3 socketPosition;
        public PolyPedLeg prefab;

    }
}
