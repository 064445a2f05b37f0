/*
 * A Timeline track that accepts FlightControllerClip, binds to a GameObject, and creates a
 * FlightControllerPlayableBehaviourMixer with inputCount inputs.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia {
    [TrackClipType(typeof(FlightControllerClip))]
    [TrackBindingType(typeof(GameObject))]
    public class FlightControllerTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return ScriptPlayable<FlightControllerPlayableBehaviourMixer>.Create(graph, inputCount);
        }
    }
}
