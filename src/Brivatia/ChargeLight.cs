/*
 * Drives one scene light, its bounce lights, fog quads and emissive materials from a charge power
 * of None, Blue, Red or Purple. That power comes from an interaction, a zone, an inventory item, a
 * purple receiver or a fixed setting. Once the game and player are ready, each Update resolves the
 * raw power, holds it behind a delay, switches the charge and its raycaster registration for
 * non-fixed lights, and casts freeze or melt onto sediment. It then fades per-colour power values
 * that set intensity, colour temperature and colour blends. Conduit renderers get a fill length
 * from a delay timer shared by the blue path, the red coroutine and the unpowered path. While
 * unpowered, a flicker curve blended by the player's approach distance modulates dimmers, fog
 * alpha and emission, all relative to baselines Awake captures first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brivatia;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Random = UnityEngine.Random;

namespace brivatia
{
    /// <summary>
    /// Clicking any child in the scene view selects this object because of SelectionBase.
    /// </summary>
    [SelectionBase]
    public class ChargeLight : MonoBehaviour
    {
        /// <summary>
        /// Scales light and bounce light intensity at full charge; a default intensity of 10 with
        /// 1.5 reaches 15 when fully powered.
        /// </summary>
        [SerializeField] private float chargeIntensityMultiplier = 1.5f;
        /// <summary>
        /// Units per second for the per-colour power values and for draining the conduit timer; at
        /// 4, a fade from 0 to 1 takes 0.25 s.
        /// </summary>
        [SerializeField] public float transitionSpeed = 4f;
        /// <summary>
        /// When false, UpdateSedimentLightCasting casts nothing into either sediment system.
        /// </summary>
        [Tooltip("Should this charge light be able to melt and freeze sediment chunks and puddles?")]
        [SerializeField] private bool affectSediment = true;
        
        [Header("Main Light")]
        public Light chargeLight;
        
        [Space] 
        private float defaultIntensitySetting;
        /// <summary>
        /// Colour temperature captured in Awake; lerped toward 7000 K as power rises.
        /// </summary>
        private float temperatureVal;
        [SerializeField] private bool affectStaticSediment = false;
        
        #region ADDITIONAL LIGHTS

        /// <summary>
        /// Each bounce light has entries at the same index in the hidden lists below, appended in
        /// SetNonePowerMaterials, so the lists line up with the array only if they start empty.
        /// </summary>
        [Header("Bounce Light - Extra lights that neeeds flicker ONLY")] 
        public Light[] bounceLights;
        [HideInInspector] public List<float> _bounceLightsDefaultIntensitySettings;
        [HideInInspector] public List<Color> _bounceLightsNonePowerColors;
        [HideInInspector] public List<HDAdditionalLightData> _bounceLightsData;
        /// <summary>
        /// Dimmer captured per bounce light; the full-flicker and powered value.
        /// </summary>
        [HideInInspector] public List<float> _bounceLightslightIntensity;
        /// <summary>
        /// Idle dimmer per bounce light, seeded from the captured dimmer; shown when not
        /// flickering.
        /// </summary>
        [HideInInspector] public List<float> _bounceLightslightSecondaryIntensity;
        [HideInInspector] public List<float> _bounceLightsTemperatureVal;
        #endregion

        #region CHARGING
        [Space]
        [Header("In some cases for a light that is connected to another light we want to add a delay before activating - set that delay here if needed")]
        public float optionalDelayBeforeCharging;
        /// <summary>
        /// Seconds of conduit fill; divided by optionalDelayBeforeCharging for the fill length,
        /// grown by the blue and red paths and drained at transitionSpeed when unpowered.
        /// </summary>
        private float optionalDelayTimer;
        /// <summary>
        /// Blue-path accumulator that must reach the conduit delay before the secondary renderers
        /// turn blue and the fill starts growing.
        /// </summary>
        private float extraOptionalDelayTimer;
        #endregion
        
        #region NON LIGHT RENDERERS

        /// <summary>
        /// Unpowered light colour; Awake overwrites it with the light's authored colour.
        /// </summary>
        private Color defaultColour = new Color(1f, 0.75f, 0.55f, 1f);
        /// <summary>
        /// Tints shared by the lights, fog quads and conduit renderers for each charge.
        /// </summary>
        private Color blueColour = new Color(0.51f, 0.73f, 1f, 1f);
        private Color redColour = new Color(1f, 0.32f, 0.37f, 1f);
        private Color purpleColour = new Color(0.534f, 0.44f, 1f, 1f);

        #region CHARGING STYLE

        [Space]
        public eChargeStyle chargeStyle;
        /// <summary>
        /// Selects where ResolveChargePower reads the raw charge. The options are an interaction
        /// item, the player's power while inside a zone, the serialized currentCharge, an inventory
        /// item, the player's power while a purple receiver is charged, or an interaction resolved
        /// lazily from a reference.
        /// </summary>
        public enum eChargeStyle : int
        {
            Interaction,
            Zone,
            Fixed,
            InventoryItem,
            PurplePowerReceiver,
            InteractionSpawnerOrReference
        }
        /// <summary>
        /// Used by Interaction and InteractionSpawnerOrReference only; Awake clears it for other
        /// styles, and the reference style fills it on first resolve.
        /// </summary>
        [ConditionalHide("chargeStyle", (int) eChargeStyle.Interaction)] public CharacterItemInteractionBase
            characterItemInteraction;
        [ConditionalHide("chargeStyle", (int) eChargeStyle.Zone)]
        public ZoneBase zone;
        [ConditionalHide("chargeStyle", (int) eChargeStyle.InventoryItem)]
        public CharacterItemBase inventoryItem;
        [ConditionalHide("chargeStyle", (int) eChargeStyle.PurplePowerReceiver)]
        public PurplePowerReceiver purplePowerReceiver;
        [ConditionalHide("chargeStyle", (int) eChargeStyle.InteractionSpawnerOrReference)]
        public UnityEngine.Object interactionSpawnerOrReference;
        /// <summary>
        /// Fixed lights skip UpdateInteractive, so currentCharge keeps its serialized value.
        /// </summary>
        private bool isFixedLight => chargeStyle == eChargeStyle.Fixed;
        /// <summary>
        /// Charge the visuals follow; written by UpdateInteractive, SetNewCharge and the enable and
        /// disable hooks.
        /// </summary>
        public EntityComponentChargePower.Power currentCharge;
        /// <summary>
        /// Written only in UpdateInteractive, so once a change happens it stays different from
        /// currentCharge and DoTransition keeps blending colours every frame until the next change.
        /// </summary>
        private EntityComponentChargePower.Power previousCharge;

        #endregion

        #region POWER COLOURS

        /// <summary>
        /// Emission colour and intensity are read from these with the custom surface property names
        /// and copied onto the main and secondary emissive materials.
        /// </summary>
        [Header("Power Materials")] public Material bluePowerMat;
        public Material redPowerMat;
        public Material purplePowerMat;

        [Space] [Header("The main lightsource Renderer")]
        public Renderer _mainEmissiveLightRenderer;
        /// <summary>
        /// Scales how the flicker curve affects emission; see the multi calculation in
        /// ChargeLightFlicker.
        /// </summary>
        public float _mainEmissiveLightRend_Multiplier = 3f;
        /// <summary>
        /// Materials read once in SetNonePowerMaterials; every later emission write goes to the
        /// entry at materialNumberInRenderer.
        /// </summary>
        List<Material> _mainEmissiveLightRendererMaterials;
        /// <summary>
        /// Hash of the selected material's shader name, compared against the constants below to
        /// choose which property names to read and write.
        /// </summary>
        int _mainEmissiveLightShaderNameHash;
        /// <summary>
        /// Shader names are hashed once with Animator.StringToHash so the per-frame checks compare
        /// ints rather than strings.
        /// </summary>
        static readonly int kHDRPLitShaderNameHash = Animator.StringToHash("HDRP/Lit");
        static readonly int kBrivatiaStandardSurfaceShaderNameHash = Animator.StringToHash("Brivatia/JS_StandardSurface");
        static readonly int kBrivatiaStandardSurfaceEnvironmentShaderNameHash = Animator.StringToHash("Brivatia/JS_StandardSurface_Environment");
        [Header("Which material on _mainEmissiveLightRenderer to change")]
        public int materialNumberInRenderer;
        /// <summary>
        /// Baseline emission colour captured from the material, written back whenever the charge is
        /// None.
        /// </summary>
        private Color _mainEmissiveNonePowerColor;
        /// <summary>
        /// Only read from HDRP Lit materials; stays 0 for the custom surface shaders.
        /// </summary>
        private int _mainEmissiveNonePowerAffectedByEmis;
        private float _mainEmissiveNonePowerEmissiveVal;
        /// <summary>
        /// Idle emission intensity shown when not flickering; Awake copies the captured value here
        /// unless haveOriginalFlicker is set.
        /// </summary>
        [HideInInspector] public float _SecondaryMainEmissiveNonePowerEmissiveVal;
        Color _MainBaseColor;
        /// <summary>
        /// Idle base colour for HDRP Lit materials; copied from the captured base colour in Awake
        /// unless haveOriginalFlicker is set.
        /// </summary>
        [HideInInspector] public Color _SecondaryMainBaseColor;
        static readonly string kBaseColorPropertyId = "_BaseColor";
        static readonly string kEmissiveColorPropertyId = "_EmissiveColor";
        static readonly string kEmissiveIntensityPropertyId = "_EmissiveIntensity";
        static readonly string kAlbedoAffectEmissivePropertyId = "_AlbedoAffectEmissive";
        static readonly string kStandardSurfaceEmissionColorPropertyId = "STANDARDSURFACE_EMISSIONCOLOR";
        static readonly string kStandardSurfaceAlbedoColourPropertyId = "STANDARDSURFACE_ALBEDOCOLOUR";
        [Space] 
        [Header("The Renderers & Renderers from Spawners that need power to be transfered")]
        [SerializeField] private Renderer[] _powerTransferRenderers;
        /// <summary>
        /// Every entry must resolve to a Transform before any of their child renderers are added.
        /// </summary>
        public List<UnityEngine.Object> _powerTransferSpawners;
        static readonly string kStandardSurfacePowerTransferColorPropertyId = "STANDARDSURFACE_POWERTRANSFER_COLOR";
        static readonly string kStandardSurfacePowerTransferLengthValPropertyId = "STANDARDSURFACE_POWERTRANSFER_LENGTHVAL";
        [Header("Obi Ropes will be found that contain the name")]
        public int totalRopesToFind = 0;
        private bool ropeSearchingComplete;

        [Space]
        [Header("The secondary lightsource Renderers that need instant feedback (button light / power box etc.)")]
        public Renderer[] _secondaryEmissiveLightRenderers;
        [Header("Which material on _secondaryMaterialNumberInRenderer to change - Make sure length is as long as '_secondaryEmissiveLightRenderers' length")]
        public int[] _secondaryMaterialNumberInRenderer;
        /// <summary>
        /// Baselines per secondary renderer, appended only for renderers whose shader is HDRP Lit
        /// or one of the custom surface shaders, so another shader leaves these lists shorter than
        /// the renderer array.
        /// </summary>
        [HideInInspector] public List<Color> _secondaryNonePowerColors;
        [HideInInspector] public List<int> _secondaryNonePowerAffectedByEmis;
        [HideInInspector] public List<float> _secondaryNonePowerEmissiveVal;
        /// <summary>
        /// Per-renderer material lists read in SetNonePowerMaterials and indexed with
        /// _secondaryMaterialNumberInRenderer for every later write.
        /// </summary>
        public List<Material>[] _secondaryEmissiveLightRenderersMaterials;
        public int[] _secondaryEmissiveLightShaderNameHashes;

        #endregion

        #region FLICKER

        [Space] [Header("ChargeLight Flicker")]
        public InteractionFeedbackChargable interactionFeedbackChargable = null;
        /// <summary>
        /// Curve sample for the current frame; 1 until the first flicker runs.
        /// </summary>
        public float currentFlickerValue { get; private set; } = 1f;
        /// <summary>
        /// Strength of the flicker this frame: 0 when powered or idle, 1 for full flicker, and the
        /// approach blend in between.
        /// </summary>
        public float currentFlickerMagnitude { get; private set; }
        /// <summary>
        /// While active in the hierarchy, an unpowered light flickers at full strength unless
        /// SpecificTurnOnFlick is set.
        /// </summary>
        public GameObject flickerOBJ;
        /// <summary>
        /// Sampled at the current time plus this light's random offset.
        /// </summary>
        public AnimationCurve lightFlicker;
        /// <summary>
        /// HDRP data of chargeLight; Awake reads its dimmer directly, so the light must carry this
        /// component.
        /// </summary>
        private HDAdditionalLightData lightData;
        /// <summary>
        /// Full dimmer captured in Awake; used when powered and as the flicker target.
        /// </summary>
        private float lightIntensity = 1f;
        /// <summary>
        /// Idle dimmer shown when not flickering.
        /// </summary>
        [HideInInspector] public float secondaryLightIntensity = 1f;
        private float remapVal;
        /// <summary>
        /// Inside this distance the approach blend is forced to 1.
        /// </summary>
        public float minimumApproachDistance = 0.5f;

        /// <summary>
        /// Fog alpha captured in Awake; the powered and full-flicker value.
        /// </summary>
        private float alphaVal = 1f;
        [HideInInspector] public float secondaryAlphaVal = 1f;

        #region FOGQUAD

        [Space] [Header("Add FogQuad if also need of ChargeLightFlicker")]
        public DynamicFog fogQuad;
        /// <summary>
        /// Fog colour captured in Awake; the target when the charge returns to None.
        /// </summary>
        private Color fogQuadColor;
        [HideInInspector] public List<float> _extraFogQuadsAlpha;
        [HideInInspector] public List<float> _secondaryExtraFogQuadsAlpha;
        [HideInInspector] public List<Color> _extraFogQuadsColors;

        #endregion
        
        [Header("Extra FogQuads")]
        public DynamicFog[] extraFogQuads;
        /// <summary>
        /// Extra fog quads are captured only when fogQuad is set; otherwise this stays false and
        /// UpdateFogQuad leaves them alone.
        /// </summary>
        private bool gotExtraFogQuads = false;
        /// <summary>
        /// When true and unpowered, an active flickerOBJ shows idle values instead of flickering;
        /// Update clears it every frame while charged.
        /// </summary>
        public bool SpecificTurnOnFlick;
        /// <summary>
        /// When false, Awake copies the full values into the idle ones, so idle and full start
        /// equal; when true, the serialized idle values are kept.
        /// </summary>
        public bool haveOriginalFlicker;
        #endregion

        #region Random Flicker

        /// <summary>
        /// Offset of 0 to 5 s added to the curve time, so lights sharing a curve do not flicker in
        /// step.
        /// </summary>
        private float randomFlickerTimer;

        #endregion
        #endregion

        [Space][SerializeField] private ChargeLightDebug debug;
        [SerializeField][HideInInspector] private Shader debugLightShader;
        [SerializeField][HideInInspector] private Mesh debugConeMesh;
        [SerializeField][HideInInspector] private Material debugLightMat;
        [SerializeField][HideInInspector] private GameObject debugRenderer;

        [Serializable]
        private struct ChargeLightDebug
        {
            /// <summary>
            /// Update draws the debug cone only when this is set and the light is a spot light.
            /// </summary>
            public bool renderSpotlight;
            [TestButton("Refresh", "OnValidate", 1, isActiveInEditor = true)]
            [ScenePoint(Space.Self, true)]
            public Vector3 point;
            public float value;
            public bool drawRays;
            public bool drawHitPoints;
        }

        /// <summary>
        /// Player transform; stays null until Initialise finds the player's charge power component,
        /// which keeps Update retrying.
        /// </summary>
        private Transform johnTransform;
        
        /// <summary>
        /// The player's charge power component, set by Initialise.
        /// </summary>
        [SerializeField][HideInInspector] public EntityComponentChargePower chargePower;
        /// <summary>
        /// Per-colour charge amounts, each moved between 0 and 1 by GetPowerValue.
        /// </summary>
        private ChargeLightValue powerValue;
        /// <summary>
        /// Raycaster built in Awake on the light's transform, registered with ChargeLightManager
        /// while charged.
        /// </summary>
        private ChargeLightRaycaster caster;
        
        public event Action<ChargeLight> switchedOn;
        public event Action<ChargeLight> switchedOff;

        private float currentForceRed, gravityRed;
        private float currentForceBlue, gravityBlue;
        private float currentForcePurple, gravityPurple;
        /// <summary>
        /// Reads 0 until Awake has found the HDRP light data.
        /// </summary>
        public float currentLightDimmerValue => lightData == null ? 0 : lightData.lightDimmer;
        /// <summary>
        /// Total delay before a charge shows: optionalDelayBeforeCharging 0.5 plus a conduit delay
        /// of 1 gives 1.5 s for an Interaction light, while other styles get only the 0.5.
        /// </summary>
        private float CurrentFullDelay()
        {
            float delay = optionalDelayBeforeCharging;
            if (chargePower && chargeStyle == eChargeStyle.Interaction)
            {
                delay += chargePower.GetAnyExtraConduitDelay(characterItemInteraction);
            }
            return delay;
        }
        
        /// <summary>
        /// Checks that the index array and the three baseline lists each have one entry per
        /// secondary renderer. On a mismatch it posts an error dialog and returns true, so the
        /// caller skips the indexed writes. A null renderer array counts as no error.
        /// </summary>
        private bool CheckForErrorInSecondaryData()
        {
            if (_secondaryEmissiveLightRenderers != null)
            {
                int renderersLength = _secondaryEmissiveLightRenderers.Length;

                // A secondary renderer with an unsupported shader appends no baselines, which
                // produces this mismatch.
                if (_secondaryMaterialNumberInRenderer.Length != renderersLength ||
                    _secondaryNonePowerAffectedByEmis.Count != renderersLength ||
                    _secondaryNonePowerColors.Count != renderersLength ||
                    _secondaryNonePowerEmissiveVal.Count != renderersLength)
                {
                    DebugManager.PostErrorDialog("ChargeLight has bad data", $"{name} has bad _secondaryEmissiveLightRenderers data", "ok");
                    return true; // found an error in the data
                }
            }

            return false; // no error found in data
        }
        
        /// <summary>
        /// Grows _powerTransferRenderers at runtime in two steps. Rope renderers are appended once
        /// the rope search returns at least totalRopesToFind results. Spawner renderers are
        /// appended once every spawner reference resolves. Each step retries every frame until it
        /// is done.
        /// </summary>
        private void UpdateSpawners(float elapsed)
        {
            // Search for Conduit Rope Pieces
             if (totalRopesToFind > 0 && ropeSearchingComplete == false && JSObiManager.IsRopeCreationAvailable())
             {
                 var found = JSObiManager.Singleton.SearchForItems(findRopeRenderersMatchingName);

                 if (found.Count > 0)
                 {
                     // With totalRopesToFind 3 and 2 found, the search is not complete, nothing is
                     // appended, and the search repeats next frame.
                     ropeSearchingComplete = found.Count >= totalRopesToFind;

					if (ropeSearchingComplete)
					{
						// Existing renderers go in first so the rebuilt array keeps them ahead of
						// the rope renderers.
						var rendla = new List<Renderer>();
						rendla.AddRange(_powerTransferRenderers);
					
						for (int j = 0; j < found.Count; j++)
						{
							var rendaz = found[j].GetComponentsInChildren<Renderer>();
							rendla.AddRange(rendaz);
						}

						_powerTransferRenderers = rendla.ToArray();
					}

				}
			 }
             
             // Renderers from spawner setups
            if (spawnersSetup || _powerTransferSpawners==null || _powerTransferSpawners.Count==0)
                return;
            
            // get any renderers from the channel spawners.
            var channelSpawns = ReferencingUtils.ResolveListOfItems<Transform>(_powerTransferSpawners, false);
            // Proceeds only when every spawner resolved; a partial result waits for a later frame,
            // so renderers are never appended twice.
            if (channelSpawns.Count == _powerTransferSpawners.Count)
            {
                var renderList = new List<Renderer>();
                renderList.AddRange(_powerTransferRenderers);

                // go through the entire spawest
                int totalRendererCount = 0;
                for (int i = 0; i < channelSpawns.Count; i++)
                {
                    // add the renderers
                    var rends = channelSpawns[i].GetComponentsInChildren<Renderer>();
                    renderList.AddRange(rends);
                    totalRendererCount += rends.Length;
                }

                _powerTransferRenderers = renderList.ToArray();
                // Marks the spawner step done, so later calls return before resolving again.
                spawnersSetup = true;
            }
        }

        private bool spawnersSetup;
        /// <summary>
        /// False while the red transfer coroutine runs; blocks the blue, red and unpowered branches
        /// of PowerTransfer.
        /// </summary>
        private bool redPowerReleaseReady = true;

        #region MATERIAL STUFF

        /// <summary>
        /// Captures baselines before any power changes them. These are the main emissive material's
        /// emission colour, intensity and base colour, each secondary renderer's emission values,
        /// and each bounce light's intensity, temperature, colour, HDRP data and dimmer. The shader
        /// hash decides which properties are read; other shaders leave the baselines at their
        /// defaults.
        /// </summary>
        private void SetNonePowerMaterials()
        {
            if (_mainEmissiveLightRenderer)
            {
                _mainEmissiveLightRendererMaterials = new List<Material>();
                _mainEmissiveLightRenderer.GetMaterials(_mainEmissiveLightRendererMaterials);
                // This hash picks between HDRP Lit and custom surface property names for every
                // later read and write on this material.
                _mainEmissiveLightShaderNameHash =
                    Animator.StringToHash(_mainEmissiveLightRendererMaterials[materialNumberInRenderer].shader.name);
                
                // HDRP Lit baselines use its own emissive property names, including the
                // albedo-affects-emission flag.
                if (_mainEmissiveLightShaderNameHash == kHDRPLitShaderNameHash)
                {
                    _mainEmissiveNonePowerColor = _mainEmissiveLightRendererMaterials[materialNumberInRenderer]
                        .GetColor(kEmissiveColorPropertyId);
                    _mainEmissiveNonePowerAffectedByEmis =
                        _mainEmissiveLightRendererMaterials[materialNumberInRenderer]
                            .GetInt(kAlbedoAffectEmissivePropertyId);
                    _mainEmissiveNonePowerEmissiveVal = _mainEmissiveLightRendererMaterials[materialNumberInRenderer]
                        .GetFloat(kEmissiveIntensityPropertyId);
                    _MainBaseColor = _mainEmissiveLightRendererMaterials[materialNumberInRenderer]
                        .GetColor(kBaseColorPropertyId);
                }

                // The custom surface shaders have no albedo-affects-emission flag, so that
                // baseline keeps its default of 0.
                if (_mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceShaderNameHash ||
                    _mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceEnvironmentShaderNameHash)
                {
                    _mainEmissiveNonePowerColor = _mainEmissiveLightRendererMaterials[materialNumberInRenderer]
                        .GetColor(kStandardSurfaceEmissionColorPropertyId);
                    _mainEmissiveNonePowerEmissiveVal = _mainEmissiveLightRendererMaterials[materialNumberInRenderer]
                        .GetFloat(kEmissiveIntensityPropertyId);
                    _MainBaseColor = _mainEmissiveLightRendererMaterials[materialNumberInRenderer]
                        .GetColor(kStandardSurfaceAlbedoColourPropertyId);
                }
            }

            if (_secondaryEmissiveLightRenderers != null)
            {
                // With an empty renderer array these arrays stay unallocated and the loop below
                // runs zero times.
                if (_secondaryEmissiveLightRenderers.Length > 0)
                {
                    _secondaryEmissiveLightRenderersMaterials =
                        new List<Material>[_secondaryEmissiveLightRenderers.Length];
                    _secondaryEmissiveLightShaderNameHashes = new int[_secondaryEmissiveLightRenderers.Length];
                }

                for (int i = 0; i < _secondaryEmissiveLightRenderers.Length; i++)
                {
                    _secondaryEmissiveLightRenderersMaterials[i] = new List<Material>();
                    _secondaryEmissiveLightRenderers[i].GetMaterials(_secondaryEmissiveLightRenderersMaterials[i]);
                    // The same index must be valid for the renderer's materials array and for the
                    // list captured above.
                    _secondaryEmissiveLightShaderNameHashes[i] =
                        Animator.StringToHash(_secondaryEmissiveLightRenderers[i]
                            .materials[_secondaryMaterialNumberInRenderer[i]].shader.name);

                    // BASE HDRP LIT § Material
                    if (_secondaryEmissiveLightShaderNameHashes[i] == kHDRPLitShaderNameHash)
                    {
                        _secondaryNonePowerColors.Add(_secondaryEmissiveLightRenderers[i]
                            .materials[_secondaryMaterialNumberInRenderer[i]].GetColor(kEmissiveColorPropertyId));
                        _secondaryNonePowerAffectedByEmis.Add(_secondaryEmissiveLightRenderers[i]
                            .materials[_secondaryMaterialNumberInRenderer[i]]
                            .GetInt(kAlbedoAffectEmissivePropertyId));
                        _secondaryNonePowerEmissiveVal.Add(_secondaryEmissiveLightRenderers[i]
                            .materials[_secondaryMaterialNumberInRenderer[i]]
                            .GetFloat(kEmissiveIntensityPropertyId));
                    }

                    if (_secondaryEmissiveLightShaderNameHashes[i] == kBrivatiaStandardSurfaceShaderNameHash ||
                        _secondaryEmissiveLightShaderNameHashes[i] ==
                        kBrivatiaStandardSurfaceEnvironmentShaderNameHash)
                    {
                        _secondaryNonePowerColors.Add(
                            _secondaryEmissiveLightRenderersMaterials[i][_secondaryMaterialNumberInRenderer[i]]
                                .GetColor(kStandardSurfaceEmissionColorPropertyId));
                        // Custom surface shaders take 0 here; MaterialValueChanges ignores this
                        // value for them.
                        _secondaryNonePowerAffectedByEmis.Add(0);
                        _secondaryNonePowerEmissiveVal.Add(
                            _secondaryEmissiveLightRenderersMaterials[i][_secondaryMaterialNumberInRenderer[i]]
                                .GetFloat(kEmissiveIntensityPropertyId));
                    }
                }
            }
            
            if (bounceLights != null)
            {
                for (int i = 0; i < bounceLights.Length; i++)
                {
                    _bounceLightsDefaultIntensitySettings.Add(bounceLights[i].intensity);
                    _bounceLightsTemperatureVal.Add(bounceLights[i].colorTemperature);
                    _bounceLightsNonePowerColors.Add(bounceLights[i].color);
                    _bounceLightsData.Add(bounceLights[i].GetComponent<HDAdditionalLightData>());
                    // Reads the dimmer through the HDRP data just appended at index i, so this
                    // depends on the list starting empty.
                    _bounceLightslightIntensity.Add(_bounceLightsData[i].lightDimmer);
                    _bounceLightslightSecondaryIntensity.Add(_bounceLightslightIntensity[i]);
                }
            }
        }

        #endregion

        #region PLAYER AVAILABILTY

        /// <summary>
        /// Captures the light's starting state in the order later code needs. Materials come first,
        /// so the idle copies below have values. The raycaster, intensity, colour, temperature,
        /// dimmer and fog values follow, then the idle copies.
        /// </summary>
        private void Awake()
        {
            // Only Interaction keeps a directly assigned interaction; the reference style resolves
            // its own in ResolveChargePower.
            if(characterItemInteraction && chargeStyle != eChargeStyle.Interaction)
                characterItemInteraction = null;

            if (!chargeLight)
            {
                // Falls back to a light on this object or a parent, and otherwise adds one.
                chargeLight =
                    GetComponentInParent<Light>() ?? gameObject.AddComponent<Light>();
            }

            SetNonePowerMaterials();
            
            // Seeds the exposed power, so a light that starts charged reports that charge before
            // the first delay update.
            exposedPower = currentCharge;
            caster = new ChargeLightRaycaster(chargeLight.transform);
            // A light that starts charged is registered with the manager right away.
            if (currentCharge != EntityComponentChargePower.Power.None)
            {
                ChargeLightManager.Register(caster, true);
            }

            defaultIntensitySetting = chargeLight.intensity;
            // Overwrites the default colour, so the unpowered colour is whatever the light was
            // authored with.
            defaultColour = chargeLight.color;
            temperatureVal = chargeLight.colorTemperature;
            lightData = chargeLight.GetComponent<HDAdditionalLightData>();
            lightIntensity = lightData.lightDimmer;
            if (fogQuad != null)
            {
                alphaVal = fogQuad.color.a;
                fogQuadColor = fogQuad.color;
                fogQuad.color.a = alphaVal;
                // Extra fog quads need their own alphas and colours captured, since the flicker
                // and fog blends restore them per index.
                gotExtraFogQuads = (extraFogQuads != null && extraFogQuads.Length > 0);

                if (gotExtraFogQuads)
                {
                    for (int i = 0; i < extraFogQuads.Length; i++)
                    {
                        _extraFogQuadsAlpha.Add(extraFogQuads[i].color.a);
                        _extraFogQuadsColors.Add(extraFogQuads[i].color);
                        extraFogQuads[i].color.a = _extraFogQuadsAlpha[i];
                        _secondaryExtraFogQuadsAlpha.Add(_extraFogQuadsAlpha[i]);
                        extraFogQuads[i].UpdateInRuntime = true;
                    }
                }
            }

            // Makes the idle values equal the full ones, so the approach blend only changes the
            // flicker factor.
            if (!haveOriginalFlicker)
            {
                secondaryLightIntensity = lightIntensity;
                _SecondaryMainBaseColor = _MainBaseColor;

                _SecondaryMainEmissiveNonePowerEmissiveVal = _mainEmissiveNonePowerEmissiveVal;
                if (fogQuad != null)
                {
                    secondaryAlphaVal = alphaVal;
                }
            }

            // Gives this light its own point on the flicker curve.
            randomFlickerTimer = Random.Range(0f, 5f);
        }

        /// <summary>
        /// Does nothing until the game and player are ready and the player's charge power has been
        /// found. After that, renderers are collected, the delayed power is resolved, the charge is
        /// switched and sediment is cast. Power values and colours then fade, and only then do the
        /// caster and flicker read the updated light.
        /// </summary>
        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady == false)
                return;

            if (!johnTransform)
            {
                Initialise();

                if (!johnTransform)
                    return;
            }
            
            var elapsed = Time.deltaTime;
            UpdateSpawners(elapsed);
            UpdateGetChargePower(elapsed);

            // Fixed lights never change charge here.
            if (!isFixedLight)
            {
                UpdateInteractive(elapsed);
            }

            UpdateSedimentLightCasting();
            DoTransition(elapsed);
            if (chargeLight.type == LightType.Spot && debug.renderSpotlight)
                RenderSpotLight();

            // The caster is refreshed only while charged; RawLightValue refreshes it itself for
            // callers outside this path.
            if (currentCharge != EntityComponentChargePower.Power.None)
            {
                caster.SetData(currentCharge, powerValue, chargeLight.range, chargeLight.intensity, chargeLight.spotAngle * 0.5f, chargeLight.type);
                SpecificTurnOnFlick = false; // turns off the flick if we are in power mode (do not want it to flicker under any circumstance)
            }

            if (interactionFeedbackChargable)
            {
                ChargeLightFlicker();
            }
 
        }
        
        
        /// <summary>
        /// Snaps the light to its charge with no fade. Non-fixed lights always restart as None.
        /// Fixed lights keep their charge and get its channel set to 1, so a fixed Red light starts
        /// at red 1, blue 0, purple 0 with full red colour. switchedOn then fires.
        /// </summary>
        private void OnEnable()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (!johnTransform)
                {
                    Initialise();
                }

                currentCharge = GetChargePower();
            }

            if (chargeStyle != eChargeStyle.Fixed)
            {
                currentCharge = EntityComponentChargePower.Power.None;
            }

            if (currentCharge == EntityComponentChargePower.Power.None)
            {
                powerValue = new()
                {
                    blue = 0,
                    red = 0,
                    purple = 0
                };
                SetNewCharge(currentCharge);
            }
            else
            {
                ChargeLightManager.Register(caster, true);
                switch (currentCharge)
                {
                    case EntityComponentChargePower.Power.Blue:
                        powerValue = new()
                        {
                            blue = 1,
                            red = 0,
                            purple = 0
                        };
                        break;
                    
                    case EntityComponentChargePower.Power.Red:
                        powerValue = new()
                        {
                            blue = 0,
                            red = 1,
                            purple = 0
                        };
                        break;
                    
                    case EntityComponentChargePower.Power.Purple:
                        powerValue = new()
                        {
                            blue = 0,
                            red = 0,
                            purple = 1
                        };
                        break;
                }

                SetNewCharge(currentCharge);
            }

            // Applies the flicker at once, so the first frame after enabling shows flickered
            // values.
            if (haveOriginalFlicker && interactionFeedbackChargable)
            {
                ChargeLightFlicker();
            }

            switchedOn?.Invoke(this);
        }

        /// <summary>
        /// Resets non-fixed lights to None and their colours, fires switchedOff first, and always
        /// ends by unregistering the caster whatever the charge.
        /// </summary>
        private void OnDisable()
        {
            switchedOff?.Invoke(this);

            // Disabling stops any running red transfer coroutine, so the flag it would have set is
            // restored here.
            redPowerReleaseReady = true;

            if (chargeStyle != eChargeStyle.Fixed)
            {
                currentCharge = EntityComponentChargePower.Power.None;
            }

            if (currentCharge == EntityComponentChargePower.Power.None)
            {
                powerValue = new()
                {
                    blue = 0,
                    red = 0,
                    purple = 0
                };
                SetNewCharge(currentCharge);
            }
            else
            {
                ChargeLightManager.Register(caster, true);
                switch (currentCharge)
                {
                    case EntityComponentChargePower.Power.Blue:
                        powerValue = new()
                        {
                            blue = 1,
                            red = 0,
                            purple = 0
                        };
                        break;
                    
                    case EntityComponentChargePower.Power.Red:
                        powerValue = new()
                        {
                            blue = 0,
                            red = 1,
                            purple = 0
                        };
                        break;
                    
                    case EntityComponentChargePower.Power.Purple:
                        powerValue = new()
                        {
                            blue = 0,
                            red = 0,
                            purple = 1
                        };
                        break;
                }

                SetNewCharge(currentCharge);
            }

            ChargeLightManager.Register(caster, false);
        }

        /// <summary>
        /// Removes the caster from the manager when the light is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            ChargeLightManager.Register(caster, false);
        }

        #endregion
        
        /// <summary>
        /// Looks up the player's charge power component; the player transform is taken only once
        /// that exists, so Update keeps calling this until both are found.
        /// </summary>
        private void Initialise()
        {
            chargePower = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity
                .GetEntityComponent<EntityComponentChargePower>();
            if (chargePower)
            {
                johnTransform = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform;
            }
        }

        /// <summary>
        /// Casts the light into both sediment systems each frame using the delayed power: blue
        /// freezes, red melts, and purple or None cast nothing.
        /// </summary>
        private void UpdateSedimentLightCasting()
        {
            if (affectSediment)
            {
                switch (GetChargePower())
                {
                    case EntityComponentChargePower.Power.Blue:
                        // Point lights count as 360 degrees for the environmental cast, while the
                        // web cast always receives spotAngle.
                        float blueAngle = chargeLight.type == LightType.Point ? 360 : chargeLight.spotAngle;

                        SedimentWebSystem.CastSpotlightOnWeb(transform.position, transform.forward,
                            chargeLight.range,
                            chargeLight.spotAngle, SedimentWeb.Action.Freeze);

                        EnvironmentalSedimentSystem.CastSpotlight(transform.position, transform.forward,
                            chargeLight.range, blueAngle, EnvironmentalSedimentSystem.Action.Freeze, false, true);
                        break;

                    case EntityComponentChargePower.Power.Red:
                        float redAngle = chargeLight.type == LightType.Point ? 360 : chargeLight.spotAngle;

                        SedimentWebSystem.CastSpotlightOnWeb(transform.position, transform.forward,
                            chargeLight.range,
                            chargeLight.spotAngle, SedimentWeb.Action.Melt);

                        EnvironmentalSedimentSystem.CastSpotlight(transform.position, transform.forward,
                            chargeLight.range, redAngle, EnvironmentalSedimentSystem.Action.Melt, false, false);
                        break;

                    case EntityComponentChargePower.Power.Purple:
                        break;
                }
            }
        }

        #region FLICKER

        /// <summary>
        /// Sets the dimmers, fog alpha and main emission for this frame. Charged lights get steady
        /// full values. Unpowered lights blend by approach distance, hold idle values, or flicker
        /// fully. The feedback mode and whether flickerOBJ is active decide which.
        /// </summary>
        private void ChargeLightFlicker()
        {
            currentFlickerValue = lightFlicker.Evaluate(Time.time + randomFlickerTimer);
            currentFlickerMagnitude = 0f;

            if (currentCharge != EntityComponentChargePower.Power.None)
            {
                // Steady full values are the captured dimmers, fog alphas and emission with no
                // curve applied.
                lightData.lightDimmer = lightIntensity;
                if (bounceLights != null)
                {
                    for (int i = 0; i < bounceLights.Length; i++)
                    {
                        _bounceLightsData[i].lightDimmer = _bounceLightslightIntensity[i];
                    }
                }

                if (fogQuad != null)
                {
                    fogQuad.color.a = alphaVal;

                    if (extraFogQuads != null)
                    {
                        for (int i = 0; i < extraFogQuads.Length; i++)
                        {
                            extraFogQuads[i].color.a = _extraFogQuadsAlpha[i];
                        }
                    }
                }

                if (_mainEmissiveLightRenderer)
                {
                    float multi = (1f + _mainEmissiveLightRend_Multiplier) - _mainEmissiveLightRend_Multiplier;
                    
                    if (_mainEmissiveLightShaderNameHash == kHDRPLitShaderNameHash)
                    {
                        _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetColor(kBaseColorPropertyId, _MainBaseColor * multi);
                    }
				
                    if (_mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceShaderNameHash ||
                        _mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceEnvironmentShaderNameHash)
                    {
                        _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetFloat(kEmissiveIntensityPropertyId,
                            _mainEmissiveNonePowerEmissiveVal * multi);
                    }
                }
            }
            else
            {
                // Approach blending applies only while flickerOBJ is inactive and no specific
                // flicker is requested.
                if (interactionFeedbackChargable.current_mode == InteractionFeedbackChargable.eMode.Approach &&
                    !flickerOBJ.activeInHierarchy && !SpecificTurnOnFlick)
                {
                    if (interactionFeedbackChargable.GetApproachData(out var distance))
                    {
                        if (distance < interactionFeedbackChargable.approachRadius)
                        {
                            // With approachRadius 4 and distance 1 this gives 0.75, moving each
                            // value three quarters from its idle level toward its full level times
                            // the curve sample.
                            remapVal = 1f - (distance / interactionFeedbackChargable.approachRadius);

                            if (distance < minimumApproachDistance)
                            {
                                remapVal = 1f;
                            }

                            currentFlickerMagnitude = remapVal;

                            // A blend of 0 leaves the idle dimmer; 1 gives the full dimmer times
                            // the curve sample.
                            lightData.lightDimmer =
                                Mathf.Lerp(secondaryLightIntensity, lightIntensity * currentFlickerValue, remapVal);

                            if (bounceLights != null)
                            {
                                for (int i = 0; i < bounceLights.Length; i++)
                                {
                                    _bounceLightsData[i].lightDimmer =
                                        Mathf.Lerp(_bounceLightslightSecondaryIntensity[i],
                                            _bounceLightslightIntensity[i] * currentFlickerValue, remapVal);
                                }
                            }

                            if (fogQuad != null)
                            {
                                fogQuad.color.a = Mathf.Lerp(secondaryAlphaVal, alphaVal * currentFlickerValue, remapVal);

                                if (extraFogQuads != null)
                                {
                                    for (int i = 0; i < extraFogQuads.Length; i++)
                                    {
                                        extraFogQuads[i].color.a = Mathf.Lerp(_secondaryExtraFogQuadsAlpha[i],
                                            _extraFogQuadsAlpha[i] * currentFlickerValue, remapVal);
                                    }
                                }
                            }

                            if (_mainEmissiveLightRenderer)
                            {
                                // With multiplier 3, a curve sample of 1 gives multi 1 and a
                                // sample of 0.5 gives 1 + 1.5 - 3 = -0.5; the result scales the
                                // base colour or emission intensity.
                                float multi = (1f + _mainEmissiveLightRend_Multiplier * currentFlickerValue) - _mainEmissiveLightRend_Multiplier;
                    
                                if (_mainEmissiveLightShaderNameHash == kHDRPLitShaderNameHash)
                                {
                                    _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetColor(kBaseColorPropertyId, 
                                        Color.Lerp(_SecondaryMainBaseColor , (_MainBaseColor * multi), remapVal)
                                    );
                                }
				
                                if (_mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceShaderNameHash ||
                                    _mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceEnvironmentShaderNameHash)
                                {
                                    _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetFloat(kEmissiveIntensityPropertyId,
                                        Mathf.Lerp(_SecondaryMainEmissiveNonePowerEmissiveVal, (_mainEmissiveNonePowerEmissiveVal * multi), remapVal)
                                    );
                                }
                            }
                        }
                    }
                }

                // No feedback mode and no active flicker object: hold every value at its idle
                // level.
                if (interactionFeedbackChargable.current_mode == InteractionFeedbackChargable.eMode.None)
                {
                    if (!flickerOBJ.activeInHierarchy)
                    {
                        lightData.lightDimmer = secondaryLightIntensity;
                        if (bounceLights != null)
                        {
                            for (int i = 0; i < bounceLights.Length; i++)
                            {
                                _bounceLightsData[i].lightDimmer = _bounceLightslightSecondaryIntensity[i];
                            }
                        }

                        if (_mainEmissiveLightRenderer)
                        {
                            if (_mainEmissiveLightShaderNameHash == kHDRPLitShaderNameHash)
                            {
                                _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetColor(kBaseColorPropertyId, _SecondaryMainBaseColor);
                            }

                            if (_mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceShaderNameHash ||
                                _mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceEnvironmentShaderNameHash)
                            {
                                _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetFloat(kEmissiveIntensityPropertyId, _SecondaryMainEmissiveNonePowerEmissiveVal);
                            }
                        }

                        if (fogQuad != null)
                        {
                            fogQuad.color.a = secondaryAlphaVal;
                            if (extraFogQuads != null)
                            {
                                for (int i = 0; i < extraFogQuads.Length; i++)
                                {
                                    extraFogQuads[i].color.a = _secondaryExtraFogQuadsAlpha[i];
                                }
                            }
                        }
                    }
                }

                // An active flicker object flickers at full strength in any feedback mode.
                if (flickerOBJ.activeInHierarchy)
                {
                    if (!SpecificTurnOnFlick)
                    {
                        // Full flicker is the captured dimmer times the curve sample; the other
                        // values follow the same rule.
                        lightData.lightDimmer = lightIntensity * currentFlickerValue;
                        currentFlickerMagnitude = 1f;
                        if (bounceLights != null)
                        {
                            for (int i = 0; i < bounceLights.Length; i++)
                            {
                                _bounceLightsData[i].lightDimmer = _bounceLightslightIntensity[i] * currentFlickerValue;
                            }
                        }

                        if (fogQuad != null)
                        {
                            fogQuad.color.a = alphaVal * currentFlickerValue;

                            if (extraFogQuads != null)
                            {
                                for (int i = 0; i < extraFogQuads.Length; i++)
                                {
                                    extraFogQuads[i].color.a = _extraFogQuadsAlpha[i] * currentFlickerValue;
                                }
                            }
                        }

                        if (_mainEmissiveLightRenderer)
                        {
                            float multi = (1f + _mainEmissiveLightRend_Multiplier * currentFlickerValue) - _mainEmissiveLightRend_Multiplier;
                    
                            if (_mainEmissiveLightShaderNameHash == kHDRPLitShaderNameHash)
                            {
                                _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetColor(kBaseColorPropertyId, (_MainBaseColor * multi));
                            }
				
                            if (_mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceShaderNameHash ||
                                _mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceEnvironmentShaderNameHash)
                            {
                                _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetFloat(kEmissiveIntensityPropertyId, 
                                    (_mainEmissiveNonePowerEmissiveVal * multi));
                            }
                        }
                    }
                    else if (SpecificTurnOnFlick && currentCharge == EntityComponentChargePower.Power.None)
                    {
                        lightData.lightDimmer = secondaryLightIntensity;
                        if (bounceLights != null)
                        {
                            for (int i = 0; i < bounceLights.Length; i++)
                            {
                                _bounceLightsData[i].lightDimmer = _bounceLightslightSecondaryIntensity[i];
                            }
                        }

                        if (_mainEmissiveLightRenderer)
                        {
                            if (_mainEmissiveLightShaderNameHash == kHDRPLitShaderNameHash)
                            {
                                _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetColor(kBaseColorPropertyId, _SecondaryMainBaseColor);
                            }

                            if (_mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceShaderNameHash ||
                                _mainEmissiveLightShaderNameHash == kBrivatiaStandardSurfaceEnvironmentShaderNameHash)
                            {
                                _mainEmissiveLightRendererMaterials[materialNumberInRenderer].SetFloat(kEmissiveIntensityPropertyId, _SecondaryMainEmissiveNonePowerEmissiveVal);
                            }
                        }

                        if (fogQuad != null)
                        {
                            fogQuad.color.a = secondaryAlphaVal;
                            if (extraFogQuads != null)
                            {
                                for (int i = 0; i < extraFogQuads.Length; i++)
                                {
                                    extraFogQuads[i].color.a = _secondaryExtraFogQuadsAlpha[i];
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
        
        #region CHARGING AND COLORING

        /// <summary>
        /// Switches currentCharge to the delayed power and keeps the caster's registration in step:
        /// unregistered on None, registered otherwise. previousCharge keeps the old value so
        /// DoTransition starts blending colours.
        /// </summary>
        private void UpdateInteractive(float deltaTime)
        {
            var newCharge = GetChargePower();
            if (newCharge != currentCharge)
            {
                if (newCharge == EntityComponentChargePower.Power.None)
                {
                    ChargeLightManager.Register(caster, false);
                    previousCharge = currentCharge;
                    currentCharge = EntityComponentChargePower.Power.None;
                    return;
                }

                ChargeLightManager.Register(caster, true);
                previousCharge = currentCharge;
                currentCharge = newCharge;
            }
        }

        /// <summary>
        /// Runs PowerTransfer when conduit renderers exist. It then fades each colour channel
        /// toward 1 for the current charge and toward 0 for the others. While a change is pending,
        /// it blends light, bounce and fog colours toward the charge tint. Intensity and colour
        /// temperature come from powerValue.MaxMagnitude.
        /// </summary>
        private void DoTransition(float deltaTime)
        {
            // Read before the channels move, so the colour blend can be scaled by how far this
            // frame moves them; the call also writes the main emissive material for the current
            // charge.
            var oldTotal = CurrentPowerValue();

            if (_powerTransferRenderers != null)
            {
                PowerTransfer(deltaTime);
            }

            powerValue.blue = GetPowerValue(powerValue.blue,
                currentCharge == EntityComponentChargePower.Power.Blue, deltaTime);
            powerValue.red = GetPowerValue(powerValue.red, currentCharge == EntityComponentChargePower.Power.Red,
                deltaTime);
            powerValue.purple = GetPowerValue(powerValue.purple,
                currentCharge == EntityComponentChargePower.Power.Purple, deltaTime);

            if (previousCharge != currentCharge)
            {
                var newTotal = CurrentPowerValue();
                // The share of the remaining distance covered this frame, so repeated lerps arrive
                // together with the value. Moving blue from 0.5 to 0.6 gives (0.6 - 0.5) / (1 -
                // 0.5) = 0.2. An old total of 1 would divide by zero, so it uses 1.
                float remapT = oldTotal == 1f ? 1f : (newTotal - oldTotal) / (1f - oldTotal);
                
                chargeLight.color = Color.Lerp(chargeLight.color, GetChargeColour(currentCharge, defaultColour), remapT);
                
                if (bounceLights != null)
                {
                    for (int i = 0; i < bounceLights.Length; i++)
                    {
                        // Bounce lights lerp from their baseline colour rather than their current
                        // one, so each frame's remapT is applied to a fixed start.
                        bounceLights[i].color = Color.Lerp(_bounceLightsNonePowerColors[i], GetChargeColour(currentCharge, _bounceLightsNonePowerColors[i]), remapT);
                    }
                }
                
                if(fogQuad != null)
                {
                    UpdateFogQuad(remapT);
                }
            }

            float total = powerValue.MaxMagnitude;
            // Default 10, multiplier 1.5 and total 0.5 give 12.5; unclamped, so a total outside
            // 0..1 extrapolates.
            chargeLight.intensity = Mathf.LerpUnclamped(defaultIntensitySetting,
                (defaultIntensitySetting * chargeIntensityMultiplier),
                total);
            // Starting at 4000 K with total 0.5 gives 5500 K.
            chargeLight.colorTemperature = Mathf.LerpUnclamped(temperatureVal, 7000f, total);

            if (bounceLights != null)
            {
                for (int i = 0; i < bounceLights.Length; i++)
                {
                    bounceLights[i].intensity = Mathf.LerpUnclamped(_bounceLightsDefaultIntensitySettings[i],
                        _bounceLightsDefaultIntensitySettings[i] * chargeIntensityMultiplier,
                        total);
                    bounceLights[i].colorTemperature = Mathf.LerpUnclamped(_bounceLightsTemperatureVal[i], 7000f, total);
                }
            }
        }

        /// <summary>
        /// Returns the fade amount of the current charge's channel, or 1 minus powerValue.Max for
        /// None. On the way it writes that charge's emission onto the main emissive material. Power
        /// colours come from the matching power material, and None restores the captured baseline.
        /// </summary>
        public float CurrentPowerValue()
        {
            switch (currentCharge)
            {
                case EntityComponentChargePower.Power.Blue:
                    if (_mainEmissiveLightRenderer != null)
                    {
                        MaterialValueChanges(_mainEmissiveLightRendererMaterials[materialNumberInRenderer],
                            _mainEmissiveLightShaderNameHash,
                            0, bluePowerMat.GetColor(kStandardSurfaceEmissionColorPropertyId),
                            bluePowerMat.GetFloat(kEmissiveIntensityPropertyId));
                    }

                    return powerValue.blue;

                case EntityComponentChargePower.Power.Red:
                    if (_mainEmissiveLightRenderer != null)
                    {
                        MaterialValueChanges(_mainEmissiveLightRendererMaterials[materialNumberInRenderer],
                            _mainEmissiveLightShaderNameHash,
                            0, redPowerMat.GetColor(kStandardSurfaceEmissionColorPropertyId),
                            redPowerMat.GetFloat(kEmissiveIntensityPropertyId));
                    }

                    return powerValue.red;

                case EntityComponentChargePower.Power.Purple:
                    if (_mainEmissiveLightRenderer != null)
                    {
                        MaterialValueChanges(_mainEmissiveLightRendererMaterials[materialNumberInRenderer],
                            _mainEmissiveLightShaderNameHash,
                            0, purplePowerMat.GetColor(kStandardSurfaceEmissionColorPropertyId),
                            purplePowerMat.GetFloat(kEmissiveIntensityPropertyId));
                    }

                    return powerValue.purple;

                case EntityComponentChargePower.Power.None:
                default:
                    if (_mainEmissiveLightRenderer != null)
                    {
                        MaterialValueChanges(_mainEmissiveLightRendererMaterials[materialNumberInRenderer],
                            _mainEmissiveLightShaderNameHash,
                            _mainEmissiveNonePowerAffectedByEmis, _mainEmissiveNonePowerColor,
                            _mainEmissiveNonePowerEmissiveVal);
                    }

                    return 1f - powerValue.Max;
            }
        }

        /// <summary>
        /// Writes emission values with the property names of the material's shader family. HDRP Lit
        /// also gets the albedo-affects-emission flag, the custom shaders skip it, and any other
        /// shader is left untouched.
        /// </summary>
        private void MaterialValueChanges(Material mat, int shaderNameHash, int affectingEmis, Color col, float emisVal)
        {
            if (shaderNameHash == kHDRPLitShaderNameHash)
            {
                mat.SetInt(kAlbedoAffectEmissivePropertyId, affectingEmis);
                mat.SetColor(kEmissiveColorPropertyId, col);
                mat.SetFloat(kEmissiveIntensityPropertyId, emisVal);
            }

            if (shaderNameHash == kBrivatiaStandardSurfaceShaderNameHash ||
                shaderNameHash == kBrivatiaStandardSurfaceEnvironmentShaderNameHash)
            {
                mat.SetColor(kStandardSurfaceEmissionColorPropertyId, col);
                mat.SetFloat(kEmissiveIntensityPropertyId, emisVal);
            }
        }

        /// <summary>
        /// Moves by at most transitionSpeed * deltaTime toward 1 when the channel matches the
        /// charge, otherwise toward 0, without overshooting; at speed 4 and 60 fps that is about
        /// 0.067 per frame.
        /// </summary>
        private float GetPowerValue(float currentValue, bool inputPressed, float deltaTime)
        {
            return Mathf.MoveTowards(
                currentValue,
                inputPressed ? 1 : 0,
                transitionSpeed * deltaTime
            );
        }

        /// <summary>
        /// Sets the light and bounce colours at once with no fade, then updates the caster's
        /// registration only while the component is active and enabled.
        /// </summary>
        public void SetNewCharge(EntityComponentChargePower.Power newCharge)
        {
            chargeLight.color = GetChargeColour(newCharge, defaultColour);

            if (bounceLights != null)
            {
                for (int i = 0; i < bounceLights.Length; i++)
                {
                    bounceLights[i].color = GetChargeColour(newCharge, _bounceLightsNonePowerColors[i]);
                }
            }

            currentCharge = newCharge;

            if(isActiveAndEnabled)
                ChargeLightManager.Register(caster, currentCharge != EntityComponentChargePower.Power.None);
        }

        /// <summary>
        /// Drives the conduit and secondary emissive renderers from the raw, undelayed power. Blue
        /// tints the conduit and waits out the conduit delay, then turns the secondaries blue and
        /// grows the fill. Red tints the conduit and starts the red coroutine once. Unpowered
        /// drains the fill and restores the secondaries. Every conduit renderer then gets the fill
        /// length.
        /// </summary>
        private void PowerTransfer(float elapsed)
        {
            var currentTotalChargeDelay = CurrentFullDelay();
            
            var currentChargePower = ResolveChargePower();

            if (currentChargePower == EntityComponentChargePower.Power.Blue)
            {
                if (redPowerReleaseReady)
                {
                    for (int i = 0; i < _powerTransferRenderers.Length; i++)
                    {
                        if (_powerTransferRenderers[i])
                        {
                            _powerTransferRenderers[i].material.SetColor(
                                kStandardSurfacePowerTransferColorPropertyId, blueColour);
                        }
                    }

                    // With a conduit delay of 1 s, the secondaries stay unchanged for the first
                    // second of blue, then turn blue each frame while the fill grows.
                    extraOptionalDelayTimer += elapsed;

                    if (extraOptionalDelayTimer >= chargePower.GetAnyExtraConduitDelay(characterItemInteraction))
                    {
                        if (_secondaryEmissiveLightRenderers != null)
                        {
                            for (int i = 0; i < _secondaryEmissiveLightRenderers.Length; i++)
                            {
                                MaterialValueChanges(
                                    _secondaryEmissiveLightRenderersMaterials[i][_secondaryMaterialNumberInRenderer[i]],
                                    _secondaryEmissiveLightShaderNameHashes[i], 0,
                                    bluePowerMat.GetColor(kStandardSurfaceEmissionColorPropertyId),
                                    bluePowerMat.GetFloat(kEmissiveIntensityPropertyId));
                            }
                        }

                        // Grows by the frame time, the same value Update passes in as elapsed.
                        optionalDelayTimer += Time.deltaTime;
                    }
                }
            }
                
            // With no conduit delay, a fully charged red held against the item turns the
            // secondaries red right away, instead of after the coroutine's wait.
            if (chargePower.GetAnyExtraConduitDelay(characterItemInteraction) == 0 &&
                chargePower.CurrentState == EntityComponentChargePower.State.RedFullyCharged && 
                redPowerReleaseReady && characterItemInteraction &&
                characterItemInteraction.IsUserInContactWithItem() && _secondaryEmissiveLightRenderers != null)
            {
                for (int i = 0; i < _secondaryEmissiveLightRenderers.Length; i++)
                {
                    MaterialValueChanges(
                        _secondaryEmissiveLightRenderersMaterials[i][_secondaryMaterialNumberInRenderer[i]],
                        _secondaryEmissiveLightShaderNameHashes[i], 0,
                        redPowerMat.GetColor(kStandardSurfaceEmissionColorPropertyId),
                        redPowerMat.GetFloat(kEmissiveIntensityPropertyId));
                }
            }

            if (currentChargePower == EntityComponentChargePower.Power.Red)
            {
                if (redPowerReleaseReady)
                {
                    for (int i = 0; i < _powerTransferRenderers.Length; i++)
                    {
                        if (_powerTransferRenderers[i])
                        {
                            _powerTransferRenderers[i].material.SetColor(
                                kStandardSurfacePowerTransferColorPropertyId, redColour);
                        }
                    }

                    // Cleared before starting so only one red coroutine runs; the coroutine sets
                    // it again when the fill completes.
                    redPowerReleaseReady = false;
                    StartCoroutine(powerTransferRed());
                }
            }

            // Restores and drains only when both the raw and shown charges are None, no red
            // transfer is running, and the player is neither holding a full red charge nor
            // bursting.
            if (currentChargePower == EntityComponentChargePower.Power.None && currentCharge == EntityComponentChargePower.Power.None && 
                redPowerReleaseReady && chargePower.CurrentState != EntityComponentChargePower.State.RedFullyCharged 
                && chargePower.CurrentState != EntityComponentChargePower.State.RedBurst)
            {
                if (_secondaryEmissiveLightRenderers != null && !CheckForErrorInSecondaryData())
                {
                    for (int i = 0; i < _secondaryEmissiveLightRenderers.Length; i++)
                    {
                        MaterialValueChanges(
                            _secondaryEmissiveLightRenderersMaterials[i][_secondaryMaterialNumberInRenderer[i]],
                            _secondaryEmissiveLightShaderNameHashes[i], _secondaryNonePowerAffectedByEmis[i],
                            _secondaryNonePowerColors[i], _secondaryNonePowerEmissiveVal[i]);
                    }
                }

                // Drains at transitionSpeed per second, so speed 4 empties a 2 s fill in 0.5 s; at
                // or below zero both timers reset.
                optionalDelayTimer -= transitionSpeed * Time.deltaTime;
                if (optionalDelayTimer <= 0f)
                {
                    extraOptionalDelayTimer = 0f;
                    optionalDelayTimer = 0f;
                }
            }

            // The conduit fill length is the delay timer as a fraction of
            // optionalDelayBeforeCharging. An empty timer gives zero without dividing, and Clamp01
            // limits the result to 0..1, so it cannot spread past either end.
            float remapVal = optionalDelayTimer > 0f ? optionalDelayTimer / optionalDelayBeforeCharging : 0f;
            // A timer of 0.5 with a 2 s delay gives 0.25; a positive timer over a zero delay
            // divides to infinity and clamps to 1.
            remapVal = Mathf.Clamp01(remapVal);
            for (int i = 0; i < _powerTransferRenderers.Length; i++)
            {
                if (_powerTransferRenderers[i])
                {
                    _powerTransferRenderers[i]
                        .material.SetFloat(kStandardSurfacePowerTransferLengthValPropertyId, remapVal);
                }
            }
        }

        /// <summary>
        /// Runs one red conduit cycle. It waits the conduit delay, then turns the secondaries red
        /// if that delay was nonzero. It fills the timer until it reaches
        /// optionalDelayBeforeCharging and marks the release ready. Finally it drains the timer at
        /// transitionSpeed and restores the secondary baselines. With a 2 s base delay and speed 4,
        /// that is 2 s of filling and 0.5 s of draining.
        /// </summary>
        private IEnumerator powerTransferRed()
        {
            yield return new WaitForSeconds(chargePower.GetAnyExtraConduitDelay(characterItemInteraction));
            
            if (_secondaryEmissiveLightRenderers != null && chargePower.GetAnyExtraConduitDelay(characterItemInteraction) != 0)
            {
                for (int i = 0; i < _secondaryEmissiveLightRenderers.Length; i++)
                {
                    MaterialValueChanges(_secondaryEmissiveLightRenderersMaterials[i][_secondaryMaterialNumberInRenderer[i]],
                        _secondaryEmissiveLightShaderNameHashes[i], 0, redPowerMat.GetColor(kStandardSurfaceEmissionColorPropertyId),
                        redPowerMat.GetFloat(kEmissiveIntensityPropertyId));
                }
            }

            while (!redPowerReleaseReady)
            {
                optionalDelayTimer += Time.deltaTime;

                // Reaching the base delay ends the loop and lifts the block on PowerTransfer's
                // branches.
                if (optionalDelayTimer >= optionalDelayBeforeCharging)
                {
                    redPowerReleaseReady = true;
                }

                yield return null;
            }
            
            if (redPowerReleaseReady)
            {
                while (optionalDelayTimer > 0f)
                {
                    optionalDelayTimer -= transitionSpeed * Time.deltaTime;
                    yield return null;
                }

                if (optionalDelayTimer <= 0f)
                {
                    extraOptionalDelayTimer = 0f;
                    optionalDelayTimer = 0f;
                    
                    if (_secondaryEmissiveLightRenderers != null)
                    {
                        // The shortest of the parallel arrays bounds the loop, so a length
                        // mismatch cannot index past any of them.
                        int minLength = Mathf.Min(_secondaryEmissiveLightRenderers.Length,
                            _secondaryMaterialNumberInRenderer.Length);
                        minLength = Mathf.Min(minLength, _secondaryNonePowerAffectedByEmis.Count);
                        minLength = Mathf.Min(minLength, _secondaryNonePowerColors.Count);
                        minLength = Mathf.Min(minLength, _secondaryNonePowerEmissiveVal.Count);

                        for (int i = 0; i < minLength; i++)
                        {
                            MaterialValueChanges(_secondaryEmissiveLightRenderersMaterials[i][_secondaryMaterialNumberInRenderer[i]],
                                _secondaryEmissiveLightShaderNameHashes[i], _secondaryNonePowerAffectedByEmis[i],
                                _secondaryNonePowerColors[i], _secondaryNonePowerEmissiveVal[i]);
                        }
                    }
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Debug view that puts a cone mesh on a child of the light, tinted with the light's
        /// colour. The material is recreated whenever its name differs from this object's name.
        /// Alpha is intensity / 10, so intensity 5 gives 0.5.
        /// </summary>
        private void RenderSpotLight()
        {
            if (!debugLightMat || debugLightMat.name != name)
            {
                debugLightMat = new Material(debugLightShader);
                debugLightMat.name = name;
            }

            if (!debugRenderer)
            {
                debugRenderer = new GameObject("Debug Renderer");
                debugRenderer.transform.parent = chargeLight.transform;
                debugRenderer.transform.localPosition = Vector3.zero;
                // Turns the child -90 degrees about local X relative to the light.
                debugRenderer.transform.localRotation = Quaternion.AngleAxis(-90, Vector3.right);
                debugRenderer.AddComponent<MeshFilter>().sharedMesh = debugConeMesh;
                debugRenderer.AddComponent<MeshRenderer>().sharedMaterial = debugLightMat;
            }

            var col = chargeLight.color;
            col.a = chargeLight.intensity / 10f;
            debugLightMat.color = col;
            debugLightMat.SetFloat("_Length", chargeLight.range);
            debugLightMat.SetFloat("_Angle", chargeLight.spotAngle);
        }
        
        /// <summary>
        /// Blends the fog quads' colours by remapT toward the current charge's tint, or back to
        /// their captured colours for None, then restores the captured alphas.
        /// </summary>
        private void UpdateFogQuad(float remapT)
        {
            fogQuad.UpdateInRuntime = true;
            if (gotExtraFogQuads)
            {
                for (int i = 0; i < extraFogQuads.Length; i++)
                {
                    extraFogQuads[i].UpdateInRuntime = true;
                }
            }

            switch (currentCharge)
            {
                case EntityComponentChargePower.Power.Blue:
                    fogQuad.color = Color.Lerp(fogQuad.color, blueColour, remapT);
                    
                    if (gotExtraFogQuads)
                    {
                        for (int i = 0; i < extraFogQuads.Length; i++)
                        {
                            extraFogQuads[i].color = Color.Lerp(extraFogQuads[i].color, blueColour, remapT);
                        }
                    }

                    break;

                case EntityComponentChargePower.Power.Red:
                    fogQuad.color = Color.Lerp(fogQuad.color, redColour, remapT);
                    
                    if (gotExtraFogQuads)
                    {
                        for (int i = 0; i < extraFogQuads.Length; i++)
                        {
                            extraFogQuads[i].color = Color.Lerp(extraFogQuads[i].color, redColour, remapT);
                        }
                    }

                    break;

                case EntityComponentChargePower.Power.Purple:
                    fogQuad.color = Color.Lerp(fogQuad.color, purpleColour, remapT);
                    
                    if (gotExtraFogQuads)
                    {
                        for (int i = 0; i < extraFogQuads.Length; i++)
                        {
                            extraFogQuads[i].color = Color.Lerp(extraFogQuads[i].color, purpleColour, remapT);
                        }
                    }

                    break;

                case EntityComponentChargePower.Power.None:
                default:
                    fogQuad.color = Color.Lerp(fogQuad.color, fogQuadColor, remapT);
                    
                    if (gotExtraFogQuads)
                    {
                        for (int i = 0; i < extraFogQuads.Length; i++)
                        {
                            extraFogQuads[i].color = Color.Lerp(extraFogQuads[i].color, _extraFogQuadsColors[i], remapT);
                        }
                    }
                    break;
            }
            
            // Restoring the alpha means only RGB follows the blend, so the fog's transparency is
            // unchanged by a tint whose alpha is 1.
            fogQuad.color.a = alphaVal;
            if (gotExtraFogQuads)
            {
                for (int i = 0; i < extraFogQuads.Length; i++)
                {
                    extraFogQuads[i].color.a = _extraFogQuadsAlpha[i];
                }
            }
        }
        
        /// <summary>
        /// Samples use whatever data the caster last received from SetData.
        /// </summary>
        public ChargeLightValue GetLightValue(Rigidbody rigidbody) => caster.GetLightValue(rigidbody);

        public ChargeLightValue GetLightValue(Collider collider) => caster.GetLightValue(collider);

        public ChargeLightValue GetLightValue(Vector3 point) => caster.GetLightValue(point);

        /// <summary>
        /// Refreshes the caster with the current state first, since Update only does so while
        /// charged, then samples with the offset from the light and its length.
        /// </summary>
        public float RawLightValue(Vector3 point)
        {
            caster.SetData(currentCharge, powerValue, chargeLight.range, chargeLight.intensity,
                chargeLight.spotAngle * 0.5f, chargeLight.type);
            var diff = point - transform.position;
            return caster.RawLightValue(diff, diff.magnitude);
        }
        
        #region COLOURS ETC

        /// <summary>
        /// True while a red burst is inside its window, from the full delay to the delay plus the
        /// burst duration. With a 0.5 s delay and a 2 s burst, it is true from 0.5 s to 2.5 s after
        /// the burst started. With an interaction assigned, only the item's timing decides.
        /// </summary>
        private bool IsBurstRedInProgress()
        {
            if (characterItemInteraction)
            {
                if (characterItemInteraction.LastChargePowerUsed == EntityComponentChargePower.State.RedBurst)
                {
                    float zoneDelay = CurrentFullDelay();
                    float timeSinceStart = characterItemInteraction.TimeSinceChargePowerStartedUsing;

                    if (timeSinceStart >= zoneDelay && timeSinceStart <= zoneDelay + chargePower.burst_Duration)
                    {
                        return true;
                    }
                }
                return false;
            }

            if (AppManagerSomerville.Helper_PlayerEntity)
            {
                // Without an interaction, the player's charge power component supplies the burst
                // timing.
                var playerChargePowerCmp = AppManagerSomerville.Helper_PlayerEntity
                    .GetEntityComponent<EntityComponentChargePower>();
                if (playerChargePowerCmp != null)
                {
                    if (playerChargePowerCmp.GetTimeSinceRedBurstChargeOnInteraction(characterItemInteraction, true, out float timeSinceStart))
                    {
                        float zoneDelay = CurrentFullDelay();
                        if (timeSinceStart >= zoneDelay && timeSinceStart <= zoneDelay + playerChargePowerCmp.burst_Duration)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Power after the delay gate; what GetChargePower returns to the charge switch and
        /// sediment casting.
        /// </summary>
        private EntityComponentChargePower.Power exposedPower;
        /// <summary>
        /// Last raw power seen; any change restarts the delay timer.
        /// </summary>
        private EntityComponentChargePower.Power realPower;
        private float delayPowerTimer;

        private EntityComponentChargePower.Power GetChargePower()
        {
            return exposedPower;
        }

        /// <summary>
        /// Delays the raw power by CurrentFullDelay before exposing it. With a 1.5 s delay, blue
        /// from the interaction shows as None for 1.5 s and then as Blue. A raw power that changes
        /// faster than the delay never shows. A red burst inside its window shows Red at once and
        /// holds the timer at zero.
        /// </summary>
        private void UpdateGetChargePower(float elapsed)
        {
            var newPower = ResolveChargePower();
            if (realPower != newPower)
            {
                delayPowerTimer = 0f;
                realPower = newPower;
            }
            else
            {
                delayPowerTimer += elapsed;
            }
            
            if (IsBurstRedInProgress())
            {
                // The burst overrides the delay gate for as long as its window lasts.
                exposedPower = EntityComponentChargePower.Power.Red;
                delayPowerTimer = 0;
                return;
            }
            
            float currentTotalChargeDelay = CurrentFullDelay();
            if (currentTotalChargeDelay > 0)
            {
                exposedPower = delayPowerTimer >= currentTotalChargeDelay
                    ? realPower
                    : EntityComponentChargePower.Power.None;
            }
            else
            {
                // With zero delay the raw power shows the same frame.
                exposedPower = realPower;
            }
        }

        /// <summary>
        /// Reads the raw power for the charge style. Zone and purple receiver styles pass the
        /// player's current power through only while the player is inside or the receiver is
        /// charged; otherwise they give None, as do unresolved interactions. Fixed returns the
        /// current charge, so it never changes here.
        /// </summary>
        private EntityComponentChargePower.Power ResolveChargePower()
        {
            switch (chargeStyle)
            {
                case eChargeStyle.InteractionSpawnerOrReference:
                    if (characterItemInteraction == null)
                    {
                        // Resolved once and cached; while the reference does not resolve, every
                        // call tries again.
                        characterItemInteraction= ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interactionSpawnerOrReference, false);
                    }
                    if (!characterItemInteraction)
                        return EntityComponentChargePower.Power.None;
                    return characterItemInteraction.CurrentCharge;
                case eChargeStyle.Interaction:
                    if (!characterItemInteraction)
                        return EntityComponentChargePower.Power.None;
                    return characterItemInteraction.CurrentCharge;

                case eChargeStyle.Zone:
                    // Tests the player's world position against the zone on every resolve.
                    if (zone.IsInside(AppManagerSomerville.Helper_PlayerEntity.WorldPosition))
                        return chargePower.currentPower;
                    break;

                case eChargeStyle.Fixed:
                    return currentCharge;
                
                case eChargeStyle.InventoryItem:
                    return inventoryItem.GetActiveCharge();

                case eChargeStyle.PurplePowerReceiver:
                    if (purplePowerReceiver.Charged)
                        return chargePower.currentPower;
                    break;
            }

            return EntityComponentChargePower.Power.None;
        }

        /// <summary>
        /// Maps a charge to its tint; None returns the caller's baseline, so the main and bounce
        /// lights each go back to their own colour, and any other value gives black.
        /// </summary>
        private Color GetChargeColour(EntityComponentChargePower.Power charge, Color defaultCol)
        {
            switch (charge)
            {
                case EntityComponentChargePower.Power.None:
                    return defaultCol;
                case EntityComponentChargePower.Power.Blue:
                    return blueColour;
                case EntityComponentChargePower.Power.Red:
                    return redColour;
                case EntityComponentChargePower.Power.Purple:
                    return purpleColour;
            }

            return Color.black;
        }

        /// <summary>
        /// Passed to the rope manager's search as the name rope renderers are matched against.
        /// </summary>
        public string findRopeRenderersMatchingName = "";
        #endregion

    }
}
