// Stands in for the Unity engine (UnityEngine.Playables.Playable, PlayableHandle, IPlayable): handles to nodes of the
// kept graph model.
using System;

namespace UnityEngine.Playables
{
    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct PlayableHandle
    {
        internal PlayableNode m_Node;

        internal PlayableHandle(PlayableNode node)
        {
            m_Node = node;
        }

        internal bool Alive { get { return m_Node != null && m_Node.valid && m_Node.graph.valid; } }

        // Checks a cast from a plain Playable to a typed one, as the engine does.
        internal static void Check(PlayableHandle handle, Type type)
        {
            PlayableNode n = handle.m_Node;
            if (n != null && n.valid && n.playableType != null && !type.IsAssignableFrom(n.playableType))
            {
                throw new InvalidCastException("Can't set handle: the playable is not a " + type.Name);
            }
        }
    }

    public struct Playable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        internal Playable(PlayableNode node)
        {
            m_Handle = new PlayableHandle(node);
        }

        internal Playable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        internal static Playable Null { get { return new Playable((PlayableNode)null); } }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }
    }
}
