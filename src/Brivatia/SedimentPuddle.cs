using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// A layer of liquid sediment: nodes on the puddle's local x/z plane, each holding fill, that
    /// light freezes and melts. Neighbouring nodes form the puddle's surface, two triangles per grid
    /// cell, which answers ray and capsule casts; a triangle is frozen when its three nodes are.
    /// Enabled puddles are known to the EnvironmentalSedimentSystem (puddleAdded/puddleRemoved), and
    /// every freeze or melt raises its sedimentPuddleStateChanged.
    /// </summary>
    public class SedimentPuddle : SedimentNodeSimulation
    {
        public enum ClosestNodeQueryFilter
        {
            /// <summary>Any node, empty or not.</summary>
            All,
            /// <summary>Nodes holding fill, frozen or not.</summary>
            AnyFill,
            /// <summary>Nodes holding fill that is not frozen.</summary>
            FreeOnly,
            /// <summary>Nodes that are not frozen, whatever their fill.</summary>
            FilterWaterNodesOnly,
        }

        public struct ClosestNodeQueryInput
        {
            public float3 queryPosition;
            public float queryRange;
            public ClosestNodeQueryFilter filter;
        }

        public struct ClosestNodeQueryResult
        {
            public SedimentPuddle puddle;
            public int nodeIndex;
            public NodeStaticState nodeStaticState;
            public float distance;
        }

        public struct RaycastInput
        {
            public float3 origin;
            public float3 direction;
            public float distance;
        }

        public struct RaycastResult
        {
            public RaycastHit hit;
            public bool isFrozen;
            public bool isClimbable;
            public bool isSlippery;
        }

        public struct ShapeQueryResult
        {
            public int containedNodes;
            /// <summary>Mean fill of the contained nodes, each capped at 1.</summary>
            public float normalisedFillAmount;
            /// <summary>Share of the contained nodes that hold frozen fill.</summary>
            public float normalisedFrozenAmount;
        }

        public struct StateChangedEventInfo
        {
            public SedimentPuddle puddle;
            public int nodesFrozen;
            public int nodesMelted;
        }

        public struct IslandDetail
        {
            public float surfaceArea;
        }

        /// <summary>
        /// Nodes holding fill joined through grid neighbours that share their frozen state.
        /// </summary>
        public class IslandDescription
        {
            public List<int> nodeIndices = new List<int>();
            public bool isFrozen;
            public Vector3 localCentroid;
            public IslandDetail islandDetail;
        }

        [Header("Puddle")]
        [Tooltip("Collider of the frozen sediment; enabled only while some of the puddle is frozen")]
        public MeshCollider collider;
        [Tooltip("Do characters frozen into this puddle lose their movement?")]
        public bool inhibitsMovementWhenFrozen = true;
        [Tooltip("Can frozen parts of this puddle be climbed?")]
        public bool isClimbableWhenFrozen = true;
        [Tooltip("Is the liquid of this puddle slippery to walk on?")]
        public bool isSlipperyWhenLiquid;
        [Tooltip("Fill a node can hold at most")]
        [Min(0f)] public float maxNodeFill = 1f;
        [Tooltip("Fill per second removed from lit liquid nodes by dispersing or washing light")]
        [Min(0f)] public float disperseSpeed = 1f;

        /// <summary>
        /// This sums raw fill over every node on each read.
        /// </summary>
        public float totalFill
        {
            get
            {
                var total = 0f;
                for (int i = 0; i < nodeDynamicStates.Length; i++)
                {
                    total += nodeDynamicStates[i].fill;
                }
                return total;
            }
        }

        public int islandCount
        {
            get
            {
                RefreshIslands();
                return islands.Count;
            }
        }

        /// <summary>
        /// The same list instance is cleared and refilled on the next refresh after a change, so a
        /// held reference changes under its holder.
        /// </summary>
        public List<IslandDescription> islandDescriptions
        {
            get
            {
                RefreshIslands();
                return islands;
            }
        }

        protected override bool isFlat => true;

        private readonly List<IslandDescription> islands = new List<IslandDescription>();
        /// <summary>
        /// Starts dirty so the first read builds the islands.
        /// </summary>
        private bool islandsDirty = true;
        private int castNodesFrozen;
        private int castNodesMelted;
        /// <summary>
        /// Recounted only when a freeze or melt is reported; it drives whether the collider is
        /// enabled.
        /// </summary>
        private int frozenNodeCount;

        private void OnEnable()
        {
            EnvironmentalSedimentSystem.RegisterPuddle(this, true);
        }

        private void OnDisable()
        {
            EnvironmentalSedimentSystem.RegisterPuddle(this, false);
        }

        /// <summary>
        /// Ignores an out-of-range index or a non-positive amount. Fill is clamped to maxNodeFill:
        /// with a cap of 1, adding 0.5 to 0.8 leaves 1. Frozen nodes are not refused here;
        /// AddSediment filters them through CanTakeFill.
        /// </summary>
        public void AddFillToNode(int nodeIndex, float amount)
        {
            if (nodeIndex < 0 || nodeIndex >= nodeDynamicStates.Length || amount <= 0f)
            {
                return;
            }
            var state = nodeDynamicStates[nodeIndex];
            var hadFill = state.fill > fillEpsilon;
            state.fill = Mathf.Min(state.fill + amount, maxNodeFill);
            nodeDynamicStates[nodeIndex] = state;
            // Islands depend only on which nodes hold fill and on their frozen state, so they are
            // rebuilt only when this node crosses fillEpsilon.
            islandsDirty |= hadFill != state.fill > fillEpsilon;
        }

        /// <summary>
        /// An emptied node thaws, since nothing is left in it to stay frozen.
        /// </summary>
        public void RemoveFillFromNode(int nodeIndex, float amount)
        {
            if (nodeIndex < 0 || nodeIndex >= nodeDynamicStates.Length || amount <= 0f)
            {
                return;
            }
            var state = nodeDynamicStates[nodeIndex];
            var hadFill = state.fill > fillEpsilon;
            state.fill = Mathf.Max(state.fill - amount, 0f);
            var melted = false;
            // A frozen node that is emptied thaws and is reported as one melted node straight
            // away, not batched like light passes.
            if (state.fill <= fillEpsilon && state.isFrozen)
            {
                state.isFrozen = false;
                melted = true;
            }
            nodeDynamicStates[nodeIndex] = state;
            islandsDirty |= hadFill != state.fill > fillEpsilon;
            if (melted)
            {
                OnFrozenStateChanged(0, 1);
            }
        }

        /// <summary>
        /// All leaves accept null. Returns false with a default result when no node within range
        /// passes the filter.
        /// </summary>
        public bool GetClosestNodeSync(ClosestNodeQueryInput input, out ClosestNodeQueryResult result)
        {
            result = default;
            System.Func<NodeDynamicState, bool> accept = null;
            switch (input.filter)
            {
                case ClosestNodeQueryFilter.AnyFill:
                    accept = state => state.fill > fillEpsilon;
                    break;
                case ClosestNodeQueryFilter.FreeOnly:
                    accept = state => state.fill > fillEpsilon && !state.isFrozen;
                    break;
                case ClosestNodeQueryFilter.FilterWaterNodesOnly:
                    accept = state => !state.isFrozen;
                    break;
            }
            var nodeIndex = FindClosestNode(input.queryPosition, input.queryRange, accept, out var distance);
            if (nodeIndex < 0)
            {
                return false;
            }
            result = new ClosestNodeQueryResult
            {
                puddle = this,
                nodeIndex = nodeIndex,
                nodeStaticState = nodeStaticStateContainer[nodeIndex],
                distance = distance,
            };
            return true;
        }

        /// <summary>
        /// True when the capsule touches any part of the surface that holds fill; the result counts
        /// the frozen triangles among them.
        /// </summary>
        public bool CapsulecastSync(CapsulecastInput input, out CapsulecastResult result)
        {
            result = default;
            Vector3 start = input.capsuleLineStart;
            Vector3 end = input.capsuleLineEnd;
            // Bounds.Expand grows the size, so each side moves by half the amount; doubling the
            // radius widens each side by one radius. This is a cheap reject before every triangle
            // is tested.
            var reach = worldBounds;
            reach.Expand(input.radius * 2f);
            // The segment's box has no radius, because the radius already went into reach.
            var capsuleBounds = new Bounds(start, Vector3.zero);
            capsuleBounds.Encapsulate(end);
            if (simulationNodeCount == 0 || !reach.Intersects(capsuleBounds))
            {
                return false;
            }

            var positions = nodeWorldSpacePositions;
            var radiusSq = input.radius * input.radius;
            var touched = false;
            // There is no early exit, since every touched frozen triangle must be counted.
            for (int cell = 0; cell < CellCount; cell++)
            {
                for (int half = 0; half < 2; half++)
                {
                    if (!GetTriangle(cell, half, out var a, out var b, out var c))
                    {
                        continue;
                    }
                    var distanceSq = SedimentCollisionUtils.SegmentTriangleDistanceSq(start, end, positions[a], positions[b], positions[c]);
                    // Squared distances are compared, so no square root is taken.
                    if (distanceSq > radiusSq)
                    {
                        continue;
                    }
                    touched = true;
                    if (IsTriangleFrozen(a, b, c))
                    {
                        result.frozenTriangles++;
                    }
                }
            }
            return touched;
        }

        /// <summary>
        /// As above, for callers that keep the result in a variable of their own.
        /// </summary>
        public bool CapsulecastSync(in CapsulecastInput input, ref CapsulecastResult result)
        {
            // Whatever result held before is discarded, because the out overload starts from
            // default, so counts never accumulate across calls.
            return CapsulecastSync(input, out result);
        }

        /// <summary>
        /// Nearest hit of the ray on the part of the surface that holds fill.
        /// </summary>
        internal bool RaycastSync(RaycastInput input, out RaycastResult result)
        {
            result = default;
            Vector3 origin = input.origin;
            Vector3 direction = input.direction;
            // A zero direction cannot be normalised, and a zero reach can never hit.
            if (simulationNodeCount == 0 || direction.sqrMagnitude <= 0f || input.distance <= 0f)
            {
                return false;
            }
            direction.Normalize();
            if (!worldBounds.IntersectRay(new Ray(origin, direction), out var boundsDistance) || boundsDistance > input.distance)
            {
                // A flat puddle has a flat box, which a ray along its plane may miss; only then is the
                // box widened by the spacing before giving up.
                var widened = worldBounds;
                // Each side moves by half a spacing.
                widened.Expand(gridSpacing);
                if (!widened.IntersectRay(new Ray(origin, direction), out boundsDistance) || boundsDistance > input.distance)
                {
                    return false;
                }
            }

            var positions = nodeWorldSpacePositions;
            // Starting at the reach rejects hits beyond it. A later triangle at exactly the same
            // distance replaces the earlier hit.
            var best = input.distance;
            var found = false;
            for (int cell = 0; cell < CellCount; cell++)
            {
                for (int half = 0; half < 2; half++)
                {
                    if (!GetTriangle(cell, half, out var a, out var b, out var c))
                    {
                        continue;
                    }
                    if (!SedimentCollisionUtils.RayTriangle(origin, direction, positions[a], positions[b], positions[c], out var distance, out var normal)
                        || distance > best)
                    {
                        continue;
                    }
                    best = distance;
                    found = true;
                    var isFrozen = IsTriangleFrozen(a, b, c);
                    var hit = new RaycastHit();
                    hit.point = origin + direction * distance;
                    // The normal is flipped to face the ray's origin whatever the triangle's
                    // winding, since a positive dot means it points along the ray.
                    hit.normal = Vector3.Dot(normal, direction) > 0f ? -normal : normal;
                    hit.distance = distance;
                    result = new RaycastResult
                    {
                        hit = hit,
                        isFrozen = isFrozen,
                        isClimbable = isFrozen && isClimbableWhenFrozen,
                        isSlippery = !isFrozen && isSlipperyWhenLiquid,
                    };
                }
            }
            return found;
        }

        /// <summary>
        /// Spreads an amount of fill evenly over the liquid nodes with room left within radius of a
        /// world position; with none that close, the nearest such node within one node spacing more
        /// takes it all (so a full spot overflows to its neighbours). Returns whether any node took
        /// fill.
        /// </summary>
        internal bool AddSediment(Vector3 worldPosition, float radius, float amount)
        {
            if (simulationNodeCount == 0 || amount <= 0f)
            {
                return false;
            }
            var reach = worldBounds;
            // Each side is widened by radius plus one spacing, the same range the fallback search
            // uses below.
            reach.Expand((radius + gridSpacing) * 2f);
            if (!reach.Contains(worldPosition))
            {
                return false;
            }
            var positions = nodeWorldSpacePositions;
            var radiusSq = radius * radius;
            var receivers = new List<int>();
            for (int i = 0; i < positions.Length; i++)
            {
                if (CanTakeFill(nodeDynamicStates[i]) && ((Vector3)positions[i] - worldPosition).sqrMagnitude <= radiusSq)
                {
                    receivers.Add(i);
                }
            }
            if (receivers.Count == 0)
            {
                var nearest = FindClosestNode(worldPosition, radius + gridSpacing, CanTakeFill, out _);
                if (nearest < 0)
                {
                    return false;
                }
                receivers.Add(nearest);
            }
            // With 0.6 over 3 receivers, each is offered 0.2. AddFillToNode clamps at maxNodeFill,
            // so a node at 0.9 with cap 1 keeps only 0.1 of it. The excess is lost, not passed on,
            // and the call still returns true.
            var share = amount / receivers.Count;
            for (int i = 0; i < receivers.Count; i++)
            {
                AddFillToNode(receivers[i], share);
            }
            return true;
        }

        /// <summary>
        /// The nearest liquid node with room left within range of a world position, or -1.
        /// </summary>
        internal int FindNodeToTakeFill(Vector3 worldPosition, float range, out float distance)
        {
            return FindClosestNode(worldPosition, range, CanTakeFill, out distance);
        }

        /// <summary>
        /// frozenNodeCount is still 0 here, so the collider starts disabled until the first
        /// reported freeze.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            RefreshCollider();
        }

        /// <summary>
        /// Freezing needs fill; melting does not. Frozen and melted counts accumulate over the pass
        /// until OnSpotlightApplied reports them. Dispersal removes disperseSpeed * deltaTime, e.g.
        /// 1 * 0.02 = 0.02 fill per call.
        /// </summary>
        protected override void ApplyLightToNode(int nodeIndex, EnvironmentalSedimentSystem.Action action, float deltaTime)
        {
            var state = nodeDynamicStates[nodeIndex];
            var hasFill = state.fill > fillEpsilon;
            switch (action)
            {
                case EnvironmentalSedimentSystem.Action.Freeze:
                case EnvironmentalSedimentSystem.Action.FreezeBeamNo3rdPhase:
                    if (hasFill && !state.isFrozen)
                    {
                        state.isFrozen = true;
                        castNodesFrozen++;
                    }
                    break;

                case EnvironmentalSedimentSystem.Action.Melt:
                case EnvironmentalSedimentSystem.Action.MeltOnlyNo3rdPhase:
                    if (state.isFrozen)
                    {
                        state.isFrozen = false;
                        castNodesMelted++;
                    }
                    break;

                case EnvironmentalSedimentSystem.Action.Wash:
                case EnvironmentalSedimentSystem.Action.Disperse:
                    // Washing also thaws what it reaches; dispersing only takes from the liquid.
                    if (action == EnvironmentalSedimentSystem.Action.Wash && state.isFrozen)
                    {
                        state.isFrozen = false;
                        castNodesMelted++;
                    }
                    // hasFill was taken before the wash thawed the node, so a washed frozen node
                    // loses fill in the same call.
                    if (hasFill && !state.isFrozen)
                    {
                        state.fill = Mathf.Max(state.fill - disperseSpeed * deltaTime, 0f);
                    }
                    break;
            }
            // This compares against the array entry before it is overwritten; writing back first
            // would make every change look like none.
            islandsDirty |= state.isFrozen != nodeDynamicStates[nodeIndex].isFrozen
                || hasFill != state.fill > fillEpsilon;
            nodeDynamicStates[nodeIndex] = state;
        }

        protected override void OnSpotlightApplied()
        {
            // The tallies are reset before the event is raised, so light applied by a handler
            // starts a fresh count.
            var frozen = castNodesFrozen;
            var melted = castNodesMelted;
            castNodesFrozen = 0;
            castNodesMelted = 0;
            OnFrozenStateChanged(frozen, melted);
        }

        protected override void OnSnapshotApplied(int nodesFrozen, int nodesMelted)
        {
            // Set unconditionally because a snapshot may change fill alone, and
            // OnFrozenStateChanged returns early when both counts are zero.
            islandsDirty = true;
            OnFrozenStateChanged(nodesFrozen, nodesMelted);
        }

        private void OnFrozenStateChanged(int nodesFrozen, int nodesMelted)
        {
            // With nothing frozen or melted there is no recount, no collider change and no event.
            if (nodesFrozen <= 0 && nodesMelted <= 0)
            {
                return;
            }
            islandsDirty = true;
            // This is a full recount over all nodes, not an adjustment by the deltas.
            frozenNodeCount = 0;
            for (int i = 0; i < nodeDynamicStates.Length; i++)
            {
                if (nodeDynamicStates[i].isFrozen)
                {
                    frozenNodeCount++;
                }
            }
            RefreshCollider();
            EnvironmentalSedimentSystem.RaisePuddleStateChanged(new StateChangedEventInfo
            {
                puddle = this,
                nodesFrozen = nodesFrozen,
                nodesMelted = nodesMelted,
            });
        }

        private void RefreshCollider()
        {
            if (collider)
            {
                collider.enabled = frozenNodeCount > 0;
            }
        }

        private bool CanTakeFill(NodeDynamicState state)
        {
            return !state.isFrozen && state.fill < maxNodeFill;
        }

        /// <summary>
        /// Fewer than two nodes on an axis gives no cells, and Max keeps the product from going
        /// negative. A 4 by 3 grid gives 3 * 2 = 6 cells, or 12 triangles.
        /// </summary>
        private int CellCount => Mathf.Max(gridCountX - 1, 0) * Mathf.Max(gridCountZ - 1, 0);

        /// <summary>
        /// One of the two triangles of a grid cell, if all three of its nodes hold fill.
        /// </summary>
        private bool GetTriangle(int cell, int half, out int a, out int b, out int c)
        {
            // Cells are numbered row by row. Callers loop only below CellCount, so cellsX is at
            // least 1 here. With gridCountX 4, cell 5 is x 2, z 1.
            var cellsX = gridCountX - 1;
            var x = cell % cellsX;
            var z = cell / cellsX;
            var n00 = GridIndex(x, 0, z);
            var n10 = GridIndex(x + 1, 0, z);
            var n01 = GridIndex(x, 0, z + 1);
            var n11 = GridIndex(x + 1, 0, z + 1);
            // Both halves split the cell along the n00 to n11 diagonal.
            if (half == 0)
            {
                a = n00; b = n01; c = n11;
            }
            else
            {
                a = n00; b = n11; c = n10;
            }
            // A triangle with an empty corner takes no part in casts.
            return nodeDynamicStates[a].fill > fillEpsilon
                && nodeDynamicStates[b].fill > fillEpsilon
                && nodeDynamicStates[c].fill > fillEpsilon;
        }

        private bool IsTriangleFrozen(int a, int b, int c)
        {
            return nodeDynamicStates[a].isFrozen && nodeDynamicStates[b].isFrozen && nodeDynamicStates[c].isFrozen;
        }

        /// <summary>
        /// This is a four-neighbour flood fill; diagonal nodes never join an island. Only nodes
        /// with fill and the seed's frozen state are taken.
        /// </summary>
        private void RefreshIslands()
        {
            if (!islandsDirty)
            {
                return;
            }
            islandsDirty = false;
            islands.Clear();

            var count = nodeDynamicStates.Length;
            // A node is marked visited when pushed, so it enters the stack at most once.
            var visited = new bool[count];
            var pending = new Stack<int>();
            var cellArea = gridSpacing * gridSpacing;
            for (int seed = 0; seed < count; seed++)
            {
                if (visited[seed] || nodeDynamicStates[seed].fill <= fillEpsilon)
                {
                    continue;
                }
                var island = new IslandDescription { isFrozen = nodeDynamicStates[seed].isFrozen };
                var centroid = Vector3.zero;
                visited[seed] = true;
                pending.Push(seed);
                while (pending.Count > 0)
                {
                    var node = pending.Pop();
                    island.nodeIndices.Add(node);
                    centroid += (Vector3)nodeStaticStateContainer[node].localPosition;
                    // The index is decoded as x + z * gridCountX.
                    var x = node % gridCountX;
                    var z = node / gridCountX;
                    VisitNeighbour(x - 1, z, island.isFrozen, visited, pending);
                    VisitNeighbour(x + 1, z, island.isFrozen, visited, pending);
                    VisitNeighbour(x, z - 1, island.isFrozen, visited, pending);
                    VisitNeighbour(x, z + 1, island.isFrozen, visited, pending);
                }
                // The seed is always included, so the count is at least 1.
                island.localCentroid = centroid / island.nodeIndices.Count;
                // The area is node count times spacing squared, not triangle area: 5 nodes at
                // spacing 0.5 give 1.25.
                island.islandDetail.surfaceArea = island.nodeIndices.Count * cellArea;
                islands.Add(island);
            }
        }

        private void VisitNeighbour(int x, int z, bool isFrozen, bool[] visited, Stack<int> pending)
        {
            // Without this check, x - 1 at x 0 would decode to the last node of the previous row.
            if (x < 0 || z < 0 || x >= gridCountX || z >= gridCountZ)
            {
                return;
            }
            var node = GridIndex(x, 0, z);
            var state = nodeDynamicStates[node];
            if (visited[node] || state.fill <= fillEpsilon || state.isFrozen != isFrozen)
            {
                return;
            }
            visited[node] = true;
            pending.Push(node);
        }
    }
}
