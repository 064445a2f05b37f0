// Stands in for Cinemachine 2 (Cinemachine.LensSettings, CameraState): the lens of a virtual camera and the result of
// a camera update (where the camera is, where it looks, its lens). Cinemachine's corrections are not modelled, so the
// final pose is the raw pose.
using UnityEngine;

namespace Cinemachine
{
    [System.Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float NearClipPlane;
        public float FarClipPlane;

        /// <summary>The output camera's aspect ratio, copied from it when a brain updates the camera.</summary>
        public float Aspect;

        internal static LensSettings Default
        {
            get
            {
                LensSettings lens = new LensSettings();
                lens.FieldOfView = 40f;
                lens.NearClipPlane = 0.1f;
                lens.FarClipPlane = 5000f;
                lens.Aspect = 16f / 9f;
                return lens;
            }
        }
    }

    public struct CameraState
    {
        public LensSettings Lens;

        internal Vector3 RawPosition;
        internal Quaternion RawOrientation;
        internal Vector3 ReferenceLookAt;
        internal bool m_HasLookAt;

        /// <summary>True when the camera has a look-at target.</summary>
        public bool HasLookAt
        {
            get { return m_HasLookAt; }
        }

        public Vector3 FinalPosition
        {
            get { return RawPosition; }
        }

        public Quaternion FinalOrientation
        {
            get { return RawOrientation; }
        }

        /// <summary>Blends two states: positions and lenses linearly, orientations spherically.</summary>
        internal static CameraState Lerp(CameraState a, CameraState b, float t)
        {
            CameraState state = new CameraState();
            state.RawPosition = Vector3.Lerp(a.RawPosition, b.RawPosition, t);
            state.RawOrientation = Quaternion.Slerp(a.RawOrientation, b.RawOrientation, t);
            state.Lens.FieldOfView = Mathf.Lerp(a.Lens.FieldOfView, b.Lens.FieldOfView, t);
            state.Lens.NearClipPlane = Mathf.Lerp(a.Lens.NearClipPlane, b.Lens.NearClipPlane, t);
            state.Lens.FarClipPlane = Mathf.Lerp(a.Lens.FarClipPlane, b.Lens.FarClipPlane, t);
            state.Lens.Aspect = Mathf.Lerp(a.Lens.Aspect, b.Lens.Aspect, t);
            state.m_HasLookAt = t < 0.5f ? a.m_HasLookAt : b.m_HasLookAt;
            state.ReferenceLookAt = t < 0.5f ? a.ReferenceLookAt : b.ReferenceLookAt;
            return state;
        }
    }
}
