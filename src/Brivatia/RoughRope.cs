/*
 * Simulates a rope as a chain of points using Verlet integration. Each frame every point moves by
 * its last displacement plus a gravity step and is pushed out of colliders; then ten passes
 * restore every segment to its rest length. Points are copied from sourceNodes at Start,
 * optionally subdivided, and the rest lengths are measured at that moment. Indices in fixedPoints
 * are skipped by the simulation, the distance constraint and collisions. The last point can be
 * pinned to an attach target on every pass, and the first fixed point can follow a debug
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RoughRope : MonoBehaviour
    {
        public bool debugResetMe = false;

        /// <summary>
        /// Each pass inserts a midpoint into every segment, so n points become 2n - 1. For example,
        /// 3 points become 5 and then 9.
        /// </summary>
        public int subDivisions = 1;

        public List<Transform> sourceNodes;
        public List<RoughRopeColliderBase> roughRopeColliders;
        public Rigidbody connectToRigidBody;
        public NamedReference attachPoint;

        [Range(0, 1)] public float nodeRadius = 0.1f;

        /// <summary>
        /// Added once per frame with no deltaTime scaling, so it is in units per frame.
        /// </summary>
        public Vector3 gravityStep = new Vector3(0, -0.01f, 0);

        /// <summary>
        /// A relative length error. For example, 0.05 leaves segments within 5% of rest length
        /// untouched; 0 corrects every segment.
        /// </summary>
        public float gapTolerance = 0;

        public Color debugColour = Color.white;
        /// <summary>
        /// Indices refer to the subdivided point list, not to sourceNodes.
        /// </summary>
        public List<int> fixedPoints;
        public Transform debugFixedPointNode;

        public Material debugMaterial;

        public float debugScale = 1;
        public Mesh debugMeshSphere;

        private List<Vector3> originalPoints = new List<Vector3>();
        private List<Vector3> currentPoints = new List<Vector3>();
        /// <summary>
        /// Previous-frame positions; the current position minus this gives the implicit velocity.
        /// </summary>
        private List<Vector3> oldPoints = new List<Vector3>();

        /// <summary>
        /// Rest length from point i to point i + 1. A trailing 0 makes the count match the point
        /// count.
        /// </summary>
        private List<float> nodeNextDistance = new List<float>();
        private bool dataReady;

        /// <summary>
        /// In play mode draws the simulated points; in the editor draws the source polyline with
        /// Debug lines.
        /// </summary>
        void OnDrawGizmos()
        {
            if (Application.isPlaying && dataReady)
            {
                for (int i = 0; i < currentPoints.Count; i++)
                {
                    Gizmos.DrawSphere(currentPoints[i], nodeRadius);
                }

                return;
            }

            if (sourceNodes == null)
            {
                return;
            }

            for (int i = 0; i < sourceNodes.Count; i++)
            {
                if (i > 0)
                {
                    var pos0 = sourceNodes[i - 1].position;
                    var pos1 = sourceNodes[i].position;
                    Debug.DrawLine(pos0, pos1, debugColour);
                }
            }
        }


        void Start()
        {
            DoInitialise();
        }

        /// <summary>
        /// Must run before simulating, because the rest lengths and old points are built from the
        /// subdivided positions.
        /// </summary>
        void DoInitialise()
        {
            currentPoints.Clear();
            for (int i = 0; i < sourceNodes.Count; i++)
            {
                Vector3 p = sourceNodes[i].position;
                currentPoints.Add(p);
            }

            for (int i = 0; i < subDivisions; i++)
            {
                SubDivide();
            }


            PrepareData();
            dataReady = true;

            if (debugFixedPointNode && fixedPoints.Count > 0)
            {
                debugFixedPointNode.position = currentPoints[fixedPoints[0]];
            }
        }

        /// <summary>
        /// Old points equal current points, so the rope starts with zero velocity.
        /// </summary>
        void PrepareData()
        {
            InitDistances();

            oldPoints.Clear();
            for (int i = 0; i < currentPoints.Count; i++)
            {
                var p = currentPoints[i];
                oldPoints.Add(p);
                originalPoints.Add(p);
            }
        }

        void InitDistances()
        {
            nodeNextDistance.Clear();
            for (int i = 0; i < currentPoints.Count - 1; i++)
            {
                var a = currentPoints[i];
                var to = currentPoints[i + 1] - a;
                var toLength = to.magnitude;
                nodeNextDistance.Add(toLength);
            }

            nodeNextDistance.Add(0);
        }

        void SubDivide()
        {
            List<Vector3> ans = new List<Vector3>();
            for (int s = 0; s < currentPoints.Count - 1; s++)
            {
                Vector3 pos0 = currentPoints[s];
                Vector3 pos1 = currentPoints[s + 1];

                ans.Add(pos0);
                // Midpoint of the segment; the segment's end is added as the start of the next
                // pair.
                ans.Add((pos1 - pos0) * 0.5f + pos0);
            }

            // Keeps the final point, which the loop never adds.
            ans.Add(currentPoints[currentPoints.Count - 1]);
            currentPoints = ans;
        }

        void RunSimulationLoop(float elapsed)
        {
            if (!dataReady)
            {
                return;
            }

            // Integration and one collision pass happen before the constraint passes, so
            // constraints pull back any stretch they cause.
            OnSimulate(elapsed);
            OnResolveCollisions();

            // More passes make the rope stiffer.
            var iterateCount = 10;

            // Iterative relaxation of constraints
            for (var c = 0; c < iterateCount; c++)
            {
                if (attachPoint)
                {
                    var target = ReferencingUtils
                        .ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(attachPoint, false);
                    if (target)
                    {
                        // Snaps the last point to the target. The reverse constraint then walks
                        // from the end toward the start, so the pull spreads from the pinned end.
                        var p = currentPoints.Count - 1;
                        {
                            currentPoints[p] = target.position;
                            OnConstrain(true);
                            OnResolveCollisions();
                        }
                    }
                }

                // The forward pass keeps each point anchored to its predecessor, running from the
                // start of the rope.
                OnConstrain();
                OnResolveCollisions();
            }
        }

        void RenderDebug()
        {
            if (!debugMeshSphere)
            {
                return;
            }

            var ssc = new Vector3(debugScale, debugScale, debugScale) * 2 * nodeRadius;
            for (int i = 0; i < currentPoints.Count; i++)
            {
                var matrix = Matrix4x4.TRS(currentPoints[i], Quaternion.identity,
                    ssc);
                Graphics.DrawMesh(debugMeshSphere, matrix, debugMaterial, 0, Camera.main);
            }

            for (int i = 0; i < roughRopeColliders.Count; i++)
            {
                if (roughRopeColliders[i] && roughRopeColliders[i].isActiveAndEnabled)
                {
                    roughRopeColliders[i].OnDrawDebug(debugMaterial, debugMeshSphere);
                }
            }
        }

        void Update()
        {
            var elapsed = Time.deltaTime;
            if (debugResetMe)
            {
                debugResetMe = false;
                DoInitialise();
            }

            // The debug node drives the first fixed point before integration.
            if (debugFixedPointNode && fixedPoints.Count > 0)
            {
                currentPoints[fixedPoints[0]] = debugFixedPointNode.position;
            }

            RunSimulationLoop(elapsed);

            for (int i = 1; i < currentPoints.Count; i++)
            {
                Vector3 a = currentPoints[i - 1];
                Vector3 b = currentPoints[i];
                DebugManager.DrawArrow(a, b, Color.red);
            }

            RenderDebug();
        }


        /// <summary>
        /// Verlet step. For example, a point that moved 0.02 down last frame, with a gravity step
        /// of -0.01, moves 0.03 down this frame. Fixed points keep their old positions untouched.
        /// </summary>
        private void OnSimulate(float elapsed)
        {
            for (int i = 0; i < currentPoints.Count; i++)
            {
                // skip fixed points
                if (fixedPoints.Contains(i))
                {
                    continue;
                }

                var velocity = currentPoints[i] - oldPoints[i];

                oldPoints[i] = currentPoints[i];
                velocity += gravityStep;
                currentPoints[i] += velocity;
            }
        }

        /// <summary>
        /// Moves only one end of each segment. Forward, each point i + 1 is placed at rest distance
        /// from point i. In reverse, points from Count - 2 down to 0 are placed from their
        /// successor. For example, with 5 points the forward pass moves 1..4 and the reverse pass
        /// moves 3, 2, 1, 0.
        /// </summary>
        private void OnConstrain(bool reverseDirection = false)
        {
            for (int i = 0; i < currentPoints.Count - 1; i++)
            {
                int iCurrent = i + 1;
                int iLast = iCurrent - 1;
                float targetToNext = nodeNextDistance[iLast];

                if (reverseDirection)
                {
                    // In reverse, nodeNextDistance[iCurrent] is the rest length of the segment
                    // from iCurrent to iCurrent + 1.
                    iCurrent = currentPoints.Count - 1 - 1 - i;
                    iLast = iCurrent + 1;
                    targetToNext = nodeNextDistance[iCurrent];
                }

                // next points
                if (fixedPoints.Contains(iCurrent))
                {
                    continue;
                }

                Vector3 last = currentPoints[iLast];
                Vector3 current = currentPoints[iCurrent];
                Vector3 toNext = current - last;
                float toNextDistance = toNext.magnitude;
                // Relative error. For example, rest 1 and actual 1.1 give 0.1.
                float commonError = (toNextDistance - targetToNext) / targetToNext;

                if (gapTolerance > 0 && Mathf.Abs(commonError) <= gapTolerance)
                {
                    continue;
                }

                // Keeps the segment's direction and sets only its length.
                current = (toNext.normalized) * targetToNext + last;
                currentPoints[iCurrent] = current;
            }
        }

        /// <summary>
        /// Colliders are applied in list order, so each collider sees the point already moved by
        /// the ones before it.
        /// </summary>
        private void OnResolveCollisions()
        {
            for (int i = 0; i < currentPoints.Count; i++)
            {
                // skip fixed points
                if (fixedPoints.Contains(i))
                {
                    continue;
                }

                for (int c = 0; c < roughRopeColliders.Count; c++)
                {
                    if (roughRopeColliders[c] == null || !roughRopeColliders[c].isActiveAndEnabled)
                    {
                        continue;
                    }

                    // The out position is used only when the test reports a collision.
                    if (roughRopeColliders[c].IsNodeColliding(currentPoints[i], nodeRadius, out var result))
                    {
                        currentPoints[i] = result;
                    }
                }
            }
        }
    }
}
