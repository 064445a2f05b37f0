// Stands in for the Unity engine (UnityEngine.Animator, AnimatorUpdateMode): parameters (those its controller declares,
// and any set), layer weights, the state last played per layer and the IK goals are kept and read back; no state
// machine, blending or pose solving runs. A played state's normalized time (every state lasts one second) advances with
// Update(deltaTime) and, while the animator is active and enabled, with the game time that passed, read when the state
// is asked for.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        Fixed = 1
    }

    public class Animator : Behaviour
    {
        sealed class LayerState
        {
            public string name;
            public float weight;
            public bool hasState;
            public int fullPath;
            public int shortName;
            public float normalizedTime;
            public bool inTransition;
            public int nextFullPath;
            public int nextShortName;
            public float nextNormalizedTime;
            public float transitionDuration;
            public float transitionTime;
        }

        sealed class Goal
        {
            public Vector3 position;
            public Quaternion rotation = Quaternion.identity;
            public float positionWeight;
            public float rotationWeight;
        }

        readonly AnimatorParameters m_Parameters = new AnimatorParameters();
        readonly List<LayerState> m_Layers = new List<LayerState> { new LayerState { name = "Base Layer", weight = 1f } };
        readonly Dictionary<AvatarIKGoal, Goal> m_Goals = new Dictionary<AvatarIKGoal, Goal>();
        RuntimeAnimatorController m_Controller;
        float m_Clock;

        public static int StringToHash(string name)
        {
            return AnimatorHash.Crc32(name);
        }

        // Parameters.
        public AnimatorControllerParameter[] parameters { get { return m_Parameters.GetAll(); } }
        public int parameterCount { get { return m_Parameters.Count; } }
        public AnimatorControllerParameter GetParameter(int index) { return m_Parameters.GetInfo(index); }

        public float GetFloat(string name) { return m_Parameters.GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return m_Parameters.GetFloat(id); }
        public void SetFloat(string name, float value) { m_Parameters.SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Parameters.SetFloat(id, value); }
        public bool GetBool(string name) { return m_Parameters.GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return m_Parameters.GetBool(id); }
        public void SetBool(string name, bool value) { m_Parameters.SetBool(StringToHash(name), value, AnimatorControllerParameterType.Bool); }
        public void SetBool(int id, bool value) { m_Parameters.SetBool(id, value, AnimatorControllerParameterType.Bool); }
        public int GetInteger(string name) { return m_Parameters.GetInt(StringToHash(name)); }
        public int GetInteger(int id) { return m_Parameters.GetInt(id); }
        public void SetInteger(string name, int value) { m_Parameters.SetInt(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Parameters.SetInt(id, value); }
        public void SetTrigger(string name) { m_Parameters.SetBool(StringToHash(name), true, AnimatorControllerParameterType.Trigger); }
        public void SetTrigger(int id) { m_Parameters.SetBool(id, true, AnimatorControllerParameterType.Trigger); }
        public void ResetTrigger(string name) { m_Parameters.SetBool(StringToHash(name), false, AnimatorControllerParameterType.Trigger); }
        public void ResetTrigger(int id) { m_Parameters.SetBool(id, false, AnimatorControllerParameterType.Trigger); }

        // Layers: only the base layer exists unless a controller declares more.
        public int layerCount { get { return m_Layers.Count; } }

        public string GetLayerName(int layerIndex)
        {
            return layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex].name : null;
        }

        public int GetLayerIndex(string layerName)
        {
            for (int i = 0; i < m_Layers.Count; i++)
            {
                if (m_Layers[i].name == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex].weight : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            // The base layer always has full weight.
            if (layerIndex > 0 && layerIndex < m_Layers.Count)
            {
                m_Layers[layerIndex].weight = weight;
            }
        }

        // Settings.
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                // A null controller leaves the parameters as they were, while in Unity an animator
                // without a controller has none.
                if (value != null)
                {
                    m_Parameters.Declare(value.m_Parameters);
                }
            }
        }
        public Avatar avatar { get; set; }

        // Root motion: no motion is produced.
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        public Vector3 velocity { get { return Vector3.zero; } }
        public Vector3 rootPosition { get; set; }

        // States.
        LayerState Layer(int layer)
        {
            // A negative index stands for the base layer here, while for -1 Unity searches every
            // layer for the named state.
            if (layer < 0)
            {
                layer = 0;
            }
            return layer < m_Layers.Count ? m_Layers[layer] : null;
        }

        void NameHashes(LayerState l, string stateName, out int fullPath, out int shortName)
        {
            int dot = stateName.LastIndexOf('.');
            if (dot >= 0)
            {
                fullPath = StringToHash(stateName);
                shortName = StringToHash(stateName.Substring(dot + 1));
            }
            else
            {
                shortName = StringToHash(stateName);
                fullPath = StringToHash(l.name + "." + stateName);
            }
        }

        void PlayState(int fullPath, int shortName, int layer, float normalizedTime)
        {
            Sync();
            LayerState l = Layer(layer);
            if (l == null)
            {
                return;
            }
            // Without a time, playing the state already playing keeps its time.
            bool same = l.hasState && l.fullPath == fullPath;
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                l.normalizedTime = normalizedTime;
            }
            else if (!same)
            {
                l.normalizedTime = 0f;
            }
            l.hasState = true;
            l.fullPath = fullPath;
            l.shortName = shortName;
            l.inTransition = false;
        }

        void FadeState(int fullPath, int shortName, float seconds, int layer, float normalizedTimeOffset)
        {
            Sync();
            LayerState l = Layer(layer);
            if (l == null)
            {
                return;
            }
            if (!l.hasState || seconds <= 0f)
            {
                PlayState(fullPath, shortName, layer, normalizedTimeOffset);
                return;
            }
            l.inTransition = true;
            l.nextFullPath = fullPath;
            l.nextShortName = shortName;
            l.nextNormalizedTime = float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset;
            l.transitionDuration = seconds;
            l.transitionTime = 0f;
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer)
        {
            Play(stateName, layer, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            LayerState l = Layer(layer);
            if (l == null || stateName == null)
            {
                return;
            }
            // Any name is accepted because no state machine holds the states. Unity ignores, with
            // a warning, a state its controller lacks.
            int fullPath, shortName;
            NameHashes(l, stateName, out fullPath, out shortName);
            PlayState(fullPath, shortName, layer, normalizedTime);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer)
        {
            CrossFadeInFixedTime(stateName, fixedTransitionDuration, layer, float.NegativeInfinity);
        }

        // Every state lasts one second, so the time offset is also a normalized time.
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset)
        {
            LayerState l = Layer(layer);
            if (l == null || stateName == null)
            {
                return;
            }
            int fullPath, shortName;
            NameHashes(l, stateName, out fullPath, out shortName);
            FadeState(fullPath, shortName, fixedTransitionDuration, layer, fixedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            var info = new AnimatorStateInfo();
            LayerState l = Layer(layerIndex);
            if (l != null && l.hasState)
            {
                info.m_FullPath = l.fullPath;
                info.m_Name = l.shortName;
                info.m_NormalizedTime = l.normalizedTime;
            }
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            Sync();
            var info = new AnimatorStateInfo();
            LayerState l = Layer(layerIndex);
            if (l != null && l.inTransition)
            {
                info.m_FullPath = l.nextFullPath;
                info.m_Name = l.nextShortName;
                info.m_NormalizedTime = l.nextNormalizedTime;
            }
            return info;
        }

        public bool IsInTransition(int layerIndex)
        {
            Sync();
            LayerState l = Layer(layerIndex);
            return l != null && l.inTransition;
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            Sync();
            var info = new AnimatorTransitionInfo();
            LayerState l = Layer(layerIndex);
            if (l != null && l.inTransition)
            {
                info.m_NormalizedTime = l.transitionDuration > 0f ? l.transitionTime / l.transitionDuration : 1f;
            }
            return info;
        }

        // Advances the played states by deltaTime seconds (times speed) and completes transitions.
        public void Update(float deltaTime)
        {
            Sync();
            Step(deltaTime * speed);
        }

        // Brings the played states up to the current game time.
        void Sync()
        {
            float now = Time.time;
            float dt = now - m_Clock;
            m_Clock = now;
            if (dt > 0f && isActiveAndEnabled)
            {
                Step(dt * speed);
            }
        }

        void Step(float dt)
        {
            for (int i = 0; i < m_Layers.Count; i++)
            {
                LayerState l = m_Layers[i];
                if (!l.hasState)
                {
                    continue;
                }
                l.normalizedTime += dt;
                if (l.inTransition)
                {
                    l.nextNormalizedTime += dt;
                    l.transitionTime += System.Math.Abs(dt);
                    if (l.transitionTime >= l.transitionDuration)
                    {
                        l.inTransition = false;
                        l.fullPath = l.nextFullPath;
                        l.shortName = l.nextShortName;
                        l.normalizedTime = l.nextNormalizedTime;
                    }
                }
            }
        }

        // No recording is ever played back, so there is no playback mode to leave.
        public void StopPlayback()
        {
        }

        // Inverse kinematics goals: stored and read back.
        Goal IKGoal(AvatarIKGoal goal)
        {
            Goal g;
            if (!m_Goals.TryGetValue(goal, out g))
            {
                g = new Goal();
                m_Goals[goal] = g;
            }
            return g;
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { IKGoal(goal).position = goalPosition; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { IKGoal(goal).rotation = goalRotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { IKGoal(goal).positionWeight = value; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { IKGoal(goal).rotationWeight = value; }
    }
}
