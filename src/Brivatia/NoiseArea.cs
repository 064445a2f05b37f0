/*
 * On spawn, finds targets within radius and makes each owning item turn toward the spawn point and
 * drift to it. For each TargetBase it climbs to the parent Animator, then to the SpawnableItem
 * above that, and runs _AttractAttention on that item's transform.
 */
namespace brivatia
{
    using System.Collections;
    using UnityEngine;

    public class NoiseArea : EntityBase
    {
        [Header("NoiseArea")]
        public float radius = 4;

        [SerializeField]
        private LayerMask layerMask;

        public override void OnSpawned(bool wantHidden)
        {
            base.OnSpawned(wantHidden);
            Collider[] nearbyTargets = Physics.OverlapSphere(this.transform.position, this.radius, this.layerMask);
            foreach (Collider nearby in nearbyTargets)
            {
                TargetBase target = nearby.GetComponent<TargetBase>();
                if (target)
                {
                    Animator animator = target.GetComponentInParent<Animator>();
                    SpawnableItem si = animator.GetComponentInParent<SpawnableItem>();
                    Transform targetTrans = si.transform;
                    // The coroutine runs on this entity, so it ends early if this object is
                    // destroyed or disabled.
                    StartCoroutine(this._AttractAttention(targetTrans, this.transform.position));
                }
            }
        }

        private IEnumerator _AttractAttention(Transform drone, Vector3 impactPosition)
        {
            var droneOrigin = drone.position;
            var droneOriginRot = drone.rotation;
            var lookAtDirection = impactPosition - droneOrigin;
            // Captured once, so the turn aims at where the item stood when the noise spawned.
            var lookAtRot = Quaternion.LookRotation(lookAtDirection);
            var lookAtDuration = 0.1f;
            var elapsed = 0f;

            // Turns from the starting rotation to face the noise over 0.1 s.
            while (elapsed < lookAtDuration)
            {
                drone.rotation = Quaternion.Lerp(droneOriginRot, lookAtRot, elapsed / lookAtDuration);
                yield return null;
                elapsed += Time.deltaTime;
            }

            elapsed = 0f;
            // Then moves for one second toward the midpoint between start and noise; at 0.5 s the
            // item has covered half of that, a quarter of the full distance.
            while (elapsed < 1f)
            {
                drone.position = Vector3.Lerp(droneOrigin, (impactPosition + droneOrigin) / 2f, elapsed);
                yield return null;
                elapsed += Time.deltaTime;
            }
        }
    }
}
