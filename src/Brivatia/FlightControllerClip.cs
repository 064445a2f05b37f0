/*
 * A Timeline clip asset that wraps its FlightControllerBehaviour data in a ScriptPlayable;
 * ClipCaps.Blending lets overlapping clips cross-fade in the mixer.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia {
    public class FlightControllerClip : PlayableAsset, ITimelineClipAsset
    {
        public FlightControllerBehaviour data;

        public ClipCaps clipCaps { get { return ClipCaps.Blending; } }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return ScriptPlayable<FlightControllerBehaviour>.Create(graph, data);
        }
    }
}
