/*
 * A displacement sphere that keeps itself in its manager's sphereList. It is removed on disable or
 * destroy, and added back on enable if it is absent and the list is under maxSphereAmount. The
 * manager link is set through Initialize and kept in a hidden serialized field.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    [ExecuteAlways]
    public class QuickSedimentDisplacementSphere : MonoBehaviour
    {
        public float radius = 1f;
        public float strengthFactor = 1f;
        [Range(0, 0.99f)]
        public float hardness;

        [HideInInspector]
        public QuickSedimentDisplacementManager displacementManager;

        public void Initialize(QuickSedimentDisplacementManager displacementManager)
        {
            this.displacementManager = displacementManager;
        }

        void OnDisable()
        {
            if (displacementManager != null)
            {
                displacementManager.sphereList.Remove(this);
            }
        }

        void OnDestroy()
        {
            if (displacementManager != null)
            {
                displacementManager.sphereList.Remove(this);
            }
        }

        /// <summary>
        /// On the first enable, which happens inside AddComponent, displacementManager is still
        /// null, so registration there is left to AddSphere.
        /// </summary>
        void OnEnable()
        {
            if (displacementManager != null)
            {
                if (!displacementManager.sphereList.Contains(this) && displacementManager.sphereList.Count < QuickSedimentDisplacementManager.maxSphereAmount)
                {
                    displacementManager.sphereList.Add(this);
                }
            }
        }

        void OnDrawGizmosSelected()
        {
            // The gizmo uses the same scaled radius that the manager sends to the shader.
            Gizmos.DrawWireSphere(transform.position, radius * transform.localScale.magnitude);
        }
    }
}
