/*
 * Lets the player aim and throw a stick. Each frame, once the game and main player are ready, it
 * checks whether the stick sits in the player's hierarchy, reads movement input, blocks or allows
 * player movement, and eases the stick, left hand and interaction point toward targets. The public
 * ThrowStick pushes the stick's rigidbody and starts a hesitation period that holds movement back
 * for a short time.
 */
using UnityEngine;

namespace brivatia
{
    public class ThrowStickTest_PrototypeScript : MonoBehaviour
    {
        [SerializeField] private Transform stick;
        [SerializeField] private Transform left;
        [SerializeField] private Transform right;
        [SerializeField] private Transform up;
        [SerializeField] private Transform down;
        [SerializeField] private Transform center;
        [SerializeField] private Transform poi;

        [SerializeField] private Transform leftHand;
        [SerializeField] private float armSpeed = 1.75f;
        [SerializeField] private float throwForce = 900f;
        [SerializeField] private float movementHesitationTime = 0.3f;
        [SerializeField] private float overheadClearance = 1.75f;
        [SerializeField] private float movementDeadZone = 0.95f;
        [SerializeField] private float aimDeadZoneWhileStanding = 0.9f;
        [SerializeField] private float aimDeadZoneWhileMoving = 0.2f;

        [SerializeField] private bool aimControl = false;
        [SerializeField, Range(0, 1)] private float arc = 0.5f;

        /// <summary>
        /// Lowest fraction of throwForce used for a standing throw; weaker upward input is raised
        /// to this value.
        /// </summary>
        private float minStrengthModifier = 0.5f;

        /// <summary>
        /// Only Hesitating changes behaviour; any other state lets movement through unless the
        /// stick-hold dead zone applies.
        /// </summary>
        enum MovementStates
        {
            Stopped,
            Moving,
            Hesitating
        }

        private MovementStates currentState;
        private EntityBase player;
        private EntityComponentInteractionController interactionController;
        private Vector3 leftJoystickInput;
        private Vector3 targetPos;
        private Vector3 highestInput;
        private float elapsedHesitationTime;
        private bool initialized = false;
        private bool holdingStick = false;
        /// <summary>
        /// Set by the movement update to true when movement was allowed this frame; it lets
        /// movement continue from 0.5 horizontal input and selects the aiming dead zone and the
        /// throw force.
        /// </summary>
        private bool wasMoving;

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (!initialized)
                {
                    Initialize();
                    initialized = true;
                }

                //is the character holding the stick?
                holdingStick = false;
                // Held means the stick transform is somewhere under the player in the hierarchy;
                // every child is scanned each frame.
                foreach (Transform i in player.GetComponentsInChildren<Transform>())
                {
                    if (i == stick)
                        holdingStick = true;
                }

