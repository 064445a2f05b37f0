// Stands in for Cinemachine 2's pipeline components (Cinemachine.CinemachineComponentBase, CinemachineTransposer,
// CinemachineTrackedDolly, CinemachineComposer, CinemachineBasicMultiChannelPerlin, NoiseSettings). The body
// components place the virtual camera (the transposer at its Follow target plus the offset, the dolly on its path),
// the composer turns it to its LookAt target (plus the tracked offset); damping is kept but not applied (they move at
// once), and noise only keeps its settings and its running time.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        internal enum PipelineStage
        {
            Body,
            Aim,
            Noise,
        }

        internal abstract PipelineStage Stage { get; }

        /// <summary>The virtual camera whose pipeline this component is in.</summary>
        public CinemachineVirtualCameraBase VirtualCamera
        {
            get
            {
                Transform parent = transform.parent;
                return parent != null ? parent.GetComponent<CinemachineVirtualCameraBase>() : null;
            }
        }

        internal abstract void MutateCamera(CinemachineVirtualCamera vcam, Vector3 worldUp, float deltaTime);
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public enum BindingMode
        {
            LockToTargetOnAssign,
            LockToTargetWithWorldUp,
            LockToTargetNoRoll,
            LockToTarget,
            WorldSpace,
            SimpleFollowWithWorldUp,
        }

        public BindingMode m_BindingMode = BindingMode.LockToTargetWithWorldUp;
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_ZDamping = 1f;

        internal override PipelineStage Stage
        {
            get { return PipelineStage.Body; }
        }

        internal override void MutateCamera(CinemachineVirtualCamera vcam, Vector3 worldUp, float deltaTime)
        {
            Transform target = vcam.Follow;
            if (target == null)
            {
                return;
            }
            Quaternion frame;
            switch (m_BindingMode)
            {
                case BindingMode.LockToTarget:
                case BindingMode.LockToTargetNoRoll:
                    frame = target.rotation;
                    break;
                case BindingMode.LockToTargetWithWorldUp:
                case BindingMode.LockToTargetOnAssign:
                    frame = Quaternion.Euler(0f, target.rotation.eulerAngles.y, 0f);
                    break;
                case BindingMode.SimpleFollowWithWorldUp:
                    Vector3 away = Vector3.ProjectOnPlane(vcam.transform.position - target.position, worldUp);
                    frame = away.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(-away, worldUp) : Quaternion.identity;
                    break;
                default:
                    frame = Quaternion.identity;
                    break;
            }
            vcam.transform.position = target.position + frame * m_FollowOffset;
        }
    }

    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        public CinemachinePathBase m_Path;
        public float m_PathPosition;
        public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.PathUnits;
        public float m_XDamping;
        public float m_YDamping;
        public float m_ZDamping = 1f;

        internal override PipelineStage Stage
        {
            get { return PipelineStage.Body; }
        }

        internal override void MutateCamera(CinemachineVirtualCamera vcam, Vector3 worldUp, float deltaTime)
        {
            if (m_Path == null)
            {
                return;
            }
            vcam.transform.position = m_Path.EvaluatePositionAtUnit(m_PathPosition, m_PositionUnits);
        }
    }

    public class CinemachineComposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
        public float m_HorizontalDamping = 0.5f;
        public float m_VerticalDamping = 0.5f;

        internal override PipelineStage Stage
        {
            get { return PipelineStage.Aim; }
        }

        internal override void MutateCamera(CinemachineVirtualCamera vcam, Vector3 worldUp, float deltaTime)
        {
            Transform target = vcam.LookAt;
            if (target == null)
            {
                return;
            }
            Vector3 direction = target.position + target.rotation * m_TrackedObjectOffset - vcam.transform.position;
            if (direction.sqrMagnitude > 1e-6f)
            {
                vcam.transform.rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public Vector3 m_PivotOffset;
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;

        private float m_NoiseTime;

        internal override PipelineStage Stage
        {
            get { return PipelineStage.Noise; }
        }

        /// <summary>How far the noise has run: the time of the camera updates, scaled by the frequency gain.</summary>
        public float GetCurrentNoiseTime()
        {
            return m_NoiseTime;
        }

        internal override void MutateCamera(CinemachineVirtualCamera vcam, Vector3 worldUp, float deltaTime)
        {
            if (deltaTime >= 0f)
            {
                m_NoiseTime += deltaTime * m_FrequencyGain;
            }
        }
    }

    /// <summary>A noise profile asset (its channels are not modelled: the stand-in adds no noise).</summary>
    public class NoiseSettings : ScriptableObject
    {
    }
}
