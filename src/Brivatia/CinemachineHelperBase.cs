using UnityEngine;

using Cinemachine;

namespace brivatia
{
    /// <summary>
    /// Base class for camera controls.
    /// </summary>
    /// <remarks>
    /// Holds the virtual camera reference shared by camera helpers such as the CinemachineHelper class (<see cref="CinemachineHelper"/>), and drives their updates.
    /// </remarks>
    public class CinemachineHelperBase : MonoBehaviour
    {
        [Header("Camera")]
        public CinemachineVirtualCamera virtualCamera;

        private void OnValidate()
        {
            DoValidate();
        }
        /// <summary>
        /// The shared flag picks Update or LateUpdate, so OnUpdate runs exactly once per frame.
        /// </summary>
        private void Update()
        {
            if (!AppManagerSomerville.__UpdateGameCameraAfterPlayerUpdate)
            {
                OnUpdate(Time.deltaTime);
            }
        }

        private void LateUpdate()
        {
          if (AppManagerSomerville.__UpdateGameCameraAfterPlayerUpdate)
          {
            OnUpdate(Time.deltaTime);
          }
        }

        /// <summary>
        /// Fills a missing virtual camera reference from the same GameObject whenever the inspector
        /// validates.
        /// </summary>
        protected virtual void DoValidate()
        {
            if (virtualCamera == null)
            {
                virtualCamera = GetComponent<CinemachineVirtualCamera>();
            }
        }

        void OnSelectionChanged()
        {
        }

        protected virtual void OnUpdate(float elapsed)
        {

        }
    }
}
