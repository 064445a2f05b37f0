// Stands in for the Unity engine (UnityEngine.Playables.PlayableDirector): plays a PlayableAsset through a kept graph.
// While playing in GameTime or UnscaledGameTime it advances its time each frame (times the root playable's speed)
// and stops at the end of the asset (no wrap), raising stopped.
// Bindings are kept in a dictionary.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        PlayableAsset m_Asset;
        PlayableGraph m_Graph;
        Playable m_Root;
        PlayState m_State = PlayState.Paused;
        DirectorUpdateMode m_UpdateMode = DirectorUpdateMode.GameTime;
        double m_Time;

        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            get { return m_Asset; }
            set
            {
                if (ReferenceEquals(m_Asset, value))
                {
                    return;
                }
                double t = time;
                DestroyGraph();
                m_Asset = value;
                m_Time = t;
                if (m_State == PlayState.Playing)
                {
                    BuildGraph();
                    if (m_Graph.IsValid())
                    {
                        m_Graph.Play();
                    }
                    else
                    {
                        m_State = PlayState.Paused;
                    }
                }
            }
        }

        bool RootAlive { get { return m_Graph.IsValid() && m_Root.IsValid(); } }

        public double time
        {
            get { return RootAlive ? m_Root.GetTime() : m_Time; }
            set
            {
                m_Time = value;
                if (RootAlive)
                {
                    m_Root.SetTime(value);
                }
            }
        }

        public double initialTime { get; set; }

        public double duration
        {
            get
            {
                if (m_Asset == null)
                {
                    return 0;
                }
                double d = m_Asset.duration;
                return double.IsInfinity(d) || double.IsNaN(d) ? 0 : d;
            }
        }

        public PlayState state { get { return m_State; } }

        public DirectorUpdateMode timeUpdateMode
        {
            get { return m_UpdateMode; }
            set
            {
                m_UpdateMode = value;
                if (m_Graph.IsValid())
                {
                    m_Graph.m_Data.updateMode = value;
                }
            }
        }

        public PlayableGraph playableGraph { get { return m_Graph; } }

        public Object GetGenericBinding(Object key)
        {
            Object value;
            return key != null && m_Bindings.TryGetValue(key, out value) ? value : null;
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null)
            {
                return;
            }
            if (value == null)
            {
                m_Bindings.Remove(key);
            }
            else
            {
                m_Bindings[key] = value;
            }
        }

        void BuildGraph()
        {
            if (m_Graph.IsValid() || m_Asset == null)
            {
                return;
            }
            m_Graph = PlayableGraph.Create(name);
            m_Graph.m_Data.drivenByDirector = true;
            m_Graph.m_Data.updateMode = m_UpdateMode;
            m_Root = m_Asset.CreatePlayable(m_Graph, gameObject);
            if (RootAlive)
            {
                PlayableNode root = m_Root.GetHandle().m_Node;
                root.time = m_Time;
                root.duration = duration;
                var output = new PlayableOutputData(m_Graph.m_Data, name);
                output.source = root;
            }
        }

        void DestroyGraph()
        {
            if (m_Graph.IsValid())
            {
                m_Time = time;
                m_Graph.Destroy();
            }
            m_Graph = new PlayableGraph();
            m_Root = Playable.Null;
        }

        public void Play()
        {
            if (m_Asset == null)
            {
                return;
            }
            BuildGraph();
            if (!m_Graph.IsValid())
            {
                return;
            }
            m_State = PlayState.Playing;
            m_Graph.Play();
        }

        public void Pause()
        {
            if (m_State == PlayState.Playing)
            {
                m_State = PlayState.Paused;
                if (m_Graph.IsValid())
                {
                    m_Graph.Stop();
                }
            }
        }

        public void Stop()
        {
            bool had = m_Graph.IsValid();
            m_State = PlayState.Paused;
            DestroyGraph();
            m_Time = initialTime;
            if (had && stopped != null)
            {
                stopped(this);
            }
        }

        // Evaluation happens at once rather than at the end of the frame.
        public void DeferredEvaluate()
        {
            BuildGraph();
            if (m_Graph.IsValid())
            {
                m_Graph.m_Data.Process();
            }
        }

        // Called each frame by the player loop.
        void Update()
        {
            if (m_State != PlayState.Playing || !RootAlive)
            {
                return;
            }
            double dt;
            switch (m_UpdateMode)
            {
                case DirectorUpdateMode.GameTime:
                // DSPClock advances by Time.deltaTime here; Unity drives it from the audio DSP
                // clock.
                case DirectorUpdateMode.DSPClock:
                    dt = Time.deltaTime;
                    break;
                case DirectorUpdateMode.UnscaledGameTime:
                    dt = Time.unscaledDeltaTime;
                    break;
                default:
                    return;
            }
            m_Graph.m_Data.Advance(dt);
            m_Graph.m_Data.Process();
            if (RootAlive && m_State == PlayState.Playing && m_Root.GetTime() > duration)
            {
                Stop();
            }
        }

        void OnDestroy()
        {
            DestroyGraph();
        }
    }
}
