using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Sediment held in nodes laid on a grid of minDistanceBetweenPoints spacing inside localBounds:
    /// a solid block for chunks, one flat layer (local x/z at the bounds' centre height) for puddles.
    /// Each node keeps a fill (0 empty, 1 full) and a frozen flag. Light cast through the
    /// EnvironmentalSedimentSystem changes the nodes inside its cone; snapshots put every node back
    /// to an authored state. Chunks and puddles share this base, so their query types are one and
    /// the same (a SedimentChunk.CapsulecastInput is handed to a puddle's CapsulecastSync).
    /// </summary>
    public abstract class SedimentNodeSimulation : MonoBehaviour
    {
        /// <summary>
        /// Dependee is the authored starting state the level's logic depends on; POST_INTERACTION
        /// is the state once the player has solved what the sediment is part of.
        /// </summary>
        public enum SnapshotType
        {
            Dependee,
            POST_INTERACTION,
        }

        /// <summary>
        /// A state every node can be set to. With a sculptor hierarchy, only nodes inside one of its
        /// sculptors (the hierarchy's children, or the root alone when it has none; each a sphere
        /// whose diameter is its largest world scale) get the fill; the others are emptied. The
        /// hierarchy is read once in Awake, so it may be destroyed afterwards.
        /// </summary>
        [Serializable]
        public class Snapshot
        {
            public GameObject sculptorHierarchy;
            [Range(0f, 1f)] public float fill = 1f;
            public bool frozen;

            [NonSerialized] internal float[] bakedFill;
        }

        public struct NodeStaticState
        {
            public float3 localPosition;
        }

        public struct NodeDynamicState
        {
            public float fill;
            public bool isFrozen;
        }

        public struct CapsulecastInput
        {
            public float3 capsuleLineStart;
            public float3 capsuleLineEnd;
            public float radius;
        }

        public struct CapsulecastResult
        {
            /// <summary>
            /// Surface triangles touching the capsule whose three nodes are all frozen.
            /// </summary>
            public int frozenTriangles;
        }

        public struct DebugInfo
        {
            public bool isShadowCasting;
        }

        [Header("Sediment Nodes")]
        [Tooltip("Local space box the nodes are laid out in")]
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
        [Min(0.01f)]
        public float minDistanceBetweenPoints = 0.25f;
        [Tooltip("Whether the sediment's visuals cast shadows (reported by the sediment debug panel)")]
        public bool castShadows = true;

        [Header("Snapshots")]
        public Snapshot dependeeSnapshot = new Snapshot();
        public Snapshot postInteractionSnapshot = new Snapshot();

        /// <summary>
        /// Above this many nodes the spacing is widened, so a large box cannot allocate without end.
        /// </summary>
        private const int maxNodes = 65536;
        protected const float fillEpsilon = 0.0001f;

        public SnapshotType currentSnapshotType { get; private set; } = SnapshotType.Dependee;

        public NodeStaticState[] nodeStaticStateContainer { get; private set; } = new NodeStaticState[0];

        public int simulationNodeCount => nodeStaticStateContainer.Length;

        /// <summary>
        /// The world space box around localBounds.
        /// </summary>
        public Bounds worldBounds
        {
            get
            {
                var matrix = transform.localToWorldMatrix;
                var min = localBounds.min;
                var max = localBounds.max;
                var bounds = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                {
                    bounds.Encapsulate(matrix.MultiplyPoint3x4(new Vector3(
                        (corner & 1) != 0 ? max.x : min.x,
                        (corner & 2) != 0 ? max.y : min.y,
                        (corner & 4) != 0 ? max.z : min.z)));
                }
                return bounds;
            }
        }

        /// <summary>
        /// Node positions in world space, refreshed whenever the transform has moved.
        /// </summary>
        public float3[] nodeWorldSpacePositions
        {
            get
            {
                var matrix = transform.localToWorldMatrix;
                if (worldPositionsMatrix != matrix || worldPositions.Length != simulationNodeCount)
                {
                    if (worldPositions.Length != simulationNodeCount)
                    {
                        worldPositions = new float3[simulationNodeCount];
                    }
                    for (int i = 0; i < worldPositions.Length; i++)
                    {
                        worldPositions[i] = matrix.MultiplyPoint3x4(nodeStaticStateContainer[i].localPosition);
                    }
                    worldPositionsMatrix = matrix;
                }
                return worldPositions;
            }
        }

        protected NodeDynamicState[] nodeDynamicStates = new NodeDynamicState[0];
        protected int gridCountX, gridCountY, gridCountZ;
        protected float gridSpacing;

        private float3[] worldPositions = new float3[0];
        private Matrix4x4 worldPositionsMatrix;

        /// <summary>
        /// Puddles lay their nodes in one layer; chunks fill the whole box.
        /// </summary>
        protected abstract bool isFlat { get; }

        /// <summary>
        /// Applies one frame of light to a node inside the cone.
        /// </summary>
        protected abstract void ApplyLightToNode(int nodeIndex, EnvironmentalSedimentSystem.Action action, float deltaTime);

        /// <summary>
        /// Called once a cast has gone over every node it reached.
        /// </summary>
        protected virtual void OnSpotlightApplied() { }

        /// <summary>
        /// Called after a snapshot has set every node, with the frozen state changes it made.
        /// </summary>
        protected virtual void OnSnapshotApplied(int nodesFrozen, int nodesMelted) { }

        protected virtual void Awake()
        {
            BuildNodes();
            BakeSnapshot(dependeeSnapshot);
            BakeSnapshot(postInteractionSnapshot);
            ApplySnapshot(SnapshotType.Dependee);
        }

        public bool GetNodeDynamicState(int nodeIndex, out NodeDynamicState state)
        {
            if (nodeIndex < 0 || nodeIndex >= nodeDynamicStates.Length)
            {
                state = default;
                return false;
            }
            state = nodeDynamicStates[nodeIndex];
            return true;
        }

        /// <summary>
        /// Sets every node to the snapshot's state.
        /// </summary>
        public void SetToSnapshot(SnapshotType snapshotType)
        {
            ApplySnapshot(snapshotType);
        }

        internal DebugInfo GetDebugInfo()
        {
            return new DebugInfo { isShadowCasting = castShadows };
        }

        /// <summary>
        /// Applies light to every node within range whose direction from the origin is inside the
        /// cone (coneAngle is the full angle in degrees; 360 reaches every direction).
        /// </summary>
        internal void ApplySpotlight(Vector3 origin, Vector3 direction, float range, float coneAngle, EnvironmentalSedimentSystem.Action action, float deltaTime)
        {
            if (simulationNodeCount == 0 || range <= 0f)
            {
                return;
            }
            var reach = worldBounds;
            reach.Expand(range * 2f);
            if (!reach.Contains(origin))
            {
                return;
            }

            var forward = direction.sqrMagnitude > 0f ? direction.normalized : Vector3.forward;
            var cosHalfAngle = Mathf.Cos(Mathf.Min(coneAngle, 360f) * 0.5f * Mathf.Deg2Rad);
            var positions = nodeWorldSpacePositions;
            var rangeSq = range * range;
            for (int i = 0; i < positions.Length; i++)
            {
                Vector3 toNode = (Vector3)positions[i] - origin;
                var distanceSq = toNode.sqrMagnitude;
                if (distanceSq > rangeSq)
                {
                    continue;
                }
                if (distanceSq > 0f && Vector3.Dot(toNode, forward) < cosHalfAngle * Mathf.Sqrt(distanceSq))
                {
                    continue;
                }
                ApplyLightToNode(i, action, deltaTime);
            }
            OnSpotlightApplied();
        }

        /// <summary>
        /// Index of the node nearest to a world position within range, or -1.
        /// </summary>
        internal int FindClosestNode(Vector3 worldPosition, float range, Func<NodeDynamicState, bool> accept, out float distance)
        {
            distance = float.MaxValue;
            var reach = worldBounds;
            reach.Expand(range * 2f);
            if (simulationNodeCount == 0 || !reach.Contains(worldPosition))
            {
                return -1;
            }
            int closest = -1;
            var bestSq = range * range;
            var positions = nodeWorldSpacePositions;
            for (int i = 0; i < positions.Length; i++)
            {
                var distanceSq = ((Vector3)positions[i] - worldPosition).sqrMagnitude;
                if (distanceSq <= bestSq && (accept == null || accept(nodeDynamicStates[i])))
                {
                    bestSq = distanceSq;
                    closest = i;
                }
            }
            if (closest >= 0)
            {
                distance = Mathf.Sqrt(bestSq);
            }
            return closest;
        }

        /// <summary>
        /// Counts the nodes inside a world space box given by its local-to-world matrix and local
        /// half extents, with how many of them hold fill, their summed fill (each capped at 1) and
        /// how many are frozen with fill.
        /// </summary>
        internal void CountNodesInBox(Matrix4x4 boxWorldToLocal, Vector3 halfExtents, Bounds boxWorldBounds,
            ref int contained, ref int withFill, ref float fill, ref int frozen)
        {
            if (simulationNodeCount == 0 || !worldBounds.Intersects(boxWorldBounds))
            {
                return;
            }
            var positions = nodeWorldSpacePositions;
            for (int i = 0; i < positions.Length; i++)
            {
                var local = boxWorldToLocal.MultiplyPoint3x4(positions[i]);
                if (Mathf.Abs(local.x) > halfExtents.x || Mathf.Abs(local.y) > halfExtents.y || Mathf.Abs(local.z) > halfExtents.z)
                {
                    continue;
                }
                contained++;
                var state = nodeDynamicStates[i];
                if (state.fill > fillEpsilon)
                {
                    withFill++;
                    fill += Mathf.Min(state.fill, 1f);
                    if (state.isFrozen)
                    {
                        frozen++;
                    }
                }
            }
        }

        protected int GridIndex(int x, int y, int z)
        {
            return x + gridCountX * (y + gridCountY * z);
        }

        protected void ApplySnapshot(SnapshotType snapshotType)
        {
            var snapshot = snapshotType == SnapshotType.POST_INTERACTION ? postInteractionSnapshot : dependeeSnapshot;
            if (snapshot == null)
            {
                snapshot = new Snapshot();
            }
            if (snapshot.bakedFill == null || snapshot.bakedFill.Length != simulationNodeCount)
            {
                BakeSnapshot(snapshot);
            }

            int nodesFrozen = 0, nodesMelted = 0;
            for (int i = 0; i < nodeDynamicStates.Length; i++)
            {
                var fill = snapshot.bakedFill[i];
                var isFrozen = snapshot.frozen && fill > fillEpsilon;
                var wasFrozen = nodeDynamicStates[i].isFrozen;
                if (isFrozen && !wasFrozen) nodesFrozen++;
                if (!isFrozen && wasFrozen) nodesMelted++;
                nodeDynamicStates[i] = new NodeDynamicState { fill = fill, isFrozen = isFrozen };
            }
            currentSnapshotType = snapshotType;
            OnSnapshotApplied(nodesFrozen, nodesMelted);
        }

        /// <summary>
        /// Fill each node takes in the given snapshot.
        /// </summary>
        protected float SnapshotFill(SnapshotType snapshotType, int nodeIndex)
        {
            var snapshot = snapshotType == SnapshotType.POST_INTERACTION ? postInteractionSnapshot : dependeeSnapshot;
            if (snapshot == null || snapshot.bakedFill == null || nodeIndex >= snapshot.bakedFill.Length)
            {
                return 0f;
            }
            return snapshot.bakedFill[nodeIndex];
        }

        private void BuildNodes()
        {
            var size = localBounds.size;
            var spacing = Mathf.Max(minDistanceBetweenPoints, 0.01f);
            while (true)
            {
                gridCountX = Mathf.Max(1, Mathf.FloorToInt(size.x / spacing) + 1);
                gridCountY = isFlat ? 1 : Mathf.Max(1, Mathf.FloorToInt(size.y / spacing) + 1);
                gridCountZ = Mathf.Max(1, Mathf.FloorToInt(size.z / spacing) + 1);
                if ((long)gridCountX * gridCountY * gridCountZ <= maxNodes)
                {
                    break;
                }
                spacing *= 1.25f;
            }
            gridSpacing = spacing;

            // The grid is centred in the box, so the margin left over is split between both sides.
            var start = localBounds.center - new Vector3(
                (gridCountX - 1) * spacing * 0.5f,
                (gridCountY - 1) * spacing * 0.5f,
                (gridCountZ - 1) * spacing * 0.5f);
            var count = gridCountX * gridCountY * gridCountZ;
            var statics = new NodeStaticState[count];
            for (int z = 0; z < gridCountZ; z++)
            {
                for (int y = 0; y < gridCountY; y++)
                {
                    for (int x = 0; x < gridCountX; x++)
                    {
                        statics[GridIndex(x, y, z)].localPosition = start + new Vector3(x, y, z) * spacing;
                    }
                }
            }
            nodeStaticStateContainer = statics;
            nodeDynamicStates = new NodeDynamicState[count];
            worldPositions = new float3[0];
        }

        private void BakeSnapshot(Snapshot snapshot)
        {
            if (snapshot == null)
            {
                return;
            }
            var spheres = new List<Vector4>();
            if (snapshot.sculptorHierarchy)
            {
                var root = snapshot.sculptorHierarchy.transform;
                foreach (var sculptor in snapshot.sculptorHierarchy.GetComponentsInChildren<Transform>(true))
                {
                    if (sculptor == root && root.childCount > 0)
                    {
                        continue;
                    }
                    var scale = sculptor.lossyScale;
                    var radius = Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z))) * 0.5f;
                    var position = sculptor.position;
                    spheres.Add(new Vector4(position.x, position.y, position.z, radius));
                }
            }

            var positions = nodeWorldSpacePositions;
            var baked = new float[simulationNodeCount];
            for (int i = 0; i < baked.Length; i++)
            {
                var inside = snapshot.sculptorHierarchy == null;
                for (int s = 0; s < spheres.Count && !inside; s++)
                {
                    var sphere = spheres[s];
                    var centre = new Vector3(sphere.x, sphere.y, sphere.z);
                    inside = ((Vector3)positions[i] - centre).sqrMagnitude <= sphere.w * sphere.w;
                }
                baked[i] = inside ? snapshot.fill : 0f;
            }
            snapshot.bakedFill = baked;
        }
    }
}
