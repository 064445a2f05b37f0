/*
 * Pins a rigidbody inside a sediment puddle when the puddle freezes around it and lets it go when
 * the puddle melts there. Start subscribes to the global puddle state-change event; each change
 * that froze or melted nodes is checked against the world bounds of the body's colliders and then
 * a sphere cast at its centre of mass. While frozen, FixedUpdate keeps moving the kinematic body
 * to the pose it held relative to the puddle's transform at the freeze moment.
 */
using UnityEngine;

namespace Brivatia
{
    [RequireComponent(typeof(Rigidbody))]
    public class RigidbodySedimentPuddleFreezer : MonoBehaviour
    {
        [Header("Object Shape")]
        [Tooltip("How much to expand the bounds of the rigidbody's shapes and the capsulecast for freezing by. "
                 + "Use this if you need a bigger margin on the object for freezing it")]
        [Min(0f)]
        public float expandBoundsAmount = 0f;

        /// <summary>
        /// Bounds.Expand grows the size, so a value of 0.2 on an axis adds 0.1 to each side;
        /// expandBoundsAmount does the same on all three axes.
        /// </summary>
        public Vector3 expandBoundsPerComponent = Vector3.zero;
        /// <summary>
        /// Added to the centre after both expansions, shifting the box in world space without
        /// resizing it.
        /// </summary>
        public Vector3 worldSpaceBoundsOffset = Vector3.zero;

        private Rigidbody rb;
        private Collider[] colliders;

        // Frozen state

        public bool isFrozenIntoSedimentPuddle
        {
            get => sedimentPuddleFrozenInto != null;
        }

        public SedimentPuddle sedimentPuddleFrozenInto { get; private set; } = null;
        private Vector3 puddleFreezePointLocalOffset;
        private Quaternion puddleFreezeRelativeRotation;

        private void Start()
        {
            rb = GetComponent<Rigidbody>();
            // Colliders are gathered once here; only OnDrawGizmosSelected gathers them again.
            colliders = rb.GetComponentsInChildren<Collider>();

            EnvironmentalSedimentSystem.sedimentPuddleStateChanged += OnSedimentPuddleStateChanged;
        }

        private void OnDestroy()
        {
            EnvironmentalSedimentSystem.sedimentPuddleStateChanged -= OnSedimentPuddleStateChanged;
        }

        private Bounds CalculateRigidbodyBounds()
        {
            if (colliders == null || colliders.Length == 0)
            {
                return new Bounds();
            }
            
            // Starting from the first collider's bounds, not a default Bounds, keeps the world
            // origin out of the union.
            var bounds = colliders[0].bounds;
            for (var i = 1; i < colliders.Length; i++)
            {
                bounds.Encapsulate(colliders[i].bounds);
            }

            bounds.Expand(expandBoundsAmount);
            bounds.Expand(expandBoundsPerComponent);
            bounds.center = bounds.center + worldSpaceBoundsOffset;

            return bounds;
        }

        private void OnSedimentPuddleStateChanged(SedimentPuddle.StateChangedEventInfo stateChangedEvent)
        {
            if (colliders == null || colliders.Length == 0)
            {
                return;
            }

            if (stateChangedEvent.nodesFrozen > 0
                || stateChangedEvent.nodesMelted > 0)
            {
                var bounds = CalculateRigidbodyBounds();

                // A cheap box overlap test before the puddle's cast.
                if (stateChangedEvent.puddle.worldBounds.Intersects(bounds))
                {
                    // A zero-length capsule at the centre of mass is a sphere. The radius is the
                    // largest component of the bounds' extents.
                    var queryInput = new SedimentChunk.CapsulecastInput
                    {
                        capsuleLineStart = rb.worldCenterOfMass,
                        capsuleLineEnd = rb.worldCenterOfMass,
                        radius = Unity.Mathematics.math.cmax(bounds.extents),
                    };
                    // With bounds extents of (0.5, 1, 0.25) the sphere radius is 1.
                    if (stateChangedEvent.puddle.CapsulecastSync(queryInput, out var queryResult))
                    {
                        // The two branches exclude each other on frozenTriangles; a freeze into
                        // another puddle replaces the stored one.
                        if (stateChangedEvent.nodesFrozen > 0
                            && queryResult.frozenTriangles > 0)
                        {
                            sedimentPuddleFrozenInto = stateChangedEvent.puddle;

                            // Kinematic and non-colliding, the body is moved only by FixedUpdate
                            // below while frozen.
                            rb.isKinematic = true;
                            rb.detectCollisions = false;

                            // Position and rotation are stored in the puddle's local frame so the
                            // body follows if the puddle moves or turns.
                            puddleFreezePointLocalOffset = sedimentPuddleFrozenInto.transform.InverseTransformPoint(rb.position);
                            puddleFreezeRelativeRotation = Quaternion.Inverse(sedimentPuddleFrozenInto.transform.rotation) * rb.rotation;
                        }
                        if (stateChangedEvent.nodesMelted > 0
                            && queryResult.frozenTriangles <= 0)
                        {
                            sedimentPuddleFrozenInto = null;

                            rb.isKinematic = false;
                            rb.detectCollisions = true;
                        }
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            if (isFrozenIntoSedimentPuddle)
            {
                rb.MovePosition(sedimentPuddleFrozenInto.transform.TransformPoint(puddleFreezePointLocalOffset));
                rb.MoveRotation(sedimentPuddleFrozenInto.transform.rotation * puddleFreezeRelativeRotation);
            }
        }

        void OnDrawGizmosSelected()
        {
            // Refreshed here because Start may not have run in the editor.
            colliders = GetComponentsInChildren<Collider>();
            var bounds = CalculateRigidbodyBounds();

            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(bounds.center, bounds.size);
        }
    }
}
