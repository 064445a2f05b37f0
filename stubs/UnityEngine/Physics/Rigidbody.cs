// Stands in for the Unity engine (UnityEngine.Rigidbody, UnityEngine.ForceMode): state kept, no physics solving.
// Forces and torques change the kept velocities as one solver step would; the pose is the transform's.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private Vector3 velocityValue;
        private Vector3 angularVelocityValue;
        private float massValue = 1f;
        private bool sleeping;

        public Vector3 velocity
        {
            get { return velocityValue; }
            set { velocityValue = value; sleeping = false; }
        }

        public Vector3 angularVelocity
        {
            get { return angularVelocityValue; }
            set { angularVelocityValue = value; sleeping = false; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public float mass
        {
            get { return massValue; }
            set { massValue = value > 1e-7f ? value : 1e-7f; }
        }

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public bool detectCollisions { get; set; } = true;

        public bool freezeRotation { get; set; }

        // Local space, as in Unity.
        public Vector3 centerOfMass { get; set; }

        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        // Diagonal of the inertia tensor in the body's space; Unity derives it from the colliders, a unit
        // tensor stands in for that until the code sets one.
        public Vector3 inertiaTensor { get; set; } = new Vector3(1f, 1f, 1f);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocityValue += VelocityChange(force, mode);
            sleeping = false;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 change = torque;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                // Through the inertia tensor, whose diagonal is given in the body's space.
                Quaternion bodyRotation = rotation;
                Vector3 local = Quaternion.Inverse(bodyRotation) * torque;
                Vector3 tensor = inertiaTensor;
                local = new Vector3(Divide(local.x, tensor.x), Divide(local.y, tensor.y), Divide(local.z, tensor.z));
                change = bodyRotation * local;
            }
            angularVelocityValue += ScaleForMode(change, mode);
            sleeping = false;
        }

        // Unity's explosion: the force points from the explosion (lowered by upwardsModifier) to the body and
        // falls off linearly to nothing at explosionRadius (a radius of 0 means full force at any distance).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 target = worldCenterOfMass;
            Vector3 origin = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
            Vector3 offset = target - explosionPosition;
            float distance = offset.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = (target - origin).normalized;
            AddForce(direction * (explosionForce * falloff), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocityValue + Vector3.Cross(angularVelocityValue, worldPoint - worldCenterOfMass);
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        public void Sleep()
        {
            velocityValue = Vector3.zero;
            angularVelocityValue = Vector3.zero;
            sleeping = true;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        // The closest point on the bounds of the colliders attached to this body.
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Collider[] colliders = GetComponentsInChildren<Collider>();
            bool any = false;
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;
            foreach (Collider collider in colliders)
            {
                if (collider == null || collider.attachedRigidbody != this || !collider.enabled)
                {
                    continue;
                }
                Bounds b = collider.bounds;
                Vector3 bMin = b.center - b.extents;
                Vector3 bMax = b.center + b.extents;
                if (!any)
                {
                    min = bMin;
                    max = bMax;
                    any = true;
                }
                else
                {
                    min = new Vector3(System.Math.Min(min.x, bMin.x), System.Math.Min(min.y, bMin.y), System.Math.Min(min.z, bMin.z));
                    max = new Vector3(System.Math.Max(max.x, bMax.x), System.Math.Max(max.y, bMax.y), System.Math.Max(max.z, bMax.z));
                }
            }
            if (!any)
            {
                return position;
            }
            return ShapeMath.Clamp(position, min, max);
        }

        private Vector3 VelocityChange(Vector3 amount, ForceMode mode)
        {
            Vector3 change = ScaleForMode(amount, mode);
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                change /= massValue;
            }
            return change;
        }

        // Force and Acceleration act over one physics step; Impulse and VelocityChange act at once.
        private static Vector3 ScaleForMode(Vector3 amount, ForceMode mode)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
            {
                return amount * Time.fixedDeltaTime;
            }
            return amount;
        }

        private static float Divide(float value, float by)
        {
            return by > 1e-7f ? value / by : value;
        }
    }

    public enum ForceMode
    {
        Force = 0,
        // Not named in the scripts, but a serialized ForceMode field can hold it.
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }
}
