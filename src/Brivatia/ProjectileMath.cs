using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Ballistics in the 2D (X, Y) plane under Physics2D gravity, with no drag and no collisions.
    /// </summary>
    public static class ProjectileMath
    {
        /// <summary>
        /// The launch velocity of the given speed that lands on target from start. Of the two
        /// arcs that reach it, lowArc picks the flatter one. When target is out of reach at that
        /// speed, velocity gets the 45 degree throw toward it (the longest reach) and false is
        /// returned.
        /// </summary>
        public static bool JumpVelocityNoCollisions(float speed, Vector2 start, Vector2 target, bool lowArc, out Vector2 velocity)
        {
            float gravity = Physics2D.gravity.magnitude;
            Vector2 delta = target - start;
            float dx = Mathf.Abs(delta.x);
            float dy = delta.y;
            float direction = delta.x < 0f ? -1f : 1f;

            if (gravity <= 0f)
            {
                float length = delta.magnitude;
                velocity = length > 0f ? delta * (speed / length) : Vector2.zero;
                return true;
            }

            if (dx < 1e-5f)
            {
                velocity = new Vector2(0f, dy >= 0f ? speed : -speed);
                return dy <= speed * speed / (2f * gravity);
            }

            float speedSqr = speed * speed;
            float discriminant = speedSqr * speedSqr - gravity * (gravity * dx * dx + 2f * dy * speedSqr);
            if (discriminant < 0f)
            {
                float reach = Mathf.Sqrt(0.5f);
                velocity = new Vector2(direction * speed * reach, speed * reach);
                return false;
            }

            float root = Mathf.Sqrt(discriminant);
            float tangent = (speedSqr + (lowArc ? -root : root)) / (gravity * dx);
            float angle = Mathf.Atan(tangent);
            velocity = new Vector2(direction * speed * Mathf.Cos(angle), speed * Mathf.Sin(angle));
            return true;
        }

        /// <summary>
        /// iterations points of the arc flown with velocity, relative to the launch point, from
        /// the launch until it has travelled distance across (X).
        /// </summary>
        public static Vector2[] ProjectileArcPoints(int iterations, float speed, float distance, float gravity, Vector2 velocity)
        {
            int count = Mathf.Max(iterations, 2);
            Vector2[] points = new Vector2[count];
            float horizontalSpeed = Mathf.Abs(velocity.x);
            float flightTime = horizontalSpeed > 1e-5f
                ? distance / horizontalSpeed
                : (speed > 0f ? distance / speed : 0f);
            for (int i = 0; i < count; ++i)
            {
                float t = flightTime * i / (count - 1);
                points[i] = new Vector2(velocity.x * t, velocity.y * t - 0.5f * gravity * t * t);
            }
            return points;
        }
    }
}
