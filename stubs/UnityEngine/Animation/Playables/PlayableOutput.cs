// Stands in for the Unity engine (UnityEngine.Playables.PlayableOutput, PlayableOutputHandle, IPlayableOutput,
// PlayableOutputExtensions): outputs of the kept graph model, with their source playable, weight and target.
using System;

namespace UnityEngine.Playables
{
    public interface IPlayableOutput
    {
        PlayableOutputHandle GetHandle();
    }

    public struct PlayableOutputHandle : IEquatable<PlayableOutputHandle>
    {
        internal PlayableOutputData m_Output;

        internal PlayableOutputHandle(PlayableOutputData output)
        {
            m_Output = output;
        }

        public static PlayableOutputHandle Null { get { return new PlayableOutputHandle(null); } }

        internal bool Alive { get { return m_Output != null && m_Output.valid && m_Output.graph.valid; } }

        public bool Equals(PlayableOutputHandle other)
        {
            return ReferenceEquals(m_Output, other.m_Output);
        }

        public override bool Equals(object obj)
        {
            return obj is PlayableOutputHandle && Equals((PlayableOutputHandle)obj);
        }

        public override int GetHashCode()
        {
            return m_Output == null ? 0 : m_Output.GetHashCode();
        }
    }

    public struct PlayableOutput : IPlayableOutput, IEquatable<PlayableOutput>
    {
        readonly PlayableOutputHandle m_Handle;

        public PlayableOutput(PlayableOutputHandle handle)
        {
            m_Handle = handle;
        }

        public static PlayableOutput Null { get { return new PlayableOutput(PlayableOutputHandle.Null); } }

        public PlayableOutputHandle GetHandle()
        {
            return m_Handle;
        }

        public bool Equals(PlayableOutput other)
        {
            return m_Handle.Equals(other.m_Handle);
        }

        public override bool Equals(object obj)
        {
            return obj is PlayableOutput && Equals((PlayableOutput)obj);
        }

        public override int GetHashCode()
        {
            return m_Handle.GetHashCode();
        }
    }

    public static class PlayableOutputExtensions
    {
        public static bool IsOutputNull<U>(this U output) where U : struct, IPlayableOutput
        {
            return output.GetHandle().m_Output == null;
        }

        public static bool IsOutputValid<U>(this U output) where U : struct, IPlayableOutput
        {
            return output.GetHandle().Alive;
        }

        public static void SetSourcePlayable<U, V>(this U output, V value)
            where U : struct, IPlayableOutput
            where V : struct, IPlayable
        {
            PlayableOutputHandle h = output.GetHandle();
            if (h.Alive)
            {
                PlayableNode n = value.GetHandle().m_Node;
                h.m_Output.source = n != null && n.valid && n.graph == h.m_Output.graph ? n : null;
            }
        }
    }
}
