// Stands in for the Timeline package (UnityEngine.Timeline.TrackAsset, AnimationTrack, SignalTrack): a
// track's clips, child tracks and markers are kept; its start and end come from its clips and markers.
// CreateDefaultClip is the package's authoring call: a clip of the default length placed after the track's last clip,
// holding a new asset of the track's clip type (its TrackClipType).
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
        internal readonly List<TimelineClip> m_Clips = new List<TimelineClip>();
        internal readonly List<TrackAsset> m_Children = new List<TrackAsset>();
        internal readonly List<IMarker> m_Markers = new List<IMarker>();

        const double k_DefaultClipDuration = 5.0;

        public TimelineClip CreateDefaultClip()
        {
            TimelineClip clip = new TimelineClip();
            clip.start = m_Clips.Count > 0 ? end : 0;
            clip.duration = k_DefaultClipDuration;
            clip.displayName = name;
            foreach (TrackClipTypeAttribute clipType in GetType().GetCustomAttributes(typeof(TrackClipTypeAttribute), true))
            {
                clip.asset = ScriptableObject.CreateInstance(clipType.inspectedType);
                break;
            }
            m_Clips.Add(clip);
            return clip;
        }

        public IEnumerable<TimelineClip> GetClips()
        {
            return m_Clips.ToArray();
        }

        public bool hasClips { get { return m_Clips.Count > 0; } }

        public IEnumerable<TrackAsset> GetChildTracks()
        {
            return m_Children.ToArray();
        }

        public int GetMarkerCount()
        {
            return m_Markers.Count;
        }

        public IMarker GetMarker(int idx)
        {
            return idx >= 0 && idx < m_Markers.Count ? m_Markers[idx] : null;
        }

        internal void CollectOutputTracks(List<TrackAsset> result)
        {
            result.Add(this);
            foreach (TrackAsset child in m_Children)
            {
                child.CollectOutputTracks(result);
            }
        }

        public double start
        {
            get
            {
                bool any = false;
                double s = 0;
                foreach (TimelineClip clip in m_Clips)
                {
                    if (!any || clip.start < s)
                    {
                        s = clip.start;
                        any = true;
                    }
                }
                foreach (IMarker marker in m_Markers)
                {
                    if (!any || marker.time < s)
                    {
                        s = marker.time;
                        any = true;
                    }
                }
                return s;
            }
        }

        internal double end
        {
            get
            {
                double e = 0;
                foreach (TimelineClip clip in m_Clips)
                {
                    if (clip.end > e)
                    {
                        e = clip.end;
                    }
                }
                foreach (IMarker marker in m_Markers)
                {
                    if (marker.time > e)
                    {
                        e = marker.time;
                    }
                }
                return e;
            }
        }

        public override double duration { get { return end - start; } }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { return new[] { new PlayableBinding(name, this) }; }
        }

        // A track builds no playable of its own; the timeline builds its mixer.
        public sealed override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return Playable.Null;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            if (!graph.IsValid())
            {
                return Playable.Null;
            }
            return new Playable(new PlayableNode(graph.m_Data, typeof(Playable), inputCount));
        }
    }

    [TrackClipType(typeof(AnimationPlayableAsset))]
    public class AnimationTrack : TrackAsset
    {
    }

    public class SignalTrack : TrackAsset
    {
    }
}
