using System.Collections.Generic;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// The world's sediment: every enabled puddle and every living sediment chunk. Light cast here
    /// reaches all of them; queries and added sediment go to the puddles. Puddles register from
    /// their OnEnable/OnDisable (raising puddleAdded/puddleRemoved), chunks from Awake/OnDestroy
    /// (and are skipped while disabled).
    /// </summary>
    public static class EnvironmentalSedimentSystem
    {
        /// <summary>
        /// What light does to the sediment it reaches.
        /// Puddles: Freeze and FreezeBeamNo3rdPhase freeze nodes holding fill; Melt and
        /// MeltOnlyNo3rdPhase thaw frozen nodes; Disperse takes fill from liquid nodes; Wash thaws and
        /// takes fill.
        /// Chunks: every action but Freeze melts the solid sediment away; with Melt and Wash the
        /// melted sediment runs into the nearest puddle (the third phase), with the others it is gone.
        /// </summary>
        public enum Action
        {
            None,
            Freeze,
            Melt,
            MeltOnlyNo3rdPhase,
            FreezeBeamNo3rdPhase,
            Disperse,
            Wash,
        }

        public static event System.Action<SedimentPuddle.StateChangedEventInfo> sedimentPuddleStateChanged;
        public static event System.Action<SedimentPuddle> puddleAdded;
        public static event System.Action<SedimentPuddle> puddleRemoved;
        public static event System.Action<brivatia.SedimentChunk> sedimentChunkFillChanged;

        private static readonly List<SedimentPuddle> puddles = new List<SedimentPuddle>();
        private static readonly List<brivatia.SedimentChunk> chunks = new List<brivatia.SedimentChunk>();

        /// <summary>
        /// Casts a cone of light (coneAngle is its full angle in degrees; 360 lights every direction)
        /// over all sediment within range, for one frame's worth of Time.deltaTime. disableGlow
        /// turns off the glow lit sediment shows (a visual cue; nothing is drawn here); showVolume
        /// draws the cone's edges as debug lines.
        /// </summary>
        public static void CastSpotlight(Vector3 position, Vector3 direction, float range, float coneAngle, Action action,
            bool disableGlow = false, bool showVolume = false)
        {
            if (action == Action.None)
            {
                return;
            }
            if (showVolume)
            {
                DrawConeVolume(position, direction, range, coneAngle);
            }

            var deltaTime = Time.deltaTime;
            for (int i = puddles.Count - 1; i >= 0; i--)
            {
                if (i < puddles.Count && puddles[i])
                {
                    puddles[i].ApplySpotlight(position, direction, range, coneAngle, action, deltaTime);
                }
            }
            for (int i = chunks.Count - 1; i >= 0; i--)
            {
                if (i < chunks.Count && chunks[i] && chunks[i].isActiveAndEnabled)
                {
                    chunks[i].ApplySpotlight(position, direction, range, coneAngle, action, deltaTime);
                }
            }
        }

        /// <summary>
        /// Adds an amount of fill to the puddles around a position: each puddle with liquid nodes
        /// that close shares it out among them. Nothing is added where there is no puddle.
        /// </summary>
        public static void AddSedimentToPuddle(Vector3 position, float radius, float amount)
        {
            for (int i = 0; i < puddles.Count; i++)
            {
                if (puddles[i] && puddles[i].AddSediment(position, radius, amount))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Pours an amount of fill into the nearest liquid puddle node with room left within range
        /// (molten chunk sediment running down into a puddle). Returns whether a node took it.
        /// </summary>
        internal static bool DropSedimentIntoPuddles(Vector3 position, float range, float amount)
        {
            SedimentPuddle bestPuddle = null;
            int bestNode = -1;
            for (int i = 0; i < puddles.Count; i++)
            {
                if (!puddles[i])
                {
                    continue;
                }
                var node = puddles[i].FindNodeToTakeFill(position, range, out var distance);
                if (node >= 0)
                {
                    bestPuddle = puddles[i];
                    bestNode = node;
                    range = distance;
                }
            }
            if (bestPuddle == null)
            {
                return false;
            }
            bestPuddle.AddFillToNode(bestNode, amount);
            return true;
        }

        /// <summary>
        /// The nearest node, over every puddle, within the query's range that passes its filter.
        /// </summary>
        public static bool GetClosestPuddleNode(SedimentPuddle.ClosestNodeQueryInput input, out SedimentPuddle.ClosestNodeQueryResult result)
        {
            result = default;
            var found = false;
            for (int i = 0; i < puddles.Count; i++)
            {
                if (puddles[i] && puddles[i].GetClosestNodeSync(input, out var candidate)
                    && (!found || candidate.distance < result.distance))
                {
                    result = candidate;
                    found = true;
                    input.queryRange = candidate.distance;
                }
            }
            return found;
        }

        /// <summary>
        /// As above, for callers that keep the result in a variable of their own.
        /// </summary>
        public static bool GetClosestPuddleNode(in SedimentPuddle.ClosestNodeQueryInput input, ref SedimentPuddle.ClosestNodeQueryResult result)
        {
            return GetClosestPuddleNode(input, out result);
        }

        /// <summary>
        /// The nearest hit of a ray on any puddle's surface.
        /// </summary>
        public static bool RaycastPuddles(SedimentPuddle.RaycastInput input, out SedimentPuddle.RaycastResult result)
        {
            result = default;
            var found = false;
            for (int i = 0; i < puddles.Count; i++)
            {
                if (puddles[i] && puddles[i].RaycastSync(input, out var candidate)
                    && (!found || candidate.hit.distance < result.hit.distance))
                {
                    result = candidate;
                    found = true;
                    input.distance = candidate.hit.distance;
                }
            }
            return found;
        }

        public static IReadOnlyList<SedimentPuddle> ReadPuddles()
        {
            return puddles;
        }

        public static IEnumerable<SedimentNodeSimulation.DebugInfo> ChunksDebugInfo()
        {
            for (int i = 0; i < chunks.Count; i++)
            {
                if (chunks[i] && chunks[i].isActiveAndEnabled)
                {
                    yield return chunks[i].GetDebugInfo();
                }
            }
        }

        public static IEnumerable<SedimentNodeSimulation.DebugInfo> PuddlesDebugInfo()
        {
            for (int i = 0; i < puddles.Count; i++)
            {
                if (puddles[i])
                {
                    yield return puddles[i].GetDebugInfo();
                }
            }
        }

        internal static IReadOnlyList<brivatia.SedimentChunk> ReadChunks()
        {
            return chunks;
        }

        internal static void RegisterPuddle(SedimentPuddle puddle, bool register)
        {
            if (register)
            {
                if (!puddles.Contains(puddle))
                {
                    puddles.Add(puddle);
                    puddleAdded?.Invoke(puddle);
                }
            }
            else if (puddles.Remove(puddle))
            {
                puddleRemoved?.Invoke(puddle);
            }
        }

        internal static void RegisterChunk(brivatia.SedimentChunk chunk, bool register)
        {
            if (register)
            {
                if (!chunks.Contains(chunk))
                {
                    chunks.Add(chunk);
                }
            }
            else
            {
                chunks.Remove(chunk);
            }
        }

        internal static void RaisePuddleStateChanged(SedimentPuddle.StateChangedEventInfo info)
        {
            sedimentPuddleStateChanged?.Invoke(info);
        }

        internal static void RaiseChunkFillChanged(brivatia.SedimentChunk chunk)
        {
            sedimentChunkFillChanged?.Invoke(chunk);
        }

        private static void DrawConeVolume(Vector3 position, Vector3 direction, float range, float coneAngle)
        {
            var forward = direction.sqrMagnitude > 0f ? direction.normalized : Vector3.forward;
            var side = Vector3.Cross(forward, Mathf.Abs(forward.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
            var up = Vector3.Cross(side, forward);
            var halfAngle = Mathf.Min(coneAngle, 360f) * 0.5f * Mathf.Deg2Rad;
            var colour = Color.cyan;
            for (int edge = 0; edge < 4; edge++)
            {
                var around = edge < 2 ? side : up;
                var sign = (edge & 1) == 0 ? 1f : -1f;
                var edgeDirection = forward * Mathf.Cos(halfAngle) + around * (sign * Mathf.Sin(halfAngle));
                Debug.DrawLine(position, position + edgeDirection * range, colour);
            }
        }
    }
}
