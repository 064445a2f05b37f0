// Temporary placeholders of types owned by other parts; removed at merge.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // render
    public class Camera : Behaviour
    {
        public float aspect { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
    }
}

namespace UnityEngine.Events
{
    // services
    public class UnityEvent<T0, T1>
    {
        private readonly List<Action<T0, T1>> m_Listeners = new List<Action<T0, T1>>();
        public void AddListener(Action<T0, T1> call) { m_Listeners.Add(call); }
        public void RemoveListener(Action<T0, T1> call) { m_Listeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (Action<T0, T1> l in m_Listeners.ToArray()) { l(arg0, arg1); } }
    }
}

namespace UnityEngine.Timeline
{
    // anim
    public abstract class TrackAsset : ScriptableObject
    {
    }
}

namespace UnityEngine
{
    // render
    public class Shader : Object
    {
    }
}

namespace UnityEngine
{
    // physics
    public class Rigidbody : Component
    {
    }

    public class Collider : Component
    {
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; }
        public float height { get; set; }
    }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }
}
