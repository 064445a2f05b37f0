/*
 * Lets the player pick up, hold and drop or throw an item. Update settles the item once it rests
 * on the ground and turns the grab input into a grabbing flag. It then starts a carry when the
 * player is in the zone and no item is held, and either keeps the item at the player's arm or
 * releases it. The static currentCarryItem is one slot shared by all carried items, so only one
 * can be held at a time.
 */
using UnityEngine;

namespace brivatia {
    public class CarryItem : SpawnableItem
    {
        public delegate void ImpactEvent();
        public event ImpactEvent OnImpact;

        [SerializeField] Transform pivot = default;
        [SerializeField] protected Rigidbody rb = default;
        public ZoneBase zone;

        [SerializeField] bool needButtonHeld;

        [SerializeField] bool canBeAimed;
        [SerializeField, ConditionalHide(nameof(canBeAimed))] float aimDist = 0.6f;
        [SerializeField, ConditionalHide(nameof(canBeAimed))] float launchForce = 5f;

        [SerializeField] NamedReference playerArmRef = default;
        [SerializeField] LayerMask groundLayer = default;
        [SerializeField] float groundCheckRadius = 0.2f;

        /// <summary>
        /// Shared by all CarryItem instances and also read and written by HeavyCarryItem; null
        /// means nothing is carried.
        /// </summary>
        public static SpawnableItem currentCarryItem;

        Transform playerArm;
        Vector3 aimDir;

        bool impactCalled = false;
        bool grabbing;

        void Update()
        {
            // Only a free item reaches this block, since a carried item is kept kinematic; once it
            // touches the ground layer with squared speed under 0.01 it is frozen as kinematic.
            if (rb && !rb.isKinematic && Physics.CheckSphere(transform.position, groundCheckRadius, groundLayer))
            {
                if (rb.velocity.sqrMagnitude < 0.01f)
                {
                    rb.isKinematic = true;
                }

                // OnImpact fires at most once per carry, when the item touches ground still moving
                // faster than about 0.63 (squared speed 0.4); TryCarry re-arms it.
                if(OnImpact != null && !impactCalled)
                {
                    if (rb.velocity.sqrMagnitude > 0.4f)
                    {
                        OnImpact();
                        impactCalled = true;
                    }
                }
            }

            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                Transform johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;

                if (needButtonHeld)
                {
                    grabbing = GetGrabInput(InputControllerSomerville.eTrigger.OnHeld);
                }
                else
                {
                    // In toggle mode each press flips this item's own flag, and every CarryItem
                    // instance reads the same press.
                    if (GetGrabInput(InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                    {
                        grabbing = !grabbing;
                    }
                }

                if (grabbing && !currentCarryItem && zone.IsInside(johnTransform.position))
                {
                    TryCarry();
                }

                if (currentCarryItem == this)
                {
                    if (grabbing)
                    {
                        InHandsUpdate(johnTransform);
                    }
                    else
                    {
                        Release();
                    }
                }

            }

        }

        void InHandsUpdate(Transform johnTransform)
        {
            // Stick axes map to x and y; aimDir.z is never set, so it stays zero.
            GetRightStick(out aimDir.x, out aimDir.y);

            if (rb)
            {
                rb.isKinematic = true;
            }

            if (!playerArm)
            {
                playerArm = playerArmRef.GetComponentOnInstance<Transform>(false);
            }

            pivot.position = playerArm.position;

            if (aimDir.sqrMagnitude > 0.1f)
            {
                pivot.rotation = Quaternion.LookRotation(aimDir);
            }
            else
            {
                pivot.rotation = johnTransform.rotation;
            }

            if (canBeAimed)
            {
                pivot.position += aimDir * aimDist;
            }
        }

        protected virtual void TryCarry()
        {
            currentCarryItem = this;
            impactCalled = false;

            if (rb)
            {
                rb.velocity = Vector3.zero;
            }
        }

        public virtual void Release()
        {
            currentCarryItem = null;

            if (rb)
            {
                rb.isKinematic = false;

                // A stick shorter than about 0.32 (squared 0.1) counts as no aim, so the item just
                // drops at 1 unit per second. Otherwise it is thrown, e.g. aimDir (1,0,0) with
                // launchForce 5 gives 5 units per second.
                if (!canBeAimed || aimDir.sqrMagnitude < 0.1f)
                {
                    rb.velocity = Vector3.down;
                    return;
                }

                rb.velocity = aimDir * launchForce;

            }
        }

        bool GetGrabInput(InputControllerSomerville.eTrigger triggerType)
        {
            return AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionA, triggerType);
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

            // True only when at least one axis was read and the combined deflection passes 0.01;
            // InHandsUpdate uses only the out values.
            return didGet && Mathf.Abs(horizontalInput) + Mathf.Abs(verticalInput) > 0.01f;
        }
    }
}
