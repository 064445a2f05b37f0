// Stands in for Cinemachine 2 (Cinemachine.CinemachineVirtualCamera): a virtual camera with a Follow and a LookAt
// target, a lens and a pipeline of components (body, aim, noise) kept on a hidden child object. Its state is its
// transform's pose after the body component placed it and the aim component turned it; noise adds nothing.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;
        public LensSettings m_Lens = LensSettings.Default;

        private GameObject m_ComponentOwner;

        public Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (CinemachineComponentBase component in Pipeline())
            {
                T found = component as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Adds a pipeline component, replacing the one of the same stage (body, aim or noise) if any.</summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase, new()
        {
            GameObject owner = ComponentOwner();
            T added = owner.AddComponent<T>();
            foreach (CinemachineComponentBase component in Pipeline())
            {
                if (component != added && component.Stage == added.Stage)
                {
                    DestroyImmediate(component);
                }
            }
            return added;
        }

        /// <summary>Puts the camera at a pose at once (targets and damping notwithstanding).</summary>
        public void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
            m_State.RawPosition = pos;
            m_State.RawOrientation = rot;
        }

        public override void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            CinemachineComponentBase[] pipeline = Pipeline();
            foreach (CinemachineComponentBase component in pipeline)
            {
                if (component.Stage == CinemachineComponentBase.PipelineStage.Body)
                {
                    component.MutateCamera(this, worldUp, deltaTime);
                }
            }
            foreach (CinemachineComponentBase component in pipeline)
            {
                if (component.Stage != CinemachineComponentBase.PipelineStage.Body)
                {
                    component.MutateCamera(this, worldUp, deltaTime);
                }
            }
            CameraState state = new CameraState();
            state.Lens = m_Lens;
            state.RawPosition = transform.position;
            state.RawOrientation = transform.rotation;
            state.m_HasLookAt = m_LookAt != null;
            state.ReferenceLookAt = m_LookAt != null ? m_LookAt.position : Vector3.zero;
            m_State = state;
        }

        private GameObject ComponentOwner()
        {
            if (m_ComponentOwner == null)
            {
                Transform existing = transform.Find("cm");
                if (existing != null)
                {
                    m_ComponentOwner = existing.gameObject;
                }
                else
                {
                    m_ComponentOwner = new GameObject("cm");
                    m_ComponentOwner.hideFlags = HideFlags.HideInHierarchy;
                    m_ComponentOwner.transform.SetParent(transform, false);
                }
            }
            return m_ComponentOwner;
        }

        private CinemachineComponentBase[] Pipeline()
        {
            Transform owner = m_ComponentOwner != null ? m_ComponentOwner.transform : transform.Find("cm");
            if (owner == null)
            {
                return new CinemachineComponentBase[0];
            }
            return owner.GetComponents<CinemachineComponentBase>();
        }
    }
}
