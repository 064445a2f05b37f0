/*
 * A vehicle that follows a stream's spline, run by a small state machine. UpdateVehiclePosition,
 * called from outside, moves the vehicle while driving and animates it while crashing. Update
 * separately polls two light receivers on every frame after spawn. A high red solidity freezes the
 * vehicle for good, reveals sediment and swaps objects. A low blue solidity toggles objects once,
 * until ResetVehicleToUnmeltedState clears it. While driving, the vehicle kills a player caught in
 * its collider bounds, and it crashes into vehicleAhead when that vehicle is crashing or frozen
 * and less than one vehicle length in front.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class RealityLayersVehicleOnSpline : MonoBehaviour
    {
        public enum eVehicleState { waitingToSpawn, driving, frozenByRed, crashing, stationary }


        public RealityLayersVehicleStream stream;

        [Header("Red power response")]
        public LightReceiver redLightReceiver;
        [Range(0f, 1f)]
        public float redReceiverReactsIfAboveSolidity = 0.2f;
        public List<SedimentChunk> sedimentWhichAppearsAfterRedFlash = new List<SedimentChunk>();
        public List<GameObject> redFlashEnablesObjects = new List<GameObject>();
        public List<GameObject> redFlashDisablesObjects = new List<GameObject>();

        [Header("Blue power response")]
        public LightReceiver blueLightReceiver;
        [Range(0f, 1f)]
        public float blueReceiverReactsIfBelowSolidity = 0.8f;
        public List<GameObject> bluePowerEnablesObjects = new List<GameObject>();
        public List<GameObject> bluePowerDisablesObjects = new List<GameObject>();

        [Header("Sediment")]
        public List<SedimentChunk> sedimentToResetWhenResettingVehicle;

        public Transform crashAnimPivot;
        [Header("Crashing into car in front")]
        public List<GameObject> toDisableWhenCrashed = new List<GameObject>();
        public float delayBeforeDisablingThingsAfterCrash = 3;
        public AnimationCurve placeholderCrashAnim = new AnimationCurve();

        [Header("Death")]
        public float ragdollForceMagnitude = 15f;
        public Vector3 ragdollForceDirection = new Vector3(0f, 0.3f, -1f);
        public GameItemDefinition toRemoveFromInventoryWhenKilled;

        public ParticleSystem wheelVFX;
        [Header("VFX")]
        bool wheelsActive = true;
        public ParticleSystem CrashVFX;
        /// <summary>
        /// Cleared once the crash VFX has been played.
        /// </summary>
        bool crashActive = true;

        eVehicleState _vehicleState;
        public eVehicleState vehicleState
        {
            get { return _vehicleState; }
            // Fires vehicleStateChanged on every assignment, even when the value does not change.
            set
            {
                _vehicleState = value;
                vehicleStateChanged?.Invoke(this, value);
            }
        }
        public RealityLayersVehicleOnSpline vehicleAhead { get; set; }

        /// <summary>
        /// Fraction of the spline length covered. It can briefly exceed 1 before it wraps or the
        /// vehicle stops.
        /// </summary>
        float normalisedDistanceAlongSpline;
        float timeSinceCrash;
        bool disabledObjectsDueToCrash;

        bool hasBeenHitByBluePower;
        float crashAnimDuration;

        Collider deathCollider;
        /// <summary>
        /// The collider's lower z edge from the last player check. Negative infinity means there is
        /// no previous edge.
        /// </summary>
        float minZBoundOnPreviousFrame;
        const float playerRadius = 0.25f;

        public event Action<RealityLayersVehicleOnSpline, eVehicleState> vehicleStateChanged;


        void Start()
        {
            foreach (SedimentChunk subSed in sedimentWhichAppearsAfterRedFlash)
            {
                subSed.disableDrawing = true;
            }

            // The crash animation lasts until the curve's last key time, so the curve needs at
            // least one key.
            crashAnimDuration = placeholderCrashAnim.keys[placeholderCrashAnim.length - 1].time;

            deathCollider = GetComponent<Collider>();
        }

        public void UpdateVehiclePosition()
        {
            switch (vehicleState)
            {
                case eVehicleState.driving:
                    MoveAlongSpline();
                    CheckIfCrashed();
                    break;
                case eVehicleState.crashing:
                    UpdateCrashAnim();
                    break;
            }
        }

        public void Update()
        {
            // Vehicles waiting to spawn ignore both light receivers.
            if (vehicleState != eVehicleState.waitingToSpawn)
            {
                CheckIfHitByBluePower();
                CheckIfHitByRedPower();
            }
        }

        void CheckIfHitByBluePower()
        {
            // Latched by hasBeenHitByBluePower, so the object swap happens once per reset. A
            // frozen vehicle never reacts to blue.
            if (!IsSolidified() && !hasBeenHitByBluePower && blueLightReceiver.solidity < blueReceiverReactsIfBelowSolidity)
            {
                hasBeenHitByBluePower = true;

                foreach (GameObject g in bluePowerEnablesObjects)
                {
                    g.SetActive(true);
                }
                foreach (GameObject g in bluePowerDisablesObjects)
                {
                    g.SetActive(false);
                }

                // Stops the crash VFX only after UpdateCrashAnim has started it.
                if (CrashVFX != null && crashActive == false)
                {
                    CrashVFX.Stop();
                }
            }
        }

        void CheckIfHitByRedPower()
        {
            // Freezing makes IsSolidified true, so this runs once. Frozen vehicles are neither
            // moved nor animated, because UpdateVehiclePosition handles only driving and crashing.
            if (!IsSolidified() && redLightReceiver.solidity > redReceiverReactsIfAboveSolidity)
            {
                vehicleState = eVehicleState.frozenByRed;

                foreach (GameObject g in redFlashEnablesObjects)
                {
                    g.SetActive(true);
                }
                foreach (GameObject g in redFlashDisablesObjects)
                {
                    g.SetActive(false);
                }

                foreach (SedimentChunk subSed in sedimentWhichAppearsAfterRedFlash)
                {
                    subSed.disableDrawing = false;
                }

                deathCollider.enabled = false;

                if (wheelVFX != null && wheelsActive == true)
                {
                    StartCoroutine(DisableWheelVFX());
                }
            }
        }

        void MoveAlongSpline()
        {
            if (stream == null)
            {
                return;
            }

            // normalisedSpeed is a fraction of the spline per second.
            normalisedDistanceAlongSpline += stream.normalisedSpeed * Time.deltaTime;
            if (normalisedDistanceAlongSpline > 1f)
            {
                if (stream.vehiclesShouldLoop)
                {
                    // Keeps the overshoot, so 1.02 wraps to 0.02. The old lower edge is cleared
                    // so that the player check does not stretch across the whole jump.
                    normalisedDistanceAlongSpline -= 1f;
                    ResetVehicleToUnmeltedState();
                    minZBoundOnPreviousFrame = float.NegativeInfinity;
                }
                else
                {
                    // A non-looping vehicle stops, but it is still placed at the spline end this
                    // frame because the distance is capped below.
                    StopMoving();
                }
            }

            float distanceAlongSpline = normalisedDistanceAlongSpline * stream.spline.Length;
            SplineMesh.CurveSample sample = stream.spline.GetSampleAtDistance(Mathf.Min(distanceAlongSpline, stream.spline.Length));
            // The spline sample is in the spline's local space, so it is converted to world space.
            transform.position = stream.spline.transform.TransformPoint(sample.location);
            transform.rotation = stream.spline.transform.rotation * sample.Rotation;

            CheckForPlayerCollision();
        }

        void CheckIfCrashed()
        {
            if (stream == null || vehicleAhead == null)
            {
                return;
            }

            if (vehicleAhead.vehicleState == eVehicleState.crashing || vehicleAhead.vehicleState == eVehicleState.frozenByRed)
            {
                // The vehicle crashes when it is behind the vehicle ahead by less than one vehicle
                // length. With the one ahead at 50 and a length of 4, any distance between 46 and
                // 50 crashes and snaps to 46. Only crashing or frozen vehicles ahead count, so one
                // that has become stationary no longer causes crashes.
                if (vehicleAhead.GetWorldspaceDistanceOnSpline() > GetWorldspaceDistanceOnSpline()
                    && GetWorldspaceDistanceOnSpline() > vehicleAhead.GetWorldspaceDistanceOnSpline() - stream.lengthOfVehicles)
                {
                    vehicleState = eVehicleState.crashing;
                    deathCollider.enabled = false;
                    // Only the stored distance snaps. The crashing state never moves the
                    // transform, so the snap affects later crash checks by vehicles behind, not
                    // where this vehicle is drawn.
                    normalisedDistanceAlongSpline = (vehicleAhead.GetWorldspaceDistanceOnSpline() - stream.lengthOfVehicles) / stream.spline.Length;
                }
            }
        }

        void UpdateCrashAnim()
        {
            timeSinceCrash += Time.deltaTime;

            if (CrashVFX != null && CrashVFX.isPlaying == false && crashActive == true)
            {
                CrashVFX.Play();
                crashActive = false;
            }

            // The curve gives the pivot's x rotation in degrees against time since the crash.
            crashAnimPivot.localEulerAngles = new Vector3(placeholderCrashAnim.Evaluate(timeSinceCrash), 0f, 0f);

            // Runs once, the first frame after the delay.
            if (disabledObjectsDueToCrash == false && timeSinceCrash > delayBeforeDisablingThingsAfterCrash)
            {
                foreach (GameObject g in toDisableWhenCrashed)
                {
                    g.SetActive(false);
                }
                disabledObjectsDueToCrash = true;
            }

            // Becoming stationary ends the crash animation, since UpdateVehiclePosition does
            // nothing in that state.
            if (timeSinceCrash > crashAnimDuration)
            {
                StopMoving();
            }
        }

        public void SetNormalizedPositionOnSpline(float newPosition)
        {
            // Not clamped; MoveAlongSpline wraps or stops values above 1 on its next step.
            normalisedDistanceAlongSpline = newPosition;
        }

        public bool IsSolidified()
        {
            return vehicleState == eVehicleState.frozenByRed;
        }

        float GetWorldspaceDistanceOnSpline()
        {
            return normalisedDistanceAlongSpline * stream.spline.Length;
        }

        public void ResetVehicleToUnmeltedState()
        {
            // Does nothing unless blue power was hit. It sets red solidity to 0 and blue to 1,
            // which with the default thresholds keeps both checks from firing again straight away.
            // The vehicle state is left as it is.
            if (hasBeenHitByBluePower)
            {
                hasBeenHitByBluePower = false;
                redLightReceiver.SetSolidityManually(0f);
                blueLightReceiver.SetSolidityManually(1f);
               foreach (SedimentChunk activeSed in sedimentToResetWhenResettingVehicle)
                {
                    activeSed.RuntimeRefreshDynamicStates();
                }

                foreach (GameObject g in bluePowerEnablesObjects)
                {
                    g.SetActive(false);
                }
                foreach (GameObject g in bluePowerDisablesObjects)
                {
                    g.SetActive(true);
                }
            }
        }

        void StopMoving()
        {
            vehicleState = eVehicleState.stationary;
            if (wheelVFX != null && wheelsActive == true)
            {
                StartCoroutine(DisableWheelVFX());
            }
        }
        public bool HasBeenStopped()
        {
            // Frozen vehicles count as stopped as well as stationary ones.
            return (vehicleState == eVehicleState.stationary || vehicleState == eVehicleState.frozenByRed);
        }

        public void CheckForPlayerCollision()
        {
            EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
            if (player == null || AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied())
            {
                return;
            }

            // Tests only x and z, growing the bounds by playerRadius on each side. The upper z
            // edge reaches back to the previous frame's lower edge, so a box moving toward
            // negative z catches a player it swept past. Example: previous min z 20, bounds now 10
            // to 14, player at 17: 17.25 > 10 and 16.75 < max(14, 20), so the player is hit.
            if (player.transform.position.x + playerRadius > deathCollider.bounds.min.x && player.transform.position.x - playerRadius < deathCollider.bounds.max.x &&
                player.transform.position.z + playerRadius > deathCollider.bounds.min.z && player.transform.position.z - playerRadius < Mathf.Max(deathCollider.bounds.max.z, minZBoundOnPreviousFrame))
            {
                // In the example above this is 17.25 − 10 = 7.25, which puts the player at z 9.75,
                // just beyond the box's lower z face. Max with 0 stops the player from being moved
                // toward positive z.
                float distanceIntoVehicle = player.transform.position.z + playerRadius - deathCollider.bounds.min.z;
                Vector3 newPos = player.transform.position - new Vector3(0f, 0f, Mathf.Max(distanceIntoVehicle, 0f));
                player.OnTeleport(newPos, player.transform.rotation, true, false);
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.inventory.TryRemoveItem(toRemoveFromInventoryWhenKilled.itemID);
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithRagDollImpact(ragdollForceDirection, ragdollForceMagnitude);
            }

            // Stored after every check that gets past the early return, whether or not the player
            // was hit.
            minZBoundOnPreviousFrame = deathCollider.bounds.min.z;
        }
        /// <summary>
        /// The wheel VFX object is turned off 2 seconds after the shutdown starts.
        /// </summary>
        IEnumerator DisableWheelVFX()
        {
            wheelsActive = false;
            yield return new WaitForSeconds(2f);
            wheelVFX.gameObject.SetActive(false);

        }
    }
}
