// Stands in for the Unity engine (UnityEngine.Playables.Playable, PlayableHandle, IPlayable): handles to nodes of the
// kept graph model.
using System;

namespace UnityEngine.Playables
{
    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct PlayableHandle : IEquatable<PlayableHandle>
    {
        internal PlayableNode m_Node;

        internal PlayableHandle(PlayableNode node)
        {
            m_Node = node;
        }

        public static PlayableHandle Null { get { return new PlayableHandle(null); } }

        internal bool Alive { get { return m_Node != null && m_Node.valid && m_Node.graph.valid; } }

        public bool Equals(PlayableHandle other)
        {
            return ReferenceEquals(m_Node, other.m_Node);
        }

        public override bool Equals(object obj)
        {
            return obj is PlayableHandle && Equals((PlayableHandle)obj);
        }

        public override int GetHashCode()
        {
            return m_Node == null ? 0 : m_Node.GetHashCode();
        }

        public static bool operator ==(PlayableHandle x, PlayableHandle y) { return x.Equals(y); }
        public static bool operator !=(PlayableHandle x, PlayableHandle y) { return !x.Equals(y); }

        // Checks a cast from a plain Playable to a typed one, as the engine does.
        internal static PlayableNode Cast(PlayableHandle handle, Type type)
        {
            PlayableNode n = handle.m_Node;
            if (n != null && n.valid && n.playableType != null && !type.IsAssignableFrom(n.playableType))
            {
                throw new InvalidCastException("Can't set handle: the playable is not a " + type.Name);
            }
            return n;
        }
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        readonly PlayableHandle m_Handle;

        internal Playable(PlayableNode node)
        {
            m_Handle = new PlayableHandle(node);
        }

        public Playable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static Playable Null { get { return new Playable(PlayableHandle.Null); } }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public bool Equals(Playable other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object obj)
        {
            return obj is Playable && Equals((Playable)obj);
        }

        public override int GetHashCode()
        {
            return m_Handle.GetHashCode();
        }
    }
}
