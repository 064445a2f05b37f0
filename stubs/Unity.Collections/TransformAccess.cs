// Stands in for the Unity engine (UnityEngine.Jobs: TransformAccessArray, TransformAccess,
// IJobParallelForTransform and its extensions): the array holds the Transforms themselves, a TransformAccess
// reads and writes its real Transform, and scheduling runs the job at once on the calling thread, one transform
// after another, handing back a handle that is already complete.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        private readonly Transform m_Transform;

        internal TransformAccess(Transform transform)
        {
            m_Transform = transform;
        }

        /// <summary>A destroyed transform reads as the origin and takes no writes.</summary>
        public Vector3 position
        {
            get { return m_Transform != null ? m_Transform.position : Vector3.zero; }
            set
            {
                if (m_Transform != null)
                {
                    m_Transform.position = value;
                }
            }
        }
    }

    public struct TransformAccessArray : IDisposable
    {
        private List<Transform> m_Transforms;

        public TransformAccessArray(int capacity, int desiredJobCount = -1)
        {
            m_Transforms = new List<Transform>(capacity);
        }

        public bool isCreated
        {
            get { return m_Transforms != null; }
        }

        public int length
        {
            get { return Transforms.Count; }
        }

        public int capacity
        {
            get { return Transforms.Capacity; }
            set { Transforms.Capacity = Math.Max(value, Transforms.Count); }
        }

        public void Add(Transform transform)
        {
            Transforms.Add(transform);
        }

        public void SetTransforms(Transform[] transforms)
        {
            Transforms.Clear();
            Transforms.AddRange(transforms);
        }

        public void RemoveAtSwapBack(int index)
        {
            List<Transform> transforms = Transforms;
            int last = transforms.Count - 1;
            transforms[index] = transforms[last];
            transforms.RemoveAt(last);
        }

        public void Dispose()
        {
            if (m_Transforms == null)
            {
                throw new ObjectDisposedException("The TransformAccessArray has already been disposed.");
            }
            m_Transforms = null;
        }

        internal Transform GetTransform(int index)
        {
            return Transforms[index];
        }

        private List<Transform> Transforms
        {
            get
            {
                if (m_Transforms == null)
                {
                    throw new ObjectDisposedException("The TransformAccessArray has been disposed or was never created.");
                }
                return m_Transforms;
            }
        }
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        public static JobHandle ScheduleReadOnly<T>(this T jobData, TransformAccessArray transforms, int batchSize, JobHandle dependsOn = default(JobHandle)) where T : struct, IJobParallelForTransform
        {
            int count = transforms.length;
            for (int index = 0; index < count; index++)
            {
                jobData.Execute(index, new TransformAccess(transforms.GetTransform(index)));
            }
            return default(JobHandle);
        }
    }
}
