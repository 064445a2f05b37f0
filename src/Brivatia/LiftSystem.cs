/*
 * Moves `liftParent` between the transforms in `floors`. `desiredFloor` is set through `OnReceive`
 * (a 0..1 value), the up/down requests or the inspector. When it differs from `currentFloor` while
 * idle, `OnUpdate` starts a trip and then steps it with an ease-in-out blend each call until
 * arrival. During play the first real update waits for game readiness plus several calls, then
 * transmits the start floor to linked receivers. The motion visuals are toggled to match the
 * travelling state on every update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;

namespace brivatia
{
    [ExecuteInEditMode]
    public class LiftSystem : SceneCommunicatorReceiver
    {
        public enum eLiftMode
        {
            None,
            Stationary,
            GoingToFloor,
        }

        /// <summary>
        /// True from the update that starts a trip until arrival or `DebugKillTravel`.
        /// </summary>
        public bool IsTravellingToFloor
        {
            get
            {
                return travellingToFloor;
            }
        }



        [Header("Should we also initialise any levers that control us to be on the same floor?")]
        public bool transmitStartFloorToReceivers = true;
        [Header("Floor to start on")]
        public int currentFloor;
        /// <summary>
        /// Clamped to `[0, floors.Count - 1]` on every update before use.
        /// </summary>
        public int desiredFloor;
        [Header("Add transforms representing each floor here")]
        public List<Transform> floors;
        /// <summary>
        /// Used only when `timePerFloor` is zero or negative.
        /// </summary>
        public float liftSpeed;
        [Header("Choose a speed or a time between floors to dictate the time lift takes to arrive")]
        public float timePerFloor = 1f;
        public GameObject liftParent;
        [Header("Any visuals to show/hide when lift is moving?")]
        public GameObject enableWhenLiftInMotion;
        public GameObject disableWhenLiftInMotion;

        bool travellingToFloor;
        float travelPeriod;
        float travelTimer;

        int fromFloor = -1;
        int toFloor = -1;
        /// <summary>
        /// Countdown consumed only once the game is ready: calls 1–3 return early and the fourth
        /// runs `Initialise` and continues.
        /// </summary>
        int initialiseWhenGameReady = 4;

        /// <summary>
        /// Sends the floor as a fraction of the top index, the inverse of `OnReceive`: with 5
        /// floors, floor 2 sends 2/4 = 0.5.
        /// </summary>
        void Initialise()
        {
            if (transmitStartFloorToReceivers && !string.IsNullOrEmpty(id))
            {
                SceneCommunicatorManager.Transmit(id, desiredFloor / (floors.Count - 1f), this.gameObject);
            }
        }

        /// <summary>
        /// Linear progress is capped at 1 once the timer passes the period, then eased. Position is
        /// blended linearly between the two floor transforms and rotation with `Quaternion.Lerp`.
        /// Arrival is detected when the eased value equals exactly 1, which then sets
        /// `currentFloor`. Example: period 2 s with the timer at 1 s gives 0.5 before easing.
        /// </summary>
        void UpdateTravel(float elapsed)
        {
            if (travellingToFloor)
            {
                travelTimer += elapsed;
                float realTime = travelTimer < travelPeriod ? travelTimer / travelPeriod : 1f;
                realTime = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, realTime);

                Vector3 fromPos = floors[fromFloor].position;
                Vector3 toPos = floors[toFloor].position;

                Quaternion fromRot = floors[fromFloor].rotation;
                Quaternion toRot = floors[toFloor].rotation;

                Vector3 currentPosition = ((toPos - fromPos) * realTime) + fromPos;
                Quaternion currentRot = Quaternion.Lerp(fromRot, toRot, realTime);

                SetLiftPosition(currentPosition, currentRot);

                if (realTime == 1f)
                {
                    currentFloor = toFloor;
                    travellingToFloor = false;
                }
            }
        }

        public override void OnUpdate(float elapsed)
        {
            if (Application.isPlaying)
            {
                if (!AppManagerSomerville.IsGameReady)
                {
                    return;
                }
                if (initialiseWhenGameReady > 0)
                {
                    initialiseWhenGameReady -= 1;
                    if (initialiseWhenGameReady > 0)
                    {
                        return;
                    }
                    else
                    {
                        Initialise();
                    }
                }
            }
            // Clamping here keeps every `floors` index below valid, in edit mode as well as play.
            currentFloor = Mathf.Clamp(currentFloor, 0, floors.Count - 1);
            desiredFloor = Mathf.Clamp(desiredFloor, 0, floors.Count - 1);

            // A trip starts only when idle and fixes `toFloor`, so changes to `desiredFloor`
            // during travel are not picked up until arrival.
            if (!travellingToFloor)
            {
                if (desiredFloor != currentFloor)
                {
                    travellingToFloor = true;
                    toFloor = desiredFloor;
                    fromFloor = currentFloor;

                    Vector3 distanceToTravel = floors[toFloor].position - floors[fromFloor].position;
                    float realDistance = distanceToTravel.magnitude;

                    if (timePerFloor > 0)
                    {
                        // Time scales with floors crossed, not distance: floor 0 to 3 at 1 s per
                        // floor takes 3 s.
                        travelPeriod = Mathf.Abs(toFloor - fromFloor) * timePerFloor;
                    }
                    else
                    {
                        // Speed in units per second: 10 units at speed 2 takes 5 s.
                        travelPeriod = realDistance / liftSpeed;
                    }
                    // The starting update only sets up the trip; the lift first moves on the next
                    // update.
                    travelTimer = 0;
                }
            }
            else
            {
                UpdateTravel(elapsed);
            }

            // `SetActive` is called only when the active state differs from `travellingToFloor`.
            if (((enableWhenLiftInMotion) && (enableWhenLiftInMotion.activeSelf != (travellingToFloor))) )
            {
                enableWhenLiftInMotion.SetActive(travellingToFloor);
            }
            if ((disableWhenLiftInMotion) && (disableWhenLiftInMotion.activeSelf == (travellingToFloor)))
            {
                disableWhenLiftInMotion.SetActive(!travellingToFloor);
            }
        }

        private void SetLiftPosition(Vector3 position, Quaternion rotation)
        {
            if (liftParent)
            {
                liftParent.transform.position = position;
                liftParent.transform.rotation = rotation;
            }
        }

        /// <summary>
        /// Accepted only when `desiredFloor` already equals `currentFloor` and a floor exists
        /// above. Returns whether the target was changed.
        /// </summary>
        public virtual bool OnRequestNextFloorUp()
        {
            if (currentFloor == desiredFloor)
            {
                if (desiredFloor < floors.Count - 1)
                {
                    desiredFloor += 1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of the up request, refused at floor 0.
        /// </summary>
        public virtual bool OnRequestNextFloorDown()
        {
            if (currentFloor == desiredFloor)
            {
                if (desiredFloor > 0)
                {
                    desiredFloor -= 1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps 0..1 to the nearest floor: with 5 floors, 0.6 gives round(2.4) = 2. Out-of-range
        /// values are clamped by the next update.
        /// </summary>
        public override bool OnReceive(float data)
        {
            desiredFloor = Mathf.RoundToInt(data * (floors.Count - 1));
            return true;
        }

        /// <summary>
        /// Ends a trip at once and snaps to `desiredFloor`, which may differ from the trip's
        /// `toFloor` if it was changed in transit.
        /// </summary>
        public void DebugKillTravel()
        {
            if(travellingToFloor)
            {
                travellingToFloor = false;
                currentFloor = desiredFloor;
                SetLiftPosition(floors[currentFloor].position, floors[currentFloor].rotation);
            }
        }
    }
}
