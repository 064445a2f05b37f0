// Stands in for the Timeline package (UnityEngine.Timeline.TimelineClip, ITimelineClipAsset, ClipCaps): a clip's
// place on its track and its asset, kept and read back.
using System;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Blending = 16
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; }
        public double end { get { return start + duration; } }
        public string displayName { get; set; }
        public Object asset { get; set; }

        // The length of the clip's asset, or the largest double when there is no asset or it has no set length.
        public double clipAssetDuration
        {
            get
            {
                PlayableAsset playableAsset = asset as PlayableAsset;
                double d = playableAsset == null ? double.MaxValue : playableAsset.duration;
                return double.IsInfinity(d) || double.IsNaN(d) ? double.MaxValue : d;
            }
        }
    }
}
