// Stands in for the Timeline package (UnityEngine.Timeline.AnimationPlayableAsset): an animation clip on a timeline
// with its offsets, kept and read back; it builds a clip playable.
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class AnimationPlayableAsset : PlayableAsset
    {
        internal AnimationClip m_Clip;

        public AnimationPlayableAsset()
        {
            rotation = Quaternion.identity;
            removeStartOffset = true;
        }

        public Vector3 position { get; internal set; }
        public Quaternion rotation { get; internal set; }
        public bool removeStartOffset { get; internal set; }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return new Playable(AnimationClipPlayable.Create(graph, m_Clip).GetHandle());
        }
    }
}
