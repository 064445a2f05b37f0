/*
 * Builds a truncated square-pyramid beam mesh that opens along the object's local +Z axis,
 * optionally cut short where raycasts hit geometry, and answers whether points lie inside it.
 * UpdatePoints derives four near and four far corners from the angle and distances, or from a
 * synced spot light, and rebuilds six local-space bounding planes. The jobs sample each square's
 * perimeter at resolution points per edge and emit an unindexed ring of quads joining near and far
 * samples. Update schedules either the plain mesh job or a chain of command generation, batched
 * raycasts and the clipping mesh job. LateUpdate completes the chain and uploads it, while
 * OnDisable completes every handle before releasing the arrays and mesh.
 */
using System;
using System.Runtime.CompilerServices;

using UnityEngine;

using Unity.Burst;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Brivatia
{
    [ExecuteAlways]
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class BeamMeshGenerator : MonoBehaviour
    {
        [Header("Test the zone detection code")]
        public GameObject debugTestIsInside;

        /// <summary>
        /// Far-cap distance in local units; UpdatePoints uses the synced spot light's range instead
        /// when one is set, and the particle spawner reads this field directly.
        /// </summary>
        public float maxBeamDistance = 10f;

        /// <summary>
        /// Full opening angle in degrees; half of it sets the corner directions in UpdatePoints,
        /// and a synced spot light's spotAngle replaces it.
        /// </summary>
        [Range(1f, 179f)]
        public float angle = 30.0f;
        /// <summary>
        /// Perimeter samples per edge of the square, so the mesh has 4 * resolution quads; a new
        /// value only takes effect once SetupDynamicArrays resizes the arrays, which OnValidate
        /// does.
        /// </summary>
        [Space]
        [Range(1, 200)]
        public int resolution = 1;
        /// <summary>
        /// When false, Update stops polling angle and distances, so shape changes only arrive
        /// through OnEnable or OnValidate.
        /// </summary>
        public bool updateGeometryOnUpdate = true;
        /// <summary>
        /// Enables clipping each perimeter ray at its first hit; the raycasts are rerun only on
        /// frames where the transform has changed.
        /// </summary>
        public bool useRaycasts = true;

        [Space]
        public Light lightToSync;
        /// <summary>
        /// Distance of the near cap from the origin; 0 collapses all four base corners onto the
        /// origin, giving a full pyramid.
        /// </summary>
        public float baseDistance;

        public LayerMask layerMask;

        /// <summary>
        /// Six local-space planes with outward normals (near cap, far cap, then the four sides),
        /// refreshed by UpdatePoints and read by ContainsPoint and DistanceToClosestBoundary.
        /// </summary>
        private Plane[] frustumPlanes = new Plane[6];

        /// <summary>
        /// Runs once per perimeter sample, over 4 * resolution indices, turning each near/far
        /// sample pair into a world-space ray.
        /// </summary>
        [BurstCompile]
        private struct GenerateRaycastCommandsJob : IJobParallelFor
        {

            [ReadOnly]
            public NativeArray<float3> basePoints;
            [ReadOnly]
            public NativeArray<float3> endPoints;
            [ReadOnly]
            public int resolution;
            [ReadOnly]
            public float4x4 localToWorld;
            [ReadOnly]
            public int layerMask;

            [WriteOnly]
            public NativeArray<RaycastCommand> raycastCommands;

            public void Execute(int index)
            {
                float3 basePoint = math.mul(localToWorld, new float4(EndPointForIndex(basePoints, index, resolution), 1.0f)).xyz;
                float3 endPoint = math.mul(localToWorld, new float4(EndPointForIndex(endPoints, index, resolution), 1.0f)).xyz;
                // The ray length is the world-space base-to-end distance, which the clipping mesh
                // job later divides the hit distance by to get a fill fraction.
                raycastCommands[index] = new RaycastCommand(basePoint, math.normalize(endPoint - basePoint), math.distance(endPoint, basePoint), layerMask);
            }
        }


        /// <summary>
        /// Runs once per output vertex, 24 * resolution in all; each run of six consecutive
        /// vertices forms the quad between one perimeter sample and the next.
        /// </summary>
        [BurstCompile]
        private struct UpdateMeshJob : IJobParallelFor
        {
            [ReadOnly]
            public NativeArray<float3> basePoints;
            [ReadOnly]
            public NativeArray<float3> endPoints;
            [ReadOnly]
            public int resolution;

            [WriteOnly]
            public NativeArray<float3> vertices;
            [WriteOnly]
            public NativeArray<int> indices;
            [WriteOnly]
            public NativeArray<float2> fullRangeUVs;
            [WriteOnly]
            public NativeArray<float2> heightAdjustedUVs;

            public void Execute(int index)
            {
                // Example with resolution 2: index 47 gives tri 7, and nextTri wraps to 0 because
                // there are 8 samples, closing the ring around the beam.
                int tri = index / 6;
                int nextTri = (tri + 1) % (resolution * 4);

                float3 basePoint = EndPointForIndex(basePoints, tri, resolution);
                float3 nextBasePoint = EndPointForIndex(basePoints, nextTri, resolution);
                float3 endPoint = EndPointForIndex(endPoints, tri, resolution);
                float3 nextEndPoint = EndPointForIndex(endPoints, nextTri, resolution);

                // Fill fractions of 1 keep the far vertices on the full far cap.
                UpdateVertex(index, resolution, basePoint, nextBasePoint, endPoint, nextEndPoint, 1.0f, 1.0f, vertices, fullRangeUVs, heightAdjustedUVs);
                // Vertices are never shared, so the index buffer is the identity sequence.
                indices[index] = index;
            }


        }

        /// <summary>
        /// Same vertex layout as UpdateMeshJob, but each far vertex is pulled toward its base point
        /// by how far its ray got; it has to run after the raycast batch has filled raycastResults.
        /// </summary>
        [BurstCompile]
        private struct UpdateMeshFromRaycastsJob : IJobParallelFor
        {
            [ReadOnly]
            public NativeArray<float3> basePoints;
            [ReadOnly]
            public NativeArray<float3> endPoints;
            [ReadOnly]
            public NativeArray<RaycastCommand> raycastCommands;
            [ReadOnly]
            public NativeArray<RaycastHit> raycastResults;
            [ReadOnly]
            public int resolution;

            [WriteOnly]
            public NativeArray<float3> vertices;
            [WriteOnly]
            public NativeArray<int> indices;
            [WriteOnly]
            public NativeArray<float2> fullRangeUVs;
            [WriteOnly]
            public NativeArray<float2> heightAdjustedUVs;

            public void Execute(int index)
            {
                int tri = index / 6;
                int nextTri = (tri + 1) % (resolution * 4);

                float3 basePoint = EndPointForIndex(basePoints, tri, resolution);
                float3 nextBasePoint = EndPointForIndex(basePoints, nextTri, resolution);

                // A nonzero hit normal is taken as a hit. Example: a ray of length 10 hitting at 4
                // gives 0.4, so the far vertex lands 40% of the way from base to end; a miss keeps
                // 1.
                float beamFillPercentage = raycastResults[tri].normal.sqrMagnitude > 0.0f ? raycastResults[tri].distance / raycastCommands[tri].distance : 1.0f;
                float nextBeamFillPercentage = raycastResults[nextTri].normal.sqrMagnitude > 0.0f ? raycastResults[nextTri].distance / raycastCommands[nextTri].distance : 1.0f;

                float3 endPoint = EndPointForIndex(endPoints, tri, resolution);
                endPoint = math.lerp(basePoint, endPoint, beamFillPercentage);
                float3 nextEndPoint = EndPointForIndex(endPoints, nextTri, resolution);
                nextEndPoint = math.lerp(nextBasePoint, nextEndPoint, nextBeamFillPercentage);

                UpdateVertex(index, resolution, basePoint, nextBasePoint, endPoint, nextEndPoint, beamFillPercentage, nextBeamFillPercentage, vertices, fullRangeUVs, heightAdjustedUVs);
                indices[index] = index;
            }


        }

        /// <summary>
        /// Walks the square outlined by the four corners edge by edge: with resolution 4, index 6
        /// lies on edge 1 at t = 0.5, halfway between corners 1 and 2. The modulo makes the last
        /// edge run from corner 3 back to corner 0.
        /// </summary>
        [BurstCompile]
        private static float3 EndPointForIndex(NativeArray<float3> endPoints, int index, int resolution)
        {
            int segmentIndex = index / resolution; // The segment we're in (0 to 3)
            float t = (float)(index % resolution) / resolution; // Normalized position within the segment (0 to 1)

            // Interpolating between the 4 endpoints
            return math.lerp(endPoints[segmentIndex % 4], endPoints[(segmentIndex + 1) % 4], t); // Lerp between two neighboring points
        }

        /// <summary>
        /// Writes one corner of a sample's quad, chosen by index % 6, giving triangles (base,
        /// nextBase, end) and (end, nextBase, nextEnd). U runs from tri / totalTris to (tri + 1) /
        /// totalTris around the perimeter, and V is 1 at the base and 0 at the full far cap.
        /// </summary>
        [BurstCompile]
        private static void UpdateVertex(int index, int resolution, float3 basePoint, float3 nextBasePoint, float3 endPoint, float3 nextEndPoint,
                                         float beamFillPercentage, float nextBeamFillPercentage, NativeArray<float3> vertices,
                                         NativeArray<float2> fullRangeUVs, NativeArray<float2> heightAdjustedUVs)
        {
            int totalTris = resolution * 4;

            int tri = index / 6;
            float uvMin = math.unlerp(0.0f, totalTris, tri);
            float uvMax = math.unlerp(0.0f, totalTris, tri + 1);

            switch (index % 6)
            {
                case 0:
                    vertices[index] = basePoint;
                    fullRangeUVs[index] = new float2(uvMin, 1);
                    heightAdjustedUVs[index] = new float2(uvMin, 1);
                    break;
                case 1:
                    vertices[index] = nextBasePoint;
                    fullRangeUVs[index] = new float2(uvMax, 1);
                    heightAdjustedUVs[index] = new float2(uvMax, 1);
                    break;
                case 2:
                case 3:
                    vertices[index] = endPoint;
                    fullRangeUVs[index] = new float2(uvMin, 0);
                    // The height-adjusted V stops at 1 - fill instead, so a ray clipped at 0.4
                    // ends at V = 0.6 and the texture keeps its unclipped scale, while the
                    // full-range set stretches 1 to 0 over the shortened quad.
                    heightAdjustedUVs[index] = new float2(uvMin, 1.0f - beamFillPercentage);
                    break;
                case 4:
                    vertices[index] = nextBasePoint;
                    fullRangeUVs[index] = new float2(uvMax, 1);
                    heightAdjustedUVs[index] = new float2(uvMax, 1.0f);
                    break;
                case 5:
                    vertices[index] = nextEndPoint;
                    fullRangeUVs[index] = new float2(uvMax, 0);
                    heightAdjustedUVs[index] = new float2(uvMax, 1.0f - nextBeamFillPercentage);
                    break;
                // Unreachable for non-negative indices; repeats case 0.
                default:
                    vertices[index] = basePoint;
                    fullRangeUVs[index] = new float2(uvMin, 1);
                    heightAdjustedUVs[index] = new float2(uvMin, 1);
                    break;
            }
        }

        /// <summary>
        /// Near and far corners in local space, four each, allocated in OnEnable; the jobs read
        /// them, and OnValidate uses their length to tell whether OnEnable has run.
        /// </summary>
        private NativeArray<float3> basePointsArray;
        private NativeArray<float3> endPointsArray;

        /// <summary>
        /// One result and one command per perimeter sample, 4 * resolution each.
        /// </summary>
        private NativeArray<RaycastHit> raycastResults;
        private NativeArray<RaycastCommand> raycastCommands;

        /// <summary>
        /// Outputs of the mesh jobs, 24 * resolution elements each, reallocated by
        /// SetupDynamicArrays.
        /// </summary>
        private NativeArray<float3> vertices;
        private NativeArray<int> indices;
        private NativeArray<float2> fullRangeUVs;
        private NativeArray<float2> heightAdjustedUVs;

        private Mesh beamMesh;

        /// <summary>
        /// Handles of the last scheduled jobs; OnDisable completes all of them before disposing
        /// arrays, and LateUpdate completes updateMeshHandle before reading outputs.
        /// </summary>
        private JobHandle raycastHandle;
        private JobHandle updateMeshHandle;
        private JobHandle updateMeshFromRaycastsHandle;
        private JobHandle updateMeshSansRaycastsHandle;

        /// <summary>
        /// Set by Update when mesh work is scheduled, cleared in LateUpdate once its output is
        /// written; IsInside returns false while it is set.
        /// </summary>
        bool meshNeedsUpdate;

        /// <summary>
        /// Values seen by the last UpdatePoints call, compared on the next call to detect a change.
        /// </summary>
        private float lastAngle;
        private float lastDistance;
        private float lastBaseDistance;

        private MeshFilter beamMeshFilter;
        private MeshCollider beamMeshCollider;

        /// <summary>
        /// Job structs kept as fields and refilled before each schedule.
        /// </summary>
        private GenerateRaycastCommandsJob generateRaycastCommandsJob;
        private UpdateMeshJob updateMeshJob;
        private UpdateMeshFromRaycastsJob updateMeshFromRaycastsJob;

        /// <summary>
        /// Builds everything synchronously so the mesh exists on the first frame: the corner arrays
        /// must exist before UpdatePoints writes them, and UpdateMesh needs both the corners and
        /// the sized dynamic arrays.
        /// </summary>
        private void OnEnable()
        {
            // Create the mesh
            this.beamMesh = new Mesh
            {
                name = this.gameObject.name + ".BeamMeshGenerator.beamMesh"
            };


            // Marked dynamic because WriteMesh re-uploads it whenever the shape or raycast hits
            // change.
            this.beamMesh.MarkDynamic();

            this.BeamMeshFilter.sharedMesh = this.beamMesh;

            this.basePointsArray = new NativeArray<float3>(4, Allocator.Persistent);
            this.endPointsArray = new NativeArray<float3>(4, Allocator.Persistent);

            SetupDynamicArrays();

            UpdatePoints(true);
            
            this.UpdateMesh();
            // Cleared so LateUpdate does not write the mesh again before Update schedules new
            // work.
            this.meshNeedsUpdate = false;

            //Must be reset on activate due to domain reloading... 
            transform.hasChanged = true;
        }

        /// <summary>
        /// Completes every outstanding job first, since jobs may still be reading or writing the
        /// arrays disposed below.
        /// </summary>
        private void OnDisable()
        {
            updateMeshHandle.Complete();
            updateMeshFromRaycastsHandle.Complete();
            updateMeshSansRaycastsHandle.Complete();
            raycastHandle.Complete();

            if (endPointsArray.IsCreated)
            {
                endPointsArray.Dispose();
            }

            if (basePointsArray.IsCreated)
            {
                basePointsArray.Dispose();
            }

            if (this.beamMesh != null)
            {
                Destroy(this.beamMesh);
                this.beamMesh = null;
            }

            DisposeDynamicArrays();
        }

        /// <summary>
        /// Repeats the OnEnable build after an inspector change, reallocating the dynamic arrays so
        /// a new resolution takes effect. It does nothing until OnEnable has created the mesh and
        /// the corner arrays, whose default length is 0.
        /// </summary>
        private void OnValidate()
        {
            if (this.beamMesh)
            {
                NativeArray<float3> basePoints = this.basePointsArray;
                NativeArray<float3> endPoints = this.endPointsArray;
                if (basePoints.Length < 4 || endPoints.Length < 4) return;
                
                this.beamMesh.Clear();

                SetupDynamicArrays();

                UpdatePoints(true);

                this.UpdateMesh();
                this.meshNeedsUpdate = false;

                //Must be reset on activate due to domain reloading... 
                transform.hasChanged = true;
            }
        }
        
        /// <summary>
        /// Chains command generation, batched raycasts and the clipping mesh job when raycasts are
        /// on and the transform changed; otherwise schedules the plain mesh job if the shape
        /// changed. LateUpdate finishes whichever was scheduled.
        /// </summary>
        private void Update()
        {
            if (this.updateGeometryOnUpdate)
            {
                // Without force, UpdatePoints returns true only when angle, range or base distance
                // changed since its previous call.
                this.meshNeedsUpdate = this.UpdatePoints();
            }

            if (this.useRaycasts && this.transform.hasChanged)
            {   
                ScheduleRaycasts();
                updateMeshHandle = ScheduleUpdateMeshFromRaycastsJob(this.raycastHandle);
                this.meshNeedsUpdate = true;
                // Reset so the raycasts rerun only after the next transform change.
                this.transform.hasChanged = false;
                
                // Starts the scheduled jobs now so they run during the rest of the frame rather
                // than waiting until LateUpdate forces completion.
                JobHandle.ScheduleBatchedJobs();
            }
            else if (meshNeedsUpdate)
            {
                updateMeshHandle = ScheduleUpdateMesh();
                JobHandle.ScheduleBatchedJobs();
            }

        }

        /// <summary>
        /// Blocks on the mesh job and then uploads; in the raycast path the command and raycast
        /// jobs are its dependencies, so completing it finishes them too.
        /// </summary>
        private void LateUpdate()
        {
            if (this.meshNeedsUpdate)
            {
                updateMeshHandle.Complete();
                WriteMesh();
                meshNeedsUpdate = false;
            }
        }

        /// <summary>
        /// totalVertices here counts perimeter samples, one ray each, and each sample owns six mesh
        /// vertices. Example: resolution 3 gives 12 rays and 72 vertices, indices and UVs of each
        /// kind. Old arrays are disposed first, so repeated calls reallocate.
        /// </summary>
        private void SetupDynamicArrays()
        {  
            int totalVertices = 4 * resolution;
            int totalIndices = totalVertices * 6;

            DisposeDynamicArrays();

            raycastResults = new NativeArray<RaycastHit>(totalVertices, Allocator.Persistent);
            raycastCommands = new NativeArray<RaycastCommand>(totalVertices, Allocator.Persistent);

            vertices = new NativeArray<float3>(totalIndices, Allocator.Persistent);
            indices = new NativeArray<int>(totalIndices, Allocator.Persistent);

            fullRangeUVs = new NativeArray<float2>(totalIndices, Allocator.Persistent);
            heightAdjustedUVs = new NativeArray<float2>(totalIndices, Allocator.Persistent);
        }

        /// <summary>
        /// Each array is checked with IsCreated, so this can run before anything has been
        /// allocated.
        /// </summary>
        private void DisposeDynamicArrays()
        {
            if (raycastResults.IsCreated)
            {
                raycastResults.Dispose();
            }

            if (raycastCommands.IsCreated)
            {
                raycastCommands.Dispose();
            }

            if (this.vertices.IsCreated)
            {
                this.vertices.Dispose();
            }

            if (this.indices.IsCreated)
            {
                this.indices.Dispose();
            }

            if (this.fullRangeUVs.IsCreated)
            {
                this.fullRangeUVs.Dispose();
            }

            if (this.heightAdjustedUVs.IsCreated)
            {
                this.heightAdjustedUVs.Dispose();
            }
        }
        /// <summary>
        /// Tests in local space against the planes from UpdatePoints, whose normals face out of the
        /// beam, so lying on the positive side of any plane means outside. The unclipped corners
        /// are used, so raycast hits play no part.
        /// </summary>
        public bool ContainsPoint(Vector3 point)
        {

            Vector3 localPoint = transform.InverseTransformPoint(point);

            for (int i = 0; i < frustumPlanes.Length; i++)
            {
                if (frustumPlanes[i].GetSide(localPoint))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 for a point inside every plane; otherwise how far, in local units, the point
        /// lies beyond the plane it is furthest outside of. Inside planes clamp to 0, outside
        /// planes give negative values, and the minimum is negated. Example: 2 units past the far
        /// cap but within the sides gives 2.
        /// </summary>
        public float DistanceToClosestBoundary(Vector3 point)
        {
            Vector3 localPoint = transform.InverseTransformPoint(point);

            float closestDistance = float.MaxValue;
            for (int i = 0; i < frustumPlanes.Length; i++)
            {
                closestDistance = Mathf.Min(Mathf.Min(-frustumPlanes[i].GetDistanceToPoint(localPoint), 0), closestDistance);
            }

            return -closestDistance;
        }

        /// <summary>
        /// Rebuilds the eight corners and six planes when forced or when the effective angle, range
        /// or baseDistance differ from the cached ones, and reports whether it did. The cache is
        /// refreshed before the early return, so each change is reported once.
        /// </summary>
        public bool UpdatePoints(bool force = false)
        {
            float newAngle = this.angle;
            float newDistance = this.maxBeamDistance;
            if (this.lightToSync != null && this.lightToSync.type == LightType.Spot)
            {
                newAngle = this.lightToSync.spotAngle;
                newDistance = this.lightToSync.range;
            }

            bool needsUpdate = force || this.lastAngle != newAngle || this.lastDistance != newDistance || this.lastBaseDistance != this.baseDistance;

            this.lastAngle = newAngle;
            this.lastDistance = newDistance;
            this.lastBaseDistance = this.baseDistance;

            if (!needsUpdate)
            {
                return false;
            }

            // Corners point along (±sin, ±sin, cos) of the half angle, scaled by distance, so each
            // side face makes the half angle with the +Z axis. Example: angle 30 and distance 10
            // put far corner 0 at about (-2.59, 2.59, 9.66).
            float baseAngle = Mathf.Cos(Mathf.Deg2Rad * newAngle / 2.0f);
            float t = Mathf.Sin(Mathf.Deg2Rad * newAngle / 2.0f);

            Vector3 scaleVector = new Vector3(t, t, baseAngle);

            this.basePointsArray[0] = new float3(-1, 1, 1) * (float3)scaleVector * this.baseDistance;
            this.basePointsArray[1] = new float3(-1, -1, 1) * (float3)scaleVector * this.baseDistance;
            this.basePointsArray[2] = new float3(1, -1, 1) * (float3)scaleVector * this.baseDistance;
            this.basePointsArray[3] = new float3(1, 1, 1) * (float3)scaleVector * this.baseDistance;

            this.endPointsArray[0] = new float3(-1, 1, 1) * (float3)scaleVector * newDistance;
            this.endPointsArray[1] = new float3(-1, -1, 1) * (float3)scaleVector * newDistance;
            this.endPointsArray[2] = new float3(1, -1, 1) * (float3)scaleVector * newDistance;
            this.endPointsArray[3] = new float3(1, 1, 1) * (float3)scaleVector * newDistance;

            // With baseDistance 0 the base corners coincide and cannot span a plane, so the near
            // cap falls back to the local z = 0 plane facing -Z.
            frustumPlanes[0] = new Plane(Vector3.back, 0.0f);
            if (baseDistance != 0) frustumPlanes[0] = new Plane(basePointsArray[0], basePointsArray[2], basePointsArray[1]);
            // Point order fixes each normal's direction and is chosen so every normal faces out of
            // the beam; swapping two points would flip ContainsPoint's result for that plane.
            frustumPlanes[1] = new Plane(endPointsArray[0], endPointsArray[1], endPointsArray[2]);
            frustumPlanes[2] = new Plane(endPointsArray[0], basePointsArray[1], endPointsArray[1]);
            frustumPlanes[3] = new Plane(endPointsArray[1], basePointsArray[2], endPointsArray[2]);
            frustumPlanes[4] = new Plane(endPointsArray[2], basePointsArray[3], endPointsArray[3]);
            frustumPlanes[5] = new Plane(endPointsArray[3], basePointsArray[0], endPointsArray[0]);

            return true;
        }

        /// <summary>
        /// Captures the current localToWorld so the rays follow the transform as it is at schedule
        /// time, then chains the raycast batch after the command job; raycastHandle covers both.
        /// </summary>
        public void ScheduleRaycasts()
        {
            this.generateRaycastCommandsJob.basePoints = this.basePointsArray;
            this.generateRaycastCommandsJob.endPoints = this.endPointsArray;
            this.generateRaycastCommandsJob.resolution = this.resolution;
            this.generateRaycastCommandsJob.localToWorld = transform.localToWorldMatrix;
            this.generateRaycastCommandsJob.layerMask = this.layerMask;
            this.generateRaycastCommandsJob.raycastCommands = this.raycastCommands;
            // One command per perimeter sample, handed out to workers in chunks of 32.
            JobHandle raycastCommandJobHandle = this.generateRaycastCommandsJob.Schedule(4 * this.resolution, 32);
            this.raycastHandle = RaycastCommand.ScheduleBatch(this.raycastCommands, this.raycastResults, 1, raycastCommandJobHandle);
        }

        /// <summary>
        /// Schedules the unclipped mesh job over all 24 * resolution vertices.
        /// </summary>
        private JobHandle ScheduleUpdateMesh(JobHandle dependency = default(JobHandle))
        {
            int indicesCount = (this.resolution * 4) * 6;

            this.updateMeshJob.basePoints = this.basePointsArray;
            this.updateMeshJob.endPoints = this.endPointsArray;
            this.updateMeshJob.resolution = this.resolution;
            this.updateMeshJob.vertices = this.vertices;
            this.updateMeshJob.indices = this.indices;
            this.updateMeshJob.fullRangeUVs = this.fullRangeUVs;
            this.updateMeshJob.heightAdjustedUVs = this.heightAdjustedUVs;
            updateMeshSansRaycastsHandle = this.updateMeshJob.Schedule(indicesCount, 32);
            return updateMeshSansRaycastsHandle;
        }

        /// <summary>
        /// Synchronous rebuild used by OnEnable and OnValidate: schedules the unclipped job, waits
        /// for it and uploads.
        /// </summary>
        public void UpdateMesh()
        {
            this.updateMeshHandle = ScheduleUpdateMesh();
            this.updateMeshHandle.Complete();
            
            WriteMesh();
        }

        /// <summary>
        /// Reads raycastResults, so dependency must be the raycast batch handle.
        /// </summary>
        private JobHandle ScheduleUpdateMeshFromRaycastsJob(JobHandle dependency)
        {
            int indicesCount = (this.resolution * 4) * 6;

            this.updateMeshFromRaycastsJob.basePoints = this.basePointsArray;
            this.updateMeshFromRaycastsJob.endPoints = this.endPointsArray;
            this.updateMeshFromRaycastsJob.raycastCommands = this.raycastCommands;
            this.updateMeshFromRaycastsJob.raycastResults = this.raycastResults;
            this.updateMeshFromRaycastsJob.resolution = this.resolution;
            this.updateMeshFromRaycastsJob.vertices = this.vertices;
            this.updateMeshFromRaycastsJob.indices = this.indices;
            this.updateMeshFromRaycastsJob.fullRangeUVs = this.fullRangeUVs;
            this.updateMeshFromRaycastsJob.heightAdjustedUVs = this.heightAdjustedUVs;
            updateMeshFromRaycastsHandle = this.updateMeshFromRaycastsJob.Schedule(indicesCount, 32, dependency);
            return updateMeshFromRaycastsHandle;
        }

        /// <summary>
        /// Uploads the job outputs, height-adjusted UVs to channel 0 and full-range UVs to channel
        /// 1; it must only run after the mesh job has completed.
        /// </summary>
        public void WriteMesh()
        {
            this.beamMesh.SetVertices(this.vertices);
            this.beamMesh.SetIndices(this.indices, MeshTopology.Triangles, 0);
            this.beamMesh.SetUVs(0, this.heightAdjustedUVs);
            this.beamMesh.SetUVs(1, this.fullRangeUVs);
            this.beamMesh.RecalculateBounds();

            // Normals are recomputed only when a MeshCollider is present, and reassigning
            // sharedMesh makes the collider pick up the new shape.
            if (this.BeamMeshCollider != null)
            {
                this.beamMesh.RecalculateNormals();
                this.BeamMeshCollider.sharedMesh = this.beamMesh;
            }
        }

        public Vector3 lookDirection
        {
            get
            {
                return transform.forward;
            }
        }

        /// <summary>
        /// Cached on first use; RequireComponent guarantees a MeshFilter exists.
        /// </summary>
        private MeshFilter BeamMeshFilter
        {
            get
            {
                if (beamMeshFilter == null)
                {
                    beamMeshFilter = GetComponent<MeshFilter>();
                }

                return beamMeshFilter;
            }
        }

        /// <summary>
        /// Optional: stays null without a MeshCollider, and then GetComponent runs again on every
        /// access.
        /// </summary>
        private MeshCollider BeamMeshCollider
        {
            get
            {
                if (beamMeshCollider == null)
                {
                    beamMeshCollider = GetComponent<MeshCollider>();
                }

                return beamMeshCollider;
            }
        }

        /// <summary>
        /// Draws the near square, the four corner edges and the far square in world space from the
        /// current corners.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (this.enabled)
            {
                for (int i = 0; i < 4; ++i)
                {
                    // Base
                    Gizmos.DrawLine(transform.TransformPoint(this.basePointsArray[i]), transform.TransformPoint(this.basePointsArray[(i + 1) % 4]));

                    Gizmos.DrawLine(transform.TransformPoint(this.basePointsArray[i]), transform.TransformPoint(this.endPointsArray[i]));

                    Gizmos.DrawLine(transform.TransformPoint(this.endPointsArray[i]), transform.TransformPoint(this.endPointsArray[(i + 1) % 4]));
                }
            }
        }

        /// <summary>
        /// World-space test against the four side faces only, each plane built from a base corner
        /// and two neighbouring far corners; the cross product makes its normal face into the beam,
        /// so the point must lie on the positive side of all four. Returns false while a mesh
        /// rebuild is pending.
        /// </summary>
        public bool IsInside(Vector3 position)
        {
            if (!isActiveAndEnabled) return false;
            
            if (this.meshNeedsUpdate) return false;

            Color[] cols = { Color.red, Color.blue, Color.green, Color.cyan };

            for (int i = 0; i < 4; ++i)
            {
                Color c = cols[i];
                Vector3 p0 = transform.TransformPoint((Vector3)this.basePointsArray[i]);
                Vector3 p1 = transform.TransformPoint((Vector3)this.endPointsArray[i]);
                Vector3 p1b = transform.TransformPoint((Vector3)this.endPointsArray[(i + 1) % 4]);

                Vector3 vBase = p1 - p0;
                Vector3 vBase2 = p1b - p0;

                Vector3 cross = Vector3.Cross(vBase.normalized, vBase2.normalized);

                Plane testPlane = new Plane(cross, p0);
                if (!testPlane.GetSide(position))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
