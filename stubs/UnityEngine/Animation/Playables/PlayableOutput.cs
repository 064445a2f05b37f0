// Stands in for the Unity engine (UnityEngine.Playables.PlayableOutputHandle, IPlayableOutput,
// PlayableOutputExtensions): outputs of the kept graph model, with their source playable and target.
namespace UnityEngine.Playables
{
    public interface IPlayableOutput
    {
        PlayableOutputHandle GetHandle();
    }

    public struct PlayableOutputHandle
    {
        internal PlayableOutputData m_Output;

        internal PlayableOutputHandle(PlayableOutputData output)
        {
            m_Output = output;
        }

        internal bool Alive { get { return m_Output != null && m_Output.valid && m_Output.graph.valid; } }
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
