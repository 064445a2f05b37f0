/*
 * Carries one frame of player input: raw stick axes, button flags, and movement already rotated
 * into world floor space and screen space. Its helpers clear it wholly or clear just the primary
 * movement. They also turn the floor-aligned or 2D vectors into yaw angles, direction vectors or
 * path-relative components. Each yaw helper returns false with a zero output when its input vector
 * is exactly zero.
 */
using UnityEngine;

namespace brivatia
{
    public struct PlayerCharacterInputState
    {
        /// <summary>
        /// Raw primary stick after dead-zone removal, not rotated.
        /// </summary>
        public float primaryX;
        public float primaryY;
        public float secondaryX;
        public float secondaryY;
        /// <summary>
        /// Primary stick rotated by camera yaw into world X and Z; most of the helpers read these.
        /// </summary>
        public float cameraFloorAligned3dMovementX;
        public float cameraFloorAligned3dMovementZ;
        public float movement3dMagnitude;
        public float secondary3dMagnitude;
        public float cameraAligned2dMovementX;
        public float cameraAligned2dMovementZ;
        public bool actionAPressed;
        public bool actionBPressed;
        public bool actionAHeld;
        public bool actionBHeld;

        public Vector3 cameraScreenAligned3dMovement;
        public Vector3 secondaryCameraScreenAligned3dMovement;
        /// <summary>
        /// Camera yaw in degrees (0 to 360) applied to this frame's input; 0 when there is no
        /// camera.
        /// </summary>
        public float cameraYawUsed;

        /// <summary>
        /// Field-by-field copy of every field.
        /// </summary>
        public PlayerCharacterInputState(PlayerCharacterInputState other)
        {
            primaryX = other.primaryX;
            primaryY = other.primaryY;
            cameraFloorAligned3dMovementX = other.cameraFloorAligned3dMovementX;
            cameraFloorAligned3dMovementZ = other.cameraFloorAligned3dMovementZ;
            movement3dMagnitude = other.movement3dMagnitude;
            secondary3dMagnitude = other.secondary3dMagnitude;
            cameraAligned2dMovementX = other.cameraAligned2dMovementX;
            cameraAligned2dMovementZ = other.cameraAligned2dMovementZ;
            actionAPressed = other.actionAPressed;
            actionBPressed = other.actionBPressed;
            secondaryX = other.secondaryX;
            secondaryY = other.secondaryY;
            actionAHeld = other.actionAHeld;
            actionBHeld = other.actionBHeld;
            cameraScreenAligned3dMovement = other.cameraScreenAligned3dMovement;
            secondaryCameraScreenAligned3dMovement = other.secondaryCameraScreenAligned3dMovement;
            cameraYawUsed = other.cameraYawUsed;
        }

        public void Reset()
        {
            primaryX = 0.0f;
            primaryY = 0.0f;
            cameraFloorAligned3dMovementX = 0.0f;
            cameraFloorAligned3dMovementZ = 0.0f;
            movement3dMagnitude = 0.0f;
            secondary3dMagnitude = 0.0f;
            cameraAligned2dMovementX = 0.0f;
            cameraAligned2dMovementZ = 0.0f;
            actionAPressed = false;
            actionBPressed = false;
            secondaryX = 0.0f;
            secondaryY = 0.0f;
            actionAHeld = false;
            actionBHeld = false;
            cameraScreenAligned3dMovement = Vector3.zero;
            secondaryCameraScreenAligned3dMovement = Vector3.zero;
            cameraYawUsed = 0.0f;
        }

        /// <summary>
        /// Zeroes the primary movement and its derived vectors but keeps the secondary stick, the
        /// buttons, the camera yaw and the secondary screen vector.
        /// </summary>
        public void ClearPrimaryMovement()
        {
            primaryX = 0.0f;
            primaryY = 0.0f;
            cameraFloorAligned3dMovementX = 0.0f;
            cameraFloorAligned3dMovementZ = 0.0f;
            movement3dMagnitude = 0.0f;
            cameraAligned2dMovementX = 0.0f;
            cameraAligned2dMovementZ = 0.0f;
            cameraScreenAligned3dMovement = Vector3.zero;
        }

