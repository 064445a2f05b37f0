// Stands in for the Unity engine (UnityEngine.CharacterController, UnityEngine.CollisionFlags,
// UnityEngine.ControllerColliderHit): settings kept; Move carries the transform by the whole motion, since
// an empty world has nothing to collide with, so nothing is ever touched and the controller is never grounded.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        private Vector3 velocityValue;
        private CollisionFlags collisionFlagsValue = CollisionFlags.None;

        public float height { get; set; } = 2f;

        public float radius { get; set; } = 0.5f;

        public Vector3 center { get; set; }

        public float slopeLimit { get; set; } = 45f;

        public float stepOffset { get; set; } = 0.3f;

        public float skinWidth { get; set; } = 0.08f;

        public float minMoveDistance { get; set; } = 0.001f;

        public bool enableOverlapRecovery { get; set; } = true;

        // The velocity of the last Move: the motion carried out over the frame's time.
        public Vector3 velocity { get { return velocityValue; } }

        public CollisionFlags collisionFlags { get { return collisionFlagsValue; } }

        public bool isGrounded { get { return (collisionFlagsValue & CollisionFlags.Below) != 0; } }

        public CollisionFlags Move(Vector3 motion)
        {
            collisionFlagsValue = CollisionFlags.None;
            if (!enabled)
            {
                velocityValue = Vector3.zero;
                return collisionFlagsValue;
            }
            // Unity skips moves shorter than minMoveDistance.
            if (motion.magnitude < minMoveDistance)
            {
                motion = Vector3.zero;
            }
            transform.position = transform.position + motion;
            float dt = Time.deltaTime;
            velocityValue = dt > 0f ? motion / dt : Vector3.zero;
            return collisionFlagsValue;
        }

        internal override Bounds ComputeBounds()
        {
            Capsule.World(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
            Vector3 extent = new Vector3(r, r, r);
            return ShapeMath.FromMinMax(ShapeMath.Min(a, b) - extent, ShapeMath.Max(a, b) + extent);
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            Capsule.World(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
            return ShapeMath.ClosestOnBall(ShapeMath.ClosestOnSegment(a, b, position), r, position);
        }
    }

    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Below = 4
    }

    // What a CharacterController touched during a Move. Moves in the empty world touch nothing, so none is made.
    public class ControllerColliderHit
    {
        private CharacterController controllerValue;
        private Collider colliderValue;
        private Vector3 pointValue;
        private Vector3 normalValue;

        public CharacterController controller { get { return controllerValue; } }

        public Collider collider { get { return colliderValue; } }

        public Vector3 point { get { return pointValue; } }

        public Vector3 normal { get { return normalValue; } }
    }
}
