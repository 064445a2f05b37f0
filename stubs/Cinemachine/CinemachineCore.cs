// Stands in for Cinemachine 2 (Cinemachine.CinemachineCore, ICinemachineCamera): the registry of enabled brains and
// virtual cameras. Cameras are listed by priority, highest first; among equal priorities the most recently
// activated (enabled, or moved to the top of its subqueue) comes first.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        void UpdateCameraState(Vector3 worldUp, float deltaTime);
    }

    public sealed class CinemachineCore
    {
        public delegate CinemachineBlendDefinition GetBlendOverrideDelegate(ICinemachineCamera fromVcam, ICinemachineCamera toVcam, CinemachineBlendDefinition defaultBlend, MonoBehaviour owner);

        /// <summary>Consulted by a brain when it blends from one camera to another; may replace the blend.</summary>
        public static GetBlendOverrideDelegate GetBlendOverride;

        private static readonly CinemachineCore s_Instance = new CinemachineCore();

        private readonly List<CinemachineBrain> m_ActiveBrains = new List<CinemachineBrain>();
        private readonly List<CinemachineVirtualCameraBase> m_ActiveCameras = new List<CinemachineVirtualCameraBase>();
        private int m_ActivationSequence;

        public static CinemachineCore Instance
        {
            get { return s_Instance; }
        }

        /// <summary>The number of enabled brains.</summary>
        public int BrainCount
        {
            get { return m_ActiveBrains.Count; }
        }

        public CinemachineBrain GetActiveBrain(int index)
        {
            return m_ActiveBrains[index];
        }

        /// <summary>The number of enabled virtual cameras.</summary>
        public int VirtualCameraCount
        {
            get { return m_ActiveCameras.Count; }
        }

        /// <summary>An enabled virtual camera by rank: 0 is the highest priority (ties: the most recently activated).</summary>
        public CinemachineVirtualCameraBase GetVirtualCamera(int index)
        {
            SortCameras();
            return m_ActiveCameras[index];
        }

        internal void AddActiveBrain(CinemachineBrain brain)
        {
            m_ActiveBrains.Remove(brain);
            m_ActiveBrains.Insert(0, brain);
        }

        internal void RemoveActiveBrain(CinemachineBrain brain)
        {
            m_ActiveBrains.Remove(brain);
        }

        internal void AddActiveCamera(CinemachineVirtualCameraBase vcam)
        {
            if (!m_ActiveCameras.Contains(vcam))
            {
                m_ActiveCameras.Add(vcam);
            }
            vcam.m_ActivationId = ++m_ActivationSequence;
        }

        internal void RemoveActiveCamera(CinemachineVirtualCameraBase vcam)
        {
            m_ActiveCameras.Remove(vcam);
        }

        internal void MoveToTopOfSubqueue(CinemachineVirtualCameraBase vcam)
        {
            vcam.m_ActivationId = ++m_ActivationSequence;
        }

        private void SortCameras()
        {
            m_ActiveCameras.Sort((a, b) =>
            {
                int byPriority = b.Priority.CompareTo(a.Priority);
                return byPriority != 0 ? byPriority : b.m_ActivationId.CompareTo(a.m_ActivationId);
            });
        }
    }
}
