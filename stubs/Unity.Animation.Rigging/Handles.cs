// Stands in for the Animation Rigging package (UnityEngine.Animations.Rigging.ReadWriteTransformHandle,
// ReadOnlyTransformHandle, FloatProperty, SyncSceneToStreamAttribute, AnimationRuntimeUtils): handles bound to a
// transform read and write that transform directly, since no stream carries a pose; a float property reads zero.
using System;

namespace UnityEngine.Animations.Rigging
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncSceneToStreamAttribute : Attribute
    {
    }

    public struct ReadWriteTransformHandle
    {
        Transform m_Transform;

        public static ReadWriteTransformHandle Bind(Animator animator, Transform transform)
        {
            return new ReadWriteTransformHandle { m_Transform = transform };
        }

        public Vector3 GetLocalPosition(AnimationStream stream)
        {
            return m_Transform == null ? Vector3.zero : m_Transform.localPosition;
        }

        public Quaternion GetLocalRotation(AnimationStream stream)
        {
            return m_Transform == null ? Quaternion.identity : m_Transform.localRotation;
        }

        public void SetLocalPosition(AnimationStream stream, Vector3 position)
        {
            if (m_Transform != null)
            {
                m_Transform.localPosition = position;
            }
        }

        public void SetLocalRotation(AnimationStream stream, Quaternion rotation)
        {
            if (m_Transform != null)
            {
                m_Transform.localRotation = rotation;
            }
        }

        public void GetGlobalTR(AnimationStream stream, out Vector3 position, out Quaternion rotation)
        {
            position = m_Transform == null ? Vector3.zero : m_Transform.position;
            rotation = m_Transform == null ? Quaternion.identity : m_Transform.rotation;
        }

        public void SetGlobalTR(AnimationStream stream, Vector3 position, Quaternion rotation, bool useMask)
        {
            if (m_Transform != null)
            {
                m_Transform.position = position;
                m_Transform.rotation = rotation;
            }
        }
    }

    public struct ReadOnlyTransformHandle
    {
        Transform m_Transform;

        public static ReadOnlyTransformHandle Bind(Animator animator, Transform transform)
        {
            return new ReadOnlyTransformHandle { m_Transform = transform };
        }

        public void GetGlobalTR(AnimationStream stream, out Vector3 position, out Quaternion rotation)
        {
            position = m_Transform == null ? Vector3.zero : m_Transform.position;
            rotation = m_Transform == null ? Quaternion.identity : m_Transform.rotation;
        }
    }

    public struct FloatProperty
    {
        public static FloatProperty Bind(Animator animator, Component component, string name)
        {
            return new FloatProperty();
        }

        // No stream carries animated values, so a bound property reads zero.
        public float Get(AnimationStream stream)
        {
            return 0f;
        }
    }

    public static class AnimationRuntimeUtils
    {
        // The stream is the scene here, so passing a handle's value through leaves it as it is.
        public static void PassThrough(AnimationStream stream, ReadWriteTransformHandle handle)
        {
        }
    }
}
