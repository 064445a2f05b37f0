// Stands in for the SplineMesh package (SplineMesh.CurveSample): a point sampled on a spline, in the spline's local
// space, with its unit tangent and up vector; Rotation faces along the tangent.
using UnityEngine;

namespace SplineMesh
{
    public struct CurveSample
    {
        public Vector3 location;
        public Vector3 tangent;
        public Vector3 up;

        public CurveSample(Vector3 location, Vector3 tangent, Vector3 up)
        {
            this.location = location;
            this.tangent = tangent;
            this.up = up;
        }

        public Quaternion Rotation
        {
            get { return Quaternion.LookRotation(tangent, up); }
        }
    }
}
