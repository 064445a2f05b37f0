/*
 * Models a vertical prism whose floor is the polygon in points, laid out in local X/Z at y = 0 and
 * extruded up by height, and answers containment, closest-point, bounds and ray queries against
 * it. OnValidate derives the serialized minimum X and floor average, rebuilds a double-sided
 * preview mesh from side quads plus ear-clipped caps, and caches the world-space floor vertices
 * and transform matrices. OnAwake fills the world-space cache only if it is missing and copies the
 * points into a persistent native array. FillOutSpatialTestJob hands that array to a job together
 * with the cached matrices, and OnDestroyed disposes it. Containment uses an even-odd crossing
 * count in local space, while GetClosestPoint reads the cached world-space vertices.
 */
using System.Collections.Generic;
using UnityEngine;
using static MathUtils;
using static brivatia.Utils;
using Unity.Mathematics;
using Unity.Collections;

namespace brivatia
{
    [AddComponentMenu("brivatia/Shapes/ShapePolygon")]
    public class ShapePolygon : ShapePrimitive
    {
        /// <summary>
        /// Floor outline in local space, each entry holding local X and Z; consecutive entries,
        /// plus the last back to the first, form the edges, and the default is a 2 by 2 square
        /// centred on the origin.
        /// </summary>
        [InspectorNote("Points can be edited in the scene view. They can be positioned using the sphere tools at each point. New points can be added by holding shift and clicking on the green sphere tool that appears between two existing points. Points can be removed by holding control and clicking on the point to be removed.")]
        [Header("Geometric")]
        [Separator]
        [VectorAxisNames("X", "Z")]
        public Vector2[] points = new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };

        /// <summary>
        /// Extrusion height in local units; the world-space queries scale it by
        /// transform.localScale.y.
        /// </summary>
        [InspectorNote("Height can be edited in the scene view. There is a cube handle on the top of the shape that controls the height.")]
        public float height = 1;

        /// <summary>
        /// Smallest X among points, written by OnValidate and serialized so IsInsideIgnoreY can
        /// place its outside start point without recomputing it.
        /// </summary>
        [SerializeField, HideInInspector]
        private float minXExtent;

        /// <summary>
        /// Plain average of the points rather than an area-weighted centroid, written by
        /// OnValidate; for the default square it is (0, 0).
        /// </summary>
        [SerializeField, HideInInspector]
        private Vector2 _floorCentroid;

        public Vector2 floorCentroid { get { return _floorCentroid; } }

        /// <summary>
        /// Preview mesh created lazily in OnValidate and drawn by DoDebugDrawShape; it is not
        /// serialized.
        /// </summary>
        private Mesh debugMesh;

        /// <summary>
        /// World positions of the floor vertices (local y = 0), set by CacheWorldSpacePoints and
        /// read by GetClosestPoint; they reflect the transform at the time of caching.
        /// </summary>
        public Vector3[] worldSpacePoints { get; private set; }

        /// <summary>
        /// Persistent native copy of points for jobs, created in OnAwake and disposed in
        /// OnDestroyed.
        /// </summary>
        private NativeArray<float2> pointsNativeContainer;
        /// <summary>
        /// Transform matrices captured alongside worldSpacePoints and passed to the spatial test
        /// job.
        /// </summary>
        private float4x4 cachedWorldTransform;
        private float4x4 cachedInvWorldTransform;

