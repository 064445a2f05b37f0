// Stands in for the Unity engine (UnityEngine.Joint, HingeJoint, ConfigurableJoint, JointLimits, JointSpring):
// the joint settings are kept and read back; nothing is solved, so the joint never moves its body.
namespace UnityEngine
{
    public class Joint : Component
    {
    }

    public class HingeJoint : Joint
    {
        private Vector3 axisValue = new Vector3(1f, 0f, 0f);

        public Vector3 axis
        {
            get { return axisValue; }
            set { axisValue = value; }
        }

        public bool useSpring { get; set; }

        public JointSpring spring { get; set; }

        public bool useLimits { get; set; }

        public JointLimits limits { get; set; }

        // The body's turn about the hinge axis in degrees (-180..180), read from its local rotation, whose
        // rest pose is taken as the identity.
        public float angle
        {
            get
            {
                Quaternion q = transform.localRotation;
                Vector3 a = axisValue.normalized;
                float along = q.x * a.x + q.y * a.y + q.z * a.z;
                double radians = 2.0 * System.Math.Atan2(along, q.w);
                if (radians > System.Math.PI)
                {
                    radians -= 2.0 * System.Math.PI;
                }
                else if (radians < -System.Math.PI)
                {
                    radians += 2.0 * System.Math.PI;
                }
                return (float)(radians * 180.0 / System.Math.PI);
            }
        }
    }

    public class ConfigurableJoint : Joint
    {
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct JointLimits
    {
        private float minValue;
        private float maxValue;

        public float min
        {
            get { return minValue; }
            set { minValue = value; }
        }

        public float max
        {
            get { return maxValue; }
            set { maxValue = value; }
        }
    }
}
