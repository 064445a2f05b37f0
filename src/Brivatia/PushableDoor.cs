/*
 * Lets the player push a hinged door by hand. PushableDoor adds a CollisionTriggerHook to the
 * door. On each physics step while the player is near, it reads the hook's contact flag, builds a
 * per-step rotation from the player's movement input, smooths it, and adds it to one local Euler
 * axis. An overlap box around the door collider stops the swing when something on the chosen
 * layers is in the way. The hook only raises a flag and records the last contact, and the door
 * clears that flag at the end of every FixedUpdate.
 */
using UnityEngine;

namespace brivatia
{
    public class PushableDoor : MonoBehaviour
    {
        //Private Variables
        float currentVelocity;
        /// <summary>
        /// Degrees added to the door's angle on every physics step, so this acts as a per-step
        /// angular velocity that SmoothDampAngle eases toward the target; currentVelocity holds
        /// that smoothing's state.
        /// </summary>
        float currentRotation;
        /// <summary>
        /// This is compared against squared distance, so a value of 30 means the door is driven
        /// only while the player is within about 5.48 units (the square root of 30).
        /// </summary>
        float evaluationDistanceFromPlayer = 30.0f;
        bool triggered = false;
        Transform player;
        CollisionTriggerHook triggerHook;
        /// <summary>
        /// Set when contact arrives without input or when an overlap is found. On the next step it
        /// first pulls currentRotation sharply back toward zero, and then it is cleared.
        /// </summary>
        bool block = false;
        Collider doorCollider;

        //Public Variables
        public float doorAngularSpeed { get; private set; }

        [Header("Door game object to rotate")]
        public Transform doorObject;

        private enum LocalRotationAxis
        {
            x,
            y,
            z
        }
        /// <summary>
        /// The enum value is used directly as the index into localEulerAngles, so y drives
        /// component 1.
        /// </summary>
        LocalRotationAxis rotationAxis = LocalRotationAxis.y;
        [HideInInspector]
        public Vector2 MinMaxRotation = new Vector2(0, 110);
        [Header("Force applied on contact")]
        public float playerContactForce = 1.5f;
        /// <summary>
        /// The x time is used while the player actively pushes, and the y time is used otherwise,
        /// as the door eases to rest.
        /// </summary>
        [Header("Smooth in(x) and out(y) (time in seconds)")]
        public Vector2 SmoothInOutTime = new Vector2(0.2f, 0.2f);
        [Header("Max velocity for rotation")]
        public float maxVelocity = 6f;
        [Header("Stop movement when colliders overlap on these layers")]
        public LayerMask m_LayerMask;
        /// <summary>
        /// Disabled as soon as an engaged hand contacts the door; nothing in this class enables it
        /// again.
        /// </summary>
        public Animator disableThisAnimator = null;
        [HideInInspector]
        public bool autoClose = false;

        /// <summary>
        /// Falls back to this object's transform. The hook is added to the door object so its
        /// contact callbacks fire there, and the collider may be on the door or on a child.
        /// </summary>
        void Start()
        {
            if (!doorObject)
            {
                doorObject = this.gameObject.transform;
            }
            triggerHook = doorObject.gameObject.AddComponent<CollisionTriggerHook>();
            doorCollider = doorObject.gameObject.GetComponentInChildren<Collider>();
        }

