/*
 * Drives a CharacterController from the gamepad left stick, relative to the camera's yaw, with
 * gravity and climbing on frozen climbable sediment. Collisions with puddle colliders set a flag
 * that, together with a side contact, lets a forward puddle raycast start a climb. A static
 * sediment event handler locks movement when the puddle freezes around the character and unlocks
 * it when the puddle melts. Each frame, Update runs the movement step first and then feeds the
 * resulting controller velocity to the animator.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.HID;
using Brivatia;

public class CharacterLocomotion : MonoBehaviour
{
    /// <summary>
    /// Optional animator; UpdateAnimator skips it when it is unassigned.
    /// </summary>
    public Animator characterAnimator;

    public float                speed = 0.5f;
    CharacterController         characterController = null;
    /// <summary>
    /// Vertical speed that accumulates gravity while airborne and resets to zero when grounded or
    /// climbing.
    /// </summary>
    float                       fallSpeed = 0f;
    bool                        climbing = false;
    /// <summary>
    /// Set during Move calls by OnControllerColliderHit, and cleared only on frames where the
    /// character is not climbing.
    /// </summary>
    bool                        hitSedimentPuddleCollider = false;
    /// <summary>
    /// When false, UpdateController does nothing at all, which includes gravity.
    /// </summary>
    bool                        canMove = true;


    // Start is called before the first frame update
    void Start()
    {
        // Requires a CharacterController on the same GameObject.
        characterController = GetComponent<CharacterController>();

        EnvironmentalSedimentSystem.sedimentPuddleStateChanged += OnSedimentPuddleStateChanged;
    }

    void OnDestroy()
    {
        // Unsubscribes from the static event so it stops invoking this component after it is
        // destroyed.
        EnvironmentalSedimentSystem.sedimentPuddleStateChanged -= OnSedimentPuddleStateChanged;
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if(SedimentCollisionUtils.IsSedimentPuddleCollider(hit.collider))
        {
            hitSedimentPuddleCollider = true;

        }
    }

    void OnSedimentPuddleStateChanged(SedimentPuddle.StateChangedEventInfo stateChangedEvent)
    {
        // Ignores puddles whose world bounds do not overlap the character.
        if(!stateChangedEvent.puddle.worldBounds.Intersects(characterController.bounds))
            return;

        // Only state changes that froze or melted at least one node matter here.
        if(stateChangedEvent.nodesFrozen <= 0 && stateChangedEvent.nodesMelted <= 0)
            return;

        var characterSegmentCollider    = stateChangedEvent.puddle.collider;
        // Example: height 2 and radius 0.5 give 2*1.2 - 1 = 1.4, so the capsule line runs from
        // -0.7 to +0.7 along local up.
        var characterSegmentHeight      = characterController.height * 1.2f - characterController.radius * 2f;
        var characterSegmentOffset      = Vector3.up * characterSegmentHeight * 0.5f;
        var characterCapsulecast        = new SedimentPuddle.CapsulecastInput()
        {
            capsuleLineStart            = transform.TransformPoint(-characterSegmentOffset),
            capsuleLineEnd              = transform.TransformPoint( characterSegmentOffset),
            radius                      = characterController.radius,
        };
        SedimentPuddle.CapsulecastResult characterCapsulecastResult = new SedimentPuddle.CapsulecastResult();

        // Checks the character capsule against the puddle's current frozen state.
        if(stateChangedEvent.puddle.CapsulecastSync(characterCapsulecast, ref characterCapsulecastResult))
        {
            // Nodes froze over the character: collision with that puddle collider is ignored, and
            // movement is locked.
            if(stateChangedEvent.nodesFrozen > 0 && characterCapsulecastResult.frozenTriangles > 0)
            {
                Physics.IgnoreCollision(characterSegmentCollider, characterController, ignore: true);

                canMove = false;
            }
            // Nodes melted and the capsule no longer touches frozen triangles, so collision and
            // movement are restored.
            if (stateChangedEvent.nodesMelted > 0 && characterCapsulecastResult.frozenTriangles <= 0)
            {
                Physics.IgnoreCollision(characterSegmentCollider, characterController, ignore: false);
                canMove = true;
            }
            
        }
    }

    void UpdateController()
    {
        var gamepad = Gamepad.current;
        if(gamepad != null && canMove)
        {
            var leftStick = gamepad.leftStick.ReadValue();
            var inputVec = new Vector3(leftStick.x, 0f, leftStick.y);

            // Rotates the stick vector by the camera's yaw, so pushing up moves away from the
            // camera.
            var moveVec = Quaternion.AngleAxis(Camera.main.transform.rotation.eulerAngles.y, Vector3.up) * inputVec;

            var collisionFlags = characterController.collisionFlags;
            // Flags are read before the zero-distance Move below, so they reflect the previous
            // frame's movement.
            bool hitSedimentThisFrame   = collisionFlags.HasFlag(CollisionFlags.Sides);
            bool isGrounded = collisionFlags.HasFlag(CollisionFlags.Below);

            characterController.Move(Vector3.zero);

            var moveDist = speed * Time.deltaTime;

            //try start climbing
            if((hitSedimentThisFrame && hitSedimentPuddleCollider) || climbing)
            {
                // Climbing needs a frozen, climbable puddle surface within 1 unit straight ahead,
                // both to start and to continue.
                if(EnvironmentalSedimentSystem.RaycastPuddles(new SedimentPuddle.RaycastInput()
                {
                    origin    = transform.position,
                    direction = transform.forward,
                    distance  = 1f
                }, out var spotlightRaycast) && spotlightRaycast.isFrozen && spotlightRaycast.isClimbable)
                {
                    var surfaceNormal       = spotlightRaycast.hit.normal;
                    var characterFacing     = -surfaceNormal;

                    var dot                 = Vector3.Dot(characterFacing, moveVec);
                    var climbRight          = Vector3.Cross(Vector3.up, surfaceNormal).normalized;
                    // For a wall with normal (0,0,-1), climbRight is (-1,0,0) and climbUp is
                    // (0,1,0), so climbUp is the surface's upward tangent.
                    var climbUp             = Vector3.Cross(surfaceNormal, climbRight);

                    // Pushing into the surface (dot above 0.5) keeps the character climbing, and
                    // any airborne state does too; on the ground, pulling away ends the climb.
                    climbing = !isGrounded || (dot > 0.5f);

                    if(dot > 0.5f)
                    {
                        // Moves up the surface and presses into it by the same distance, which
                        // keeps contact with the wall.
                        characterController.Move(climbUp * moveDist + (-surfaceNormal) * moveDist);
                    }
                    else if(dot < -0.5f)
                    {
                        characterController.Move(-climbUp * moveDist + (-surfaceNormal) * moveDist);
                    }
                }
                else
                {
                    // Losing the frozen surface ends the climb, and gravity resumes this frame.
                    climbing = false;
                }
            }

            //fallspeed
            if(isGrounded || climbing)
                fallSpeed = 0f;
            else
                fallSpeed += Physics.gravity.y * Time.deltaTime;

            if(!climbing)
            {
                hitSedimentPuddleCollider = false;
                // Horizontal movement scales with speed and frame time, and the vertical part is
                // fallSpeed times frame time.
                characterController.Move(new Vector3(moveVec.x * moveDist, fallSpeed * Time.deltaTime, moveVec.z * moveDist));
            }

            // The 0.2 dead zone avoids a LookRotation of a near-zero vector, and facing stays
            // fixed while climbing.
            if(leftStick.magnitude > 0.2f && !climbing)
            {
                transform.rotation = Quaternion.LookRotation(moveVec.normalized);
            }
        }
    }

    void UpdateAnimator()
    {
        if(characterAnimator)
        {
            var worldVel = characterController.velocity;
            var horizVel = new Vector3(worldVel.x, 0f, worldVel.z);

            // Uses the controller's resulting velocity, so the animation follows the actual
            // movement rather than the stick input.
            characterAnimator.SetFloat("MoveSpeed", horizVel.magnitude);
            characterAnimator.SetBool("IsClimbing", climbing);
            characterAnimator.SetFloat("ClimbSpeed", worldVel.y);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Movement runs first, so the animator reads this frame's velocity.
        UpdateController();

        UpdateAnimator();
    }
}
