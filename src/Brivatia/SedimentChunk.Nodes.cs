using System.Collections.Generic;
using Brivatia;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// The chunk's solid sediment as nodes (see SedimentNodeSimulation): light cast through the
    /// EnvironmentalSedimentSystem melts them, and with canRegrow they grow back towards the current
    /// snapshot once no light has reached them for regrowDelay seconds. Each frame's fill changes are
    /// handed to the sedimentChunkFillChanged listeners in fillChangesList. Renderers given for
    /// reality melting are shown once no sediment is left inside their bounds (or when forced).
    /// </summary>
    public partial class SedimentChunk
    {
        public struct QueryResult
        {
            public bool isValid;
            /// <summary>
            /// Share of the queried nodes that still hold any fill.
            /// </summary>
            public float nodesWithAnyFillProportion;
        }

        public struct FillChangeInfo
        {
            public int nodeIndex;
            /// <summary>
            /// Negative when melted, positive when regrown.
            /// </summary>
            public float fillChange;
        }

        [Header("Melting")]
        [Tooltip("Fill per second a lit node loses")]
        [Min(0f)] public float meltSpeed = 2f;
        [Tooltip("How far below a melting node a puddle can be to catch the liquid, for actions that make liquid")]
        [Min(0f)] public float meltedSedimentDropRange = 5f;

        [Header("Regrowth")]
        public bool canRegrow;
        [Min(0f)] public float regrowDelay = 3f;
        [Tooltip("Fill per second a node regains while regrowing")]
        [Min(0f)] public float regrowSpeed = 0.5f;

        [Header("Queries")]
        public bool doesSelfQueryDuringUpdate;

        [Header("Reality Melting")]
        public MeshRenderer[] realityMeltingObjects = new MeshRenderer[0];
        public SkinnedMeshRenderer[] realityMeltingSkinnedMeshes = new SkinnedMeshRenderer[0];

        /// <summary>
        /// Volume of sediment a full node stands for.
        /// </summary>
        public float nodeVolume => gridSpacing * gridSpacing * gridSpacing;

        public QueryResult selfQueryResult { get; private set; }

        /// <summary>
        /// The fill changes of the frame sedimentChunkFillChanged was last raised for.
        /// </summary>
        public FillChangeInfo[] fillChangesList { get; private set; } = new FillChangeInfo[0];

        /// <summary>
        /// Hides the chunk's own renderers; the GameObject stays active and the sediment keeps
        /// simulating.
        /// </summary>
        public bool disableDrawing
        {
            get => drawingDisabled;
            set
            {
                drawingDisabled = value;
                foreach (var chunkRenderer in GetComponentsInChildren<Renderer>(true))
                {
                    chunkRenderer.enabled = !value;
                }
            }
        }

        protected override bool isFlat => false;

        private bool drawingDisabled;
        private bool forceRevealRealityMelting;
        private float timeSinceLit = float.MaxValue;
        private readonly List<FillChangeInfo> pendingFillChanges = new List<FillChangeInfo>();

        protected override void Awake()
        {
            base.Awake();
            EnvironmentalSedimentSystem.RegisterChunk(this, true);
        }

        void OnDestroy()
        {
            EnvironmentalSedimentSystem.RegisterChunk(this, false);
        }

        void LateUpdate()
        {
            var elapsed = Time.deltaTime;
            if (timeSinceLit < float.MaxValue)
            {
                timeSinceLit += elapsed;
            }
            if (canRegrow && timeSinceLit >= regrowDelay)
            {
                Regrow(elapsed);
            }

            if (pendingFillChanges.Count > 0)
            {
                fillChangesList = pendingFillChanges.ToArray();
                pendingFillChanges.Clear();
                EnvironmentalSedimentSystem.RaiseChunkFillChanged(this);
                RefreshRealityMelting();
            }

            if (doesSelfQueryDuringUpdate)
            {
                var withFill = 0;
                for (int i = 0; i < nodeDynamicStates.Length; i++)
                {
                    if (nodeDynamicStates[i].fill > fillEpsilon)
                    {
                        withFill++;
                    }
                }
                selfQueryResult = new QueryResult
                {
                    isValid = nodeDynamicStates.Length > 0,
                    nodesWithAnyFillProportion = nodeDynamicStates.Length > 0 ? (float)withFill / nodeDynamicStates.Length : 0f,
                };
            }
        }

        /// <summary>
        /// Puts every node back to the way the chunk was authored.
        /// </summary>
        public void RuntimeRefreshDynamicStates()
        {
            ApplySnapshot(SnapshotType.Dependee);
            timeSinceLit = float.MaxValue;
            RefreshRealityMelting();
        }

        public void ForceRevealRealityMelting(bool forceReveal)
        {
            forceRevealRealityMelting = forceReveal;
            RefreshRealityMelting();
        }

        /// <summary>
        /// Shows each reality melting renderer whose bounds hold no node with fill left, and hides
        /// the others, unless revealing is forced.
        /// </summary>
        public void RefreshRealityMelting()
        {
            if (realityMeltingObjects != null)
            {
                foreach (var meltingRenderer in realityMeltingObjects)
                {
                    RevealIfMeltedAway(meltingRenderer);
                }
            }
            if (realityMeltingSkinnedMeshes != null)
            {
                foreach (var meltingRenderer in realityMeltingSkinnedMeshes)
                {
                    RevealIfMeltedAway(meltingRenderer);
                }
            }
        }

        protected override void ApplyLightToNode(int nodeIndex, EnvironmentalSedimentSystem.Action action, float deltaTime)
        {
            if (action == EnvironmentalSedimentSystem.Action.None || action == EnvironmentalSedimentSystem.Action.Freeze)
            {
                return;
            }
            timeSinceLit = 0f;
            var state = nodeDynamicStates[nodeIndex];
            if (state.fill <= 0f)
            {
                return;
            }
            var melted = Mathf.Min(state.fill, meltSpeed * deltaTime);
            state.fill -= melted;
            nodeDynamicStates[nodeIndex] = state;
            pendingFillChanges.Add(new FillChangeInfo { nodeIndex = nodeIndex, fillChange = -melted });

            if (action == EnvironmentalSedimentSystem.Action.Melt || action == EnvironmentalSedimentSystem.Action.Wash)
            {
                EnvironmentalSedimentSystem.DropSedimentIntoPuddles(nodeWorldSpacePositions[nodeIndex], meltedSedimentDropRange, melted);
            }
        }

        private void Regrow(float elapsed)
        {
            var step = regrowSpeed * elapsed;
            if (step <= 0f)
            {
                return;
            }
            for (int i = 0; i < nodeDynamicStates.Length; i++)
            {
                var target = SnapshotFill(currentSnapshotType, i);
                var state = nodeDynamicStates[i];
                if (state.fill >= target)
                {
                    continue;
                }
                var grown = Mathf.Min(target - state.fill, step);
                state.fill += grown;
                nodeDynamicStates[i] = state;
                pendingFillChanges.Add(new FillChangeInfo { nodeIndex = i, fillChange = grown });
            }
        }

        private void RevealIfMeltedAway(Renderer meltingRenderer)
        {
            if (!meltingRenderer)
            {
                return;
            }
            var revealed = forceRevealRealityMelting;
            if (!revealed)
            {
                revealed = true;
                var rendererBounds = meltingRenderer.bounds;
                var positions = nodeWorldSpacePositions;
                for (int i = 0; i < positions.Length && revealed; i++)
                {
                    revealed = nodeDynamicStates[i].fill <= fillEpsilon || !rendererBounds.Contains(positions[i]);
                }
            }
            meltingRenderer.enabled = revealed;
        }
    }
}
