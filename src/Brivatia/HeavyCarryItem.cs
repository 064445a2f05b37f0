/*
 * A heavy item that must be lifted through a posture step before it can be carried. While the
 * player is in the zone holding ContextActionB and nothing is carried, TryCarry runs every frame
 * and hides the player behind a dummy. The player must crouch by pulling the left stick down, then
 * push it up to raise the lift. Settling the stick with the lift past balancePoint makes this item
 * the shared CarryItem.currentCarryItem. After that, holding the button keeps the item above the
 * player, and Drop undoes everything.
 */
using UnityEngine;

namespace brivatia {
    public class HeavyCarryItem : SpawnableItem
    {
        [SerializeField] Transform pivot = default;
        [SerializeField] Rigidbody rb = default;
        [SerializeField] float groundCheckRadius = 0.2f;
        [SerializeField] ZoneBase zone = default;
        [SerializeField] LayerMask groundLayer = default;
        [SerializeField] DummyAnimator johnDummy = default;

        [SerializeField] float carrySpeed = 2f;
        [SerializeField, Range(0f, 1f)] float balancePoint = 0.6f;
        
        Vector3 aimDir;
        Vector3 leftStick;
        float carrying;
        /// <summary>
        /// goodPosture records that the stick went down first; without it the dummy shows pose 2
        /// and the lift stays at zero.
        /// </summary>
        bool goodPosture;

        bool grabbed;
        
        void Update()
        {
            if (rb && !rb.isKinematic && Physics.CheckSphere(transform.position, groundCheckRadius, groundLayer))
            {
                if (rb.velocity.sqrMagnitude < 0.01f)
                {
                    rb.isKinematic = true;
                }

            }

            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                Transform johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;

                bool holdingRT = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnHeld);

                // Runs before the zone checks, so on the frame the lift completes, holding begins
                // only on the next frame.
                if (holdingRT && CarryItem.currentCarryItem == this)
                {
                    InHandsUpdate(johnTransform);
                }

                if (zone.IsInside(johnTransform.position))
                {
                    if (holdingRT && !CarryItem.currentCarryItem)
                    {
                        TryCarry();
                        grabbed = true;
                        
                        // The player is held at the dummy's spot for every frame of the lift.
                        johnTransform.position = johnDummy.transform.position;
                    }

                    if (grabbed && !holdingRT)
                    {
                        Drop();
                    }
                }
                else
                {
                    // Outside the zone, only an unfinished lift is dropped; an item already
                    // carried stays the current carry item.
                    if (grabbed && CarryItem.currentCarryItem != this)
                    {
                        Drop();
                    }
                }
            }
        }

        void TryCarry()
        {
            float dt = Time.deltaTime;
            GetLeftStick(out leftStick.x, out leftStick.y);

            AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(true);
            
            johnDummy.gameObject.SetActive(true);
            
            // Pulling the stick down past -0.2 enters good posture. Only the first such frame
            // resets the lift; later ones keep its value while showing pose 0.
            if (leftStick.y < -0.2f)
            {
                if (!goodPosture)
                {
                    goodPosture = true;
                    carrying = 0f;
                }
                
                johnDummy.SetPose(0);
                return;
            }
            
            if (goodPosture)
            {
                // Example: carrySpeed 2, stick fully up and a 0.016 s frame add 0.032, so the lift
                // fills in about half a second; a stick between -0.2 and 0 lowers it.
                carrying += dt * carrySpeed * leftStick.y;
                carrying = Mathf.Clamp01(carrying);

                johnDummy.LerpPose(0, 1, carrying);

                // The lift completes only once the stick is back near centre; with balancePoint
                // 0.6, a lift of 0.7 completes and 0.5 does not.
                if (Mathf.Abs(leftStick.y) < 0.1f && carrying > balancePoint)
                {
                    johnDummy.gameObject.SetActive(false);
                    AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(false);
                    CarryItem.currentCarryItem = this;

                    if (rb)
                    {
                        rb.velocity = Vector3.zero;
                    }
                }
            }
            else
            {
                johnDummy.SetPose(2);
                carrying = 0f;
            }
        }

        void InHandsUpdate(Transform johnTransform)
        {
            pivot.position = johnTransform.position + Vector3.up;
            GetRightStick(out aimDir.x, out aimDir.y);

            if (aimDir.sqrMagnitude > 0.1f)
            {
                pivot.rotation = Quaternion.LookRotation(aimDir);
            }
            else
            {
                pivot.rotation = johnTransform.rotation;
            }
            
            // Reset here so the next lift starts from the beginning.
            carrying = 0f;
            goodPosture = false;
        }

        void Drop()
        {
            // The shared slot is cleared only if this item holds it, so dropping an unfinished
            // lift never frees another item.
            if (CarryItem.currentCarryItem == this)
            {
                CarryItem.currentCarryItem = null;
            }

            grabbed = false;
            carrying = 0f;
            goodPosture = false;
            
            if (rb)
            {
                rb.isKinematic = false;
                // The item is handed back to physics falling at 1 unit per second; Update freezes
                // it again once it rests on the ground.
                rb.velocity = Vector3.down;
            }
            
            johnDummy.gameObject.SetActive(false);
            AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(false);
        }

        protected bool GetLeftStick(out float horizontalInput, out float verticalInput)
        {
            bool didGet = false;

            didGet |= AppManagerSomerville.singleton.inputControllerManager.currentInputController
                .GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out horizontalInput,
                    InputControllerSomerville.eTrigger.OnHeld);
            didGet |= AppManagerSomerville.singleton.inputControllerManager.currentInputController
                .GetInput(InputControllerSomerville.eControlType.MoveVertical, out verticalInput,
                    InputControllerSomerville.eTrigger.OnHeld);

            // Both stick readers return true only when at least one axis was read and the combined
            // deflection passes 0.01. This one reads the movement axes; the right-stick reader
            // reads the secondary axes.
            return didGet && Mathf.Abs(horizontalInput) + Mathf.Abs(verticalInput) > 0.01f;
        }

        protected bool GetRightStick(out float horizontalInput, out float verticalInput)
        {
            bool didGet = false;

            didGet |= AppManagerSomerville.singleton.inputControllerManager.currentInputController
                .GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out horizontalInput,
                    InputControllerSomerville.eTrigger.OnHeld);
            didGet |= AppManagerSomerville.singleton.inputControllerManager.currentInputController
                .GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out verticalInput,
                    InputControllerSomerville.eTrigger.OnHeld);

            return didGet && Mathf.Abs(horizontalInput) + Mathf.Abs(verticalInput) > 0.01f;
        }
    }
}
