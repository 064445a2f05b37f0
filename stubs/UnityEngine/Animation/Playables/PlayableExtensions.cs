// Stands in for the Unity engine (UnityEngine.Playables.PlayableExtensions): the calls on any playable, answered from
// the kept node model; an invalid or null playable answers with zeros.
namespace UnityEngine.Playables
{
    public static class PlayableExtensions
    {
        static PlayableNode Node<U>(U playable) where U : struct, IPlayable
        {
            PlayableHandle h = playable.GetHandle();
            return h.Alive ? h.m_Node : null;
        }

        public static bool IsNull<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().m_Node == null;
        }

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().Alive;
        }

        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            return new PlayableGraph(n == null ? null : n.graph);
        }

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            return n == null ? 0 : n.inputs.Count;
        }

        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n == null || inputPort < 0 || inputPort >= n.inputs.Count)
            {
                return Playable.Null;
            }
            return new Playable(n.inputs[inputPort]);
        }

        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            return n == null || inputIndex < 0 || inputIndex >= n.weights.Count ? 0f : n.weights[inputIndex];
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null && inputIndex >= 0 && inputIndex < n.weights.Count)
            {
                n.weights[inputIndex] = weight;
            }
        }

        public static void DisconnectInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null)
            {
                n.Disconnect(inputPort);
            }
        }

        public static double GetTime<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n == null)
            {
                return 0;
            }
            n.graph.Sync();
            return n.time;
        }

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null)
            {
                n.graph.Sync();
                n.time = value;
            }
        }

        public static double GetDuration<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            return n == null ? 0 : n.duration;
        }

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null)
            {
                n.graph.Sync();
                n.speed = value;
            }
        }
    }
}