        void FixedUpdate()
        {
            // The player transform is fetched on the first step where the player entity exists,
            // then kept.
            if (player == null && AppManagerSomerville.Helper_PlayerEntity)
            {
                player = AppManagerSomerville.Helper_PlayerEntity.transform;
            }

            // Stays zero unless the door is actually rotated on this step.
            doorAngularSpeed = 0.0f;
            // if close to player
            if (doorCollider && player)
            {
                if ((player.position - doorObject.position).sqrMagnitude < evaluationDistanceFromPlayer)
                {
                    //Fetch rotation axis
                    float desiredRotation = 0;
                    Vector3 localEulerAngles = doorObject.localRotation.eulerAngles;
                    // The hook's flag reflects contacts reported since the last step. Because
                    // triggered is cleared at the end of every step, this is in effect the hook's
                    // flag alone.
                    triggered = triggered || triggerHook.triggered;

                    //Compute centre of collider
                    Vector3 colliderCenter = doorCollider.bounds.center;

                    float originalRotationValue = localEulerAngles[(int)rotationAxis];
                    // After a blocked step, the leftover rotation is damped hard toward zero (0.01
                    // s smooth time, at most 18 per second) before it is applied.
                    if (block)
                    {
                        currentRotation = Mathf.SmoothDampAngle(currentRotation, 0, ref currentVelocity, 0.01f, 18.0f);
                    }
                    // The step delta is added to the current angle. For example, at 90 with
                    // currentRotation 1.2 the door moves to 91.2, and with 0.02 s steps
                    // doorAngularSpeed is 60 per second.
                    float newRotationValue = originalRotationValue + currentRotation;
                    localEulerAngles[(int)rotationAxis] = newRotationValue;
                    doorObject.localEulerAngles = localEulerAngles;

                    if (Time.fixedDeltaTime > 0.0f)
                    {
                        doorAngularSpeed = (newRotationValue - originalRotationValue) / Time.fixedDeltaTime;
                    }

                    // Cleared here; it may be set again below by a held contact or an overlap.
                    block = false;
                    float smoothTimeValue = SmoothInOutTime.y; //Default 'SmoothOut'

                    // Pushing requires both a contact on this step and a hand fully engaged
                    // against a side obstacle.
                    if (triggered && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.featureDetector.sideObstacleData.eitherHandFullyEngaged)
                    {

                        if (disableThisAnimator)
                        {
                            disableThisAnimator.enabled = false;
                        }

                        //Hand is sufficiently engaged so allow the door to be forcefully opened
                        //Fetch current motion input
                        PlayerCharacterInputState historicInput = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetHistoricInput(0);


                        //Apply force
                        if (historicInput.movement3dMagnitude > 0.2f)
                        {
                            //Choose direction based upon relative location and orientation of door (player should 'push door away')
                            Vector3 relativePosition = doorObject.position - player.position;
                            // The sign of the door's forward against the player-to-door vector
                            // chooses the swing direction so the door turns away from the player.
                            // For example, force 1.5 with input 0.8 gives 1.2 degrees per step in
                            // either direction.
                            float dot = Vector3.Dot(doorObject.forward, relativePosition);
                            float direction = dot < 0 ? -1.0f : 1.0f;
                            desiredRotation = playerContactForce * direction * historicInput.movement3dMagnitude;

                            //Raise smooth value to velocity (smooth in)
                            smoothTimeValue = SmoothInOutTime.x;

                            // While pushing, the overlap test is moved 0.2 ahead along the
                            // player's facing.
                            colliderCenter += player.forward * 0.2f;
                        }
                        else
                        {
                            // Contact without input holds the door: the target is zero, and the
                            // swing is damped hard on the next step.
                            block = true;
                            desiredRotation = 0;
                        }
                    }

                    // bounds.extents is already half the size, so halving it again tests a box
                    // half the size of the door's bounds, aligned to the collider's rotation.
                    var cols = Physics.OverlapBox(colliderCenter, doorCollider.bounds.extents / 2.0f,
                        doorCollider.transform.rotation, m_LayerMask);

                    // A single hit is tolerated; two or more hits stop the swing.
                    if (cols.Length > 1)
                    {
                        block = true;
                        desiredRotation = 0;
                    }

                    // Eases the per-step delta toward the target without changing faster than
                    // maxVelocity.
                    currentRotation = Mathf.SmoothDampAngle(currentRotation, desiredRotation, ref currentVelocity, smoothTimeValue, maxVelocity);
                }
                else
                {
                    // Out of range, the door stops at its current angle.
                    currentRotation = 0;
                }
            }
            else
            {
                // Without a collider or a player, the door also stops where it is.
                currentRotation = 0;
            }

            //Reset Object State
            triggered = false;
            // Clearing the hook's flag means only contacts reported after this step count on the
            // next one.
            triggerHook.triggered = false;
        }

    }

    /// <summary>
    /// Records contacts for its owner. The base class's trigger hooks and Unity's own collision
    /// messages all set triggered and keep the latest other collider or collision. Nothing in this
    /// class clears triggered; the owning component resets it every physics step.
    /// </summary>
    class CollisionTriggerHook : ColliderEventHook
    {
        public bool triggered = false;
        public Collider otherCollider;
        public Collision otherCollision;

        public override void OnTriggerEnterHook(Collider other)
        {
            this.triggered = true;
            this.otherCollider = other;
        }

        public override void OnTriggerStayHook(Collider other)
        {
            this.triggered = true;
            this.otherCollider = other;

        }

        void OnCollisionEnter(Collision colliderInfo)
        {
            this.triggered = true;
            this.otherCollision = colliderInfo;
        }

        void OnCollisionStay(Collision colliderInfo)
        {
            this.triggered = true;
            this.otherCollision = colliderInfo;
        }

        /// <summary>
        /// Marks a contact without a physics event and leaves the recorded collider and collision
        /// unchanged.
        /// </summary>
        public void ForceTriggered()
        {
            this.triggered = true;
        }
    }
}