        public bool GetYawPrimaryMovementDirection(out float yaw)
        {
            if ((cameraFloorAligned3dMovementX != 0.0f) || (cameraFloorAligned3dMovementZ != 0.0f))
            {
                // Atan2(x, z) measures from world +Z toward +X: (1, 0) gives 90, (0, -1) gives 180
                // and (-1, 0) gives -90. Results lie in -180 to 180.
                yaw = Mathf.Atan2(cameraFloorAligned3dMovementX,
                    cameraFloorAligned3dMovementZ) * Mathf.Rad2Deg;
                return true;
            }
            yaw = 0.0f;
            return false;
        }

        public bool GetYawSecondaryMovementDirection(out float yaw)
        {
            if ((secondaryX != 0.0f) || (secondaryY != 0.0f))
            {
                yaw = Mathf.Atan2(secondaryX,
                    secondaryY) * Mathf.Rad2Deg;
                return true;
            }
            yaw = 0.0f;
            return false;
        }


        /// <summary>
        /// An exact zero test, so any nonzero value left after dead-zone removal counts as
        /// movement.
        /// </summary>
        public bool HasMovementInput()
        {
            return (cameraFloorAligned3dMovementX != 0.0f) || (cameraFloorAligned3dMovementZ != 0.0f);
        }


        public bool CalcYawVector(out Vector3 yaw, bool normalised = true)
        {
            if ((cameraFloorAligned3dMovementX != 0.0f) || (cameraFloorAligned3dMovementZ != 0.0f))
            {
                if (normalised)
                {
                    // Normalised gives a unit direction; otherwise the length follows the stick,
                    // so (0.3, 0.4) keeps length 0.5.
                    yaw = new Vector3(cameraFloorAligned3dMovementX, 0.0f, cameraFloorAligned3dMovementZ).normalized;
                }
                else
                {
                    yaw = new Vector3(cameraFloorAligned3dMovementX, 0.0f, cameraFloorAligned3dMovementZ);
                }
                return true;
            }
            yaw = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Gives the same result as GetYawPrimaryMovementDirection.
        /// </summary>
        public bool Calc3dMovementYaw(out float yaw)
        {
            if ((cameraFloorAligned3dMovementX != 0.0f) || (cameraFloorAligned3dMovementZ != 0.0f))
            {
                yaw = Mathf.Atan2(cameraFloorAligned3dMovementX,
                    cameraFloorAligned3dMovementZ) * Mathf.Rad2Deg;
                return true;
            }
            yaw = 0.0f;
            return false;
        }

        /// <summary>
        /// Uses the 2D vector, which is built from stick X alone, so the angle follows only
        /// sideways input.
        /// </summary>
        public bool Calc2dMovementYaw(out float yaw)
        {
            if ((cameraAligned2dMovementX != 0.0f) || (cameraAligned2dMovementZ != 0.0f))
            {
                yaw = Mathf.Atan2(cameraAligned2dMovementX,
                    cameraAligned2dMovementZ) * Mathf.Rad2Deg;
                return true;
            }
            yaw = 0.0f;
            return false;
        }

        //Takes a path yaw and applies that to the input so that you can get forward & (perpendicular) sideways axis of the direction you want to walk down a path
        public void GetPathInputTangent(float pathYaw, out Vector3 inputPathTangent, out Vector3 inputPathPerpendicular, out float z, out float x)
        {
            var quat = Quaternion.AngleAxis(pathYaw, Vector3.up);
            // Rotating by minus the path yaw expresses the input in path space, where Z runs along
            // the path and X across it.
            var playerInputTransformedToPath = Quaternion.AngleAxis(-pathYaw,Vector3.up) * new Vector3(cameraFloorAligned3dMovementX, 0f, cameraFloorAligned3dMovementZ);
            x = playerInputTransformedToPath.x;
            z = playerInputTransformedToPath.z;

            // Each component is rotated back to world space. For example, path yaw 90 and world
            // input (1, 0) give z 1, x 0 and a tangent of world (1, 0, 0).
            inputPathTangent = quat * new Vector3(0,0,z);
            inputPathPerpendicular = quat * new Vector3(x,0,0);
        }
  
    }
}
