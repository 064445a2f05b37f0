// Stands in for the Timeline package (UnityEngine.Timeline.TimelineAsset): a timeline's tracks and its length. The
// playable it creates is a single root whose time the director advances; tracks are not mixed. CreateTrack is the
// package's authoring call, through which a level's timeline assets are built in code (as an asset file holds them).
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        internal readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

        /// <summary>A new track of type T named name, under parent, or at the root when parent is null.</summary>
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            T track = ScriptableObject.CreateInstance<T>();
            track.name = name;
            if (parent != null)
            {
                parent.m_Children.Add(track);
            }
            else
            {
                m_Tracks.Add(track);
            }
            return track;
        }

        // The tracks that produce an output: every track below the root, depth first, less group tracks.
        public IEnumerable<TrackAsset> GetOutputTracks()
        {
            var result = new List<TrackAsset>();
            foreach (TrackAsset track in m_Tracks)
            {
                track.CollectOutputTracks(result);
            }
            return result;
        }

        public int outputTrackCount
        {
            get { return ((List<TrackAsset>)GetOutputTracks()).Count; }
        }

        public TrackAsset GetOutputTrack(int index)
        {
            var tracks = (List<TrackAsset>)GetOutputTracks();
            return index >= 0 && index < tracks.Count ? tracks[index] : null;
        }

        public override double duration
        {
            get
            {
                double end = 0;
                foreach (TrackAsset track in GetOutputTracks())
                {
                    if (track.end > end)
                    {
                        end = track.end;
                    }
                }
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                var result = new List<PlayableBinding>();
                foreach (TrackAsset track in GetOutputTracks())
                {
                    result.AddRange(track.outputs);
                }
                return result;
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            if (!graph.IsValid())
            {
                return Playable.Null;
            }
            var root = new PlayableNode(graph.m_Data, typeof(Playable), 0);
            root.duration = duration;
            return new Playable(root);
        }
    }
}
