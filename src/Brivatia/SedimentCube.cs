/*
 * A spawnable sediment block whose state follows the charge light on its light collider. Each
 * frame the stripped light value picks one case in priority order: blue above minLightValue
 * liquefies it, otherwise red solidifies it, otherwise purple starts sculpting, otherwise it
 * idles. The scale parent then moves toward a target scale: zero when liquid, the original times
 * solidGrowthFactor when solid, and the original when reformed. Initialise records the original
 * scale and fills a missing light collider, which OnEnable registers with ChargeLightManager and
 * OnDisable unregisters.
 */
using UnityEngine;


namespace brivatia
{
    [SelectionBase]
    public class SedimentCube : SpawnableItem
    {
        [Header ("Parameters"), SerializeField, Range (0.01f, 1)] private float regenerationRate = 0.5f;
        public float minLightValue = 0.5f;
        [SerializeField] private float solidGrowthFactor = 1.4f;
        [SerializeField] private bool allowPhysicsWhenSolid = true;
        [Header ("References")]
        public SedimentVolume owningVolume;
        [SerializeField] private Transform scaleParent;
        [SerializeField] private Renderer visuals;
        [SerializeField] private Collider worldCollider;
        [SerializeField] private Collider walkableCollider;
        [SerializeField] private Collider lightCollider;
        [SerializeField] private Rigidbody rb;
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private ParticleSystem puddle;
        [SerializeField] private bool defaultCodeAnimation = true;
        [Header ("Mods")]
        [SerializeField] private bool reformOnNoCharge;
        [SerializeField, Tooltip ("Warning: crazy shit happens.")] private bool allowPhysicsWhenLiquid;

        public Transform ScaleParent => scaleParent;

        public float BlueLightValue { get; private set; }

        private ChargeLightValue chargeLightValue;
        private Vector3 originalScale;
        private Vector3 targetScale;
        private float scaleRate;
        private const float emissionModifier = 10;
        private SedimentState currentState;

        public void Initialise ()
        {
            if (scaleParent)
            {
                originalScale = scaleParent.localScale;
                targetScale = originalScale;
            }

            // Falls back to the world collider, then to the first collider in the children; if
            // none is found, the field stays empty.
            if (!lightCollider)
            {
                if (worldCollider)
                    lightCollider = worldCollider;
                else
                {
                    Collider collider = GetComponentInChildren<Collider> ();

                    if (collider)
                        lightCollider = collider;
                }
            }
        }

        private void OnEnable ()
        {
            ChargeLightManager.Register (lightCollider);
        }

        private void OnDisable ()
        {
            ChargeLightManager.Register (lightCollider, false);
        }

        private void Update ()
        {
            chargeLightValue = ChargeLightManager.GetLightValue (lightCollider).Stripped;
            // This overwrites BlueLightValue every frame, so a value set through ReceiveLight
            // lasts only until this cube's next Update.
            BlueLightValue = chargeLightValue.blue;

            if (defaultCodeAnimation)
            {
                var emission = particles.emission;
                emission.rateOverTime = BlueLightValue * emissionModifier;
            }

            // Scale normally changes at regenerationRate per second, but while liquefying it uses
            // the blue value, so brighter light melts faster; for example, blue 0.8 shrinks each
            // axis by 0.8 per second.
            scaleRate = regenerationRate;

            if (chargeLightValue.blue > minLightValue)
            {
                scaleRate = BlueLightValue;

                if (currentState != SedimentState.Liquid)
                    Liquify ();
            }
            else if (chargeLightValue.red > minLightValue)
            {
                if (currentState != SedimentState.Solid)
                    Solidify ();

                StopDribbling ();
            }
            else if (chargeLightValue.purple > minLightValue)
            {
                if (currentState != SedimentState.Sculpting)
                    StartSculpting ();

                StopDribbling ();
            }
            else
            {
                // Idling only reverts anything when reformOnNoCharge is set; otherwise the cube
                // keeps its last state and target scale.
                SetIdle ();
                StopDribbling ();
            }

            if (scaleParent && defaultCodeAnimation)
            {
                scaleParent.localScale = Vector3.MoveTowards (scaleParent.localScale, targetScale, scaleRate * Time.deltaTime);

                // A fully melted cube stops dribbling and disables its light collider, and nothing
                // in this class enables that collider again.
                if (scaleParent.localScale == Vector3.zero)
                {
                    StopDribbling ();
                    lightCollider.enabled = false;
                }
            }
        }

        public SedimentState GetSedimentState ()
        {
            return currentState;
        }

        private void StopDribbling ()
        {
            var emission = particles.emission;
            emission.rateOverTime = 0;
        }

        private void SetIdle ()
        {
            if (reformOnNoCharge)
            {
                currentState = default (SedimentState);
                walkableCollider.enabled = false;

                // Kinematic mode is restored and the world collider turned off only when liquid
                // physics was allowed.
                if (allowPhysicsWhenLiquid)
                {
                    rb.isKinematic = true;
                    worldCollider.enabled = false;
                }

                if (defaultCodeAnimation)
                {
                    targetScale = originalScale;
                    var main = puddle.main;
                    // Restores a puddle lifetime between 5 and 10 and size over lifetime, so the
                    // puddle fades; Liquify sets a very long lifetime so the puddle persists.
                    main.startLifetime = new ParticleSystem.MinMaxCurve (5, emissionModifier);
                    var sizeOverLifetime = puddle.sizeOverLifetime;
                    sizeOverLifetime.enabled = true;
                }
            }
        }

        private void Liquify ()
        {
            walkableCollider.enabled = false;
            currentState = SedimentState.Liquid;

            // Without allowPhysicsWhenLiquid, the liquid cube has no world collision.
            if (allowPhysicsWhenLiquid)
            {
                rb.isKinematic = false;
                worldCollider.enabled = true;
            }
            else
                worldCollider.enabled = false;

            if (defaultCodeAnimation)
            {
                targetScale = Vector3.zero;
                var main = puddle.main;
                main.startLifetime = 100000;
                var sizeOverLifetime = puddle.sizeOverLifetime;
                sizeOverLifetime.enabled = false;
            }
        }

        private void Solidify ()
        {
            walkableCollider.enabled = true;
            currentState = SedimentState.Solid;

            // With allowPhysicsWhenSolid, the solid cube becomes a non-kinematic body with world
            // collision.
            if (allowPhysicsWhenSolid)
            {
                rb.isKinematic = false;
                worldCollider.enabled = true;
            }

            if (defaultCodeAnimation)
            {
                targetScale = originalScale * solidGrowthFactor;
                var main = puddle.main;
                main.startLifetime = new ParticleSystem.MinMaxCurve (5, emissionModifier);
                var sizeOverLifetime = puddle.sizeOverLifetime;
                sizeOverLifetime.enabled = true;
            }
        }

        private void StartSculpting ()
        {
            currentState = SedimentState.Sculpting;
        }

        /// <summary>
        /// Lets outside code, such as the test harness, set the blue value directly.
        /// </summary>
        public void ReceiveLight (float lightValue)
        {
            BlueLightValue = lightValue;
        }

        public float GetBlueLightValue ()
        {
            return BlueLightValue;
        }
    }
}