                //getting joystick input
                float x, y;
                x = 0;
                y = 0;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out x, InputControllerSomerville.eTrigger.OnHeld);
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out y, InputControllerSomerville.eTrigger.OnHeld);
                leftJoystickInput = new Vector3(x, y, 0);

                //calculating visual target position
                targetPos = center.position;
                // Offsets the aim point behind the facing direction and against the vertical
                // input: facing +x with full up input moves it by (-0.375, -0.125, 0).
                targetPos += new Vector3(player.transform.forward.x > 0 ? -0.75f : 0.75f, -leftJoystickInput.y * 0.25f, 0) * 0.5f;

                // highestInput keeps the input with the largest magnitude on either axis since
                // input last returned to zero.
                if (leftJoystickInput == Vector3.zero || Mathf.Abs(leftJoystickInput.x) > Mathf.Abs(highestInput.x) || Mathf.Abs(leftJoystickInput.y) > Mathf.Abs(highestInput.y))
                    highestInput = leftJoystickInput;

                //updating feedback/movement parameters
                UpdatePlayerMovementRestrictions();
                // Order matters: the movement update sets wasMoving, which Aiming and the visuals
                // read in the same frame.
                UpdateVisualFeedbackForAiming();
            }
        }

        private void Initialize()
        {
            player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();
            interactionController = player.GetEntityComponent<EntityComponentInteractionController>();
        }

        ///Should the stick visual aim?
        private bool Aiming()
        {
            float deadZoneForwardBias = 0.1f;
            float calcDeadZone = aimDeadZoneWhileMoving;

            //adds additional deadzone in the direction the character is facing so you don't have to be too perfect with the inputs
            if (leftJoystickInput.x > 0)
                calcDeadZone += deadZoneForwardBias;

            // Example: while moving with input (0.3, 0.25) the threshold is 0.2 + 0.1 = 0.3, so
            // this is not aiming; standing needs y above 0.9.
            float aimThreshold = wasMoving ? calcDeadZone : aimDeadZoneWhileStanding;

            return leftJoystickInput.y > aimThreshold;
        }

        private void UpdatePlayerMovementRestrictions()
        {
            //should the character be hesitant?
            float absInputX, absInputY;

            absInputX = Mathf.Abs(leftJoystickInput.x);
            absInputY = Mathf.Abs(leftJoystickInput.y);

            // Horizontal input must pass movementDeadZone to start moving, but once moving
            // anything over 0.5 keeps it going; e.g. x 0.7 is blocked from rest but allowed
            // mid-walk.
            bool allowMovement = absInputX > movementDeadZone || (absInputX > 0.5f && wasMoving);

            // Without the stick this dead zone never blocks movement; clearing wasMoving drops the
            // looser 0.5 limit for the next frame.
            if (holdingStick && !allowMovement)
            {
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, false);
                wasMoving = false;
                return;
            }

            //counting the hesitation time, once elapsed, give back control to the player
            if (currentState == MovementStates.Hesitating)
            {
                // Movement stays blocked until frame deltas add up to movementHesitationTime; the
                // default 0.3 s at 60 fps is roughly 18 frames, and counting pauses while the
                // early return above applies.
                if (elapsedHesitationTime < movementHesitationTime)
                {
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, false);
                    wasMoving = false;
                    elapsedHesitationTime += Time.deltaTime;
                }
                else
                {
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, true);
                    wasMoving = true;
                    elapsedHesitationTime = 0;
                    currentState = MovementStates.Moving;
                }
            }
            else
            {
                //otherwise let the character move
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, true);
                wasMoving = true;
            }
        }

        private void UpdateVisualFeedbackForAiming()
        {
            //visual feedback update
            if (holdingStick)
            {
                Vector3 targetRestPos = center.position;

                if (Aiming())
                {
                    //move stick hand close to stick
                    stick.position = Vector3.MoveTowards(stick.position, targetPos, armSpeed * Time.deltaTime);

                    //Move left hand close to chest only if trying to walk/move
                    //Show the visuals if the character is moving or has been lifting the stick visually
                    if (wasMoving || leftJoystickInput.y > 0.9f)
                    {
                        // Moves the hand rest point ahead of the facing direction and upward:
                        // facing +x gives center plus (0.5, 0.25, 0).
                        targetRestPos += new Vector3(player.transform.forward.x > 0 ? 1 : -1, 0.5f, 0) * 0.5f;
                        leftHand.gameObject.SetActive(true);
                        poi.gameObject.SetActive(true);
                    }
                    else
                    {
                        leftHand.gameObject.SetActive(false);
                        poi.gameObject.SetActive(false);
                    }
                }
                else
                {
                    //put the stick back in the stashed position
                    stick.position = Vector3.MoveTowards(stick.position, center.position, armSpeed * Time.deltaTime);

                    leftHand.gameObject.SetActive(false);
                    poi.gameObject.SetActive(false);
                }

                //move left hand chest to correct position still if holding stick
                leftHand.position = Vector3.MoveTowards(leftHand.position, targetRestPos, armSpeed * Time.deltaTime);

                //move the point of interaction between the ground, in between the two hands
                poi.position = leftHand.position + Vector3.up * 0.65f + player.transform.forward * 0.5f;
            }
            else
                poi.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns control at once and ends hesitation, the same end state the hesitation countdown
        /// reaches when it finishes.
        /// </summary>
        private void ResetPlayerMovement()
        {
            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, true);
            elapsedHesitationTime = 0;
            currentState = MovementStates.Moving;
        }

        public void ThrowStick()
        {
            // Hesitation starts even when the stick has no rigidbody or the input is not aiming,
            // so movement is held back after any call.
            currentState = MovementStates.Hesitating;

            Rigidbody stickRb = stick.GetComponent<Rigidbody>();

            if (stickRb)
            {

                // Carries the horizontal input magnitude into the stick's velocity along the
                // facing direction before the force is added.
                stickRb.velocity = player.transform.forward * Mathf.Abs(leftJoystickInput.x);

                // Default direction follows facing on x with arc as the upward part; arc 0.5
                // facing +x gives (1, 0.5, 0), not normalized, so arc also lengthens the push.
                Vector3 throwDirection = new Vector3(player.transform.forward.x > 0 ? 1 : -1, arc, 0);
                float finalForce = throwForce;


                if (aimControl)
                    throwDirection = leftJoystickInput;
                else
                {
                    // Moving throws use 1.25 times the force; standing throws scale by upward
                    // input floored at minStrengthModifier, so y 0.95 gives 855 and y 0.2 gives
                    // 450.
                    if (wasMoving)
                        finalForce *= 1.25f;
                    else
                        finalForce *= leftJoystickInput.y < minStrengthModifier ? minStrengthModifier : leftJoystickInput.y;
                }

                // Force is applied only when the input currently counts as aiming, and the stick
                // is first snapped to an arm anchor.
                if (Aiming())
                {
                    PositionStick();
                    stickRb.AddForce(throwDirection * finalForce);
                }
            }
        }


        ///Find the closest arm for the stick based on input
        private void PositionStick()
        {
            float horizontal = leftJoystickInput.x;
            float vertical = leftJoystickInput.y;
            // Only exact full upward input selects up; y below -0.5 selects down; otherwise the
            // sign of x picks right or left, and zero x leaves the stick where it is.
            if (vertical == 1)
                stick.position = up.position;
            else
            {
                if (vertical < -0.5f)
                    stick.position = down.position;
                else
                {
                    if (horizontal > 0)
                        stick.position = right.position;
                    else
                    {
                        if (horizontal < 0)
                            stick.position = left.position;
                    }
                }
            }
        }
    }
}
