/*
 * Moves a loop of vehicles along a spline: StartSpawningVehicles runs a coroutine that creates
 * prefab copies or enables premade vehicles, links each to the previous one as vehicleAhead and
 * closes the chain into a ring. Vehicles are either placed evenly at once or released one by one
 * so they spread across one lap. Update then moves every vehicle each frame until all report
 * stopped, after which it stops and enables the listed objects. StopSpawningAndLooping clears a
 * flag that ends the spawn loop early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RealityLayersVehicleStream : MonoBehaviour
    {
        /// <summary>
        /// Fraction of the spline covered per second; example: speed 37 on a 370-unit spline gives
        /// 0.1.
        /// </summary>
        public float normalisedSpeed { get; private set; }
        [Header("Movement")]
        public SplineMesh.Spline spline;
        public float speed = 37;

        public float lengthOfVehicles = 4;

        [Header("Spawning")]
        public eSpawnStyle spawnVehicleStyle;

        [ConditionalHide("spawnVehicleStyle", 0, 1)]
        public int numberOfVehiclesToSpawn = 8;
        [ConditionalHide("spawnVehicleStyle", 0, 1)]
        public RealityLayersVehicleOnSpline vehiclePrefabToSpawn;

        public List<RealityLayersVehicleOnSpline> optionalVehiclesToEnableInsteadOfSpawning = new List<RealityLayersVehicleOnSpline>();

        [Header("After vehicles stopped")]
        public List<GameObject> enableWhenAllVehiclesStopped = new List<GameObject>();

        public bool vehiclesShouldLoop { get; private set; } = true;

        bool finishedSpawningVehicles;

        private List<RealityLayersVehicleOnSpline> vehicleList = new List<RealityLayersVehicleOnSpline>();
        private Coroutine spawnVehiclesCoroutine;
        private bool startedSpawningVehicles;
        private bool vehiclesShouldUpdatePosition;

        private void Start()
        {
            if(spline)
            {
                normalisedSpeed = speed / spline.Length;
            }
        }

        public void StartSpawningVehicles()
        {
            vehiclesShouldUpdatePosition = true;
            // A second call starts another coroutine, but it exits at once because
            // startedSpawningVehicles is already set.
            spawnVehiclesCoroutine = StartCoroutine(SpawnVehiclesCoroutine());
        }

        public void StopSpawningAndLooping()
        {
            vehiclesShouldLoop = false;
        }

        private IEnumerator SpawnVehiclesCoroutine()
        {
            if (startedSpawningVehicles) yield break;
            startedSpawningVehicles = true;

            // Premade style uses the size of the premade list; the other styles use
            // numberOfVehiclesToSpawn.
            int numberOfVehiclesNeeded = spawnVehicleStyle == eSpawnStyle.usePremadeVehiclesInsteadOfSpawning ?
                optionalVehiclesToEnableInsteadOfSpawning.Count : numberOfVehiclesToSpawn;

            // A prefab is only required for the styles that spawn vehicles.
            if((vehiclePrefabToSpawn || spawnVehicleStyle == eSpawnStyle.usePremadeVehiclesInsteadOfSpawning) && numberOfVehiclesNeeded > 0)
            {
                // Seconds for one lap. Example: length 370 at speed 37 takes 10 s; with 8 vehicles
                // each is released 1.25 s apart and spaced 0.125 of the spline.
                float splineLengthRelatedToSpeed = spline.Length / speed;

                float delayBetweenEachSpawn = splineLengthRelatedToSpeed / numberOfVehiclesNeeded;
                float spaceBetweenEachVehicle = 1 / (float)numberOfVehiclesNeeded;

                RealityLayersVehicleOnSpline firstVehicleInstantiated = null;
                RealityLayersVehicleOnSpline lastVehicleInstantiated = null;
                RealityLayersVehicleOnSpline newestVehicle = null;

                // Counts down, so premade vehicles are taken from the end of the list first.
                for (int i = numberOfVehiclesNeeded; i > 0; i--)
                {
                    if (spawnVehicleStyle == eSpawnStyle.usePremadeVehiclesInsteadOfSpawning)
                    {
                        newestVehicle = optionalVehiclesToEnableInsteadOfSpawning[i - 1];
                    }
                    else
                    {
                        newestVehicle = Instantiate(vehiclePrefabToSpawn);
                        // Suffix numbers run from 0 for the first spawned vehicle.
                        newestVehicle.gameObject.name += " (" + (numberOfVehiclesNeeded - i) + ")";
                    }


                    newestVehicle.stream = this;
                    newestVehicle.gameObject.SetActive(true);
                    newestVehicle.vehicleState = RealityLayersVehicleOnSpline.eVehicleState.driving;
                    vehicleList.Add(newestVehicle);

                    if(firstVehicleInstantiated == null)
                    {
                        firstVehicleInstantiated = newestVehicle;
                    }
                    else
                    {
                        // Each new vehicle follows the one added just before it.
                        newestVehicle.vehicleAhead = lastVehicleInstantiated;
                    }

                    if (spawnVehicleStyle == eSpawnStyle.spawnSimultaneously)
                    {
                        // With 8 vehicles, i runs 8 down to 1, so positions run from 1.0 down to
                        // 0.125 in steps of 0.125.
                        newestVehicle.SetNormalizedPositionOnSpline(spaceBetweenEachVehicle * i);
                    }
                    else if (spawnVehicleStyle == eSpawnStyle.spawnOneAtATime
                        || spawnVehicleStyle == eSpawnStyle.usePremadeVehiclesInsteadOfSpawning)
                    {
                        // In these styles no position is set here; the wait spaces the vehicles in
                        // time instead.
                        yield return new WaitForSeconds(delayBetweenEachSpawn);
                    }

                    lastVehicleInstantiated = newestVehicle;

                    if (!vehiclesShouldLoop)
                    {
                        // Checked after adding, so at least one vehicle is always added before an
                        // early stop.
                        break;
                    }
                }

                if(firstVehicleInstantiated != null)
                {
                    // Closes the ring: the first vehicle follows the last one added; with a single
                    // vehicle it follows itself.
                    firstVehicleInstantiated.vehicleAhead = vehicleList[vehicleList.Count - 1];
                }
            }

            finishedSpawningVehicles = true;
        }

        private void Update()
        {
            // Does nothing until the coroutine has started.
            if (!startedSpawningVehicles) return;

            if(vehiclesShouldUpdatePosition)
            {
                bool allVehiclesHaveStopped = true;

                foreach(RealityLayersVehicleOnSpline v in vehicleList)
                {
                    v.UpdateVehiclePosition();
                    // Every vehicle is still updated after one is found still moving; the flag
                    // only records the result.
                    if (!v.HasBeenStopped()) allVehiclesHaveStopped = false;
                }

                // If no vehicles were added, the check passes on the first frame and the objects
                // are enabled at once.
                if(allVehiclesHaveStopped)
                {
                    vehiclesShouldUpdatePosition = false;
                    foreach(GameObject g in enableWhenAllVehiclesStopped)
                    {
                        g.SetActive(true);
                    }
                }
            }
        }

        public enum eSpawnStyle
        {
            spawnOneAtATime,
            spawnSimultaneously,
            usePremadeVehiclesInsteadOfSpawning
        }

        /// <summary>
        /// Recomputes normalisedSpeed in the editor when speed or spline changes.
        /// </summary>
        private void OnValidate()
        {
            if (spline)
            {
                normalisedSpeed = speed / spline.Length;
            }
        }
    }
}
