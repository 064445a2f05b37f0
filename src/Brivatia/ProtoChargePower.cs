/*
 * Drives the player's blue and red charge powers and publishes shared state through static fields
 * for other components. Update waits until the game and main player are ready, copies inspector
 * settings into the statics, and then each frame reads each unlocked charge input. It quantizes
 * that input into steps, moves the stored power toward it, and scales a light by the result.
 * Static helpers clear the conduction zone and pool the attraction effect objects parented under
 * magnets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class ProtoChargePower : MonoBehaviour
    {
        [SerializeField] private NamedReference namedRef;
        private Transform parent;

        [SerializeField] private Transform blueFXTransform;
        [SerializeField] private Light blueChargeLight;

        [SerializeField] private GameObject _attractFXPrefab;

        public int _incrementLevels = 4;
        [SerializeField] private float buildUpSpeed = 1;
        [SerializeField] private float decreaseSpeed = 3;
        [SerializeField] private float maxLightIntensity = 10;
        [SerializeField] private float maxLightRange = 2;

        [Header("Blue Power")]
        [SerializeField] private bool _UnlockedBlueOnStart = true;
        [SerializeField] private LineRenderer _blueConnection;
        [SerializeField] private ZoneBase _conductionZone;

        [Header("Red Power")]
        [SerializeField] private bool _UnlockedRedOnStart = false;
        [SerializeField] private Transform redFXTransform;
        [SerializeField] private Light redChargeLight;

        [Header("Debug")]
        [SerializeField] private bool useIncrements = true;
        [SerializeField] private bool useAnalogInputs = true;

        [SerializeField] private BlueChargeTarget _currentBlueChargeTarget;

        /// <summary>
        /// Statics shared by every reader; SetUpStaticVariables fills most of them from this
        /// instance, and OnValidate keeps them synced when inspector values change.
        /// </summary>
        public static BlueChargeTarget currentBlueChargeTarget;
        public static RedChargeTarget currentRedChargeTarget;
        public static float currentBlueChargePower;
        public static float currentRedChargePower;
        public static bool unlockedBlue;
        public static bool unlockedRed;
        public static int incrementLevels;
        public static List<ChargePowerConductor> conductors = new List<ChargePowerConductor>();
        public static ProtoChargePower instance;
        public static Transform bluePower;
        public static Transform redPower;
        public static ZoneBase conductionSource;
        public static ZoneBase conductionZone;
        public static GameObject attractFXPrefab;

        public static List<GameObject> attractFXPool = new List<GameObject>();

        private static bool debugUseIncrements;
        private bool initialized;

        private void Initialize()
        {
            parent = namedRef.GetComponentOnInstance<Transform>();
            SetUpStaticVariables();
            initialized = true;
        }

        private void SetUpStaticVariables()
        {
            instance = this;
            unlockedBlue = _UnlockedBlueOnStart;
            unlockedRed = _UnlockedRedOnStart;
            bluePower = blueFXTransform;
            redPower = redFXTransform;

            debugUseIncrements = useIncrements;
            incrementLevels = _incrementLevels;

            attractFXPrefab = _attractFXPrefab;

            conductionZone = _conductionZone;
        }

        void Update()
        {
            if (!initialized)
            {
                if (AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    Initialize();
                }
                else return;
            }

            float deltaTime = Time.deltaTime;

            if (unlockedBlue)
            {
                ChargePower(deltaTime, InputControllerSomerville.eControlType.ContextActionPrimaryCharge, blueFXTransform, blueChargeLight, ref currentBlueChargePower);
            }
            if(unlockedRed)
            {
                ChargePower(deltaTime, InputControllerSomerville.eControlType.ContextActionSecondaryCharge, redFXTransform, redChargeLight, ref currentRedChargePower);
            }

            _currentBlueChargeTarget = currentBlueChargeTarget;
        }

        /// <summary>
        /// Effect transform snaps to the named parent each frame before the charge updates. In
        /// analog mode power moves toward the quantized input at buildUpSpeed, or at decreaseSpeed
        /// once the input is 0.1 or below. Otherwise it integrates the input as a rate. Either way
        /// it ends clamped to 0..1 and drives the light's intensity and range linearly.
        /// </summary>
        private void ChargePower(float deltaTime, InputControllerSomerville.eControlType input, Transform FXTransform, Light chargeLight, ref float chargePower)
        {
            FXTransform.position = parent.position;
            FXTransform.rotation = parent.rotation;

            float newTarget = 0;
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out newTarget, InputControllerSomerville.eTrigger.OnHeld);

            newTarget = GetClosestIncrement(newTarget);

            if (useAnalogInputs)
            {
                chargePower = Mathf.MoveTowards(chargePower, newTarget, (newTarget > 0.1f ? buildUpSpeed : decreaseSpeed) * deltaTime);
            }
            else
            {
                if (newTarget > .1f)
                {
                    chargePower += buildUpSpeed * newTarget * deltaTime;
                }
                else
                {
                    chargePower -= decreaseSpeed * deltaTime;
                }
            }

            chargePower = Mathf.Clamp01(chargePower);
            chargeLight.intensity = maxLightIntensity * chargePower;
            chargeLight.range = maxLightRange * chargePower;
        }

        /// <summary>
        /// The loop ends only once each disconnect call removes its conductor from conductors; the
        /// zone's shapes are cleared afterwards.
        /// </summary>
        public static void ClearConductionZone()
        {
            while (conductors.Count > 0)
            {
                conductors[0].DisconnectFromPlayerCircuit();
            }

            conductionZone.ClearShapes();
        }

        public static bool InConductionSource()
        {
            if (!conductionSource) return false;

            return conductionSource.IsInside(AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position);
        }

        /// <summary>
        /// Reuses or creates an effect, parents it to the magnet, centres it on the magnet's zone
        /// and scales it uniformly by the magnet's radius.
        /// </summary>
        public static GameObject StartAttractFX(ChargeTargetAttractionField magnet)
        {
            GameObject newMagnetFX = GetPooledItem(attractFXPrefab);

            newMagnetFX.transform.parent = magnet.transform;
            newMagnetFX.transform.position = magnet.zone.transform.position;
            newMagnetFX.transform.localScale = Vector3.one * magnet.radius;

            return newMagnetFX;
        }

        /// <summary>
        /// Deactivating the effect returns it to the pool; reparenting under this instance detaches
        /// it from the magnet.
        /// </summary>
        public static void StopAttractFX(GameObject fx)
        {
            fx.SetActive(false);
            fx.transform.parent = instance.transform;
        }

        /// <summary>
        /// Entries whose objects were destroyed are purged first. The first inactive effect is
        /// reactivated and returned; if none is free, a new one is instantiated at the origin and
        /// added to the pool.
        /// </summary>
        private static GameObject GetPooledItem(GameObject prefab)
        {
            attractFXPool.RemoveAll(item => item == null);
            foreach (GameObject pooledFX in attractFXPool)
            {
                if (!pooledFX.activeSelf)
                {
                    pooledFX.SetActive(true);
                    return pooledFX;
                }
            }

            GameObject newFX = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            attractFXPool.Add(newFX);
            return newFX;
        }

        public static float MinIncrement()
        {
            return 1f / incrementLevels;
        }

        /// <summary>
        /// Snaps up to the next step above the value. For example, with 4 levels the step is 0.25,
        /// so 0.3 gives 0.3 - 0.05 + 0.25 = 0.5 and 1.0 gives 1.25. Zero stays zero, and values
        /// pass through unchanged when increments are off.
        /// </summary>
        public static float GetClosestIncrement(float value)
        {
            if (!debugUseIncrements) return value;
            if (value == 0) return 0;

            float minIncrement = MinIncrement();
            return value - value % minIncrement + minIncrement;
        }

        private void OnValidate()
        {
            SetUpStaticVariables();
        }
    }
}
