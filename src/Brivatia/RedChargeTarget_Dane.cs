/*
 * Base conductive target. Each frame it reads the secondary charge input and clears Conducting
 * when that input is zero or the shared wave conduit no longer contains the target. When charged,
 * it gives its rigidbody a random shake, and it exposes resistance, release force, release
 * direction and display flags for the wave code. The subclasses shown override Update,
 * ConductRedPower or ConductAtWavePeak, and call base where they want the shake and the reset.
 */
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Using this script on a conductive object will make it a valid target for the conductor.
    /// </summary>
    public class RedChargeTarget_Dane : MonoBehaviour
    {
        [SerializeField]
        private ZoneBase zone;
        [SerializeField, Tooltip("If you want to control which direction the object goes when trigger is released.")]
        private Vector3 releaseDirection;
        [SerializeField, Tooltip("If it's difficult to see a wave moving through this object, we can cheat by changing the material.")]
        private bool changeColorToShowWave;
        /// <summary>
        /// Largest speed of the random velocity set in ConductRedPower; zero leaves the body at
        /// rest.
        /// </summary>
        [SerializeField]
        protected float baseShakeIntensity = 1;
        /// <summary>
        /// Time the wave spends on this object; GlassWaveVisualizer moves on once its accumulated
        /// step reaches this value.
        /// </summary>
        [SerializeField]
        private float conductiveResistance = 0.5f;
        [SerializeField]
        protected float releaseForce = 100f;
        [SerializeField, Tooltip("Sometimes it's really annoying getting the end target to be blasted away at just the right force, so we can fake it if necessary.")]
        private bool cheatReleaseForce;

        /// <summary>
        /// Filled by Update from the held charge input; subclasses read it after calling
        /// base.Update.
        /// </summary>
        protected float input;

        public ZoneBase Zone
        {
            get
            {
                return zone;
            }
        }
        /// <summary>
        /// Set in Start from the first renderer found on this object or its children.
        /// </summary>
        public Material UnchargedMat { get; private set; }
        public float ConductiveResistance
        {
           get { return conductiveResistance; }
        }
        public float ReleaseForce
        {
            get { return releaseForce; }
        }
        public Vector3 ReleaseDirection
        {
            get { return releaseDirection; }
        }
        /// <summary>
        /// This class only ever sets it to false; it is set true elsewhere.
        /// </summary>
        public bool Conducting { get; set; } = false;
        public bool ChangeColorToShowWave
        {
            get { return changeColorToShowWave; }
        }
        public bool CheatReleaseForce
        {
            get { return cheatReleaseForce; }
        }

        void Start()
        {
            // Needs a Renderer on this object or a child. When no zone is assigned, the first
            // ZoneBase found in children is used.
            UnchargedMat = GetComponentInChildren<Renderer>().material;
            if (!zone)
            {
                zone = GetComponentInChildren<ZoneBase>();
            }
        }

        virtual protected void Update()
        {
            //we need to constantly check if it's conducting or not, since we can't necessarily know when John will release the trigger.
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out input, InputControllerSomerville.eTrigger.OnHeld);
                // Either condition clears the flag.
                if (input == 0 || !RedChargeWaveVisualizer.Conduit.Contains(this))
                {
                    Conducting = false;
                }
            }
        }

        virtual public void ConductRedPower()
        {
            //just in case this isn't a rigidbody.
            var rb = GetComponentInChildren<Rigidbody>();
            if (rb)
            {
                // A new random velocity each call, with a speed of up to baseShakeIntensity (up to
                // 1 unit per second by default).
                rb.velocity = Random.insideUnitSphere * baseShakeIntensity;
            }
        }

        /// <summary>
        /// Empty here, so only overriding targets react to a wave peak.
        /// </summary>
        virtual public void ConductAtWavePeak()
        {

        }
    }
}
