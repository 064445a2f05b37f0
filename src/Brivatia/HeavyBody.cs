/*
 * A rigidbody item that, while moving faster than about 0.32 units per second, casts a ray along
 * its velocity up to radius. It tries to break any BreakableWall on the hit transform, passing its
 * current speed.
 */
using UnityEngine;

namespace brivatia {
    public class HeavyBody : SpawnableItem
    {
        [SerializeField] Rigidbody rb = default;
        [SerializeField] float radius = 1f;
        
        [SerializeField] ZoneBase boundingZone;
        [SerializeField] LayerMask collidesWith;

        void Update()
        {
            if (rb.velocity.sqrMagnitude > 0.1f)
            {
                if (boundingZone)
                {
                    var end = boundingZone.GetClosestPoint(boundingZone.Center() + rb.velocity * 100f);
                }
                

                if (Physics.Raycast(transform.position, rb.velocity, out var hit, radius, collidesWith))
                {
                    if (hit.transform.GetComponent<BreakableWall>() is var bw && bw)
                    {
                        bw.TryBreaking(rb.velocity.magnitude);
                    }
                }
            }
        }
    }
}
