/*
 * Scripts a fake stalker through a minecart section as a state machine. After resolving its
 * references, it waits for the minecart to reach the first door. At each stage it then sends the
 * stalker to a watch point to look around, advancing when doors reach their threshold or the
 * minecart enters zones. While it watches, movement by a visible minecart outside safeZone makes
 * it focus on the cart with its spotlight until no movement has been seen for focusTime. The last
 * stages walk two paths with a pause between them, sharing one PathBase.Follower. The look timer,
 * focus flag and look target carry over between watch states without being reset.
 */
using UnityEngine;

namespace brivatia
{
    public class MinecartSectionStalker : MonoBehaviour
    {
        [Space(10)]
        [SerializeField]
        private float focusTime = 3f;
        /// <summary>
        /// Lowers the right-hand look point by this much in stages that pass lookingDown.
        /// </summary>
        [SerializeField]
        private float lookDownOffset = 0.5f;
        /// <summary>
        /// Seconds spent on each glance before switching sides.
        /// </summary>
        [SerializeField]
        private float timeLooking = 3f;
        /// <summary>
        /// Squared distance, so 1 means the cart must move more than 1 unit between checks to count
        /// as movement.
        /// </summary>
        [SerializeField]
        private float movementDetectSqrDist = 1f;
        [SerializeField]
        private float pauseTime = 15f;
        /// <summary>
        /// Resolved through ReferencingUtils in the READY state, together with the other Object
        /// references.
        /// </summary>
        [SerializeField]
        private Object fakeStalkerRef;

        [Space(10)]
        [SerializeField]
        private Object minecartRef;
        [SerializeField]
        private ZoneBase safeZone;

        [SerializeField]
        private ZoneBase nearFirstDoor;
        [SerializeField]
        private Object firstBangDoorRef;

        [SerializeField]
        private ZoneBase nearSlope;

        [SerializeField]
        private ZoneBase nearSecondDoor;
        [SerializeField]
        private Object secondBangDoorRef;
        [SerializeField]
        private ZoneBase pastSecondDoor;

        [Space(10)]
        [SerializeField]
        private Transform arrivingTarget;
        [SerializeField]
        private Transform bridgeTarget;
        [SerializeField]
        private Transform slopeTarget;
        [SerializeField]
        private Transform crankwheelTarget;
        [Space(10)]
        [SerializeField]
        private Transform lookForwardTarget;
        [SerializeField]
        private Transform lookRightTarget;
        [SerializeField]
        private Transform lookLeftTarget;
        [Header ("Round moment")]
        [SerializeField]
        private PathBase roundPath1;
        [SerializeField]
        private PathBase roundPath2;

        private FakeStalker fakeStalker;
        private Transform minecart;
        private CharacterItemInteraction01 firstBangDoor;
        private CharacterItemInteraction01 secondBangDoor;
        private PathBase.Follower follower;

        /// <summary>
        /// While true, the stalker tracks the minecart instead of glancing around.
        /// </summary>
        private bool focused;
        /// <summary>
        /// Whether the minecart was visible at the last check. A visible cart is compared against
        /// lastMinecartPosition only when this was already true.
        /// </summary>
        private bool sawMinecart;
        private float lookTimer;
        private float pauseTimer;
        private Vector3 lastMinecartPosition;
        /// <summary>
        /// Starts at lookForwardTarget and afterwards alternates between the right and left
        /// targets.
        /// </summary>
        private Transform currentLookTarget;

        /// <summary>
        /// ROUND_END and DONE have no case in Update, so nothing runs in them.
        /// </summary>
        private enum State
        {
            READY,
            ARRIVING,
            WATCH_BRIDGE,
            WATCH_SLOPE,
            WATCH_CRANKWHEEL,
            ROUND_PT1,
            ROUND_PAUSE,
            ROUND_PT2,
            ROUND_END,
            DONE
        }

        private State currentState = State.READY;

