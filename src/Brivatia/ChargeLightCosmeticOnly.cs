/*
 * Drives a light's colour and intensity, and the materials of a set of renderers, from one of four
 * charge powers taken from a configurable source. Each frame, once the game and main player are
 * ready, Update polls that source (unless the style is Fixed). DoTransition then advances three
 * per-colour power values with a spring-like force, so the active colour builds toward 1 while the
 * others settle back. The share of the remaining gap closed each frame drives the colour and
 * material blend, and the powers' MaxMagnitude sets the intensity. OnEnable and SetNewCharge set
 * colour and materials at once, with no blend.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    [SelectionBase]
    public class ChargeLightCosmeticOnly : MonoBehaviour
    {
        // for indicating the style of lighting up
        public enum eChargeStyle
        {
            /// <summary>
            /// Reads the charge from characterItemInteraction, or gives None when that is unset.
            /// </summary>
            Interaction,
            /// <summary>
            /// Uses the player's current power only while the player's position is inside zone;
            /// otherwise gives None.
            /// </summary>
            Zone,
            /// <summary>
            /// Never polls, so the charge stays as set in the inspector or by SetNewCharge.
            /// </summary>
            Fixed,
            /// <summary>
            /// Asks inventoryItem for its active charge each frame.
            /// </summary>
            InventoryItem
        }
     
        #region Inspector Fields

        [Space]
        public eChargeStyle chargeStyle;
        [ConditionalHide(nameof(chargeStyle), (int)eChargeStyle.Interaction)]
        public CharacterItemInteractionBase characterItemInteraction;
        [ConditionalHide(nameof(chargeStyle), (int)eChargeStyle.Zone)]
        public ZoneBase zone;
        [ConditionalHide(nameof(chargeStyle), (int)eChargeStyle.InventoryItem)]
        public CharacterItemBase inventoryItem;
        
        // acts as the default colour and when colour cannot be converted from an entity
        [SerializeField] [Space] private Color defaultColour = new Color(1, .75f, .55f, 1);
        /// <summary>
        /// GetChargeColour returns these colours for the matching powers, and black for any value
        /// outside the four known powers.
        /// </summary>
        [SerializeField] private Color blueColour = new Color(.43f, .93f, 1, 1);
        [SerializeField] private Color redColour = new Color(1, .35f, .35f, 1);
        [SerializeField] private Color purpleColour = new Color(.65f, .23f, .7f, 1);
        
        // the charge that is in use
        [Header("Current Charge")]
        [Toolbar]
        public EntityComponentChargePower.Power currentCharge;
        /// <summary>
        /// The charge held before the latest change seen by UpdateInteractive. While it differs
        /// from currentCharge, DoTransition keeps blending colour and materials.
        /// </summary>
        private EntityComponentChargePower.Power previousCharge;

        [Header("Light")] 
        public Light chargeLight;
        /// <summary>
        /// Light intensity captured in Awake. DoTransition scales from it every frame, so intensity
        /// set elsewhere is overwritten.
        /// </summary>
        private float defaultIntensitySetting;
        /// <summary>
        /// Intensity factor reached at a power magnitude of 1. With a default of 2 and a factor of
        /// 1.5 the light peaks at 3; magnitudes above 1 go further because the lerp is unclamped.
        /// </summary>
        [SerializeField] private float chargeIntensityMultiplier = 1.5f;
        
        [Space]
        [Header("Geo")] 
        [SerializeField] private Material blueMat;
        [SerializeField] private Material redMat;
        [SerializeField] private Material purpleMat;
        /// <summary>
        /// In Awake each entry caches its renderers' original materials, so ResetMaterials and
        /// LerpToDefault can return to them later.
        /// </summary>
        [SerializeField] private MaterialMask[] _renderers;

        #endregion

        [Space]
        [SerializeField]
        private ChargeLightDebug debug;

        #region Debug  

        [System.Serializable]
        private struct ChargeLightDebug
        {
            public bool renderSpotlight;
            [TestButton("Refresh", "OnValidate", 1, isActiveInEditor = true)]
            [ScenePoint(Space.Self, true)] 
            public Vector3 point;
            public float value;
            public bool drawRays;
            public bool drawHitPoints;
        }
        
        [SerializeField, HideInInspector]
        private Shader debugLightShader;
        [SerializeField, HideInInspector]
        private Mesh debugConeMesh;
        [SerializeField, HideInInspector]
        private Material debugLightMat;
        [SerializeField, HideInInspector]
        private GameObject debugRenderer;
        #endregion

        /// <summary>
        /// Cached player transform. While it is null, Update and OnEnable call Initialise, which
        /// also fetches the player's charge component used by the Zone style.
        /// </summary>
        private Transform johnTransform;
        private bool isFixedLight => chargeStyle == eChargeStyle.Fixed;
        
        #region LightPower

        // the values for the forces from the different lights
        private EntityComponentChargePower chargePower;
        /// <summary>
        /// Per-colour power levels advanced by GetPowerValue. Nothing clamps them, so they can
        /// overshoot 0 or 1.
        /// </summary>
        private ChargeLightValue powerValue;

        // push towards the cores
        private float currentForceRed = 0;
        /// <summary>
        /// Each colour's force and gravity persist across frames and are passed by ref to
        /// GetPowerValue, so each colour keeps its own momentum.
        /// </summary>
        private float gravityRed = 0;

        private float currentForceBlue = 0;
        private float gravityBlue = 0;
        
        private float currentForcePurple = 0;
        private float gravityPurple = 0;

        #endregion

        #region Beginning

        private void Update()
        {
            // Initialise and GetChargePower both read the player through the app manager, so
            // nothing runs before it is ready.
            if (AppManagerSomerville.IsGameAndMainPlayerReady == false)
            {
                return;
            }

            if (!johnTransform) 
            {
                Initialise();
            }
            
            var deltaTime = Time.deltaTime;
            if (!isFixedLight)
            { 
                UpdateInteractive(deltaTime);
            }
            DoTransition(deltaTime);
            if (chargeLight.type == LightType.Spot && debug.renderSpotlight)
            {
                RenderSpotLight();
            }
        }

        /// <summary>
        /// Runs before OnEnable, so default materials and intensity are captured before
        /// SetNewCharge swaps anything. The serialized defaultColour is replaced here by the
        /// light's own colour.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].InitialiseDefaultMaterials();
            }
            defaultIntensitySetting = chargeLight.intensity;
            defaultColour = chargeLight.color;
        }

        void OnEnable()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (!johnTransform)
                {
                    Initialise();
                }
                
                // When the game is not ready yet, this read is skipped and the serialized
                // currentCharge is applied as it is.
                currentCharge = GetChargePower();
            }

            // we want to be sure that the light starts off even for charge none
            if (currentCharge == EntityComponentChargePower.Power.None)
            {
                // Zeroing all three powers clears any build-up left from before the component was
                // disabled.
                powerValue = new ChargeLightValue(){blue = 0, red = 0, purple = 0};
                SetNewCharge(currentCharge);
            }
            else
            {
                SetNewCharge(currentCharge);
            }
        }

        private void Initialise()
        {
            // get john
            johnTransform = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform;
            chargePower = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentChargePower>();
        }

        #endregion

        #region Pipeline Methods

        /// <summary> Sets the current charge and the previous charge from the entity state</summary>
        private void UpdateInteractive(float deltaTime)
        {
            EntityComponentChargePower.Power chosenCharge = GetChargePower();

            // Only a change of value touches previousCharge; both branches store the old charge
            // and take the new one, None included.
            if (chosenCharge != currentCharge) 
            {
                if (chosenCharge == EntityComponentChargePower.Power.None)
                {
                    previousCharge = currentCharge;
                    currentCharge = EntityComponentChargePower.Power.None;
                }
                else
                {
                    previousCharge = currentCharge;
                    currentCharge = chosenCharge;
                }
            }
        }

        /// <summary> Handles the functionality of building up and decreasing the light charges each frame </summary>
        private void DoTransition(float deltaTime)
        {
            // The active power is sampled before it is advanced, so the change made this frame can
            // be measured.
            float currentValue = CurrentPowerValue();
            // Only the colour matching currentCharge counts as pressed (no colour for None), so
            // that colour rises while the others relax.
            powerValue.blue = GetPowerValue(powerValue.blue, ref currentForceBlue, ref gravityBlue, currentCharge == EntityComponentChargePower.Power.Blue, deltaTime);
            powerValue.red = GetPowerValue(powerValue.red, ref currentForceRed, ref gravityRed, currentCharge == EntityComponentChargePower.Power.Red, deltaTime);
            powerValue.purple = GetPowerValue(powerValue.purple, ref currentForcePurple, ref gravityPurple, currentCharge == EntityComponentChargePower.Power.Purple, deltaTime);

            if (previousCharge != currentCharge && currentValue != 1)
            {
                // The share of the remaining distance to 1 covered this frame. Going from 0.6 to
                // 0.7 gives 0.1 / 0.4 = 0.25, so colour and materials move a quarter of the way to
                // the target. Repeated each frame, the blend arrives as the value reaches 1, and
                // the check against 1 keeps the divisor non-zero.
                var lerpT = (CurrentPowerValue() - currentValue) / (1 - currentValue);
                // swap from one colour to the other
                LerpAppropriateMaterials(currentCharge, lerpT);
                chargeLight.color = Color.Lerp(chargeLight.color, GetChargeColour(currentCharge), lerpT);
            }
            
            var magnitude = powerValue.MaxMagnitude;
            // LerpUnclamped lets magnitudes outside 0..1 extrapolate beyond the default and
            // multiplied intensities.
            chargeLight.intensity = Mathf.LerpUnclamped(defaultIntensitySetting, defaultIntensitySetting * chargeIntensityMultiplier, magnitude);
        }
        
        /// <summary>
        /// How far the current charge has got toward fully lit. For a colour this is its power; for
        /// None it is 1 minus powerValue.Max, which rises as the coloured powers decay.
        /// </summary>
        public float CurrentPowerValue()
        {
            switch (currentCharge)
            {
                case EntityComponentChargePower.Power.Blue: return powerValue.blue;
                case EntityComponentChargePower.Power.Red: return powerValue.red;
                case EntityComponentChargePower.Power.Purple: return powerValue.purple;
                case EntityComponentChargePower.Power.None:
                default:
                    return 1 - powerValue.Max;
            }
        }

        #endregion

        #region Methods

        /// <summary> Builds the power value up while its input is pressed and lets it settle back otherwise</summary>
        private float GetPowerValue(float currentValue, ref float currentForce, ref float gravity,
                                    bool inputPressed, float deltaTime)
        {
            // if input is pressed
            float acceleration = 0;
            // While pressed, gravity becomes -currentValue, so the force target is 1 -
            // currentValue and the value eases toward 1. For example, a value of 0.2 gives a
            // target force of 0.8.
            if (inputPressed)
            {
                acceleration = 1;
                gravity = -currentValue;
            }
            else //Slow down to normal
            {
                // Damped return toward rest. With gravity 0, value 1 and a 0.02 s frame, gravity
                // drops by (0 + 10) * 0.02 = 0.2 to -0.2, which pulls the value down; the clamp
                // keeps gravity within -1..1.
                gravity -= (10 * gravity + currentValue * 10) * deltaTime;
                if(gravity > 1)
                {
                    gravity =  1;
                }
                else if(gravity < -1)
                {
                    gravity = -1;
                }
            }

            // Force changes by at most 0.5 per second, so reversals are gradual, and the value
            // then moves by four times the force per second. For example, a force of 0.5 over 0.02
            // s adds 0.04.
            currentForce = Mathf.MoveTowards(currentForce, acceleration + gravity, 0.5f * deltaTime);
            return currentValue + currentForce * 4f * deltaTime;
        }

        /// <summary> Allows a quick update to the required colour </summary>
        public void SetNewCharge(EntityComponentChargePower.Power newCharge)
        {
            // Sets colour and materials at once with no blend, leaving previousCharge and the
            // power values unchanged. OnEnable uses it to apply the starting charge.
            chargeLight.color = GetChargeColour(newCharge);
            currentCharge = newCharge;
            SetAppropriateMaterials(newCharge);
        }

        #endregion

        #region Material Change
        
        /// <summary>
        /// Returns null for None and for unknown values. Callers send None to the default-material
        /// paths instead of using this result.
        /// </summary>
        private Material MaterialFromCharge(EntityComponentChargePower.Power charge)
        {
            switch (charge)
            {
                case EntityComponentChargePower.Power.Blue:
                    return blueMat;
                case EntityComponentChargePower.Power.Red:
                    return redMat;
                case EntityComponentChargePower.Power.Purple:
                    return purpleMat;
                default:
                    return null;
            }
        }

        private void SetAppropriateMaterials(EntityComponentChargePower.Power power)
        {
            // None restores each renderer's cached materials instead of assigning a colour
            // material.
            if (power == EntityComponentChargePower.Power.None)
            {
                SetDefaultMaterials();
            }
            else
            {
                SetMaterials(MaterialFromCharge(power));
            }
        }
        
        // default
        private void SetDefaultMaterials()
        {
            for (int r = 0; r < _renderers.Length; r++)
            {
                _renderers[r].ResetMaterials();
            }
        }
        
        private void SetMaterials(Material mat)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].SetMaterials(mat);
            }
        }

        private void LerpMaterialsToDefault(float t)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].LerpToDefault(t);
            }
        }

        private void LerpMaterials(Material to, float t)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].LerpMaterials(to, t);
            }
        }

        // combine the lerp with the relevant cores
        private void LerpAppropriateMaterials(EntityComponentChargePower.Power targetCharge, float t)
        {
            if (targetCharge == EntityComponentChargePower.Power.None)
            {
                LerpMaterialsToDefault(t);
            }
            else
            {
                LerpMaterials(MaterialFromCharge(targetCharge), t);
            }
        }
        #endregion

        private void RenderSpotLight()
        {
            // A material is created when missing, or when its name differs from this GameObject's
            // name. A copied object holding the same serialized material therefore gets its own.
            if (!debugLightMat || debugLightMat.name != name)
            {
                debugLightMat = new Material(debugLightShader);
                debugLightMat.name = name;
            }
            if(!debugRenderer)
            {
                // Created once under the light at its origin, turned -90 degrees about X, and
                // reused on later frames.
                debugRenderer = new GameObject("Debug Renderer");
                debugRenderer.transform.parent = chargeLight.transform;
                debugRenderer.transform.localPosition = Vector3.zero;
                debugRenderer.transform.localRotation = Quaternion.AngleAxis(-90, Vector3.right);
                debugRenderer.AddComponent<MeshFilter>().sharedMesh = debugConeMesh;
                debugRenderer.AddComponent<MeshRenderer>().sharedMaterial = debugLightMat;
            }

            Color c = chargeLight.color;
            // Alpha encodes intensity, so an intensity of 5 gives an alpha of 0.5. _Length and
            // _Angle pass the light's range and spot angle to the shader.
            c.a = chargeLight.intensity / 10f;
            debugLightMat.color = c;
            debugLightMat.SetFloat("_Length", chargeLight.range);
            debugLightMat.SetFloat("_Angle", chargeLight.spotAngle);
        }

        #region Utils

        private EntityComponentChargePower.Power GetChargePower()
        {
            switch (chargeStyle)
            {
                // An Interaction style with no interaction assigned gives None instead of reading
                // the unset reference.
                case eChargeStyle.Interaction when !characterItemInteraction:
                    return EntityComponentChargePower.Power.None;
                case eChargeStyle.Interaction:
                    return characterItemInteraction.CurrentCharge;
                case eChargeStyle.Zone:
                {
                    // Outside the zone this case breaks to the final return, which gives None.
                    if (zone.IsInside(AppManagerSomerville.Helper_PlayerEntity.WorldPosition))
                    {
                        return chargePower.currentPower;
                    }
                    break;
                }
                case eChargeStyle.Fixed:
                    // Returns the existing value, so a Fixed light keeps its charge.
                    return currentCharge;
                case eChargeStyle.InventoryItem:
                    return inventoryItem.GetActiveCharge();
            }
            return EntityComponentChargePower.Power.None;
        }
        
        private Color GetChargeColour(EntityComponentChargePower.Power charge) => 
            charge switch
            {
                EntityComponentChargePower.Power.None => defaultColour,
                EntityComponentChargePower.Power.Blue => blueColour,
                EntityComponentChargePower.Power.Red => redColour,
                EntityComponentChargePower.Power.Purple => purpleColour,
                _ => Color.black
            };

        #endregion
    }
}
