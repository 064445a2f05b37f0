// Stands in for the Unity engine (the native side of UnityEngine.Playables): the kept node model behind PlayableGraph,
// Playable and PlayableOutput. Nodes keep their inputs, input weights, time, duration, speed and play state. A playing
// graph advances its nodes' times by the game time that passed, read when a time is asked for; a director advances
// its own graph. Nothing is animated or mixed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    internal sealed class PlayableGraphData
    {
        internal string name;
        internal bool valid = true;
        internal bool playing;
        internal DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
        internal bool drivenByDirector;
        internal double clock;
        internal readonly List<PlayableNode> nodes = new List<PlayableNode>();
        internal readonly List<PlayableOutputData> outputs = new List<PlayableOutputData>();

        // The graph clock is the game time (unscaled graphs too: the engine's clock offers no unscaled time yet).
        static double Now()
        {
            return Time.time;
        }

        internal void StartClock()
        {
            clock = Now();
        }

        // Brings a playing graph up to the current game time.
        internal void Sync()
        {
            if (!valid || !playing || drivenByDirector || updateMode == DirectorUpdateMode.Manual)
            {
                return;
            }
            double now = Now();
            double dt = now - clock;
            clock = now;
            if (dt > 0)
            {
                Advance(dt);
            }
        }

        // Advances every node reached from a root (a node that feeds no other) by dt times the speeds on its path.
        internal void Advance(double dt)
        {
            var visited = new HashSet<PlayableNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                PlayableNode n = nodes[i];
                if (n.valid && !n.HasConnectedOutput())
                {
                    AdvanceNode(n, dt, visited);
                }
            }
        }

        static void AdvanceNode(PlayableNode n, double dt, HashSet<PlayableNode> visited)
        {
            if (n == null || !n.valid || !visited.Add(n) || n.playState != PlayState.Playing)
            {
                return;
            }
            double local = dt * n.speed;
            n.time += local;
            for (int i = 0; i < n.inputs.Count; i++)
            {
                AdvanceNode(n.inputs[i], local, visited);
            }
        }

        // Calls ProcessFrame on the script behaviours reached from each output, inputs first.
        internal void Process()
        {
            var visited = new HashSet<PlayableNode>();
            for (int i = 0; i < outputs.Count; i++)
            {
                PlayableOutputData o = outputs[i];
                if (o.valid && o.source != null)
                {
                    ProcessNode(o.source, o.target, visited);
                }
            }
        }

        void ProcessNode(PlayableNode n, object playerData, HashSet<PlayableNode> visited)
        {
            if (n == null || !n.valid || !visited.Add(n))
            {
                return;
            }
            for (int i = 0; i < n.inputs.Count; i++)
            {
                ProcessNode(n.inputs[i], playerData, visited);
            }
            PlayableBehaviour behaviour = n.behaviour as PlayableBehaviour;
            if (behaviour != null)
            {
                var info = new FrameData(playing && n.playState == PlayState.Playing ? PlayState.Playing : PlayState.Paused);
                behaviour.ProcessFrame(new Playable(n), info, playerData);
            }
        }

        internal void Stop()
        {
            if (!playing)
            {
                return;
            }
            Sync();
            playing = false;
            PlayableNode[] snapshot = nodes.ToArray();
            var info = new FrameData(PlayState.Paused);
            foreach (PlayableNode n in snapshot)
            {
                PlayableBehaviour behaviour = n.behaviour as PlayableBehaviour;
                if (n.valid && behaviour != null && n.playState == PlayState.Playing)
                {
                    behaviour.OnBehaviourPause(new Playable(n), info);
                }
            }
            foreach (PlayableNode n in snapshot)
            {
                PlayableBehaviour behaviour = n.behaviour as PlayableBehaviour;
                if (n.valid && behaviour != null)
                {
                    behaviour.OnGraphStop(new Playable(n));
                }
            }
        }

        internal void Destroy()
        {
            if (!valid)
            {
                return;
            }
            Stop();
            foreach (PlayableNode n in nodes.ToArray())
            {
                n.DestroyNode();
            }
            nodes.Clear();
            foreach (PlayableOutputData o in outputs)
            {
                o.valid = false;
            }
            outputs.Clear();
            valid = false;
        }
    }

    internal sealed class PlayableNode
    {
        internal PlayableGraphData graph;
        internal bool valid = true;
        internal Type playableType;
        internal readonly List<PlayableNode> inputs = new List<PlayableNode>();
        internal readonly List<float> weights = new List<float>();
        internal readonly List<PlayableNode> outputs = new List<PlayableNode>();
        internal double time;
        internal double duration = double.MaxValue;
        internal double speed = 1;
        internal PlayState playState = PlayState.Playing;
        internal IPlayableBehaviour behaviour;
        internal AnimationClip clip;
        internal AnimatorParameters parameters;

        internal PlayableNode(PlayableGraphData graph, Type playableType, int inputCount)
        {
            this.graph = graph;
            this.playableType = playableType;
            SetInputCount(inputCount);
            outputs.Add(null);
            graph.nodes.Add(this);
        }

        internal bool HasConnectedOutput()
        {
            for (int i = 0; i < outputs.Count; i++)
            {
                if (outputs[i] != null && outputs[i].valid)
                {
                    return true;
                }
            }
            return false;
        }

        internal void SetInputCount(int count)
        {
            count = Math.Max(0, count);
            while (inputs.Count > count)
            {
                Disconnect(inputs.Count - 1);
                inputs.RemoveAt(inputs.Count - 1);
                weights.RemoveAt(weights.Count - 1);
            }
            while (inputs.Count < count)
            {
                inputs.Add(null);
                weights.Add(0f);
            }
        }

        internal void Disconnect(int port)
        {
            if (port < 0 || port >= inputs.Count || inputs[port] == null)
            {
                return;
            }
            PlayableNode source = inputs[port];
            int at = source.outputs.IndexOf(this);
            if (at >= 0)
            {
                source.outputs[at] = null;
            }
            inputs[port] = null;
        }

        // Fails on an occupied port, as the engine does.
        internal static bool Connect(PlayableNode source, int sourcePort, PlayableNode destination, int destinationPort)
        {
            if (source == null || destination == null || !source.valid || !destination.valid || source.graph != destination.graph)
            {
                return false;
            }
            if (sourcePort < 0 || destinationPort < 0)
            {
                return false;
            }
            while (source.outputs.Count <= sourcePort)
            {
                source.outputs.Add(null);
            }
            if (destinationPort >= destination.inputs.Count)
            {
                destination.SetInputCount(destinationPort + 1);
            }
            if (source.outputs[sourcePort] != null || destination.inputs[destinationPort] != null)
            {
                return false;
            }
            source.outputs[sourcePort] = destination;
            destination.inputs[destinationPort] = source;
            return true;
        }

        internal void DestroyNode()
        {
            if (!valid)
            {
                return;
            }
            for (int i = 0; i < inputs.Count; i++)
            {
                Disconnect(i);
            }
            for (int i = 0; i < outputs.Count; i++)
            {
                PlayableNode destination = outputs[i];
                if (destination != null)
                {
                    int port = destination.inputs.IndexOf(this);
                    if (port >= 0)
                    {
                        destination.Disconnect(port);
                    }
                }
            }
            PlayableBehaviour script = behaviour as PlayableBehaviour;
            valid = false;
            graph.nodes.Remove(this);
            if (script != null)
            {
                script.OnPlayableDestroy(new Playable(this));
            }
        }
    }

    internal sealed class PlayableOutputData
    {
        internal PlayableGraphData graph;
        internal bool valid = true;
        internal string name;
        internal PlayableNode source;
        internal Object target;

        internal PlayableOutputData(PlayableGraphData graph, string name)
        {
            this.graph = graph;
            this.name = name;
            graph.outputs.Add(this);
        }
    }
}