        /// <summary>
        /// Treats the triangle (prevVert, currentVert, nextVert) as an ear when no vertex in
        /// reflexVertIndices lies inside it; only reflex vertices need testing, and callers exclude
        /// a reflex currentVert before calling.
        /// </summary>
        bool IsEar(IList<int> reflexVertIndices, Vector2 prevVert, Vector2 currentVert, Vector2 nextVert)
        {
            for (int j = 0; j < reflexVertIndices.Count; j++)
            {
                if (IsPointInTriangle(points[reflexVertIndices[j]], prevVert, currentVert, nextVert))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Three indices into points describing one cap triangle.
        /// </summary>
        struct IndexTriangle
        {
            public int a, b, c;

            public override string ToString()
            {
                return "(" + a + ", " + b + ", " + c + ")";
            }
        }

        /// <summary>
        /// Triangulates the floor polygon by ear clipping and returns triangles as indices into
        /// points. It first classifies vertices as reflex, then marks convex vertices whose
        /// triangle holds no reflex vertex as ears. Each pass clips the first ear, emits (prev,
        /// ear, next) and reclassifies only the two neighbours, since theirs are the only angles
        /// that change.
        /// </summary>
        IList<IndexTriangle> DoEarClipping()
        {
            List<int> vertIndices = new List<int>(points.Length);
            List<int> reflexVertIndices = new List<int>();
            List<int> earVertIndices = new List<int>();
            List<IndexTriangle> triangles = new List<IndexTriangle>();

            for (int i = 0; i < points.Length; i++)
            {
                vertIndices.Add(i);

                // Neighbours wrap around the ends of the array through Repeat, so vertex 0's
                // previous vertex is the last point.
                Vector2 prevVert = points[Repeat(i - 1, points.Length)];
                Vector2 currentVert = points[i];
                Vector2 nextVert = points[Repeat(i + 1, points.Length)];

                if (IsAngleReflex(prevVert, currentVert, nextVert))
                {
                    reflexVertIndices.Add(i);
                }
            }

            // Adds value to container when condition holds and removes it otherwise, keeping each
            // index at most once; it keeps the reflex and ear lists in step with reclassified
            // vertices.
            void AddRemoveUniquely(int value, bool condition, IList<int> container)
            {
                if (condition)
                {
                    if (!container.Contains(value))
                    {
                        container.Add(value);
                    }
                }
                else
                {
                    if (container.Contains(value))
                    {
                        container.Remove(value);
                    }
                }
            }

            // Only convex vertices are tested for the initial ear set, and they are appended in
            // index order, so clipping starts from the lowest-index ear.
            for (int i = 0; i < points.Length; i++)
            {
                if (!reflexVertIndices.Contains(i))
                {
                    Vector2 prevVert = points[Repeat(i - 1, points.Length)];
                    Vector2 currentVert = points[i];
                    Vector2 nextVert = points[Repeat(i + 1, points.Length)];

                    var earVert = IsEar(reflexVertIndices, prevVert, currentVert, nextVert);
                    if (earVert)
                    {
                        earVertIndices.Add(i);
                    }
                }
            }

            // Each pass removes one vertex and emits one triangle; clipping the final triangle
            // drops the count from 3 to 2 and ends the loop.
            while(vertIndices.Count >= 3) 
            {
                var currentEar = earVertIndices[0];
                earVertIndices.RemoveAt(0);

                // Neighbours are looked up in the shrinking vertIndices, not in points, so they
                // are the vertices still adjacent after earlier clips; with three left, twoPrev
                // equals next and twoNext equals prev.
                int indexOfCurrentIndex = vertIndices.IndexOf(currentEar);
                
                int twoPrev = vertIndices[Repeat(indexOfCurrentIndex - 2, vertIndices.Count)];
                int prev = vertIndices[Repeat(indexOfCurrentIndex - 1, vertIndices.Count)];
                int next = vertIndices[Repeat(indexOfCurrentIndex + 1, vertIndices.Count)];
                int twoNext = vertIndices[Repeat(indexOfCurrentIndex + 2, vertIndices.Count)];

                IndexTriangle newTriangle = new IndexTriangle {a = prev, b = currentEar, c = next};
                triangles.Add(newTriangle);

                // Removing the ear makes prev and next adjacent, so their angles are recomputed
                // with the new triples, e.g. prev now sits between twoPrev and next.
                var prevAnReflex = IsAngleReflex(points[twoPrev], points[prev], points[next]);
                var nextAnReflex = IsAngleReflex(points[prev], points[next], points[twoNext]);

                AddRemoveUniquely(prev, prevAnReflex, reflexVertIndices);
                AddRemoveUniquely(next, nextAnReflex, reflexVertIndices);

                // A reflex neighbour can't be an ear and is dropped from the ear list; the ear
                // test uses the just-updated reflex list.
                var prevEarVert = !reflexVertIndices.Contains(prev) && IsEar(reflexVertIndices, points[twoPrev], points[prev], points[next]);
                AddRemoveUniquely(prev, prevEarVert, earVertIndices);

                var nextEarVert = !reflexVertIndices.Contains(next) && IsEar(reflexVertIndices, points[prev], points[next], points[twoNext]);
                AddRemoveUniquely(next, nextEarVert, earVertIndices);

                // The clipped vertex is removed last because its position in vertIndices was
                // needed to find the neighbours.
                vertIndices.Remove(currentEar);
            }

            return triangles;
        }


        /// <summary>
        /// Rebuilds debugMesh in place and does nothing if it hasn't been created. Vertex 2i is
        /// floor point i at y = 0 and vertex 2i + 1 is the same point at height, so stride is twice
        /// the point count. Every triangle is emitted in both windings so the preview shows from
        /// either side.
        /// </summary>
        void RebuildMesh()
        {
            if (debugMesh)
            {
                debugMesh.Clear();

                List<Vector3> points3d = new List<Vector3>();
                List<int> indices = new List<int>();

                foreach(var p in points)
                {
                    points3d.Add(new Vector3(p.x,0,p.y));
                    points3d.Add(new Vector3(p.x,height,p.y));
                }

                var stride = points.Length * 2;
                
                // Point i starts the wall quad to point i + 1; % stride wraps the last quad back
                // to vertices 0 and 1, e.g. with four points (stride 8) i = 3 gives 6, 7, 0 and 1,
                // 0, 7.
                for (int i = 0; i < points.Length; i++)
                {
                    var baseIndex = i*2;

                    indices.Add(baseIndex);
                    indices.Add((baseIndex + 1) % stride);
                    indices.Add((baseIndex + 2) % stride);
                    indices.Add((baseIndex + 3) % stride);
                    indices.Add((baseIndex + 2) % stride);
                    indices.Add((baseIndex + 1) % stride);

                    // The same two triangles with reversed winding make the wall double-sided.
                    indices.Add(baseIndex);
                    indices.Add((baseIndex + 2) % stride);
                    indices.Add((baseIndex + 1) % stride);
                    indices.Add((baseIndex + 3) % stride);
                    indices.Add((baseIndex + 1) % stride);
                    indices.Add((baseIndex + 2) % stride);
                }
                
                // Cap triangles map onto the interleaved layout: r * 2 picks the floor copy and r
                // * 2 + 1 the top copy, each again in both windings.
                var result = DoEarClipping();
                foreach(var r in result) {
                    indices.Add(r.a * 2);
                    indices.Add(r.b * 2);
                    indices.Add(r.c * 2);
                    indices.Add(r.a * 2);
                    indices.Add(r.c * 2);
                    indices.Add(r.b * 2);
                    indices.Add(((r.a * 2)+1) % stride);
                    indices.Add(((r.b * 2)+1) % stride);
                    indices.Add(((r.c * 2)+1) % stride);
                    indices.Add(((r.a * 2)+1) % stride);
                    indices.Add(((r.c * 2)+1) % stride);
                    indices.Add(((r.b * 2)+1) % stride);
                }

                debugMesh.SetVertices(points3d);
                debugMesh.triangles = indices.ToArray();
                debugMesh.RecalculateNormals();
            }
        }

        /// <summary>
        /// Captures the current local-to-world and world-to-local matrices and transforms each
        /// floor point (local y = 0) into a new worldSpacePoints array.
        /// </summary>
        private void CacheWorldSpacePoints()
        {
            cachedWorldTransform = transform.localToWorldMatrix;
            cachedInvWorldTransform = transform.worldToLocalMatrix;
            
            worldSpacePoints = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                var p = points[i];
                worldSpacePoints[i] = transform.TransformPoint(new Vector3(p.x, 0, p.y));
            }
        }

        /// <summary>
        /// Recomputes every derived value from points and height: minimum X, floor average, preview
        /// mesh and world-space caches. It is the only writer of minXExtent, so IsInsideIgnoreY
        /// relies on it having run after points change.
        /// </summary>
        public void OnValidate()
        {
            // Min shape extent
            float minXExtent = float.MaxValue;
            foreach (var point in points)
            {
                minXExtent = Mathf.Min(point.x, minXExtent);
            }
            // The local of the same name shadows the field, so the result is assigned through
            // this.
            this.minXExtent = minXExtent;
            
            // Centroid
            var loopCentroid = Vector2.zero;
            foreach (var p in points) { loopCentroid += p; }
            // Simple vertex average; e.g. points (0,0), (2,0), (2,2) sum to (4,2) and give (4/3,
            // 2/3).
            _floorCentroid = loopCentroid / points.Length;
            
            // Rebuild mesh
            if (!debugMesh)
            {
                debugMesh = new Mesh {name = "ShapePolygon"};
            }
            RebuildMesh();
            
            CacheWorldSpacePoints();
        }

        /// <summary>
        /// Copies the cached matrices, height and native points into the job. NativeArray is a
        /// handle, so the job reads the buffer allocated in OnAwake; that buffer must exist and
        /// stay undisposed while the job uses it.
        /// </summary>
        public void FillOutSpatialTestJob(ref Brivatia.PolygonSpatialTestPointsJob cuboidSpatialTestPointsJob)
        {
            cuboidSpatialTestPointsJob.polygonTransform = cachedWorldTransform;
            cuboidSpatialTestPointsJob.invPolygonTransform = cachedInvWorldTransform;
            cuboidSpatialTestPointsJob.height = height;
            cuboidSpatialTestPointsJob.polygonPoints = pointsNativeContainer;
        }

        /// <summary>
        /// Ensures the runtime caches exist: world-space points are computed only when none are
        /// present, and the native copy of points is allocated once with the Persistent allocator.
        /// </summary>
        public override void OnAwake()
        {
            base.OnAwake();

            // Cache transform
            if (worldSpacePoints == null)
            {
                CacheWorldSpacePoints();
            }
            
            // Allocate the native points container for working inside of native jobs
            if (!pointsNativeContainer.IsCreated)
            {
                // Uninitialized memory is acceptable because the loop below writes every element;
                // each Vector2 converts implicitly to float2.
                pointsNativeContainer = new NativeArray<float2>(points.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                
                for(int i=0; i<points.Length; ++i)
                {
                    pointsNativeContainer[i] = points[i];
                }
            }
        }

        /// <summary>
        /// Releases the persistent native array; the IsCreated check keeps a repeated call from
        /// disposing it twice.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            // Free the jobs native container
            if (pointsNativeContainer.IsCreated)
            {
                pointsNativeContainer.Dispose();
            }
        }

        /// <summary>
        /// Rejects positions outside the vertical slab before the footprint test. The slab runs
        /// from the transform's world y up by height times localScale.y, e.g. transform y 2, height
        /// 1 and scale 3 accept y in [2, 5].
        /// </summary>
        public override bool IsInside(Vector3 position, bool isDebug = false)
        {
            // Bounds test in y
            if (position.y < transform.position.y || position.y > transform.position.y + height * transform.localScale.y)
            {
                return false;
            }

            return IsInsideIgnoreY(position, isDebug);
        }

        /// <summary>
        /// Even-odd test on the local X/Z footprint with local Y discarded. With the default
        /// square, testing (0, 0) starts from (-2, 0) and crosses only the edge at x = -1, giving
        /// 1, inside; testing (2, 0) also crosses x = 1, giving 2, outside.
        /// </summary>
        public override bool IsInsideIgnoreY(Vector3 position, bool isDebug = false)
        {
            // Find point in local space of shape
            var point = transform.InverseTransformPoint(position);
                
            // Ignore Y values (we define the height of these shapes separately)
            var pointXZ = new Vector2(point.x, point.z);

            // We're going to cast a ray from outside the polygon in +X axis towards the point we want to test for insideness

            // Compute the shapes min X extent minus a little bit to get a point on the outside of the polygon (but make sure it's in the same plane in Z as the point being tested for insideness)
            var outer = new Vector2(minXExtent - 1, point.z);

            // This stores the number of crossing intersections we encounter on this trip
            int crossings = 0;

            // Check intersection against all polygon line segments
            for (int i = 0; i < points.Length; ++i)
            {
                // Cache our current point and our next point (noting that we wrap in the last case to form a segment)
                var current = points[i];
                // The modulo wraps the last point back to the first, closing the outline.
                var next = points[(i + 1) % points.Length];

                // Check if the two lines (defined in this case as a segment from the outside point to the test position and the current segment under test sitting in the boundary of the polygon) cross
                if (FixedSizeLineIntersection(out _, outer, pointXZ, current, next))
                {
                    // Increment the number of crossings
                    ++crossings;
                }
            }

            // Since we're doing this check in the shapes local space, we do not check the bounding box, but rather consider if the given crossings are odd or even
            // Odd crossings means the position is inside the polygon
            return crossings % 2 != 0;
        }
        
        /// <summary>
        /// Returns the position itself when inside, and clamps only y when the footprint contains
        /// it. Otherwise it takes the point ClosestPointOnLine gives for each floor edge, sets its
        /// y to the clamped slab height, and keeps the nearest.
        /// </summary>
        public override Vector3 GetClosestPoint(Vector3 position)
        {
            if (IsInside(position))
            {
                return position;
            }
            
            var closestPoint = Vector3.zero;
            var closestSqrDistance = float.MaxValue;

            if (IsInsideIgnoreY(position))
            {
                closestPoint = position;
                closestPoint.y = Mathf.Clamp(position.y, transform.position.y, transform.position.y + height * transform.localScale.y);
                return closestPoint;
            }

            var transformPosition = transform.position;
            
            // Edges come from the cached world-space floor, so results follow the transform as it
            // was when CacheWorldSpacePoints last ran.
            for (int i = 0; i < points.Length; ++i)
            {
                var current = worldSpacePoints[i];
                var next = worldSpacePoints[(i + 1) % points.Length];

                var segmentPoint = MathUtils.ClosestPointOnLine(current, next, position);
                segmentPoint.y = Mathf.Clamp(position.y, transformPosition.y, transformPosition.y + height * transform.localScale.y);
  
                // Squared distances are enough for the comparison and avoid a square root per
                // edge.
                var sqrDist = (segmentPoint - position).sqrMagnitude;
                if (sqrDist < closestSqrDistance)
                {
                    closestSqrDistance = sqrDist;
                    closestPoint = segmentPoint;
                }
            }

            return closestPoint;
        }

        /// <summary>
        /// Distance from position to GetClosestPoint, which is zero when the position is inside.
        /// </summary>
        public override float GetClosestDistanceToPerimeter(Vector3 position)
        {
            return (GetClosestPoint(position) - position).magnitude;
        }

        /// <summary>
        /// Averages the points in local space, puts y at half the local height, then transforms the
        /// result, so scale and rotation also apply to the height offset.
        /// </summary>
        public override Vector3 Center()
        {
            Vector3 center = Vector3.zero;
            // Find the center in local space
            for (int i = 0; i < points.Length; ++i)
            {
                center += new Vector3(points[i].x,0,points[i].y);
            }
            
            center /= points.Length;
            center.y = height * 0.5f;
            
            return transform.TransformPoint(center);
        }

        /// <summary>
        /// Starts from a zero-size box at Center and grows it to enclose every floor vertex and the
        /// vertex directly above it.
        /// </summary>
        public override Bounds GetWorldSpaceBounds()
        {
            var bounds = new Bounds(Center(), Vector3.zero);
            for (int i = 0; i < points.Length; ++i)
            {
                // Compute lower world space vert
                var lowerVert = transform.TransformPoint(new Vector3(points[i].x, 0, points[i].y));
                bounds.Encapsulate(lowerVert);

                // Compute upper world space vert
                var upperVert = lowerVert;
                // The top corner is offset along world y by the scaled height rather than
                // transformed from local space.
                upperVert.y = upperVert.y + height * transform.localScale.y;
                bounds.Encapsulate(upperVert);
            }

            return bounds;
        }

        /// <summary>
        /// Returns the four corners of the world bounds as a flat rectangle: in the XZ plane at the
        /// bounds' centre y when XZ is true, otherwise in the XY plane at the centre z, where upper
        /// means larger z or larger y respectively.
        /// </summary>
        public override void GetBoundryWorldPositions( ref Vector3 upperRight, ref Vector3 upperLeft, ref Vector3 lowerRight, ref Vector3 lowerLeft, bool XZ = true)
        {
            var bounds = GetWorldSpaceBounds();

            if (XZ)
            {
                upperRight = new Vector3(bounds.max.x, bounds.center.y, bounds.max.z);
                upperLeft = new Vector3(bounds.min.x, bounds.center.y, bounds.max.z);
                lowerRight = new Vector3(bounds.max.x, bounds.center.y, bounds.min.z);
                lowerLeft = new Vector3(bounds.min.x, bounds.center.y, bounds.min.z);
            }
            else
            {
                upperRight = new Vector3(bounds.max.x, bounds.max.y, bounds.center.z);
                upperLeft = new Vector3(bounds.min.x, bounds.max.y, bounds.center.z);
                lowerRight = new Vector3(bounds.max.x, bounds.min.y, bounds.center.z);
                lowerLeft = new Vector3(bounds.min.x, bounds.min.y, bounds.center.z);
            }
        }

        /// <summary>
        /// Intersects a world ray with the prism, keeping the smallest distance along the
        /// local-space ray among cap and side-wall hits. A world-space bounds check rejects misses
        /// early with distance 0; when nothing is hit, distance stays float.MaxValue and the result
        /// is false.
        /// </summary>
        public override bool IntersectRay(Ray ray, out float distance)
        {
            // Get ray in local space
            var localRay = new Ray(transform.InverseTransformPoint(ray.origin), transform.InverseTransformDirection(ray.direction));
            
            // Bound test
            Bounds bounds = GetWorldSpaceBounds();
            if (!bounds.IntersectRay(ray))
            {
                distance = 0;
                return false;
            }

            // Cap test
            Plane bottomPlane = new Plane(Vector3.up, 0);
            // A plane satisfies dot(normal, p) + d = 0, so the up-normal plane with 0 is y = 0 and
            // the down-normal plane with height is y = height.
            Plane topPlane = new Plane(-Vector3.up, height);
            float closestDistance = float.MaxValue;
            // Plane.Raycast reports only forward hits; a cap hit counts only if its point, mapped
            // back to world space, lies inside the footprint.
            if (bottomPlane.Raycast(localRay, out float bottomDist))
            {
                Vector3 hitPoint = localRay.origin + localRay.direction * bottomDist;
                if (IsInsideIgnoreY(transform.TransformPoint(hitPoint)))
                {
                    // Mathf.Min with one argument returns bottomDist, the first candidate.
                    closestDistance = Mathf.Min(bottomDist);
                }
            }

            if (topPlane.Raycast(localRay, out float topDist))
            {
                Vector3 hitPoint = localRay.origin + localRay.direction * topDist;
                if (IsInsideIgnoreY(transform.TransformPoint(hitPoint)))
                {
                    closestDistance = Mathf.Min(topDist, closestDistance);
                }
            }
            
            // Hull test
            for (int i = 0; i < points.Length; ++i)
            {
                Vector2 current = points[i];
                Vector2 next = points[(i + 1) % points.Length];
                Vector2 dir = next - current;
                // Normal perpendicular to the edge in X/Z: edge direction (dx, dz) gives (dz, 0,
                // -dx), and the offset makes the plane pass through current.
                var planeNormal = new Vector3(dir.y, 0, -dir.x).normalized;
                float distanceToPlane = -Vector3.Dot(new Vector3(current.x, 0, current.y), planeNormal);
                Plane segmentPlane = new Plane(planeNormal, distanceToPlane);
                if (segmentPlane.Raycast(localRay, out float playDist))
                {
                    Vector3 hitPoint = localRay.origin + localRay.direction * playDist;
                    // The plane is infinite, so a hit counts only within the height range and when
                    // the X/Z segment from the ray origin to just past the hit (1.001 times the
                    // distance) crosses this edge, confining it to the finite wall.
                    Vector3 far = localRay.origin + localRay.direction * playDist * 1.001f;
                    if (hitPoint.y >= 0 && hitPoint.y <= height 
                        && FixedSizeLineIntersection(out _, new Vector2(localRay.origin.x, localRay.origin.z), new Vector2(far.x, far.z), current, next))
                    {
                        closestDistance = Mathf.Min(playDist, closestDistance);
                    }
                }
            }

            distance = closestDistance;

            // Any accepted hit lowers closestDistance below float.MaxValue.
            return closestDistance < float.MaxValue;
        }
        
        /// <summary>
        /// Draws the preview in the shape's local frame: a translucent mesh unless the wireframe
        /// setting is on, then outlines at full alpha unless the fill-only setting is on.
        /// </summary>
        public override void DoDebugDrawShape(Color colour)
        {
            base.DoDebugDrawShape(colour);

            // The guard is needed because the outline loop reads points[Length - 1].
            if (points.Length > 0)
            {
                Gizmos.matrix = transform.localToWorldMatrix;

                var fillCol = debugNotInsideColour;
                fillCol.a = 0.2f;
                Gizmos.color = fillCol;
                if (debugMesh && !HelperEditorSettings.DebugShowShapesAsWireframe)
                {
                    Gizmos.DrawMesh(debugMesh);
                }

                fillCol.a = 1.0f;
                Gizmos.color = fillCol;
                if (!HelperEditorSettings.DebugShowShapesAsFillOnly)
                {
                    // Starting from the last point makes the first pass draw the closing edge;
                    // each pass draws the floor edge, the top edge and a vertical at the edge's
                    // start point.
                    Vector2 lastX = points[points.Length - 1];
                    foreach (var xz in points)
                    {
                        Vector3 p0 = new Vector3(lastX.x, 0, lastX.y);
                        Vector3 p1 = new Vector3(xz.x, 0, xz.y);
                        
                        Vector3 p2 = p0;
                        p2.y = height;
                        Vector3 p3 = p1;
                        p3.y = height;
                        
                        Gizmos.DrawLine(p0, p1);
                        Gizmos.DrawLine(p2, p3);
                        Gizmos.DrawLine(p0, p2);
                        lastX = xz;
                    }
                }
            }
        }
    }
}
