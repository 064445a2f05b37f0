/*
 * Models a vertical prism: a polygon of points in local XZ, each with its own y, extruded upward
 * by height, and tests whether world positions fall inside it. OnValidate works in a fixed order:
 * it finds the minimum X, removes duplicate points and recomputes the floor centroid, then
 * rebuilds the debug mesh, the world-space point cache and the triangle cache. OnAwake fills the
 * two caches only if they are still null. Ear clipping over the points feeds both the debug mesh
 * and the cached Triangle list. Each triangle's neighbour IDs and the ID dictionary let IsInside
 * try the last hit triangle and its neighbours before an edge-crossing test and a scan of every
 * triangle. The debug drawing runs IsInside against the player position to pick its colours.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Profiling;
using System.Linq;

namespace brivatia
{
    [AddComponentMenu("brivatia/Shapes/ShapePolyhedra")]
    public class ShapePolyhedra : ShapePrimitive
    {

        //You can move the points around in editor
        [InspectorNote("Points can be edited in the scene view. They can be positioned using the sphere tools at each point.\n\nNew points can be added by holding shift and clicking on the green sphere tool that appears between two existing points.\n\nPoints can be removed by holding control and clicking on the point to be removed.\n\nToggle handle movement plane between XZ & Y using the \"L\" key.\n")]
        [Separator]
        public Point[] points = new Point[4]
        {
            new Point(-1, 0, -1),
            new Point(1, 0, -1),
            new Point(1, 0, 1),
            new Point(-1, 0, 1)
        };

        /// <summary>
        /// Serializable point whose x, y and z are the stored data; xyzVal and xzVal are scratch
        /// fields that each getter overwrites from x, y, z before returning, so the returned
        /// vectors match the current coordinates even when x, y, z were set without the
        /// constructor.
        /// </summary>
        [System.Serializable]
        public struct Point
        {
            public float x;
            public float y;
            public float z;

            private Vector3 xyzVal;
            private Vector2 xzVal;

            public Vector3 xyz { get { 
                    xyzVal.x = x;
                    xyzVal.y = y;
                    xyzVal.z = z;
                    return xyzVal; 
                } 
            }
            /// <summary>
            /// xz drops y and puts z into the vector's y component, so (1, 0, -1) gives (1, -1);
            /// every floor test in this class works on these 2D values.
            /// </summary>
            public Vector2 xz { get {
                    xzVal.x = x;
                    xzVal.y = z;
                    return xzVal;
                } }

            public Point(float xVal, float yVal, float zVal)
            {
                x = xVal;
                y = yVal;
                z = zVal;
                xyzVal = new Vector3(xVal, yVal, zVal);
                xzVal = new Vector2(xVal, zVal);
            }
        }

        /// <summary>
        /// Extrusion height in local units above each point's y; IsInside compares it against the
        /// distance from a floor triangle's plane, and the mesh, the wireframe and the bounds add
        /// it to local y.
        /// </summary>
        [InspectorNote("Height can be edited in the scene view. There is a cube handle on the top of the shape that controls the height.")]
        public float height = 1;

        /// <summary>
        /// Mean of the points' XZ with y set to 0, in local space, refreshed only by OnValidate.
        /// </summary>
        [SerializeField, HideInInspector] private Vector3 _floorCentroid;
        public Vector3 floorCentroid{ get { return _floorCentroid;} }
        /// <summary>
        /// Smallest local x among the points; IsInside starts its crossing segment at minXExtent -
        /// 1, so that start lies left of every vertex and therefore outside the polygon.
        /// </summary>
        [SerializeField, HideInInspector] private float minXExtent;

        /// <summary>
        /// Snapshot of the points in world space taken when CacheWorldSpacePoints ran; it is not
        /// refreshed when the transform moves afterwards.
        /// </summary>
        public Vector3[] worldSpacePoints { get; private set; }

        //Data structure for caching the Triangles created by triangulation of the polyhedra floor
        [Serializable]
        public class Triangle
        {
            /// <summary>
            /// ID is kept across Reset calls, so neighbour lists and the ID dictionary refer to a
            /// triangle by identity rather than by its list slot.
            /// </summary>
            public Guid ID;
            /// <summary>
            /// localXZ_* are the corners in the shape's local XZ, used for point-in-triangle tests
            /// against a local query point, while P1 to P3 are the same corners in world space,
            /// used for the height check and the gizmos.
            /// </summary>
            public Vector2 localXZ_P1;
            public Vector2 localXZ_P2;
            public Vector2 localXZ_P3;
            public Vector3 P1;
            public Vector3 P2;
            public Vector3 P3;
            /// <summary>
            /// A, B and C are indices into points; two triangles sharing two of these indices share
            /// an edge, which is how neighbours are found.
            /// </summary>
            public int A;
            public int B;
            public int C;
            public Vector3 WorldCentroid;
            /// <summary>
            /// TriPlane passes through WorldCentroid with a normal flipped to point up, so points
            /// above the floor have positive distances.
            /// </summary>
            public Plane TriPlane;
            public List<Guid> NeighbourTrianglesIDs = new List<Guid>(3);

            /// <summary>
            /// Leaves TriPlane at its default value and the neighbour list empty;
            /// CachePolyhedraTriangles does not use this overload, calling the full constructor or
            /// Reset instead.
            /// </summary>
            public Triangle()
            {
                A = 0; B = 0; C = 0;
                localXZ_P1 = Vector2.zero; localXZ_P2 = Vector2.zero; localXZ_P3 = Vector2.zero;
                P1 = Vector3.zero; P2 = Vector3.zero; P3 = Vector3.zero;
                WorldCentroid = Vector3.zero;
                ID = Guid.NewGuid();
            }
            public Triangle(int a, int b, int c,
                            Vector2 localXZP1, Vector2 localXZP2, Vector2 localXZP3,
                            Vector3 p1, Vector3 p2, Vector3 p3, Vector3 normal, Vector3 centroid)
            {
                A = a; B = b; C = c;
                localXZ_P1 = localXZP1;
                localXZ_P2 = localXZP2;
                localXZ_P3 = localXZP3;
                P1 = p1;
                P2 = p2;
                P3 = p3;
                WorldCentroid = centroid;
                TriPlane = new Plane(normal, centroid);
                ID = Guid.NewGuid();
            }

            /// <summary>
            /// Reuses an instance for a new triangulation: keeps the existing ID, creating one only
            /// if it is empty, and clears the neighbours, which CachePolyhedraTriangles refills
            /// afterwards.
            /// </summary>
            public void Reset(int a, int b, int c,
                           Vector2 localXZP1, Vector2 localXZP2, Vector2 localXZP3,
                           Vector3 p1, Vector3 p2, Vector3 p3, Vector3 normal, Vector3 centroid)
            {
                if( ID == Guid.Empty)
                    ID = Guid.NewGuid();
                A = a; B = b; C = c;
                localXZ_P1 = localXZP1;
                localXZ_P2 = localXZP2;
                localXZ_P3 = localXZP3;
                P1 = p1;
                P2 = p2;
                P3 = p3;
                WorldCentroid = centroid;
                TriPlane = new Plane(normal, centroid);
                NeighbourTrianglesIDs.Clear();
            }
        }

        //Stores a triangle definition as vertex indices on the floor
        struct IndexTriangle
        {
            /// <summary>
            /// Indices into points, filled in the order previous vertex, ear vertex, next vertex.
            /// </summary>
            public int a,b,c;

            override public string ToString()
            {
                return "(" + a + ", " + b + ", " + c + ")";
            }
        }
        //The floor of the polyhedra with triangles
        public List<Triangle> polyhedraTriangles { get; private set; }
        /// <summary>
        /// Maps Triangle.ID to its instance for neighbour lookups; CachePolyhedraTriangles clears
        /// and refills it on every rebuild.
        /// </summary>
        private Dictionary<Guid, Triangle> m_TriangleIDCache = new Dictionary<Guid, Triangle>();

        //should we draw the floor triangles when triangulated if not wireframe
        public bool m_DebugGizmoShowFloor = false;

        //A basic debug primitive that we can show in editor to help us preview the polyhedra. you would use this or actual assets
        private Mesh debugMesh;

        /// <summary>
        /// A candidate corner is an ear when no reflex vertex of the current polygon lies inside
        /// its triangle; the test runs on XZ only, and the callers check that the corner itself is
        /// not reflex before calling this.
        /// </summary>
        bool IsEar(IList<int> reflexVertIndices, Vector2 prevVert, Vector2 currentVert, Vector2 nextVert)
        {
            for(int i = 0; i < reflexVertIndices.Count; ++i)
            {
                //if any reflext vert is inside the tri it is not an ears
                if (MathUtils.IsPointInTriangle(points[reflexVertIndices[i]].xz, prevVert, currentVert, nextVert))
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Triangulates the XZ outline by ear clipping and returns index triples; the result
        /// depends on the point order, since MathUtils.IsAngleReflex classifies each corner from
        /// its neighbours in that order.
        /// </summary>
        IList<IndexTriangle> DoEarClipping()
        {
            //Local method used to optimise the early clipping method, if a condition is true then add the associated value to the container, or if a condition is false, remove that associated value
            void AddRemoveUniquely(int value, bool condition, IList<int> container)
            {
                if (condition && !container.Contains(value))
                    container.Add(value);
                else if (!condition && container.Contains(value))
                    container.Remove(value);

            }
            // With no points there are no triangles, so an empty list is returned.
            if ( points.Length == 0 )
                return new List<IndexTriangle>();

            //establish vertex order, set up lists
            List<int> vertices = new List<int>(points.Length);
            // vertices holds the polygon's remaining indices in order; reflexVerts and earVerts
            // act as sets, kept free of duplicates by AddRemoveUniquely and updated as ears are
            // clipped.
            List<int> reflexVerts = new List<int>();
            List<int> earVerts = new List<int>();
            List<IndexTriangle> indexTriangles = new List<IndexTriangle>();

            for (int i = 0; i < points.Length; ++i)
            {
                vertices.Add(i);

                // Neighbours wrap around: with 4 points, i = 0 uses point 3 as previous and i = 3
                // uses point 0 as next.
                Vector2 prevVert = points[MathUtils.Repeat(i - 1, points.Length)].xz;
                Vector2 currentVert = points[i].xz;
                Vector2 nextVert = points[MathUtils.Repeat(i + 1, points.Length)].xz;

                if (MathUtils.IsAngleReflex(prevVert, currentVert, nextVert))
                    reflexVerts.Add(i);
            }
            //loop through the vertices, simplest check is if it is ear isn't a reflex point
            for (int i = 0; i < points.Length; ++i)
            {
                if (reflexVerts.Contains(i))
                    continue;

                Vector2 prevVert = points[MathUtils.Repeat(i - 1, points.Length)].xz;
                Vector2 currentVert = points[i].xz;
                Vector2 nextVert = points[MathUtils.Repeat(i + 1, points.Length)].xz;
                
                if ( IsEar( reflexVerts, prevVert, currentVert, nextVert ) )
                    earVerts.Add(i);
            }

            // Each pass clips one ear and removes one vertex, so the loop ends at two remaining
            // vertices or when no ear is left; n points yield at most n - 2 triangles, fewer if
            // ears run out. Default square, assuming no corner is reflex: ears [0,1,2,3]; clipping
            // 0 emits (3,0,1) and leaves [1,2,3]; clipping 1 emits (3,1,2) and leaves two
            // vertices.
            while ( vertices.Count >= 3 && earVerts.Count > 0 )
            {
                //find ear idx in sorted list
                if (earVerts.Count == 0)
                    break;

                int earIdx = earVerts[0];
                earVerts.RemoveAt(0);

                // Position of the ear in the remaining order; its neighbours come from this
                // shrinking list, not from points, so they reflect earlier clips.
                int earSortedIdx = vertices.IndexOf(earIdx);

                // Two neighbours on each side are needed because, once the ear is removed,
                // prevVert and nextVert become adjacent and their corners change; with three
                // vertices left, prevPrevVert equals nextVert and nextNextVert equals prevVert.
                int prevPrevVert = vertices[MathUtils.Repeat(earSortedIdx - 2, vertices.Count)];
                int prevVert = vertices[MathUtils.Repeat(earSortedIdx - 1, vertices.Count)];
                int nextVert = vertices[MathUtils.Repeat(earSortedIdx + 1, vertices.Count)];
                int nextNextVert = vertices[MathUtils.Repeat(earSortedIdx + 2, vertices.Count)];

                //insert the triangle into the array of triangle poly shapes
                IndexTriangle newTri = new IndexTriangle();
                newTri.a = prevVert;
                newTri.b = earIdx;
                newTri.c = nextVert;
                indexTriangles.Add(newTri);

                //add or remove the previous and next vert to the ear list if they became reflex/unreflex
                bool bPrevIsReflex = MathUtils.IsAngleReflex(points[prevPrevVert].xz, points[prevVert].xz, points[nextVert].xz);
                bool bNextIsReflex = MathUtils.IsAngleReflex(points[prevVert].xz, points[nextVert].xz, points[nextNextVert].xz);

                AddRemoveUniquely(prevVert, bPrevIsReflex, reflexVerts);
                AddRemoveUniquely(nextVert, bNextIsReflex, reflexVerts);

                //if it did become reflex remove it, otherwise add it to the container
                bool bAddPrevVertToEarVert = !(reflexVerts.Contains(prevVert)) && IsEar(reflexVerts, points[prevPrevVert].xz, points[prevVert].xz, points[nextVert].xz);
                AddRemoveUniquely(prevVert, bAddPrevVertToEarVert, earVerts);

                bool bAddNextVertToEarVert = !(reflexVerts.Contains(nextVert)) && IsEar(reflexVerts, points[prevVert].xz, points[nextVert].xz, points[nextNextVert].xz);
                AddRemoveUniquely(nextVert, bAddNextVertToEarVert, earVerts);


                //remove this ear
                vertices.Remove(earIdx);
            }



            return indexTriangles;
        }
        /// <summary>
        /// Does nothing until OnValidate has created debugMesh; vertex 2i is point i on the floor
        /// and 2i + 1 is the same point raised by height.
        /// </summary>
        void RebuildMesh()
        {
            //construct sides, facing both ways
            if (debugMesh)
            {
                debugMesh.Clear();
                List<Vector3> vertices = new List<Vector3>();
                List<int> triangleIndices = new List<int>();

                foreach (Point point in points)
                {
                    //floor
                    vertices.Add(point.xyz);
                    //ceiling
                    vertices.Add(new Vector3(point.x, point.y + height, point.z));

                }

                int vertCount = points.Length * 2;
                for (int i = 0; i < points.Length; i++)
                {
                    // Each side quad joins point i to the next point using indices 2i to 2i + 3,
                    // wrapped with % vertCount: with 4 points, i = 3 gives triangles (6,7,0) and
                    // (1,0,7), closing the last side back to point 0.
                    int startingIdx = i * 2;
                    triangleIndices.Add(startingIdx); triangleIndices.Add((startingIdx + 1) % vertCount); triangleIndices.Add((startingIdx + 2) % vertCount);
                    triangleIndices.Add((startingIdx + 3) % vertCount); triangleIndices.Add((startingIdx + 2) % vertCount); triangleIndices.Add((startingIdx + 1) % vertCount);

                    // The same two triangles again with reversed winding, so the sides render from
                    // both faces.
                    triangleIndices.Add(startingIdx); triangleIndices.Add((startingIdx + 2) % vertCount); triangleIndices.Add((startingIdx + 1) % vertCount);
                    triangleIndices.Add((startingIdx + 3) % vertCount); triangleIndices.Add((startingIdx + 1) % vertCount); triangleIndices.Add((startingIdx + 2) % vertCount);
                }

                //We want to draw the floor and the ceiling, so we need to do some triangulation

                IList<IndexTriangle> floorIndices = DoEarClipping();
                // Floor triangles use only even (floor) vertex indices, again in both windings,
                // and are added only when m_DebugGizmoShowFloor is set.
                if (m_DebugGizmoShowFloor)
                {
                    foreach (IndexTriangle triangle in floorIndices)
                    {
                        triangleIndices.Add(triangle.a * 2); triangleIndices.Add(triangle.b * 2); triangleIndices.Add(triangle.c * 2);
                        triangleIndices.Add(triangle.a * 2); triangleIndices.Add(triangle.c * 2); triangleIndices.Add(triangle.b * 2);
                    }
                }

                // Vertices are set before the triangles because the mesh was cleared, and the new
                // indices must refer to vertices that already exist.
                debugMesh.SetVertices(vertices);
                debugMesh.triangles = triangleIndices.ToArray();
                debugMesh.RecalculateNormals();
            }


        }


        /// <summary>
        /// World positions are fixed at the transform of the moment; within this class this runs
        /// only from OnValidate and from OnAwake while the array is null.
        /// </summary>
        void CacheWorldSpacePoints()
        {
            Profiler.BeginSample("CachePointsInWorldSpace");
            worldSpacePoints = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                worldSpacePoints[i] = transform.TransformPoint(points[i].xyz);
            }
            Profiler.EndSample();
        }
        /// <summary>
        /// Keeps Triangle instances across rebuilds: the list is trimmed, or padded with null
        /// slots, to the new count; existing slots are Reset and null slots get new Triangles, so
        /// an instance held by a caller now describes whatever triangle occupies its slot.
        /// </summary>
        void CachePolyhedraTriangles()
        {
            //Perform a triangulation and cache all the triangles in world space.
            m_TriangleIDCache.Clear();

            IList<IndexTriangle> floorIndices = DoEarClipping();

            if (polyhedraTriangles == null)
                polyhedraTriangles = new List<Triangle>(floorIndices.Count);

            if (polyhedraTriangles.Count > floorIndices.Count)
                polyhedraTriangles.RemoveRange(floorIndices.Count, polyhedraTriangles.Count - floorIndices.Count);
            else if (polyhedraTriangles.Count < floorIndices.Count)
                polyhedraTriangles.AddRange(new Triangle[floorIndices.Count - polyhedraTriangles.Count]);

            //build the triangle array, we use this to determine if point is inside
            for ( int i = 0; i < floorIndices.Count; ++i)
            {
                Vector3 P1 = transform.TransformPoint(points[floorIndices[i].a].xyz);
                Vector3 P2 = transform.TransformPoint(points[floorIndices[i].b].xyz);
                Vector3 P3 = transform.TransformPoint(points[floorIndices[i].c].xyz);
                
                // The cross product's sign follows the corner order, so the normal is negated
                // whenever it points below horizontal, which keeps every TriPlane facing up.
                Vector3 normal = Vector3.Cross(P2 - P1, P3 - P1).normalized;
                if (Vector3.Dot(normal, Vector3.up) < 0)
                    normal = -normal;

                if (polyhedraTriangles[i] == null)
                {
                    polyhedraTriangles[i] = new Triangle(floorIndices[i].a, floorIndices[i].b, floorIndices[i].c,
                                                     points[floorIndices[i].a].xz, points[floorIndices[i].b].xz, points[floorIndices[i].c].xz,
                                                     P1, P2, P3, normal, (P1 + P2 + P3) / 3
                                                     );
                }
                else
                {
                    polyhedraTriangles[i].Reset( floorIndices[i].a, floorIndices[i].b, floorIndices[i].c,                   
                                                     points[floorIndices[i].a].xz, points[floorIndices[i].b].xz, points[floorIndices[i].c].xz,
                                                     P1, P2, P3, normal, (P1 + P2 + P3) / 3
                                                     );
                }
            }
            
            //cache their neighbours
            for ( int i = 0; i < polyhedraTriangles.Count; ++i)
            {
                // Neighbour search compares every pair, which is O(t²) for t triangles; sharing at
                // least two corner indices means a shared edge. Each triangle is added to
                // m_TriangleIDCache once, after its own scan, and the dictionary was cleared at
                // the start, so no ID is added twice.
                Triangle tri1 = polyhedraTriangles[i];

                for ( int j = 0; j < polyhedraTriangles.Count; ++j)
                {
                    if (i == j)
                        continue;
                    Triangle tri2 = polyhedraTriangles[j];

                    //we know vertices are connected if they are shared because triangulation 
                    int numPointOverlap = 0;
                    numPointOverlap += (tri2.A == tri1.A || tri2.B == tri1.A || tri2.C == tri1.A) ? 1 : 0;
                    numPointOverlap += (tri2.A == tri1.B || tri2.B == tri1.B || tri2.C == tri1.B) ? 1 : 0;
                    numPointOverlap += (tri2.A == tri1.C || tri2.B == tri1.C || tri2.C == tri1.C) ? 1 : 0;
                    if (numPointOverlap >= 2)
                    {
                        tri1.NeighbourTrianglesIDs.Add(tri2.ID);
                    }
                }
                m_TriangleIDCache.Add(tri1.ID, tri1);
            }
        }

        /// <summary>
        /// Unity calls this in the editor when the component loads or a serialized value changes;
        /// the order matters, since the caches read the de-duplicated points and RebuildMesh needs
        /// debugMesh to exist.
        /// </summary>
        public void OnValidate()
        {
            // minX starts at float.MaxValue so the first point sets it; with no points it stays at
            // float.MaxValue.
            float minX = float.MaxValue;
            foreach( Point p in points)
            {
                minX = Mathf.Min(p.x, minX);
            }
            minXExtent = minX;

            //look for duplicates
            Vector3 curPoint = Vector3.zero;
            // Removing an entry shifts later entries down, so slot j is checked again after a
            // removal.
            for ( int i = 0; i < points.Length; ++i)
            {
                curPoint = points[i].xyz;
                for( int j = 0; j < points.Length; ++j)
                {
                    if ( j != i)
                    {
                        // Duplicates are found by exact equality of all three coordinates through
                        // Vector3.Equals; the copy at the later slot is removed, so for equal
                        // points at slots 1 and 3, slot 3 goes while i = 1 and slot 1 stays.
                        if (points[j].xyz.Equals(curPoint))
                        {
                            Utils.RemoveAt(ref points, j);
                            --j;
                        }
                    }
                }
            }
            //recalc floor centroid (used in inspecot)
            Vector2 centroidTotal = Vector2.zero;
            foreach (var point in points)
                centroidTotal += point.xz;
            // Averages only XZ; the centroid's y is set to 0, not averaged.
            _floorCentroid = new Vector3(centroidTotal.x, 0, centroidTotal.y) / points.Length;

            // debugMesh is not serialized, so it is created here on the first validation after
            // loading.
            if (!debugMesh)
            {
                debugMesh = new Mesh();
                debugMesh.name = "ShapePolyhedra";
            }

            RebuildMesh();
            CacheWorldSpacePoints();
            CachePolyhedraTriangles();
        }

        /// <summary>
        /// Fills each cache only while it is still null, so caches already built by OnValidate are
        /// kept; both are auto-properties that Unity does not serialize, so they start null after
        /// loading.
        /// </summary>
        public override void OnAwake()
        {
            base.OnAwake();
            if (worldSpacePoints == null)
                CacheWorldSpacePoints();

            if( polyhedraTriangles == null)
                CachePolyhedraTriangles();
        }

        //shows how things are wound, points need to be counter clockwise
        public override bool IsInside(Vector3 position, bool isDebug = false)
        {
            // No previous triangle is passed, so every call goes through the full crossing test
            // and triangle scan; isDebug is ignored and the base version, with its debug tracking,
            // is not called.
            Triangle activeTri;
            return IsInside(position, out activeTri);
        }

        Triangle debugActiveTriangle;
        /// <summary>
        /// Returns true, with activeTri set, when the position's local XZ lies in a floor triangle
        /// and the position is within height above that triangle's plane; passing the previous
        /// result as prevActiveTri lets a moving point be resolved from that triangle or its
        /// neighbours first.
        /// </summary>
        public bool IsInside(Vector3 position, out Triangle activeTri, Triangle prevActiveTri = null, bool isDebug = false )
        {
            Profiler.BeginSample("IsInside");
            Vector3 local = transform.InverseTransformPoint(position);
            // Assigning the Vector3 to a Vector2 keeps its x and y, so localXZ is (local.x,
            // local.z).
            Vector2 localXZ = new Vector3(local.x, local.z);
            int intersectionCnt = 0;

            Vector2 lineEnd_Outside = new Vector2(minXExtent - 1, local.z);

            // If the point lies inside the previous triangle in XZ but fails the height check, the
            // neighbours are skipped and the full test below runs.
            if ( prevActiveTri != null )
            {
                if(MathUtils.IsPointInTriangle(localXZ, prevActiveTri.localXZ_P1, prevActiveTri.localXZ_P2, prevActiveTri.localXZ_P3))
                {
                    if(TrianglePlaneDistanceCheck(prevActiveTri, position))
                    {
                        activeTri = prevActiveTri;
                        Profiler.EndSample();
                        return true;
                    }
                } else
                {
                    for( int i = 0; i < prevActiveTri.NeighbourTrianglesIDs.Count; ++i)
                    {
                        // A neighbour ID can be missing from the dictionary after a rebuild, so
                        // absent ones are skipped.
                        Triangle neighbour = GetPolyhedra(prevActiveTri.NeighbourTrianglesIDs[i]);
                        if (neighbour == null)
                            continue;
                        if (MathUtils.IsPointInTriangle(localXZ, neighbour.localXZ_P1, neighbour.localXZ_P2, neighbour.localXZ_P3 ))
                        {
                            if(TrianglePlaneDistanceCheck(neighbour, position))
                            {
                                activeTri = neighbour;
                                Profiler.EndSample();
                                return true;
                            }
                        }
                    }
                }
            }

            //intersection test, check if the point lies inside the XZ shape
            for (int i = 0; i < points.Length; ++i)
            {
                // The segment from lineEnd_Outside to the query point is tested against each edge,
                // including the closing edge from the last point to the first. Default square,
                // query (0, 0): the segment from (-2, 0) crosses only the edge (-1, 1)-(-1, -1),
                // giving a count of 1, so the point is inside.
                Vector2 lineStart1 = points[i].xz;
                Vector2 lineEnd1 = points[MathUtils.Repeat(i + 1, points.Length)].xz;

                if (Utils.FixedSizeLineIntersection(out Vector2 intersection, lineEnd_Outside, localXZ, lineStart1, lineEnd1))
                    ++intersectionCnt;
            }

            // An odd count means inside the XZ outline; the scan then finds the triangle holding
            // the point and applies the height check, and a point inside the outline that no
            // triangle accepts returns false.
            if ( (intersectionCnt % 2) != 0 )
            {
                //we are inside the XZ shape, check if we are within XZ capped by y value. O(n) implementation is slow. could use a tree

                for ( int i = 0; i < polyhedraTriangles.Count; ++i)
                {
                    if(MathUtils.IsPointInTriangle(localXZ, polyhedraTriangles[i].localXZ_P1, polyhedraTriangles[i].localXZ_P2, polyhedraTriangles[i].localXZ_P3))
                    {
                        if(TrianglePlaneDistanceCheck(polyhedraTriangles[i], position ))
                        {
                            activeTri = polyhedraTriangles[i];
                            Profiler.EndSample();
                            return true;
                        }
                    }
                }
            }

            activeTri = null;
            Profiler.EndSample();
            return false;

        }

        /// <summary>
        /// Signed distance from the triangle's upward-facing plane; any distance up to height
        /// passes, including the negative distances of points below the plane.
        /// </summary>
        private bool TrianglePlaneDistanceCheck(Triangle activeTriangle, Vector3 position )
        {
            if (activeTriangle.TriPlane.GetDistanceToPoint(position) <= height)
                return true;
            
            return false;
        }

         /// <summary>
         /// Mean of the local points with y replaced by half the height, then moved to world space,
         /// so the points' own y values do not affect the centre's height.
         /// </summary>
         public override Vector3 Center()
        {
            Vector3 centre = Vector3.zero;
            for(int i=0; i< points.Length; i++)
            {
                centre += points[i].xyz;
            }
            centre /= points.Length;
            centre.y = height * 0.5f;
            return transform.TransformPoint(centre);
        }


        /// <summary>
        /// Starts from a zero-size box at Center and grows it to each floor point and its ceiling
        /// point in world space.
        /// </summary>
        public override Bounds GetWorldSpaceBounds()
        {
            Bounds bounds = new Bounds(Center(), Vector3.zero);
            for(int i=0; i<points.Length; i++)
            {
                Vector3 aPoint = transform.TransformPoint(points[i].xyz);
                bounds.Encapsulate(aPoint);
                Vector3 aCeilingPoint = points[i].xyz;
                aCeilingPoint.y = height;
                aCeilingPoint = transform.TransformPoint(aCeilingPoint);
                bounds.Encapsulate(aCeilingPoint);
                // Also includes the world floor point moved along world Y by height times the
                // local Y scale; this can differ from the transformed ceiling point, for example
                // when the shape is rotated, and both are kept.
                aPoint.y = aPoint.y + (height * transform.localScale.y); // because world point is scaled by a bad
                bounds.Encapsulate(aPoint);
            }
            return bounds;
        }

        /// <summary>
        /// Corners of the world bounds: in XZ mode they sit at the bounds' centre height and upper
        /// means max z; otherwise they lie in the XY plane at the centre z and upper means max y.
        /// </summary>
        public override void GetBoundryWorldPositions(ref Vector3 upperRight, ref Vector3 upperLeft, ref Vector3 lowerRight, ref Vector3 lowerLeft, bool XZ = true)
        {
            Bounds bounds = GetWorldSpaceBounds();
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
        /// Looks up a triangle by ID among those of the latest triangulation and returns null for
        /// an ID that is not there.
        /// </summary>
        public Triangle GetPolyhedra(Guid id)
        {
            if (m_TriangleIDCache.ContainsKey(id))
                return m_TriangleIDCache[id];
            else
                return null;
        }

        /// <summary>
        /// Draws the translucent debug mesh and the outline in local space through
        /// localToWorldMatrix, then the floor triangles and the active triangle in world space,
        /// since their corners are stored in world coordinates.
        /// </summary>
        public override void DoDebugDrawShape(Color colour)
        {
            base.DoDebugDrawShape(colour);

            if (points.Length == 0)
                return;

            Vector3 playerPos = Vector3.zero;
            Triangle curActiveTriangle = null;
            
            Gizmos.matrix = transform.localToWorldMatrix;
            Color insideWireframeColour = debugNotInsideColour;
            // The colour switches to the inside colour when the player's tracked position passes
            // IsInside.
            if ( AppManagerSomerville.Helper_PlayerEntity )
            {
                playerPos = AppManagerSomerville.Helper_PlayerEntity.PositionTracker.position;
                if (IsInside(playerPos, out curActiveTriangle, debugActiveTriangle))
                {
                    insideWireframeColour = debugInsideDetectedColour;
                }
            }

            Color color = insideWireframeColour;

            // Fill is drawn at alpha 0.2 and the lines at full alpha, in the same colour.
            color.a = 0.2f;
            Gizmos.color = color;
            if (debugMesh && !HelperEditorSettings.DebugShowShapesAsWireframe)
                Gizmos.DrawMesh(debugMesh);

            color.a = 1f;
            Gizmos.color = color;

            if (!HelperEditorSettings.DebugShowShapesAsFillOnly)
            {

                //Draw the wireframe by connecting the points
                Vector3 prevPoint = points[points.Length - 1].xyz;

                // prevPoint starts at the last point so the first pass draws the closing edge;
                // each pass draws a floor edge, the matching ceiling edge and a vertical edge at
                // the previous point.
                for (int i = 0; i < points.Length; i++)
                {
                    Vector3 aFloorPoint = points[i].xyz;
                    Vector3 aFloorOverTop = prevPoint;
                    Vector3 aCeilingPoint = aFloorPoint;
                    aFloorOverTop.y += height;
                    aCeilingPoint.y += height;

                    Gizmos.DrawLine(prevPoint, aFloorPoint);
                    Gizmos.DrawLine(aFloorOverTop, aCeilingPoint);
                    Gizmos.DrawLine(prevPoint, aFloorOverTop);
                    prevPoint = aFloorPoint;
                }

                // Triangle corners are world positions, so the matrix is reset before they are
                // drawn.
                Gizmos.matrix = Matrix4x4.identity;
                if (m_DebugGizmoShowFloor)
                {
                    for( int i = 0; i < polyhedraTriangles.Count; ++i)
                    {
                        Gizmos.DrawLine(polyhedraTriangles[i].P1, polyhedraTriangles[i].P2);
                        Gizmos.DrawLine(polyhedraTriangles[i].P2, polyhedraTriangles[i].P3);
                        Gizmos.DrawLine(polyhedraTriangles[i].P3, polyhedraTriangles[i].P1);
                        Gizmos.DrawLine(polyhedraTriangles[i].WorldCentroid, polyhedraTriangles[i].WorldCentroid + polyhedraTriangles[i].TriPlane.normal);
                    }
                }

                // Neighbours of the active triangle are drawn in azure, then the active triangle
                // in green on top, each with its normal drawn from the centroid.
                if( curActiveTriangle != null )
                {
                    Gizmos.color = ColourLibrary.Blue.Azure;
                    for( int i =0; i < curActiveTriangle.NeighbourTrianglesIDs.Count; ++i)
                    {
                        Triangle tri = GetPolyhedra(curActiveTriangle.NeighbourTrianglesIDs[i]);
                        Gizmos.DrawLine(tri.P1, tri.P2);
                        Gizmos.DrawLine(tri.P2, tri.P3);
                        Gizmos.DrawLine(tri.P3, tri.P1);
                        Gizmos.DrawLine(tri.WorldCentroid, tri.WorldCentroid + tri.TriPlane.normal);

                    }
                    Gizmos.color = Color.green;
                    Gizmos.DrawLine(curActiveTriangle.P1, curActiveTriangle.P2);
                    Gizmos.DrawLine(curActiveTriangle.P2, curActiveTriangle.P3);
                    Gizmos.DrawLine(curActiveTriangle.P3, curActiveTriangle.P1);
                    Gizmos.DrawLine(curActiveTriangle.WorldCentroid, curActiveTriangle.WorldCentroid + curActiveTriangle.TriPlane.normal);
                }
            }

        }
    }

}
