/*
 * Each frame, casts a ray along this object's forward axis and stretches the line to the first
 * hit, placing endLight just in front of it. The line's width follows endLight's power.
 */
namespace brivatia
{
    using UnityEngine;

    public class LaserBeam : MonoBehaviour
    {
        [Space]
        public LayerMask layerMask = (LayerMask)(1 << 8 | 1 << 11 | 1 << 16);

        public LineRenderer line;

        [Space]
        public float unchargedWidth = 0.05f;
        public float chargedWidth = 0.02f;
        public ChargeLight endLight;

        private void Update()
        {
            RaycastHit rayCastHit;
            if (Physics.Raycast(transform.position, transform.forward, out rayCastHit, Mathf.Infinity, layerMask))
            {
                // Point 1 is set at (0, 0, distance), so the line runs along z.
                line.SetPosition(1, new Vector3(0, 0, rayCastHit.distance));
                // Backed off 0.1 units toward the emitter so the light does not sit inside the
                // surface.
                endLight.transform.position = rayCastHit.point - transform.forward * 0.1f;
            }
            else
            {
                // On a miss the line is 100 units long, and endLight keeps its last position.
                line.SetPosition(1, new Vector3(0, 0, 100));
            }

            // Width moves from unchargedWidth toward chargedWidth as power rises; Mathf.Lerp
            // clamps the factor to 0–1.
            line.widthMultiplier = Mathf.Lerp(unchargedWidth, chargedWidth, endLight.CurrentPowerValue());
        }
    }
}
