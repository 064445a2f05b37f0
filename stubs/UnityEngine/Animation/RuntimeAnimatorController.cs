// Stands in for the Unity engine (UnityEngine.RuntimeAnimatorController, AnimatorOverrideController): the clips a
// controller uses and the overrides set on it, by clip or by clip name, are kept and read back. A controller's
// parameters, which Unity loads from the controller asset, are declared by the start program (AddParameter, as the
// editor's AnimatorController.AddParameter builds the asset); an Animator given the controller has them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> m_Clips = new List<AnimationClip>();
        internal readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();

        public virtual AnimationClip[] animationClips { get { return m_Clips.ToArray(); } }

        // Start program only: a parameter of the controller asset.
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type });
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();
        RuntimeAnimatorController m_Controller;

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            m_Controller = controller;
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

        // Each clip of the overridden controller with its override, or null where none is set.
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            if (overrides == null)
            {
                return;
            }
            overrides.Clear();
            if (m_Controller == null)
            {
                return;
            }
            foreach (AnimationClip clip in m_Controller.animationClips)
            {
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clip, GetOverride(clip)));
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            if (overrides == null)
            {
                return;
            }
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides)
            {
                SetOverride(pair.Key, pair.Value);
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

        AnimationClip GetOverride(AnimationClip clip)
        {
            AnimationClip replacement;
            return clip != null && m_Overrides.TryGetValue(clip, out replacement) ? replacement : null;
        }

        void SetOverride(AnimationClip clip, AnimationClip value)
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

        // An unknown name (a clip the controller does not use) is ignored, as the engine does.
        public AnimationClip this[string name]
        {
            get { return GetOverride(FindOriginal(name)); }
            set { SetOverride(FindOriginal(name), value); }
        }
    }
}
