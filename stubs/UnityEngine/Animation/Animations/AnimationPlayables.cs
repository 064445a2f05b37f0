// Stands in for the Unity engine (UnityEngine.Animations.AnimationClipPlayable, AnimationMixerPlayable,
// AnimationLayerMixerPlayable, AnimatorControllerPlayable, AnimationPlayableOutput): typed nodes and outputs of the
// kept playable graph model. A clip node remembers its clip (its duration is the clip's length); a controller node
// keeps its own parameters. Nothing is sampled or mixed.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    internal static class AnimationNodes
    {
        internal static PlayableHandle Create(PlayableGraph graph, System.Type type, int inputCount)
        {
            return new PlayableHandle(graph.IsValid() ? new PlayableNode(graph.m_Data, type, inputCount) : null);
        }
    }

    public struct AnimationClipPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        AnimationClipPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            PlayableHandle h = AnimationNodes.Create(graph, typeof(AnimationClipPlayable), 0);
            if (h.m_Node != null)
            {
                h.m_Node.clip = clip;
                if (clip != null)
                {
                    h.m_Node.duration = clip.length;
                }
            }
            return new AnimationClipPlayable(h);
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public AnimationClip GetAnimationClip()
        {
            PlayableNode n = m_Handle.m_Node;
            return n == null ? null : n.clip;
        }

        public static explicit operator AnimationClipPlayable(Playable playable)
        {
            PlayableHandle h = playable.GetHandle();
            PlayableHandle.Check(h, typeof(AnimationClipPlayable));
            return new AnimationClipPlayable(h);
        }
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        AnimationMixerPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new AnimationMixerPlayable(AnimationNodes.Create(graph, typeof(AnimationMixerPlayable), inputCount));
        }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount, bool normalizeWeights)
        {
            // normalizeWeights is dropped. Nothing is mixed here, so input weights are never
            // normalized as Unity would normalize them.
            return Create(graph, inputCount);
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }
    }

    public struct AnimationLayerMixerPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        AnimationLayerMixerPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationLayerMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new AnimationLayerMixerPlayable(AnimationNodes.Create(graph, typeof(AnimationLayerMixerPlayable), inputCount));
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }
    }

    public struct AnimatorControllerPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        AnimatorControllerPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimatorControllerPlayable Create(PlayableGraph graph, RuntimeAnimatorController controller)
        {
            PlayableHandle h = AnimationNodes.Create(graph, typeof(AnimatorControllerPlayable), 0);
            if (h.m_Node != null)
            {
                // The controller is not read, so its declared parameters are not added, unlike in
                // Unity and unlike Animator.runtimeAnimatorController in this stub.
                h.m_Node.parameters = new AnimatorParameters();
            }
            return new AnimatorControllerPlayable(h);
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        AnimatorParameters Parameters
        {
            get { return m_Handle.Alive ? m_Handle.m_Node.parameters : null; }
        }

        public bool GetBool(string name)
        {
            AnimatorParameters p = Parameters;
            return p != null && p.GetBool(Animator.StringToHash(name));
        }

        public void SetBool(string name, bool value)
        {
            AnimatorParameters p = Parameters;
            if (p != null)
            {
                p.SetBool(Animator.StringToHash(name), value, AnimatorControllerParameterType.Bool);
            }
        }

        public void SetFloat(string name, float value)
        {
            AnimatorParameters p = Parameters;
            if (p != null)
            {
                p.SetFloat(Animator.StringToHash(name), value);
            }
        }

        public void SetInteger(string name, int value)
        {
            AnimatorParameters p = Parameters;
            if (p != null)
            {
                p.SetInt(Animator.StringToHash(name), value);
            }
        }

        public void SetTrigger(string name)
        {
            AnimatorParameters p = Parameters;
            if (p != null)
            {
                p.SetBool(Animator.StringToHash(name), true, AnimatorControllerParameterType.Trigger);
            }
        }

        public void ResetTrigger(string name)
        {
            AnimatorParameters p = Parameters;
            if (p != null)
            {
                p.SetBool(Animator.StringToHash(name), false, AnimatorControllerParameterType.Trigger);
            }
        }
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        readonly PlayableOutputHandle m_Handle;

        AnimationPlayableOutput(PlayableOutputHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            if (!graph.IsValid())
            {
                return new AnimationPlayableOutput(new PlayableOutputHandle(null));
            }
            var output = new PlayableOutputData(graph.m_Data, name);
            output.target = target;
            return new AnimationPlayableOutput(new PlayableOutputHandle(output));
        }

        public PlayableOutputHandle GetHandle()
        {
            return m_Handle;
        }
    }
}
