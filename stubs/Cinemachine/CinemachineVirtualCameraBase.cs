// Stands in for Cinemachine 2 (Cinemachine.CinemachineVirtualCameraBase): a virtual camera with a priority that
// registers with CinemachineCore while enabled, unless it is the child of another virtual camera (which drives it). Its state (pose and lens) is worked out by UpdateCameraState, which
// each kind of camera implements.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public enum StandbyUpdateMode
        {
            Never,
            Always,
            RoundRobin,
        }

        public int m_Priority = 10;

        public StandbyUpdateMode m_StandbyUpdate = StandbyUpdateMode.RoundRobin;

        internal int m_ActivationId;

        internal CameraState m_State = DefaultState();

        public string Name
        {
            get { return name; }
        }

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        /// <summary>Makes this camera the first among the cameras of its priority, as if it had just been activated.</summary>
        public void MoveToTopOfPrioritySubqueue()
        {
            CinemachineCore.Instance.MoveToTopOfSubqueue(this);
        }

        /// <summary>Works out the camera's state for this frame.</summary>
        public abstract void UpdateCameraState(Vector3 worldUp, float deltaTime);

        protected virtual void OnEnable()
        {
            Transform parent = transform.parent;
            if (parent == null || parent.GetComponent<CinemachineVirtualCameraBase>() == null)
            {
                CinemachineCore.Instance.AddActiveCamera(this);
            }
        }

        protected virtual void OnDisable()
        {
            CinemachineCore.Instance.RemoveActiveCamera(this);
        }

        internal static CameraState DefaultState()
        {
            CameraState state = new CameraState();
            state.Lens = LensSettings.Default;
            state.RawOrientation = Quaternion.identity;
            return state;
        }
    }
}
