// Stands in for Cinemachine 2 (Cinemachine.CinemachineBrain): on the output Camera, it picks the live virtual camera
// (the enabled top-level camera of highest priority, ties going to the most recently activated), updates it, blends
// from the previous camera, unless it was destroyed, over the blend time (custom blend, else the default, either of
// which CinemachineCore.GetBlendOverride may replace), and puts the output camera at the resulting pose and lens. It
// updates in LateUpdate, or when ManualUpdate is called with the ManualUpdate method.
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethod
        {
            FixedUpdate,
            LateUpdate,
            SmartUpdate,
            ManualUpdate,
        }

        [System.Serializable]
        public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera>
        {
        }

        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
        public CinemachineBlenderSettings m_CustomBlends;

        /// <summary>Raised when the live camera changes, with the incoming and the outgoing camera.</summary>
        public VcamActivatedEvent m_CameraActivatedEvent = new VcamActivatedEvent();

        private ICinemachineCamera m_ActiveCamera;
        private ICinemachineCamera m_BlendFrom;
        private CameraState m_BlendFromState;
        private CinemachineBlendDefinition m_Blend;
        private float m_TimeInBlend;
        private CameraState m_CurrentState = CinemachineVirtualCameraBase.DefaultState();

        public ICinemachineCamera ActiveVirtualCamera
        {
            get { return m_ActiveCamera; }
        }

        public bool IsBlending
        {
            get { return m_BlendFrom != null; }
        }

        public CameraState CurrentCameraState
        {
            get { return m_CurrentState; }
        }

        public Camera OutputCamera
        {
            get { return GetComponent<Camera>(); }
        }

        public void ManualUpdate()
        {
            UpdateBrain(Time.deltaTime);
        }

        private void OnEnable()
        {
            CinemachineCore.Instance.AddActiveBrain(this);
        }

        private void OnDisable()
        {
            CinemachineCore.Instance.RemoveActiveBrain(this);
        }

        private void LateUpdate()
        {
            if (m_UpdateMethod != UpdateMethod.ManualUpdate)
            {
                UpdateBrain(Time.deltaTime);
            }
        }

        private void UpdateBrain(float deltaTime)
        {
            CinemachineVirtualCameraBase top = null;
            if (CinemachineCore.Instance.VirtualCameraCount > 0)
            {
                // Takes the top camera whatever its layer; Cinemachine's brain skips cameras on
                // layers that the output camera's culling mask leaves out.
                top = CinemachineCore.Instance.GetVirtualCamera(0);
            }
            ICinemachineCamera incoming = top;
            if (!ReferenceEquals(incoming, m_ActiveCamera))
            {
                ICinemachineCamera outgoing = m_ActiveCamera;
                if (outgoing is Object gone && gone == null)
                {
                    // A destroyed camera (Unity's == null) counts as gone: no blend from it.
                    outgoing = null;
                }
                m_ActiveCamera = incoming;
                m_BlendFrom = null;
                if (outgoing != null && incoming != null)
                {
                    CinemachineBlendDefinition blend = LookupBlend(outgoing, incoming);
                    if (blend.m_Style != CinemachineBlendDefinition.Style.Cut && blend.m_Time > 0f)
                    {
                        m_BlendFrom = outgoing;
                        m_BlendFromState = m_CurrentState;
                        m_Blend = blend;
                        m_TimeInBlend = 0f;
                    }
                }
                m_CameraActivatedEvent.Invoke(incoming, outgoing);
            }

            Camera output = OutputCamera;
            Vector3 worldUp = Vector3.up;
            if (top != null)
            {
                CinemachineVirtualCamera vcam = top as CinemachineVirtualCamera;
                if (vcam != null && output != null)
                {
                    vcam.m_Lens.Aspect = output.aspect;
                }
                top.UpdateCameraState(worldUp, deltaTime);
                m_CurrentState = top.m_State;
            }
            if (m_BlendFrom != null)
            {
                CinemachineVirtualCameraBase fromVcam = m_BlendFrom as CinemachineVirtualCameraBase;
                if (fromVcam != null && fromVcam.isActiveAndEnabled)
                {
                    fromVcam.UpdateCameraState(worldUp, deltaTime);
                    m_BlendFromState = fromVcam.m_State;
                }
                m_TimeInBlend += deltaTime;
                if (m_TimeInBlend >= m_Blend.m_Time)
                {
                    m_BlendFrom = null;
                }
                else
                {
                    m_CurrentState = CameraState.Lerp(m_BlendFromState, m_CurrentState, m_Blend.Evaluate(m_TimeInBlend / m_Blend.m_Time));
                }
            }
            if (top != null || m_BlendFrom != null)
            {
                transform.position = m_CurrentState.FinalPosition;
                transform.rotation = m_CurrentState.FinalOrientation;
                if (output != null)
                {
                    output.fieldOfView = m_CurrentState.Lens.FieldOfView;
                    output.nearClipPlane = m_CurrentState.Lens.NearClipPlane;
                    output.farClipPlane = m_CurrentState.Lens.FarClipPlane;
                }
            }
        }

        private CinemachineBlendDefinition LookupBlend(ICinemachineCamera fromKey, ICinemachineCamera toKey)
        {
            CinemachineBlendDefinition blend = m_DefaultBlend;
            CinemachineBlendDefinition custom;
            if (m_CustomBlends != null && m_CustomBlends.TryGetBlend(fromKey.Name, toKey.Name, out custom))
            {
                blend = custom;
            }
            if (CinemachineCore.GetBlendOverride != null)
            {
                blend = CinemachineCore.GetBlendOverride(fromKey, toKey, blend, this);
            }
            return blend;
        }
    }
}
