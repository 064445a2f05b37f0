// Stands in for Cinemachine 2 (Cinemachine.CinemachineTargetGroup): a list of weighted target transforms that a
// camera can follow or look at as one.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        public void AddMember(Transform t, float weight, float radius)
        {
            Target[] targets = new Target[m_Targets.Length + 1];
            Array.Copy(m_Targets, targets, m_Targets.Length);
            targets[m_Targets.Length].target = t;
            targets[m_Targets.Length].weight = weight;
            targets[m_Targets.Length].radius = radius;
            m_Targets = targets;
        }

        /// <summary>The index of the member holding the transform, or -1.</summary>
        public int FindMember(Transform t)
        {
            for (int i = 0; i < m_Targets.Length; ++i)
            {
                if (m_Targets[i].target == t)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
