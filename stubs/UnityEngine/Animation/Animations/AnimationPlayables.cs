// Stands in for the Unity engine (UnityEngine.Animations.AnimationClipPlayable, AnimationMixerPlayable,
// AnimationLayerMixerPlayable, AnimatorControllerPlayable): typed nodes of the kept playable graph model. A clip
// node remembers its clip (its duration is the clip's length); a controller node keeps its own parameters.
// Nothing is sampled or mixed.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        internal AnimationClipPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            if (!graph.IsValid())
            {
                return new AnimationClipPlayable(PlayableHandle.Null);
            }
            var node = new PlayableNode(graph.m_Data, typeof(AnimationClipPlayable), 0);
            node.clip = clip;
            if (clip != null)
            {
                node.duration = clip.length;
            }
            return new AnimationClipPlayable(new PlayableHandle(node));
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

        public static implicit operator Playable(AnimationClipPlayable playable)
        {
            return new Playable(playable.m_Handle);
        }

        public static explicit operator AnimationClipPlayable(Playable playable)
        {
            PlayableHandle h = playable.GetHandle();
            PlayableHandle.Cast(h, typeof(AnimationClipPlayable));
            return new AnimationClipPlayable(h);
        }
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        internal AnimationMixerPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            if (!graph.IsValid())
            {
                return new AnimationMixerPlayable(PlayableHandle.Null);
            }
            return new AnimationMixerPlayable(new PlayableHandle(new PlayableNode(graph.m_Data, typeof(AnimationMixerPlayable), inputCount)));
        }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount, bool normalizeWeights)
        {
            return Create(graph, inputCount);
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public static implicit operator Playable(AnimationMixerPlayable playable)
        {
            return new Playable(playable.m_Handle);
        }

        public static explicit operator AnimationMixerPlayable(Playable playable)
        {
            PlayableHandle h = playable.GetHandle();
            PlayableHandle.Cast(h, typeof(AnimationMixerPlayable));
            return new AnimationMixerPlayable(h);
        }
    }

    public struct AnimationLayerMixerPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        internal AnimationLayerMixerPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationLayerMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            if (!graph.IsValid())
            {
                return new AnimationLayerMixerPlayable(PlayableHandle.Null);
            }
            return new AnimationLayerMixerPlayable(new PlayableHandle(new PlayableNode(graph.m_Data, typeof(AnimationLayerMixerPlayable), inputCount)));
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public static implicit operator Playable(AnimationLayerMixerPlayable playable)
        {
            return new Playable(playable.m_Handle);
        }

        public static explicit operator AnimationLayerMixerPlayable(Playable playable)
        {
            PlayableHandle h = playable.GetHandle();
            PlayableHandle.Cast(h, typeof(AnimationLayerMixerPlayable));
            return new AnimationLayerMixerPlayable(h);
        }
    }

    public struct AnimatorControllerPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        internal AnimatorControllerPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimatorControllerPlayable Create(PlayableGraph graph, RuntimeAnimatorController controller)
        {
            if (!graph.IsValid())
            {
                return new AnimatorControllerPlayable(PlayableHandle.Null);
            }
            var node = new PlayableNode(graph.m_Data, typeof(AnimatorControllerPlayable), 0);
            node.controller = controller;
            node.parameters = new AnimatorParameters();
            return new AnimatorControllerPlayable(new PlayableHandle(node));
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        AnimatorParameters Parameters
        {
            get
            {
                PlayableNode n = m_Handle.Alive ? m_Handle.m_Node : null;
                return n == null ? null : n.parameters;
            }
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

        public static implicit operator Playable(AnimatorControllerPlayable playable)
        {
            return new Playable(playable.m_Handle);
        }

        public static explicit operator AnimatorControllerPlayable(Playable playable)
        {
            PlayableHandle h = playable.GetHandle();
            PlayableHandle.Cast(h, typeof(AnimatorControllerPlayable));
            return new AnimatorControllerPlayable(h);
        }
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        readonly PlayableOutputHandle m_Handle;

        internal AnimationPlayableOutput(PlayableOutputHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            if (!graph.IsValid())
            {
                return new AnimationPlayableOutput(PlayableOutputHandle.Null);
            }
            var output = new PlayableOutputData(graph.m_Data, typeof(AnimationPlayableOutput), name);
            output.target = target;
            return new AnimationPlayableOutput(new PlayableOutputHandle(output));
        }

        public PlayableOutputHandle GetHandle()
        {
            return m_Handle;
        }

        public static implicit operator PlayableOutput(AnimationPlayableOutput output)
        {
            return new PlayableOutput(output.m_Handle);
        }
    }
}
