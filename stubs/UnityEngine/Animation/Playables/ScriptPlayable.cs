// Stands in for the Unity engine (UnityEngine.Playables.ScriptPlayable<T>): a node that carries a script behaviour.
// Creating one from a template copies the template's fields into a new behaviour, as the engine does.
namespace UnityEngine.Playables
{
    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        readonly PlayableHandle m_Handle;

        internal ScriptPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return Create(graph, null, inputCount);
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            if (!graph.IsValid())
            {
                return new ScriptPlayable<T>(new PlayableHandle(null));
            }
            T behaviour = template == null ? new T() : CopyOf(template);
            var node = new PlayableNode(graph.m_Data, typeof(ScriptPlayable<T>), inputCount);
            node.behaviour = behaviour;
            return new ScriptPlayable<T>(new PlayableHandle(node));
        }

        static T CopyOf(T template)
        {
            PlayableBehaviour script = template as PlayableBehaviour;
            return script != null ? (T)(object)script.Copy() : template;
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public T GetBehaviour()
        {
            PlayableNode n = m_Handle.m_Node;
            return n == null ? null : n.behaviour as T;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable(playable.m_Handle);
        }

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            PlayableHandle h = playable.GetHandle();
            PlayableNode n = h.m_Node;
            if (n != null && n.valid && !(n.behaviour is T))
            {
                throw new System.InvalidCastException("Can't set handle: the playable is not a ScriptPlayable<" + typeof(T).Name + ">");
            }
            return new ScriptPlayable<T>(h);
        }
    }
}
