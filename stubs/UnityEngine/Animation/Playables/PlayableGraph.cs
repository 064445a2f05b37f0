// Stands in for the Unity engine (UnityEngine.Playables.PlayableGraph): a handle to a kept graph of playables and
// outputs. Play starts the graph's clock; Evaluate advances it and calls the script behaviours' ProcessFrame.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal PlayableGraphData m_Data;

        internal PlayableGraph(PlayableGraphData data)
        {
            m_Data = data;
        }

        internal bool Alive { get { return m_Data != null && m_Data.valid; } }

        public static PlayableGraph Create()
        {
            return Create(null);
        }

        public static PlayableGraph Create(string name)
        {
            return new PlayableGraph(new PlayableGraphData { name = name });
        }

        public bool IsValid()
        {
            return Alive;
        }

        public void Destroy()
        {
            if (Alive)
            {
                m_Data.Destroy();
            }
        }

        public void Play()
        {
            if (Alive && !m_Data.playing)
            {
                m_Data.playing = true;
                m_Data.StartClock();
            }
        }

        public void Stop()
        {
            if (Alive)
            {
                m_Data.Stop();
            }
        }

        public bool IsPlaying()
        {
            return Alive && m_Data.playing;
        }

        public void Evaluate()
        {
            Evaluate(0f);
        }

        public void Evaluate(float deltaTime)
        {
            if (!Alive)
            {
                return;
            }
            m_Data.Sync();
            if (deltaTime != 0f)
            {
                m_Data.Advance(deltaTime);
            }
            m_Data.Process();
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            if (Alive)
            {
                m_Data.Sync();
                m_Data.updateMode = value;
                m_Data.StartClock();
            }
        }

        List<PlayableNode> Roots()
        {
            var roots = new List<PlayableNode>();
            if (Alive)
            {
                foreach (PlayableNode n in m_Data.nodes)
                {
                    if (n.valid && !n.HasConnectedOutput())
                    {
                        roots.Add(n);
                    }
                }
            }
            return roots;
        }

        public Playable GetRootPlayable(int index)
        {
            List<PlayableNode> roots = Roots();
            return index >= 0 && index < roots.Count ? new Playable(roots[index]) : Playable.Null;
        }

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable
            where V : struct, IPlayable
        {
            PlayableNode s = source.GetHandle().m_Node;
            PlayableNode d = destination.GetHandle().m_Node;
            if (!Alive || s == null || s.graph != m_Data)
            {
                return false;
            }
            m_Data.Sync();
            return PlayableNode.Connect(s, sourceOutputPort, d, destinationInputPort);
        }
    }
}
