/*
 * Emits pooled copies of a prefab over time, and drives what those copies do once they are live.
 * The emitter class owns the active and spare lists. Each emitted object keeps a back-reference to
 * its emitter and hands itself back through it; the spline traveller and the sediment component
 * both end their run that way. The traveller advances a normalised distance along a spline and
 * fires per-entry coroutine actions at set thresholds, and on reset it undoes them in reverse
 * order. The glowing object eases three colour channels and blends them by per-component maximum
 * into its own copy of a material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace brivatia {
    /// <summary>
    /// Plain serialisable class rather than a component, so its owner must call
    /// UpdateConstantStream each frame for timed emission.
    /// </summary>
    [System.Serializable]
    public class ResistanceBaseEmitObjectsOverTime {
        /// <summary>
        /// Added to each object's OnProgress when that object is emitted. Delegates are immutable,
        /// so reassigning this field later does not reach objects already emitted until they are
        /// emitted again.
        /// </summary>
        public UnityAction OnEmittedObjectProgress;

        /// <summary>
        /// Caps how many objects may be active at the same moment, not how many are ever
        /// instantiated. Zero or a negative value means no cap.
        /// </summary>
        public int maxNumberOfObjects;

        /// <summary>
        /// Counts scaled seconds since the last timed emission, and is set back to 0 each time one
        /// happens.
        /// </summary>
        public float timeSinceEmittedSomethingInConstantStream { get; private set; }

        private List<ResistanceBaseEmittedObject> activeEmittedObjects = new List<ResistanceBaseEmittedObject>();
        private List<ResistanceBaseEmittedObject> spareObjectPool = new List<ResistanceBaseEmittedObject>();
        /// <summary>
        /// Spline travellers add themselves when they pass the end and remove themselves when
        /// hidden. This class only stores the list.
        /// </summary>
        private List<ResistanceBaseSplineTraveller> activeSplineTravellersWhichReachedEnd = new List<ResistanceBaseSplineTraveller>();

        private ResistanceBaseEmittedObject toInstantiate;
        private Vector2 frequencyRange;
        /// <summary>
        /// Measured in emissions per scaled second. It starts at the top of the range and is
        /// re-rolled between x and y after every timed emission.
        /// </summary>
        private float currentFrequency;
        private GameObject parentForEmittedObjects;
        private Transform spawnPoint;

        /// <summary>
        /// Reads obj.name, so obj must not be null. Every construction also creates a new, empty
        /// parent GameObject in the scene.
        /// </summary>
        public ResistanceBaseEmitObjectsOverTime(ResistanceBaseEmittedObject obj, Vector2 newFrequencyRange, Transform newSpawnPoint = null, int maxNumberOfObjectsAtOnce = -1) {
            toInstantiate = obj;
            frequencyRange = newFrequencyRange;
            currentFrequency = newFrequencyRange.y;
            maxNumberOfObjects = maxNumberOfObjectsAtOnce;
            parentForEmittedObjects = new GameObject("Parent for instantiated '" + obj.name + "'");
            if (newSpawnPoint) { spawnPoint = newSpawnPoint; }
        }

        /// <summary>
        /// Emits at most once per call, even when several intervals have passed. For example, with
        /// currentFrequency 2 and a multiplier of 1.5 the interval is 1/3 s, and the first call
        /// whose timer exceeds 0.333 emits. The timer keeps running while the multiplier is not
        /// positive or the cap is full, so emission happens on the first call after either
        /// condition clears.
        /// </summary>
        public void UpdateConstantStream(float frequencyMultiplier) {
            if (frequencyMultiplier > 0) {
                if (maxNumberOfObjects <= 0 || maxNumberOfObjects > activeEmittedObjects.Count) {
                    // A product of zero gives an infinite interval in float division, so the timer
                    // can never exceed it.
                    float timeBetweenEmittingObjects = 1.0f / (currentFrequency * frequencyMultiplier);
                    if (timeSinceEmittedSomethingInConstantStream > timeBetweenEmittingObjects) {
                        EmitInstantly();
                        timeSinceEmittedSomethingInConstantStream = 0;
                        currentFrequency = Random.Range(frequencyRange.x, frequencyRange.y);
                    }
                }
            }
            timeSinceEmittedSomethingInConstantStream += ResistanceCannonSpeedManager.ScaledDeltaTime();
        }
        
        /// <summary>
        /// Returns null when the cap is full. Otherwise it prefers a pooled object over a new
        /// instance, and gives back the object it just activated.
        /// </summary>
        public ResistanceBaseEmittedObject EmitInstantly() {
            if (maxNumberOfObjects <= 0 || maxNumberOfObjects > activeEmittedObjects.Count) {
                ResistanceBaseEmittedObject emittedObjectInstance;
                //Try getting an object from the pool
                if (spareObjectPool.Count > 0) {
                    // Takes the first spare object and activates it before removing it from the
                    // pool.
                    emittedObjectInstance = spareObjectPool[0];
                    emittedObjectInstance.gameObject.SetActive(true);
                    spareObjectPool.Remove(emittedObjectInstance);
                } else {
                    //Otherwise instantiate a new one
                    emittedObjectInstance = Object.Instantiate(toInstantiate);
                    emittedObjectInstance.transform.parent = parentForEmittedObjects.transform;
                }
            
                //Initialise the object
                emittedObjectInstance.emitter = this;
                emittedObjectInstance.gameObject.SetActive(true);
                // Removing the handler before adding it keeps a reused object from collecting the
                // same handler twice.
                emittedObjectInstance.OnProgress -= this.OnEmittedObjectProgress;
                emittedObjectInstance.OnProgress += this.OnEmittedObjectProgress;
            
                //Add instance to list of active emitted objects
                activeEmittedObjects.Add(emittedObjectInstance);

                //If we have a fixed spawn point, position the new object directly on it
                if (spawnPoint) { emittedObjectInstance.transform.SetPositionAndRotation(spawnPoint.position, spawnPoint.rotation); }
                
                return emittedObjectInstance;
            }
            return null;
        }

        /// <summary>
        /// The Contains checks make a repeated return harmless: the object is listed in the pool
        /// once and no longer counts as active.
        /// </summary>
        public void ReturnToPool(ResistanceBaseEmittedObject obj) {
            if (!spareObjectPool.Contains(obj)) { spareObjectPool.Add(obj); }
            if (activeEmittedObjects.Contains(obj)) { activeEmittedObjects.Remove(obj); }
            obj.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the live list itself, so changes made by the caller change what the cap counts.
        /// </summary>
        public List<ResistanceBaseEmittedObject> GetListOfActiveEmittedObjects() { return activeEmittedObjects; }

        /// <summary>
        /// Also the live list. Travellers add themselves to it and remove themselves through this
        /// getter.
        /// </summary>
        public List<ResistanceBaseSplineTraveller> GetActiveSplineTravellersWhichReachedEnd() { return activeSplineTravellersWhichReachedEnd; }
    }

    /// <summary>
    /// Component on each pooled instance that links it to the emitter that created it.
    /// </summary>
    public class ResistanceBaseEmittedObject : MonoBehaviour {
        public ResistanceBaseEmitObjectsOverTime emitter { get; set; }
        
        /// <summary>
        /// Raised by TriggerProgressEvent, which is called each frame while sediment melts and by
        /// the traveller's TriggerProgressEvent action.
        /// </summary>
        public UnityAction OnProgress;
        public UnityAction OnReturnedToPool;
        
        private ResistanceBaseSplineTraveller optionalSplineTravellerComponent;

        private void Awake() {
            optionalSplineTravellerComponent = GetComponent<ResistanceBaseSplineTraveller>();
        }

        public void TriggerProgressEvent() {
            if (OnProgress != null) { OnProgress.Invoke(); }
        }
        
        /// <summary>
        /// Does nothing without an emitter, as for an object that never went through EmitInstantly.
        /// The object is then not deactivated and OnReturnedToPool is not raised.
        /// </summary>
        public void ReturnToPool() {
            if (emitter != null) {
                emitter.ReturnToPool(this);
                if (OnReturnedToPool != null) { OnReturnedToPool.Invoke(); }
            }
        }

        /// <summary>
        /// Re-queries when the cache is empty, which covers calls made before Awake has run, such
        /// as on an object that has never been active.
        /// </summary>
        public ResistanceBaseSplineTraveller GetSplineTraveller() {
            if (!optionalSplineTravellerComponent) { optionalSplineTravellerComponent = GetComponent<ResistanceBaseSplineTraveller>(); }
            return optionalSplineTravellerComponent;
        }
    }
    
    /// <summary>
    /// Both required components are fetched in Awake and used without null checks in Update and
    /// ResetAndHide.
    /// </summary>
    [RequireComponent(typeof(ResistanceBaseEmittedObject))]
    [RequireComponent(typeof(ResistanceBaseGlowingObject))]
    public class ResistanceBaseEmittedSediment : MonoBehaviour {
        public enum eSedimentType {
            AwaitingMelt,
            FallingLiquid,
            AwaitingPurpleCharge
        }

        /// <summary>
        /// Only AwaitingMelt has any behaviour in this class.
        /// </summary>
        public eSedimentType sedimentType;
        /// <summary>
        /// Uses a strict greater-than, so it must stay below 1: SmoothDamp toward the target of 1
        /// never goes above 1. The default 0.9 is passed after about four seconds of melting at
        /// the default charge time of 2.
        /// </summary>
        [Range(0,1)] public float changeStateWhenChargeReaches = 0.9f;

        /// <summary>
        /// Leaving this unset turns off the melt check completely.
        /// </summary>
        public ZoneBase canBeAffectedWhenInZone;

        [Space(20)] 
        public bool useGravityWhenRigidbodyIsInControl;
        /// <summary>
        /// Applied as a force along the negative up axis of gravityLocalSpace, which must be set
        /// whenever the flag is on and the rigidbody is dynamic.
        /// </summary>
        public float gravityWhenRigidbodyIsInControl;
        public Transform gravityLocalSpace;
        
        [Space(30)]
        public PrototypeResistanceBaseCannonGameplay03 resistanceBaseLaunchController;

        private ResistanceBaseGlowingObject glowScript;
        private ResistanceBaseEmittedObject emittedObjectComponent;

        private Rigidbody rb;
        /// <summary>
        /// Lets ResetAndHide restore the kinematic state after a traveller's rigidbody hand-over
        /// has turned it off.
        /// </summary>
        private bool rigidbodyWasInitiallyKinematic;

        public void Awake() {
            emittedObjectComponent = GetComponent<ResistanceBaseEmittedObject>();
            glowScript = GetComponent<ResistanceBaseGlowingObject>();
            rb = GetComponent<Rigidbody>();

            if (rb) {
                rigidbodyWasInitiallyKinematic = rb.isKinematic;
                // Built-in gravity is switched off; the custom force in Update takes its place.
                rb.useGravity = false;
            }
        }

        /// <summary>
        /// While inside the zone, melting sets the blue target to 1 and raises a progress event
        /// every frame. The glow's own Update eases the charge upward, and once it passes the
        /// threshold the sediment resets and hides. Outside the zone the target is left as it was.
        /// </summary>
        public void Update() {
            //If sediment is liquid sediment have some interactions
            if (canBeAffectedWhenInZone && canBeAffectedWhenInZone.IsInside(transform.position) && sedimentType == eSedimentType.AwaitingMelt) {
                //If liquid is beaming it can let the sediment change its state (purple fuel block -> collectible)
                if (resistanceBaseLaunchController.GetShouldFuelBlocksBeMelting()) {
                    glowScript.SetBlueStrength(1);
                    emittedObjectComponent.TriggerProgressEvent();
                    if (glowScript.blueChargeSettings.currentChargeAmount > changeStateWhenChargeReaches) { ResetAndHide(); }
                } else { glowScript.SetBlueStrength(0); }
            }
            //Bonus effects from possible rigidbody component if currently in use
            if (rb && !rb.isKinematic && useGravityWhenRigidbodyIsInControl) { rb.AddForce(-gravityLocalSpace.up * gravityWhenRigidbodyIsInControl * ResistanceCannonSpeedManager.GetSpeed()); }
        }

        /// <summary>
        /// Restores the rigidbody and clears the glow before returning to the pool, since the pool
        /// return deactivates the object.
        /// </summary>
        public void ResetAndHide() {
            if (rb) { rb.isKinematic = rigidbodyWasInitiallyKinematic; }
            glowScript.ResetInstantly();
            if (emittedObjectComponent != null) { emittedObjectComponent.ReturnToPool(); }
        }
    }
    
    /// <summary>
    /// Combines blue, red and purple charges into one emissive colour on a per-instance material,
    /// with a flicker that grows stronger as charge rises.
    /// </summary>
    public class ResistanceBaseGlowingObject : MonoBehaviour {
        public List<Renderer> RenderersWhichShouldUseThisGlow = new List<Renderer>();

        [System.Serializable]
        public class ChargeSettings {
            [Range(0,1)] public float minimumCharge;
            [Range(0,1)] public float maxFlickerAmplitude = 1;
            
            public Color color;
            public float timeRequiredToCharge = 2;
            public float timeRequiredToCoolDown = 1;
            public float maxBrightness = 3;
            public float minFlickerFrequency;
            public float maxFlickerFrequency = 25;

            /// <summary>
            /// Usually within 0..1. It can be pushed outside that range only by a strength set with
            /// setInstantly.
            /// </summary>
            public float currentChargeAmount { get; set; }
            public float targetCharge { get; set; }
            public Color currentColor { get; private set; }
            public float currentFlickerAmplitude { get; private set; }
            public float currentFlickerFrequency { get; private set; }

            /// <summary>
            /// SmoothDamp's carried velocity, which must be cleared on reset so the next easing
            /// does not inherit momentum.
            /// </summary>
            private float chargeVelocity;
            private float currentBrightness;
 
            public ChargeSettings(Color defaultColor) { color = defaultColor; }

            /// <summary>
            /// The target is floored at minimumCharge. Rising charge uses timeRequiredToCharge as
            /// the smooth time and falling charge uses timeRequiredToCoolDown, so a larger value
            /// means slower easing. With charge 0.5, maxBrightness 3 and blue, the colour is (0, 0,
            /// 1.5), the flicker amplitude is 0.5, and the frequency is lerped halfway from min to
            /// max, for example 12.5 with 0 and 25.
            /// </summary>
            public void Update() {
                float trueTarget = Mathf.Max(targetCharge, minimumCharge);
                float chargeSpeed = trueTarget > currentChargeAmount ? timeRequiredToCharge : timeRequiredToCoolDown;
                // Uses scaled delta time, so charging speeds up and slows down with the game speed
                // manager.
                currentChargeAmount = Mathf.SmoothDamp(currentChargeAmount, trueTarget, ref chargeVelocity, chargeSpeed, Mathf.Infinity, ResistanceCannonSpeedManager.ScaledDeltaTime());
                
                currentBrightness = maxBrightness * currentChargeAmount;
                currentColor = color * currentBrightness;

                currentFlickerAmplitude = maxFlickerAmplitude * currentChargeAmount;
                currentFlickerFrequency = Mathf.Lerp(minFlickerFrequency, maxFlickerFrequency, currentChargeAmount);
            }

            /// <summary>
            /// Charge restarts at minimumCharge with a target of 0. Update still floors that target
            /// at the minimum, and until Update runs currentColor holds the raw colour.
            /// </summary>
            public void ResetState() {
                currentColor = color;
                currentChargeAmount = minimumCharge;
                chargeVelocity = 0;
                targetCharge = 0;
                currentFlickerAmplitude = 0;
                currentFlickerFrequency = 0;
            }
        }

        public ChargeSettings blueChargeSettings = new ChargeSettings(Color.blue);
        public ChargeSettings redChargeSettings = new ChargeSettings(Color.red);
        public ChargeSettings purpleChargeSettings = new ChargeSettings(Color.magenta);
            
        /// <summary>
        /// Copied in Start. Only the copy is changed.
        /// </summary>
        public Material emissiveTemplateMaterial;

        /// <summary>
        /// Owned by this component and destroyed in OnDestroy.
        /// </summary>
        private Material GeneratedMaterial;

        [Header("Debug")]
        public float debugOverrideRedCharge = -1;
        public float debugOverrideBlueCharge = -1;
        public float debugOverridePurpleCharge = -1;

        /// <summary>
        /// Must run before Update, since Update writes to the generated material. Null renderer
        /// entries are skipped.
        /// </summary>
        public void Start() {
            //Generate material and update renderers to use this particular instance.
            GeneratedMaterial = new Material(emissiveTemplateMaterial);
            GeneratedMaterial.SetFloat("_UseEmissiveIntensity", 0);
            GeneratedMaterial.name = "Material generated by ' " + gameObject.name + "'";
            GeneratedMaterial.SetColor("_BaseColor", Color.black);
            GeneratedMaterial.SetColor("_EmissiveColor", Color.black);
            blueChargeSettings.ResetState();
            redChargeSettings.ResetState();
            purpleChargeSettings.ResetState();

            //Apply material to renderers
            foreach (var renderer in RenderersWhichShouldUseThisGlow) {
                if (renderer != null) { renderer.material = GeneratedMaterial; }
            }
        }

        /// <summary>
        /// Takes the per-component maximum of the three channels rather than their sum, so
        /// overlapping channels are never brighter than the brightest one. For example, blue (0, 0,
        /// 1.5) and red (2, 0, 0) give (2, 0, 1.5). Perlin noise then dims the colour: with
        /// amplitude 0.5 the multiplier stays around 0.5 to 1. The flicker runs on level time, not
        /// on the speed manager's scaled time.
        /// </summary>
        public void Update() {
            if (debugOverrideBlueCharge >= 0) { blueChargeSettings.targetCharge = debugOverrideBlueCharge; }
            if (debugOverrideRedCharge >= 0) { redChargeSettings.targetCharge = debugOverrideRedCharge; }
            if (debugOverridePurpleCharge >= 0) { purpleChargeSettings.targetCharge = debugOverridePurpleCharge; }
            
            blueChargeSettings.Update();
            redChargeSettings.Update();
            purpleChargeSettings.Update();

            Color trueCol = new Color(Mathf.Max(blueChargeSettings.currentColor.r, redChargeSettings.currentColor.r, purpleChargeSettings.currentColor.r), 
                Mathf.Max(blueChargeSettings.currentColor.g, redChargeSettings.currentColor.g, purpleChargeSettings.currentColor.g),
                Mathf.Max(blueChargeSettings.currentColor.b, redChargeSettings.currentColor.b, purpleChargeSettings.currentColor.b));
            float flickerAmplitude = Mathf.Max(blueChargeSettings.currentFlickerAmplitude, redChargeSettings.currentFlickerAmplitude, purpleChargeSettings.currentFlickerAmplitude);
            float flickerFrequency = Mathf.Max(blueChargeSettings.currentFlickerFrequency, redChargeSettings.currentFlickerFrequency, purpleChargeSettings.currentFlickerFrequency);
            float trueFlickerAmp = 1.0f - (flickerAmplitude * Mathf.PerlinNoise(Time.timeSinceLevelLoad * flickerFrequency, 0) );
            GeneratedMaterial.SetColor("STANDARDSURFACE_EMISSIONCOLOR", trueCol * trueFlickerAmp);
            GeneratedMaterial.SetColor("STANDARDSURFACE_ALBEDOCOLOUR", trueCol * trueFlickerAmp);
        }

        public Material GetMaterial() { return GeneratedMaterial; }
        
        /// <summary>
        /// Without setInstantly only the target changes and Update eases toward it. With it, the
        /// current amount also jumps, so easing starts from the new value.
        /// </summary>
        public void SetBlueStrength(float charge, bool setInstantly = false) {
            blueChargeSettings.targetCharge = charge;
            if (setInstantly) { blueChargeSettings.currentChargeAmount = charge; }
        }
        
        public void SetRedStrength(float charge, bool setInstantly = false) {
            redChargeSettings.targetCharge = charge;
            if (setInstantly) { redChargeSettings.currentChargeAmount = charge; }
        }
        
        public void SetPurpleStrength(float charge, bool setInstantly = false) {
            purpleChargeSettings.targetCharge = charge;
            if (setInstantly) { purpleChargeSettings.currentChargeAmount = charge; }
        }

        public enum eChargeType { Blue, Red, Purple }

        /// <summary>
        /// Routes to the matching channel setter. Any other enum value is ignored.
        /// </summary>
        public void SetStrength(eChargeType chargeType, float intensity, bool setInstantly = false) {
            switch (chargeType) {
                case eChargeType.Blue: SetBlueStrength(intensity, setInstantly);
                    break;
                case eChargeType.Red: SetRedStrength(intensity, setInstantly); 
                    break;
                case eChargeType.Purple: SetPurpleStrength(intensity, setInstantly);
                    break;
            }
        }

        /// <summary>
        /// Safe to call before Start, because the material is only touched once it exists. The next
        /// Update rebuilds the colour from the reset charges.
        /// </summary>
        public void ResetInstantly() {
            if (GeneratedMaterial != null) {
                GeneratedMaterial.SetColor("_BaseColor", Color.black);
                GeneratedMaterial.SetColor("_EmissiveColor", Color.black);
            }

            blueChargeSettings.ResetState();
            redChargeSettings.ResetState();
            purpleChargeSettings.ResetState();
        }

        /// <summary>
        /// The runtime-created material is not freed along with the GameObject, so it is destroyed
        /// here.
        /// </summary>
        public void OnDestroy() { Destroy(GeneratedMaterial); }
    }

    /// <summary>
    /// Passes Unity's particle collision callback on as a parameterless event; the other object is
    /// dropped.
    /// </summary>
    public class ResistanceBaseParticleCollisionDetector : MonoBehaviour {
        public UnityAction OnParticleCollisionEvent;

        public ParticleSystem particles { get; private set; }
        
        private void Start() { 
            // Fetched in Start, so the property is null until then.
            particles = GetComponent<ParticleSystem>();
        }

        private void OnParticleCollision(GameObject other) {
            if (OnParticleCollisionEvent != null) { OnParticleCollisionEvent.Invoke(); }
        }
    }

    /// <summary>
    /// Moves the object along a SplineMesh spline by normalised distance, firing configured actions
    /// as thresholds are crossed and optionally handing motion to a rigidbody.
    /// </summary>
    [RequireComponent(typeof(ResistanceBaseEmittedObject))]
    public class ResistanceBaseSplineTraveller : MonoBehaviour {
        public SplineMesh.Spline spline;

        /// <summary>
        /// Measured in normalised units per scaled second: 0.5 reaches the end after 2 s.
        /// </summary>
        public float speed;

        public enum eBehaviourAtEnd { Stop, ContinueInStraightLine,}
        /// <summary>
        /// Stop clamps the distance at 1. ContinueInStraightLine keeps moving along the end
        /// tangent, but only while some actions are still unperformed.
        /// </summary>
        [FormerlySerializedAs("behaviourAfterReachingEnd")] public eBehaviourAtEnd behaviourAtEndOfSpline = eBehaviourAtEnd.ContinueInStraightLine;

        /// <summary>
        /// Update keeps retrying while this is true, including after ResetAndHide when the object
        /// is reactivated.
        /// </summary>
        public bool startAutomatically = true;
        [Space(10f)]
        public bool debugStartTravelling;
        
        public bool debugStopAndReset;

        #region Actions To Perform at Different Distances
        [Space(10)]
        [NonReorderable]
        public List<ActionToPerformAtDistance> ListOfActionsToPerform = new List<ActionToPerformAtDistance>();

        /// <summary>
        /// One threshold-triggered step. It waits on the traveller's distance, optionally delays,
        /// acts once, then reports back so the traveller knows how many steps remain.
        /// </summary>
        [System.Serializable]
        public class ActionToPerformAtDistance {
            public enum eAction {
                EnableObject,
                DisableObject,
                StartParticles,
                StopParticles,
                PassControlToRigidbody,
                ResetAndHide,
                DestroySelf,
                TriggerProgressEvent
            }

            public eAction action;

            [ConditionalHide(nameof(action), (int) eAction.EnableObject, (int) eAction.DisableObject)]
            public GameObject affectedObject;

            [ConditionalHide(nameof(action), (int) eAction.StartParticles, (int) eAction.StopParticles)]
            public ParticleSystem affectedParticles;

            [ConditionalHide(nameof(action), (int) eAction.PassControlToRigidbody)]
            public Rigidbody rigidbodyWhichWillTakeControl;

            /// <summary>
            /// A negative value means no cap on the hand-over speed.
            /// </summary>
            [ConditionalHide(nameof(action), (int) eAction.PassControlToRigidbody)]
            public float optionalMaxSpeed = -1;
            [ConditionalHide(nameof(action), (int) eAction.PassControlToRigidbody)]
            public float optionalSetPositionAsRigidbodyActivates = -1;

            /// <summary>
            /// A normalised distance. The default of 1 fires at the end, while values above 1 are
            /// only reached with ContinueInStraightLine, since Stop clamps at 1.
            /// </summary>
            public float doActionWhenAtThisDistance = 1;

            /// <summary>
            /// In seconds, multiplied by the game speed and waited with WaitForSeconds.
            /// </summary>
            public float optionalDelay;
        
            public IEnumerator performActionAtDistance() {
                // Polls once per frame until the traveller reaches the threshold.
                while (traveller.GetNormalisedDistanceAlongSpline() < doActionWhenAtThisDistance) { yield return null; }
                if (optionalDelay > 0) { yield return new WaitForSeconds(optionalDelay * ResistanceCannonSpeedManager.GetSpeed()); }
                switch (action) {
                    case eAction.EnableObject: affectedObject.SetActive(true); 
                        break;
                    case eAction.DisableObject: affectedObject.SetActive(false);
                        break;
                    case eAction.StartParticles: affectedParticles.Play(); 
                        break;
                    case eAction.StopParticles: affectedParticles.Stop();
                        break;
                    case eAction.PassControlToRigidbody: 
                        // Runs once per run, because the shared control flag blocks a second
                        // hand-over.
                        if (rigidbodyWhichWillTakeControl != null && !traveller.controlPassedToRigidbody) {
                            rigidbodyWhichWillTakeControl.isKinematic = false;
                            rigidbodyWhichWillTakeControl.detectCollisions = true;
                            // Uses the tangent at the spline's end rather than at the current
                            // point. TransformVector may scale it, but it is normalised below.
                            Vector3 tangent = traveller.spline.transform.TransformVector(traveller.spline.GetSampleAtDistance(traveller.spline.Length).tangent);
                            // Converts normalised speed to world units: a speed of 0.25 on a
                            // spline of length 8 gives 2 units/s, before the optional cap.
                            float controlledSpeed = traveller.speed * traveller.spline.Length;
                            if (optionalMaxSpeed >= 0) { controlledSpeed = Mathf.Min(controlledSpeed, optionalMaxSpeed); }
                            if (optionalSetPositionAsRigidbodyActivates >= 0) { traveller.MoveToPointOnSpline(optionalSetPositionAsRigidbodyActivates); }
                            rigidbodyWhichWillTakeControl.velocity = tangent.normalized * controlledSpeed;
                            // Once set, the traveller's Update stops positioning the transform and
                            // leaves motion to the rigidbody.
                            traveller.controlPassedToRigidbody = true;
                        }
                        break;
                    case eAction.ResetAndHide: traveller.ResetAndHide(); 
                        break;
                    case eAction.DestroySelf: Object.Destroy(traveller.gameObject); 
                        break;
                    case eAction.TriggerProgressEvent:
                        if (traveller.emittedObjectComponent != null) { traveller.emittedObjectComponent.TriggerProgressEvent(); }
                        break;
                }

                // The traveller compares this count with the list size to decide whether to keep
                // moving past the end.
                hasPerformedAction = true;
                traveller.IncrementNumberOfActionsPerformed();
            }

            /// <summary>
            /// Keeps the rigidbody kinematic and collision-free until hand-over. It runs again
            /// after each ResetAndHide, because that clears initializedActions.
            /// </summary>
            public void Init(ResistanceBaseSplineTraveller parentScript) {
                this.traveller = parentScript;
                if (rigidbodyWhichWillTakeControl) {
                    rigidbodyWhichWillTakeControl.isKinematic = true;
                    rigidbodyWhichWillTakeControl.detectCollisions = false;
                }
            }

            /// <summary>
            /// Undoes only actions that have run. ResetAndHide, DestroySelf and
            /// TriggerProgressEvent have no inverse, and the rigidbody is restored only while the
            /// traveller's control flag is still set.
            /// </summary>
            public void ResetAction() {
                if (hasPerformedAction) {
                    switch (action) {
                        case eAction.EnableObject: affectedObject.SetActive(false);
                            break;
                        case eAction.DisableObject: affectedObject.SetActive(true);
                            break;
                        case eAction.StartParticles: affectedParticles.Stop();
                            break;
                        case eAction.StopParticles: affectedParticles.Play();
                            break;
                        case eAction.PassControlToRigidbody:
                            if (rigidbodyWhichWillTakeControl != null && traveller.controlPassedToRigidbody) {
                                rigidbodyWhichWillTakeControl.isKinematic = true;
                                rigidbodyWhichWillTakeControl.detectCollisions = false;
                                rigidbodyWhichWillTakeControl.velocity = Vector3.zero;
                                traveller.controlPassedToRigidbody = false;
                            }
                            break;
                    }
                }
            }
            
            private ResistanceBaseSplineTraveller traveller;
            private bool hasPerformedAction;
        }
        #endregion Actions To Perform at Different Distances
        
        private bool startedTravelling = false;
        private float normalisedDistanceAlongSpline = 0;
        /// <summary>
        /// Shared with the action entries, which set and clear it through the traveller reference.
        /// </summary>
        private bool controlPassedToRigidbody = false;
        private bool initializedActions = false;
        /// <summary>
        /// With ContinueInStraightLine, movement past the end stops once this equals the number of
        /// actions.
        /// </summary>
        private int numberOfActionsPerformed = 0;
        private bool reachedEndOfSpline = false;

        private ResistanceBaseEmittedObject emittedObjectComponent;
        
        public void Awake() { 
            emittedObjectComponent = GetComponent<ResistanceBaseEmittedObject>();
        }

        /// <summary>
        /// Does nothing without a spline, so the automatic start in Update keeps retrying each
        /// frame. It snaps to the start point, then launches one coroutine per action.
        /// </summary>
        public void StartTravelling() {
            if (!spline) { return; }
            //Initialize actions if not done yet
            if (!initializedActions) {
                foreach (var action in ListOfActionsToPerform) { action.Init(this); }
                initializedActions = true;
            }
            //Move and orient to spline starting position
            MoveToPointOnSpline(0);
            //Start coroutines for all of the performed actions
            foreach (var action in ListOfActionsToPerform) { StartCoroutine(action.performActionAtDistance()); }
            startedTravelling = true;
        }

        /// <summary>
        /// The movement test reads as: not yet at the end, or continuing straight with actions
        /// left, because &amp;&amp; binds before ||. For example, a speed of 0.5 with 0.02 s of
        /// scaled time adds 0.01 per frame. With no actions, a ContinueInStraightLine traveller
        /// stops the frame after it passes 1.
        /// </summary>
        public void Update() {
            if (!startedTravelling && startAutomatically) { StartTravelling(); }
            //Keep tracking spline until the end (plus we might not have any more actions to perform and can assume we are not needed anymore)
            if (startedTravelling) {
                if (!reachedEndOfSpline || behaviourAtEndOfSpline == eBehaviourAtEnd.ContinueInStraightLine && numberOfActionsPerformed < ListOfActionsToPerform.Count) {
                    normalisedDistanceAlongSpline += speed * ResistanceCannonSpeedManager.ScaledDeltaTime();
                    if (normalisedDistanceAlongSpline > 1) {
                        reachedEndOfSpline = true;
                        // Added once, because the Contains check stops later frames from adding it
                        // again until a reset.
                        if (emittedObjectComponent.emitter != null && !emittedObjectComponent.emitter.GetActiveSplineTravellersWhichReachedEnd().Contains(this)) { emittedObjectComponent.emitter.GetActiveSplineTravellersWhichReachedEnd().Add(this); }
                        // Clamped to 1, so the next frame's test fails and the traveller rests at
                        // the end point.
                        if (behaviourAtEndOfSpline == eBehaviourAtEnd.Stop) { normalisedDistanceAlongSpline = 1; }
                    }   
                    if (!controlPassedToRigidbody) { MoveToPointOnSpline(normalisedDistanceAlongSpline); }
                
                    if (debugStopAndReset) {
                        debugStopAndReset = false;
                        ResetAndHide();
                    }
                }
            } else {
                if (debugStartTravelling) {
                    debugStartTravelling = false;
                    StartTravelling();
                }
            }
        }

        /// <summary>
        /// Clamps the sample to the spline's length and extrapolates straight beyond it. For
        /// example, normalised 1.25 on length 8 gives 10: the sample is taken at 8, then the object
        /// moves 2 units along the end tangent, rotated into world space without the spline's
        /// scale.
        /// </summary>
        private void MoveToPointOnSpline(float normalisedDistance) {
            if (!spline) { return; }
            float trueSplineDistanceToAssume = normalisedDistance * spline.Length;
            float distancePastEnd = trueSplineDistanceToAssume - spline.Length;
            var splineSample = spline.GetSampleAtDistance(Mathf.Min(trueSplineDistanceToAssume, spline.Length));
            transform.position = spline.transform.TransformPoint(splineSample.location);
            transform.rotation = spline.transform.rotation * splineSample.Rotation;
            if (distancePastEnd > 0) { transform.position += spline.transform.rotation * splineSample.tangent.normalized * distancePastEnd; }
        }

        public float GetNormalisedDistanceAlongSpline() { return normalisedDistanceAlongSpline; }
        
        /// <summary>
        /// Clears all run state and stops coroutines, so pending actions are dropped. It then
        /// undoes performed actions last-first, returns the object to the pool, and hides it.
        /// </summary>
        public void ResetAndHide() {
            startedTravelling = false;
            normalisedDistanceAlongSpline = 0;
            controlPassedToRigidbody = false;
            initializedActions = false;
            numberOfActionsPerformed = 0;
            reachedEndOfSpline = false;
            MoveToPointOnSpline(0);
            StopAllCoroutines();
            for (int i = ListOfActionsToPerform.Count - 1; i >= 0; i--) { ListOfActionsToPerform[i].ResetAction(); }
            if (emittedObjectComponent) { emittedObjectComponent.ReturnToPool(); }
            SetActive(false);
        }

        /// <summary>
        /// Deactivating also removes the traveller from its emitter's reached-end list. Activating
        /// only shows the object.
        /// </summary>
        private void SetActive(bool active) {
            if (active) { gameObject.SetActive(true); }
            else {
                gameObject.SetActive(false);
                if (emittedObjectComponent.emitter != null) { emittedObjectComponent.emitter.GetActiveSplineTravellersWhichReachedEnd().Remove(this); }
            }
        }

        /// <summary>
        /// Called by each action coroutine once its step has run.
        /// </summary>
        public void IncrementNumberOfActionsPerformed() { numberOfActionsPerformed++; }

    }
}
