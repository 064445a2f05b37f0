// Stands in for the Timeline package (UnityEngine.Timeline.AnimationPlayableAsset): an animation clip on a timeline
// with its offsets, kept and read back; it builds a clip playable.
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class AnimationPlayableAsset : PlayableAsset
    {
        public AnimationPlayableAsset()
        {
            rotation = Quaternion.identity;
            removeStartOffset = true;
        }

        public AnimationClip clip { get; set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public bool removeStartOffset { get; set; }

        public override double duration
        {
            get { return clip == null || clip.length <= 0f ? PlayableBinding.DefaultDuration : clip.length; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return AnimationClipPlayable.Create(graph, clip);
        }
    }
}