        private void Update()
        {
            switch (currentState)
            {
                case State.READY:
                    // References are resolved only until the minecart is found. The state stays
                    // READY until the minecart is inside nearFirstDoor.
                    if (AppManagerSomerville.IsGameAndMainPlayerReady && !minecart)
                    {
                        fakeStalker = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<FakeStalker>(fakeStalkerRef, false);
                        minecart = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(minecartRef, false);
                        firstBangDoor = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteraction01>(firstBangDoorRef, false);
                        secondBangDoor = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteraction01>(secondBangDoorRef, false);
                        currentLookTarget = lookForwardTarget;
                        follower = new PathBase.Follower();
                        follower.currentNode = 0;
                    }
                    if (minecart && nearFirstDoor.IsInside(minecart.position))
                    {
                        currentState = State.ARRIVING;
                    }
                    break;
                case State.ARRIVING:
                    DoLookAroundRoutine(arrivingTarget);
                    // Advances once the first door's 0–1 value reaches 0.9.
                    if (firstBangDoor.Get01Value() >= 0.9f)
                    {
                        currentState = State.WATCH_BRIDGE;
                    }
                    break;
                case State.WATCH_BRIDGE:
                    DoLookAroundRoutine(bridgeTarget);
                    if (nearSlope.IsInside(minecart.position))
                    {
                        currentState = State.WATCH_SLOPE;
                    }
                    break;
                case State.WATCH_SLOPE:
                    DoLookAroundRoutine(slopeTarget, true);
                    if (nearSecondDoor.IsInside(minecart.position))
                    {
                        currentState = State.WATCH_CRANKWHEEL;
                    }
                    break;
                case State.WATCH_CRANKWHEEL:
                    DoLookAroundRoutine(crankwheelTarget, true);
                    // Both conditions are required: the second door must be at 0.9 and the cart
                    // must be past it.
                    if (secondBangDoor.Get01Value() >= 0.9f && pastSecondDoor.IsInside(minecart.position))
                    {
                        currentState = State.ROUND_PT1;
                    }
                    break;
                case State.ROUND_PT1:
                    fakeStalker.GoTo(roundPath1.FindBestAimTarget(fakeStalker.transform.position, ref follower, false));
                    // Reaching the last raw path point ends this leg. The node index is reset so
                    // the next path starts from its first node.
                    if (follower.currentNode == roundPath1.RawPathPointTotal() - 1)
                    {
                        pauseTimer = 0;
                        follower.currentNode = 0;
                        currentState = State.ROUND_PAUSE;
                    }
                    break;
                case State.ROUND_PAUSE:
                    // Looks around at its own position, so the stalker stays where the first path
                    // ended.
                    DoLookAroundRoutine(fakeStalker.transform);
                    if (pauseTimer >= pauseTime)
                    {
                        pauseTimer = 0;
                        follower.currentNode = 0;
                        currentState = State.ROUND_PT2;
                    }
                    // The timer is incremented after the check, so leaving takes pauseTime plus
                    // one frame.
                    pauseTimer += Time.deltaTime;
                    break;
                case State.ROUND_PT2:
                    fakeStalker.GoTo(roundPath2.FindBestAimTarget(fakeStalker.transform.position, ref follower, false));
                    if (follower.currentNode == roundPath2.RawPathPointTotal() - 1)
                    {
                        follower.currentNode = 0;
                        currentState = State.ROUND_END;
                    }
                    break;
            }
        }


        /// <summary>
        /// Runs one frame of watching around target. In focus mode the stalker tracks the minecart.
        /// Otherwise it first walks to target facing forward, then glances at the left and right
        /// look points, changing every timeLooking seconds. lookTimer measures time since the last
        /// glance change or, while focused, since the last detected movement.
        /// </summary>
        private void DoLookAroundRoutine(Transform target, bool lookingDown = false)
        {
            if (focused)
            {
                fakeStalker.LookAt(minecart.position);
                if (SawMovement())
                {
                    lookTimer = 0;
                }
                // Focus ends after focusTime seconds with no fresh movement.
                if (lookTimer > focusTime)
                {
                    focused = false;
                    fakeStalker.ToggleSpotlight(false);
                }
            }
            else
            {
                if (fakeStalker.AlignedWith(target))
                {
                    Vector3 lookAtPos = currentLookTarget.position;
                    // Only the right-hand point is lowered.
                    if (lookingDown && currentLookTarget == lookRightTarget)
                    {
                        lookAtPos.y -= lookDownOffset;
                    }
                    fakeStalker.LookAt(lookAtPos);
                    if (lookTimer > timeLooking)
                    {
                        Transform prevTarget = currentLookTarget;
                        // Repeats the coin flip until the side differs from the previous one. The
                        // first flip after lookForwardTarget accepts either side.
                        do 
                        {
                            if (Random.value > 0.5f)
                            {
                                currentLookTarget = lookRightTarget;
                            }
                            else
                            {
                                currentLookTarget = lookLeftTarget;
                            }
                        } 
                        while (currentLookTarget == prevTarget);
                        lookTimer = 0;
                    }
                }
                else
                {
                    // Not yet in position: keep moving and face forward.
                    fakeStalker.GoTo(target);
                    fakeStalker.LookForward();
                }
                // Movement is detected while walking as well as while glancing.
                if (SawMovement())
                {
                    focused = true;
                    fakeStalker.ToggleSpotlight(true);
                    lookTimer = 0;
                }
            }
            lookTimer += Time.deltaTime;
        }

        /// <summary>
        /// Reports movement only when the minecart is visible on consecutive checks and has moved
        /// more than movementDetectSqrDist from the stored position. The first visible check just
        /// records a baseline, and losing sight clears it. Inside safeZone it returns false without
        /// touching any state.
        /// </summary>
        private bool SawMovement()
        {
            if (safeZone.IsInside(minecart.position))
            {
                return false;
            }

            if (fakeStalker.CanSee(minecart.position))
            {
                if (sawMinecart)
                {

                    if ((lastMinecartPosition - minecart.position).sqrMagnitude > movementDetectSqrDist)
                    {
                        // The baseline moves only when movement is detected, so slow motion adds
                        // up. For example, moving 0.6 units per check gives squared gaps of 0.36
                        // and then 1.44, which triggers on the second check.
                        lastMinecartPosition = minecart.position;
                        return true;
                    }
                }
                if (!sawMinecart)
                {
                    lastMinecartPosition = minecart.position;
                }
                sawMinecart = true;
            }
            else
            {
                sawMinecart = false;
            }

            return false;
        }
    }
}
