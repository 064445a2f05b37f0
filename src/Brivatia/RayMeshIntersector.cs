using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Casts rays against every triangle of one mesh (both faces), without needing a collider.
    /// The mesh's vertices and triangles are read once, when it is made.
    /// </summary>
    public class RayMeshIntersector : IDisposable
    {
        public Mesh mesh { get; private set; }

        /// <summary>
        /// The hits of the last cast, in triangle order. point and normal are in the mesh's local
        /// space; distance is along the cast ray, in world units.
        /// </summary>
        public List<RaycastHit> results { get; private set; } = new List<RaycastHit>();

        public bool hasAnyHits
        {
            get { return results.Count > 0; }
        }

        Vector3[] vertices;
        int[] triangles;

        public RayMeshIntersector(Mesh mesh)
        {
            this.mesh = mesh;
            vertices = mesh != null ? mesh.vertices : new Vector3[0];
            triangles = mesh != null ? mesh.triangles : new int[0];
        }

        /// <summary>
        /// Casts a world-space ray against the mesh placed by meshTransform, replacing results.
        /// </summary>
        public void IntersectRayWorld(Vector3 origin, Vector3 direction, Transform meshTransform)
        {
            results.Clear();
            if (vertices == null || direction.sqrMagnitude == 0f)
            {
                return;
            }
            Vector3 worldDirection = direction.normalized;
            Vector3 localOrigin = meshTransform.InverseTransformPoint(origin);
            Vector3 localDirection = meshTransform.InverseTransformPoint(origin + worldDirection) - localOrigin;

            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]];
                Vector3 b = vertices[triangles[i + 1]];
                Vector3 c = vertices[triangles[i + 2]];
                if (SedimentCollisionUtils.RayTriangle(localOrigin, localDirection, a, b, c, out float t, out Vector3 normal))
                {
                    RaycastHit hit = new RaycastHit();
                    hit.point = localOrigin + localDirection * t;
                    hit.normal = normal;
                    hit.distance = t;
                    results.Add(hit);
                }
            }
        }

        public void Dispose()
        {
            results.Clear();
            vertices = null;
            triangles = null;
            mesh = null;
        }
    }
}
