// Stands in for the Unity engine (UnityEngine.RuntimeAnimatorController, AnimatorOverrideController): the clips a
// controller uses and the overrides set on it, by clip or by clip name, are kept and read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> m_Clips = new List<AnimationClip>();

        public virtual AnimationClip[] animationClips { get { return m_Clips.ToArray(); } }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();
        RuntimeAnimatorController m_Controller;

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_Overrides.Clear();
            }
        }

        // The clips of the overridden controller, each replaced by its override when one is set.
        public override AnimationClip[] animationClips
        {
            get
            {
                if (m_Controller == null)
                {
                    return new AnimationClip[0];
                }
                AnimationClip[] clips = m_Controller.animationClips;
                for (int i = 0; i < clips.Length; i++)
                {
                    AnimationClip replacement;
                    if (clips[i] != null && m_Overrides.TryGetValue(clips[i], out replacement) && replacement != null)
                    {
                        clips[i] = replacement;
                    }
                }
                return clips;
            }
        }

        AnimationClip FindOriginal(string name)
        {
            if (m_Controller == null)
            {
                return null;
            }
            foreach (AnimationClip clip in m_Controller.animationClips)
            {
                if (clip != null && clip.name == name)
                {
                    return clip;
                }
            }
            return null;
        }

        public AnimationClip this[AnimationClip clip]
        {
            get
            {
                AnimationClip replacement;
                return clip != null && m_Overrides.TryGetValue(clip, out replacement) ? replacement : null;
            }
            set
            {
                if (clip == null)
                {
                    return;
                }
                if (value == null)
                {
                    m_Overrides.Remove(clip);
                }
                else
                {
                    m_Overrides[clip] = value;
                }
            }
        }

        // An unknown name (a clip the controller does not use) is ignored, as the engine does.
        public AnimationClip this[string name]
        {
            get { return this[FindOriginal(name)]; }
            set { this[FindOriginal(name)] = value; }
        }
    }
}
