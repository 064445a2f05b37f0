/*
 * Marks a spot in the scene where an item carrying a PlacementGoalUser can be set down. A
 * candidate is accepted only if it is not this goal's own carrier or anything that carrier is
 * placed on, the goal is free, the candidate's style is allowed, and it sits inside a horizontal
 * radius and facing cone. Connecting records the pairing on both sides, can reparent the item
 * under the goal, links electrical conduits, and fires the transmitter and events. Disconnecting
 * undoes the same steps. Goals register with RegisteredObjectManagerSingleton so
 * PlacementGoalManager can search them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    public class PlacementGoal : RegisteredObject
    {
        [Header("What can be placed here")]
        public List<string> allowedTypes;   // e.g. "batteryshelf"
        /// <summary>
        /// When true, CalcPlacementRotation keeps the user's yaw instead of snapping the item to
        /// this goal's rotation.
        /// </summary>
        public bool allowFreeYawRotation;

        [Header("How big is the aim catchment")]
        public float useRadius = 1.0f;

        [Header("Must we be facing to use?")]
        public float useFacingAngle = 45f;      // degrees

        [Header("Once placed here item is locked in place till picked up again?")]
        public bool locksItemInPlace = true;


        [Header("Are we an electrical conduit")]
        public ElectricalConduit electricalConduit;

        [Header("To stop placing ourselves on our own goal set owner here")]
        public PlacementGoalUser owningGoalUser;

        [Header("Events for responding to connect / disconnect")]
        [Separator]
        public UnityEvent OnConnected;
        public UnityEvent OnDisconnected;

        [AddButton(AddTo.Self)]
        [Tooltip("To transmit 1 when connected and 0 when disconnected")]
        public SceneCommunicatorTransmitter sceneCommunicatorTransmitter;

        /// <summary>
        /// Null while the goal is free; set in OnConnect and cleared in OnDisconnect.
        /// </summary>
        private PlacementGoalUser currentUser;
        /// <summary>
        /// Holds a value only while a locking placement is active, so OnDisconnect can restore the
        /// item's hierarchy.
        /// </summary>
        private Transform oldParent;

        public override bool DoRegister(bool register)
        {
            return RegisteredObjectManagerSingleton<PlacementGoal>.Register(this, register);
        }

        public bool IsInUse => currentUser != null;

        public PlacementGoalUser GetUser()
        {
            return currentUser;
        }

        /// <summary>
        /// Follows the chain goal, owning user, goal that user is placed on, and so on, and returns
        /// true if other appears in it. Example: goal G is owned by user S, S is placed on goal F,
        /// and F is owned by C; IsOnStack(C) steps from S to F and finds C, so C cannot be placed
        /// on G.
        /// </summary>
        public bool IsOnStack(PlacementGoalUser other)
        {
            PlacementGoal goal = this;

            while (goal.owningGoalUser)
            {
                if (goal.owningGoalUser == other)
                {
                    return true;
                }
                else if (goal.owningGoalUser.goalInUse)
                {
                    goal = goal.owningGoalUser.goalInUse;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }


        /// <summary>
        /// Returns false as soon as one gate fails. Otherwise it writes the horizontal squared
        /// distance, which PlacementGoalManager uses to rank candidates; early rejections leave it
        /// at zero.
        /// </summary>
        public virtual bool IsWithinCatchment(PlacementGoalUser user, Vector3 position, Quaternion rotation, bool checkRotation, out float distanceSquared)
        {
            distanceSquared = 0.0f;
            if (IsOnStack(user))
            {
                return false;
            }

            if (currentUser != null)
            {
                return false;
            }

            // make sure what we are trying to connect to is what we want
            if (!allowedTypes.Contains(user.style))
            {
                return false;
            }

            // The vertical part is dropped so distance and angle are judged in the ground plane.
            // Example: an offset of (0.6, 5, 0.8) gives 1.0, which passes the default radius of 1.
            Vector3 adjustedPos = new Vector3(position.x - transform.position.x, 0.0f, position.z - transform.position.z);
            
            distanceSquared = adjustedPos.sqrMagnitude;

            if (distanceSquared <= (useRadius * useRadius))
            {
                if (useFacingAngle <= 0.0f)
                {
                    return true;
                }
                else
                {
                    // Without a rotation check the cone widens to 90 degrees, so any heading with
                    // some component toward the goal passes; -adjustedPos points from the user to
                    // the goal.
                    float useAngle = checkRotation ? useFacingAngle : 90.0f;
                    if (Mathf.Abs(Vector3.SignedAngle(rotation * Vector3.forward, -adjustedPos, Vector3.up)) <= useAngle)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Connects only when free and disconnects only when occupied, so repeated calls with the
        /// same flag do nothing.
        /// </summary>
        public void OnUse(PlacementGoalUser user, bool wantsToUse)
        {
            if (wantsToUse)
            {
                if (currentUser == null)
                {
                    OnConnect(user);
                }
            }
            else
            {
                // disconnect from whatever we are connected to
                if (currentUser != null)
                {
                    // Reparenting and the goalInUse reset act on currentUser, while the conduit to
                    // unlink is looked up on the passed user.
                    OnDisconnect(user);
                }
            }
        }

        public Quaternion CalcPlacementRotation(PlacementGoalUser user)
        {
            if (!allowFreeYawRotation)
            {
                // no yaw rotation override the user's rotation to match this goal.
                return transform.rotation;
            }

            // extract the user's yaw and use that as the placement rotation
            float yaw = user.transform.rotation.eulerAngles.y;
            // Example: a user with euler angles (20, 135, 5) yields a pure 135 degree turn about
            // world up, with pitch and roll dropped.
            return Quaternion.AngleAxis(yaw, Vector3.up);
        }

        private void OnConnect(PlacementGoalUser user)
        {
            currentUser = user;
            // Setting goalInUse on the user is what lets IsOnStack follow placements upward.
            currentUser.goalInUse = this;

            if (locksItemInPlace)
            {
                oldParent = user.OwningTransform.parent;
                // SetParent with one argument keeps the world pose, so the item stays where it is
                // but now moves with the goal.
                user.OwningTransform.SetParent(transform);
            }

            if (electricalConduit)
            {
                ElectricalConduit currentConduit = user.GetComponentInChildren<ElectricalConduit>();
                if (currentConduit)
                {
                    // A link is made only when the user has a conduit somewhere beneath it.
                    electricalConduit.SetConnection(true, currentConduit, false);
                }
            }

            if (sceneCommunicatorTransmitter)
            {
                sceneCommunicatorTransmitter.OnTransmit(1.0f);
            }

            OnConnected.Invoke();
        }

        private void OnDisconnect(PlacementGoalUser user)
        {
            if (locksItemInPlace)
            {
                // restore the item's previous parent
                currentUser.OwningTransform.SetParent(oldParent);
                oldParent = null;
            }

            // These are cleared after the reparent because that step still reads currentUser.
            currentUser.goalInUse = null;
            currentUser = null;

            if (electricalConduit)
            {
                ElectricalConduit currentConduit = user.GetComponentInChildren<ElectricalConduit>();
                if (currentConduit)
                {
                    electricalConduit.SetConnection(false, currentConduit, false);
                }
            }

            if (sceneCommunicatorTransmitter)
            {
                sceneCommunicatorTransmitter.OnTransmit(0.0f);
            }

            OnDisconnected.Invoke();
        }
    }
}
