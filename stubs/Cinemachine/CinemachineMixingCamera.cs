// Stands in for the project's version of Cinemachine 2's mixing camera (Cinemachine.CinemachineMixingCamera): a
// virtual camera whose state is the weighted blend of its child cameras' states. The weights are kept per camera in
// m_CameraWeights; the child virtual cameras found under it are added there (weight 0.5, Cinemachine's default) when
// it is enabled and when it updates.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineMixingCamera : CinemachineVirtualCameraBase
    {
        private const float k_DefaultWeight = 0.5f;

        public Dictionary<CinemachineVirtualCameraBase, float> m_CameraWeights = new Dictionary<CinemachineVirtualCameraBase, float>();

        /// <summary>Marks the game's one global mixing camera.</summary>
        public bool m_GlobalMixingCamera;

        /// <summary>The weight of a camera in the mix (0 if it is not in it).</summary>
        public float GetWeight(CinemachineVirtualCameraBase vcam)
        {
            float weight;
            return vcam != null && m_CameraWeights.TryGetValue(vcam, out weight) ? weight : 0f;
        }

        public void SetWeight(CinemachineVirtualCameraBase vcam, float w)
        {
            if (vcam != null)
            {
                m_CameraWeights[vcam] = w;
            }
        }

        /// <summary>Sets a camera's weight; when exclusive, every other camera in the mix is set to 0 (a cut to that camera).</summary>
        public void SetWeight(CinemachineVirtualCameraBase vcam, float w, bool exclusive)
        {
            if (vcam == null)
            {
                return;
            }
            if (exclusive)
            {
                foreach (CinemachineVirtualCameraBase other in new List<CinemachineVirtualCameraBase>(m_CameraWeights.Keys))
                {
                    m_CameraWeights[other] = 0f;
                }
            }
            m_CameraWeights[vcam] = w;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            AddChildCameras();
        }

        /// <summary>Updates the cameras with weight and blends their states by weight.</summary>
        public override void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            AddChildCameras();
            CameraState blended = DefaultState();
            float total = 0f;
            foreach (KeyValuePair<CinemachineVirtualCameraBase, float> pair in new List<KeyValuePair<CinemachineVirtualCameraBase, float>>(m_CameraWeights))
            {
                if (pair.Key == null || pair.Value <= 0f || !pair.Key.isActiveAndEnabled)
                {
                    continue;
                }
                pair.Key.UpdateCameraState(worldUp, deltaTime);
                total += pair.Value;
                blended = total == pair.Value ? pair.Key.m_State : CameraState.Lerp(blended, pair.Key.m_State, pair.Value / total);
            }
            if (total <= 0f)
            {
                blended.RawPosition = transform.position;
                blended.RawOrientation = transform.rotation;
            }
            m_State = blended;
        }

        private void AddChildCameras()
        {
            foreach (CinemachineVirtualCameraBase child in GetComponentsInChildren<CinemachineVirtualCameraBase>(true))
            {
                if (child != this && child.transform.parent == transform && !m_CameraWeights.ContainsKey(child))
                {
                    m_CameraWeights[child] = k_DefaultWeight;
                }
            }
        }
    }
}
