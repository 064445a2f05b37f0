/*
 * Marks an object for an AI cleaner and makes four kinds of dirt look alike. A light receiver or
 * sediment chunk exposes one value as Level, a solid sediment chunk gives a look target that
 * sweeps a spline around its bounds, and a sediment puddle has its nearest filled node re-queried
 * every frame. While InUseBy is set, the sweep advances and the puddle query centres on the
 * cleaner. Update watches for emptiness, and FinishUsing then notifies the cleaner's brain, clears
 * InUseBy and disables the target. DoValidateData must succeed before the spline points used by
 * IsDataValid and the look target exist.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Unity.Mathematics;
using Brivatia;

namespace brivatia
{
    public class AICleanerTarget : MonoBehaviour
    {
        [Header("Set this higher to make this get cleaned before others (with lower priority)")]
        public int priorityLevel = 1;
        /// <summary>
        /// The cleaner currently working on this target. FinishUsing clears it, and while it is set
        /// the sweep advances and the puddle search centres on that cleaner.
        /// </summary>
        public EntityComponentAIGroupControlUserCleaner InUseBy { get; set;}
        
        [Header("Choose one of these only")]
        public LightReceiver lightReceiver;
        public SedimentChunk sedimentChunk;
        [Tooltip("If you want to only clean sediment from a specific puddle, assign it here")]
        public SedimentPuddle liquidSedimentPuddle;       
        [Min(0f)]
        public float liquidSedimentRange = 0.5f;
        public brivatia.SedimentChunk solidSedimentChunk;
        /// <summary>
        /// Eight corner points built by DoValidateData for the look-target spline. The list stays
        /// null until the chunk's world bounds have a non-zero size.
        /// </summary>
        private List<(Vector3 position,bool cachedAccessability)> solidSedimentChunkSplinePositions;
        /// <summary>
        /// Set only after the spline points are built, so IsDataValid keeps retrying validation
        /// while the bounds are zero.
        /// </summary>
        private bool specialDataHasBeenInitialised;
        private SplineBase lookTargetSpline;
  
        // clean liquid sediment
        public bool shouldCleanLiquidSediment => liquidSedimentPuddle;

        /// <summary>
        /// Returns a status code: -1 nothing assigned, 2 no solid chunk, 3 a solid chunk together
        /// with a puddle, -2 no spline points, -3 points present but all at the world origin, 1 a
        /// usable solid chunk.
        /// </summary>
        public int IsDataValid()
        {
            if(!specialDataHasBeenInitialised)
                DoValidateData();
            
            if (!solidSedimentChunk && !lightReceiver && !sedimentChunk && !liquidSedimentPuddle)
            {
                return -1;
            }
            
            if(!solidSedimentChunk)
            {
                return 2;
            }
            
            if (liquidSedimentPuddle)
            {
                return 3;
            }
            
            if (solidSedimentChunkSplinePositions == null)
            {
                return -2;
            }
            
            bool anyAccessable = false;
            for (int i = 0; i < solidSedimentChunkSplinePositions.Count; i++)
            {
                // Only the position is checked, and a point lying exactly at Vector3.zero counts
                // as inaccessible.
                if (solidSedimentChunkSplinePositions[i].position != Vector3.zero)
                {
                    anyAccessable = true;
                    break;
                }
            }
            
            if(!anyAccessable && solidSedimentChunkSplinePositions.Count > 0)
            {
                return -3;
            }
            
            if (!anyAccessable)
            {
                return -2;
            }
            
            return 1;
        }

        public float Level
        {
            get
            {
                // When both a light receiver and a sediment chunk are assigned, the light
                // receiver's solidity wins.
                if (lightReceiver || sedimentChunk )
                {
                    if (!lightReceiver)
                    {
                        return sedimentChunk.saturationLevel;
                    }
                    return lightReceiver.solidity;
                }
                else
                {
                    // A solid chunk reports the proportion of its nodes with any fill, but only
                    // while it self-queries and the result is valid. Otherwise evaluation falls
                    // through to the puddle checks.
                    if (solidSedimentChunk && solidSedimentChunk.doesSelfQueryDuringUpdate)
                    {
                        var selfQuery = solidSedimentChunk.selfQueryResult;
                        if (selfQuery.isValid)
                        {
                            return solidSedimentChunk.selfQueryResult.nodesWithAnyFillProportion;
                        }
                    }
                    if (liquidSedimentPuddle)
                    {
                        // Totals below 0.00001, including negative ones, read as zero.
                        if (liquidSedimentPuddle.totalFill >= 0.00001f)
                        {
                            return liquidSedimentPuddle.totalFill;
                        }
                        return 0f;
                    }
                    else
                    {
                        SedimentPuddle.NodeDynamicState state;
                        // With no puddle field set, falls back to the fill of the cached node.
                        // This needs a non-negative index and a successful state lookup.
                        if (cachedSedimentPuddleToClean !=null && cachedSedimentPuddleNodeIndex >= 0 && cachedSedimentPuddleToClean.GetNodeDynamicState(cachedSedimentPuddleNodeIndex, out state))
                        {
                            return  state.fill;
                        }
                    }
                    return 0f;
                }
            }
            // Writes reach only a light receiver and a sediment chunk, and both if both are set.
            // Solid-chunk and puddle levels are unaffected.
            set
            {
                if (lightReceiver)
                {
                    lightReceiver.solidity = value;
                }
                if (sedimentChunk)
                {
                    sedimentChunk.saturationLevel = value;
                }
            }
        }
        
        public bool AccessableFromZone(ZoneBase zone)
        {
            if (solidSedimentChunk)
            {
                // When a solid chunk is set, zone membership is tested at the centre of its bounds
                // rather than at this transform.
                return zone.IsInside(solidSedimentChunk.worldBounds.center);
            }
            else
            {
                return zone.IsInside(transform.position);
            }
            
        }
        
        
        public bool canNavPositionMove => liquidSedimentPuddle != null;
        
        public Vector3 navPosition
        {
            get
            {
                // Falls back to this transform whenever no valid cached position exists, for
                // example when this frame's puddle query found no filled node in range.
                if (shouldCleanLiquidSediment && cachedLookTargetPositionValid)
                {
                    return cachedLookTargetPosition;
                }

                return transform.position;
            }
        }
        
        
        public Vector3 lookTargetPosition
        {
            get
            {
                if (solidSedimentChunk)
                {
                    // If no sweep update has run yet, the spline position is computed on demand
                    // from the current timer.
                    if (!cachedLookTargetPositionValid)
                    {
                        UpdateSedimentLookPosition();
                    }
                    return cachedLookTargetPosition;
                }
                if (shouldCleanLiquidSediment && cachedLookTargetPositionValid)
                {
                    return cachedLookTargetPosition;
                }
                
                return navPosition;
            }
        }

        // solid sediment
        [Header("Solid sediment chunk options")] public float timeToScanWholeChunk = 5f;
        private Vector3 cachedLookTargetPosition;
        private bool cachedLookTargetPositionValid;
        float scanChunkOffsetTimer;
        
        /// <summary>
        /// Called every Update, but the timer advances only while a solid chunk is assigned and a
        /// cleaner is using it.
        /// </summary>
        void UpdateCurrentLookTargetPosition()
        {
            if (solidSedimentChunk && InUseBy)
            {
                // keep sweeping so we cover the whole chunk...
                scanChunkOffsetTimer = scanChunkOffsetTimer + Time.deltaTime;
                // Wraps the timer into [0, timeToScanWholeChunk). With 5 seconds, 4.9 plus a 0.2
                // step becomes 0.1, which restarts the sweep.
                scanChunkOffsetTimer = Mathf.Repeat(scanChunkOffsetTimer, timeToScanWholeChunk);
                UpdateSedimentLookPosition();
            }
        }
        
        void UpdateSedimentLookPosition()
        {
            // The timer as a fraction of the scan time, clamped to 0..1. For example, 0.1 of 5
            // seconds gives 0.02 along the spline.
            var normalisedSweep = Mathf.Clamp01(scanChunkOffsetTimer / timeToScanWholeChunk);
            // The spline is built once from the point list. DoValidateData replaces that list with
            // a new instance, so new points take effect only after OnEnable clears this field.
            if (lookTargetSpline == null)
            {
                lookTargetSpline = new SplineBase();
                lookTargetSpline.Initialise(solidSedimentChunkSplinePositions, 0f, 0f, true);
            }
            cachedLookTargetPosition = lookTargetSpline.CalcPosition(normalisedSweep);
            cachedLookTargetPositionValid = true;
        }
        
        
        public float size
        {
            get
            {
                // Reports the largest local bounds axis, so (2, 0.5, 3) gives 3. Other kinds of
                // target report 1.
                if (solidSedimentChunk)
                {
                    return math.cmax(solidSedimentChunk.localBounds.size);
                }
                else
                {
                    return 1f;
                }
            }
        }

        public bool IsSolidified()
        {
            return sedimentChunk && sedimentChunk.isSolid;
        }

        /// <summary>
        /// Unity calls this in the editor when inspector values change, so the spline points follow
        /// edits to the chunk field.
        /// </summary>
        private void OnValidate()
        {
            // keep us synched...
            DoValidateData();
        }

        bool shownNullBoundsError;
        bool shownEmpty;
        
        /// <summary>
        /// Builds the spline points only for a solid chunk with non-zero world bounds. Zero bounds
        /// post a one-time warning when entity debugging is on, and leave the data uninitialised so
        /// a later call retries.
        /// </summary>
        public void DoValidateData()
        {
            if (solidSedimentChunk != null)
            {
                if (solidSedimentChunk.worldBounds.size == Vector3.zero)
                {
                    if (!shownNullBoundsError)
                    {
                        shownNullBoundsError = true;
                        if (HelperEditorSettings.DebugShowEntityDebug)
                        {
                            DebugManager.PostMessage($"{name} has null bounds!".AddRichTextColourTag(Color.red));
                        }

                    }

                    return;
                }
                
                if (shownNullBoundsError && HelperEditorSettings.DebugShowEntityDebug)
                {
                    DebugManager.PostMessage($"{name} now has valid bounds!".AddRichTextColourTag(Color.green));
                }
                
                specialDataHasBeenInitialised = true;

                solidSedimentChunkSplinePositions = new List<(Vector3 position, bool wasValid)>(8);
                
                var bb = solidSedimentChunk.worldBounds;
                // center and bottomRight are the upper and lower corners of a box half the size of
                // the bounds, around the same centre.
                var center = bb.center + bb.extents * 0.5f;
                var bottomRight = bb.center - bb.extents * 0.5f;
                var bottomLeft = new Vector3(center.x, bottomRight.y, center.z);
                var topLeft = center;
                var topRight = new Vector3(bottomRight.x, topLeft.y, bottomRight.z);
                
                // Four upper corners are added first, then four lower ones. For bounds centred at
                // the origin with extents (2,2,2), the points are (1,1,1), (-1,1,-1), (1,1,-1),
                // (-1,1,1), then the same x and z values with y at -1.
                solidSedimentChunkSplinePositions.Add((topLeft, false));
                solidSedimentChunkSplinePositions.Add((topRight, false));
                solidSedimentChunkSplinePositions.Add((new Vector3(topLeft.x, topLeft.y, topRight.z),false));
                solidSedimentChunkSplinePositions.Add((new Vector3(topRight.x, topLeft.y, topLeft.z),false));
                solidSedimentChunkSplinePositions.Add((bottomLeft, false));
                solidSedimentChunkSplinePositions.Add((bottomRight, false));
                solidSedimentChunkSplinePositions.Add((new Vector3(bottomLeft.x, bottomLeft.y, bottomRight.z),false));
                solidSedimentChunkSplinePositions.Add((new Vector3(bottomRight.x, bottomLeft.y, bottomLeft.z),false));
            }

        }
        
        /// <summary>
        /// Clears only light receiver and sediment chunk targets.
        /// </summary>
        public void RemoveAllSediment()
        {
            if (lightReceiver)
            {
                lightReceiver.RemoveAllSediment();
            }

            if (sedimentChunk)
            {
                sedimentChunk.RemoveAllSediment();
            }
        }

        /// <summary>
        /// -1 means no puddle node is cached. UpdateCleanLiquidSediment resets it every frame
        /// before it queries.
        /// </summary>
        private int cachedSedimentPuddleNodeIndex = -1;
        private SedimentPuddle cachedSedimentPuddleToClean = null;
        
        public void RemoveAmount(float amount)
        {
            if (Level <= 0f)
                return;
            
            // In puddle mode the amount comes out of the single nearest filled node found this
            // frame.
            if (shouldCleanLiquidSediment && cachedSedimentPuddleToClean != null && cachedSedimentPuddleNodeIndex >= 0)
            {
                cachedSedimentPuddleToClean.RemoveFillFromNode(cachedSedimentPuddleNodeIndex, amount);
            }

            // Level is read again after the node removal, so in puddle mode it reflects the new
            // total. The write lands only on a light receiver or sediment chunk; for example, a
            // saturation of 0.3 minus 0.5 is clamped to 0.
            var level = Mathf.Max(0f,Level - amount);
            Level = level;
        }

        /// <summary>
        /// Switches the target and its light receiver or sediment chunk together. Disabling this
        /// component also runs OnDisable, which ends any current use.
        /// </summary>
        public void SetEnabled(bool _enabled)
        {
            enabled = _enabled;
            if (lightReceiver)
            {
                lightReceiver.enabled = enabled;
            }

            if (sedimentChunk)
            {
                sedimentChunk.enabled = enabled;
            }
        }

        /// <summary>
        /// Re-enables attached components only if they still hold material. It also drops the
        /// spline so the spline is rebuilt from current data.
        /// </summary>
        private void OnEnable()
        {
            if (lightReceiver)
            {
                lightReceiver.enabled = lightReceiver.solidity > 0f;                
            }

            if (sedimentChunk)
            {
                sedimentChunk.enabled = sedimentChunk.saturationLevel > 0f;
            }

            lookTargetSpline = null;
        }
        
        private void Start()
        {
            DoValidateData();
            // The cached puddle starts as the assigned puddle, and the node index stays -1 until
            // the first query succeeds.
            cachedSedimentPuddleToClean = liquidSedimentPuddle;
        }

        void UpdateCleanLiquidSediment()
        {
            var query = new SedimentPuddle.ClosestNodeQueryInput()
            {
                queryPosition = transform.position,
                queryRange = liquidSedimentRange,
                filter = SedimentPuddle.ClosestNodeQueryFilter.AnyFill,
            };

            // The cache is invalidated first, so a failed query leaves navPosition on this
            // transform and gives RemoveAmount no node to draw from.
            cachedLookTargetPositionValid = false;
            cachedSedimentPuddleNodeIndex = -1;
            SedimentPuddle.ClosestNodeQueryResult closestNodeResult = default;
            
            if (liquidSedimentPuddle)
            {
                if (InUseBy)
                {
                    // While the target is in use, the search centres on the cleaner, so it looks
                    // for filled nodes within range of the cleaner rather than of the target.
                    query.queryPosition = InUseBy.transform.position;
                }
                
                if (liquidSedimentPuddle.GetClosestNodeSync(query, out closestNodeResult))
                {
                    cachedLookTargetPosition = liquidSedimentPuddle.transform.TransformPoint(closestNodeResult.nodeStaticState.localPosition);
                    cachedLookTargetPositionValid = true;
                    cachedSedimentPuddleNodeIndex = closestNodeResult.nodeIndex;
                }
            }
        }
        
        private void Update()
        {
            // Several emptiness checks may call OnEmpty in the same frame. After the first,
            // FinishUsing finds InUseBy cleared and does nothing.
            if ((lightReceiver && lightReceiver.solidity <= 0f)
                ||(sedimentChunk && sedimentChunk.saturationLevel <= 0f))
            {
                OnEmpty();
            }

            if (solidSedimentChunk)
            {
                if (solidSedimentChunk.selfQueryResult.isValid)
                {
                    if (solidSedimentChunk.selfQueryResult.nodesWithAnyFillProportion <= 0f)
                    {
                        OnEmpty();
                    }
                }
            }
            
            if (liquidSedimentPuddle)
            {
                UpdateCleanLiquidSediment();
                
                if (Level < 0.0001f)
                {
                    OnEmpty();
                }
            }
            
            UpdateCurrentLookTargetPosition();

        }

        void OnEmpty()
        {
            FinishUsing();
        }

        /// <summary>
        /// Ends the current use: notifies the user's brain, then releases the target and disables
        /// it and its components. Without a cleaner holding the target it does nothing.
        /// </summary>
        void FinishUsing()
        {
            // deal with agents in terminal state...
            if (InUseBy)
            {
                var droneBrain = InUseBy.brain;
                if (droneBrain)
                {
                    droneBrain.OnCleaningCompleted(this);
                }

                // InUseBy is cleared before enabled is set to false. Disabling triggers OnDisable,
                // which calls back into this method and now returns at once instead of notifying
                // the brain a second time.
                InUseBy = null;
                
                // liquid targets stay enabled so their nav position keeps updating
                if (!liquidSedimentPuddle)
                {
                    enabled = false;
                }

                if (lightReceiver)
                {
                    lightReceiver.enabled = false;
                }

                if (sedimentChunk)
                {
                    sedimentChunk.enabled = false;
                }
            }
        }

        /// <summary>
        /// Disabling the component in the middle of a use, from any caller, also reports the
        /// cleaning as completed.
        /// </summary>
        private void OnDisable()
        {
            FinishUsing();
        }
    }
}
