/*
 * Shrinks a sphere collider while anything on the player layers overlaps it and regrows it
 * otherwise, keeping the radius between 0 and 0.5.
 */
using UnityEngine;

namespace brivatia
{
    public class PenetrableCollider : MonoBehaviour
    {
        [SerializeField] private SphereCollider col;
        [SerializeField] private LayerMask playerMask = 512;
        [Space, SerializeField] private float diminishSpeed = 1;
        [SerializeField] private float growthSpeed = 1;

        private Collider[] buffer = new Collider[1];
        private float currentRadius = 0.5f;

        private void Start ()
        {
            currentRadius = col.radius;
        }

        private void Update ()
        {
            float deltaTime = Time.deltaTime;

            // The probe uses the radius scaled by world x scale plus 0.1, so an overlap is still
            // detected when the radius is 0. A one-slot buffer is enough because only whether a
            // hit exists matters.
            if (Physics.OverlapSphereNonAlloc (transform.position, col.radius * transform.lossyScale.x + 0.1f, buffer, playerMask) > 0)
                currentRadius -= diminishSpeed * deltaTime;
            else
            {
                if (currentRadius < 0.5f)
                    currentRadius += growthSpeed * deltaTime;
            }

            currentRadius = Mathf.Clamp (currentRadius, 0, 0.5f);
            col.radius = currentRadius;
        }
    }
}
