/*
 * Drives a Rigidbody in one of eight fixed directions in the world X/Y plane.
 * InitializeInteractingAgents caches the Rigidbody found on transformToChange. Each MoveObject
 * call then overwrites that body's velocity with the chosen direction times force times the
 * elapsed time, so initialisation has to run before MoveObject or GetDebug. GetDebug reports the
 * resulting velocity.
 */
using Cinemachine;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentPhysicsObject : EntityComponentMoveObject
    {
        public enum eDirections
        {
            Up,
            Down,
            Left,
            Right,
            UpAndLeft,
            UpAndRight,
            DownAndLeft,
            DownAndRight
        }

        [Header("Adjustment Params")]
        [Tooltip("How much physics force to apply to this object when it is being affected.")]
        public float force = 100f;

        [Tooltip("Which direction we want to apply force in.")]
        public eDirections direction;

        private Rigidbody myRigidbody;

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
        }

        public override void InitializeInteractingAgents()
        {
            base.InitializeInteractingAgents();
            myRigidbody = transformToChange.GetComponent<Rigidbody>();
        }

        public override void MoveObject(float elapsed)
        {
            Vector3 directionVector = Vector3.zero;

            // Every direction lies in world X/Y only. An unmatched value leaves the zero vector,
            // which stops the body.
            switch (direction)
            {
                case eDirections.Up:
                    directionVector = Vector3.up;
                    break;
                case eDirections.Down:
                    directionVector = Vector3.down;
                    break;
                case eDirections.Left:
                    directionVector = Vector3.left;
                    break;
                case eDirections.Right:
                    directionVector = Vector3.right;
                    break;
                case eDirections.UpAndLeft:
                    directionVector = Vector3.up + Vector3.left;
                    break;
                case eDirections.UpAndRight:
                    directionVector = Vector3.up + Vector3.right;
                    break;
                case eDirections.DownAndLeft:
                    directionVector = Vector3.down + Vector3.left;
                    break;
                case eDirections.DownAndRight:
                    directionVector = Vector3.down + Vector3.right;
                    break;
                default:
                    break;
            }

            // The velocity is replaced, not added to, and it scales with elapsed. With force 100
            // and elapsed 0.02, Up gives (0,2,0). Diagonals are not normalised, so UpAndRight
            // gives (2,2,0), about 2.83 units per second.
            myRigidbody.velocity = directionVector * force * elapsed;
        }

        public override bool GetDebug(out string text)
        {
            text = "rigidbody velocity: " + myRigidbody.velocity.ToString();
            return true;
        }
    }
}
