/*
 * Drives a light's HDRP dimmer, its bounce lights, fog quad alphas and one emissive material from
 * an AnimationCurve sampled against game time, so that they dim and brighten together. Awake
 * records the full-on value of each output, and each Update multiplies those baselines by the
 * current curve value. When a ChargeLight with haveOriginalFlicker set is attached, the scaled
 * values go into that ChargeLight's secondary fields instead of into the lights and materials. An
 * optional one-shot turn-on curve, timed from OnEnable, replaces the looping curve until its last
 * key has passed. OnEnable and OnDisable zero the outputs when that turn-on curve is in use, and
 * they raise the switchedOn and switchedOff events.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace brivatia
{
    /// <summary>
    /// This class provides the ability to simulate a basic on/off flicker to a light.
    /// Usefull for as a secondary effect that needs to work along side with the main flicker
    /// </summary>
    public class Light_Flicker : MonoBehaviour
    {
        /// <summary>
        /// Light whose HDRP dimmer is driven; if left empty, Awake takes the Light on this
        /// GameObject.
        /// </summary>
        public Light lightToFlicker;

        /// <summary>
        /// Looping flicker curve sampled at Time.time plus randomFlickerTimer, so its horizontal
        /// axis is seconds of game time, and what happens past its last key follows the curve's own
        /// wrap settings. A value of 1 leaves each output at its recorded baseline; a value of 0
        /// drives the dimmers and fog alphas to zero.
        /// </summary>
        public AnimationCurve lightFlicker;
        /// <summary>
        /// Curve value for this frame, recomputed at the top of every Update whichever path runs,
        /// and readable by other components.
        /// </summary>
        public float currentLightFlicker { get; private set; }

        /// <summary>
        /// Base colour read from the emissive material in Awake; it is filled only when that
        /// material uses one of the three shader names checked there.
        /// </summary>
        private Color col;
        /// <summary>
        /// Emissive intensity read in Awake from the two Brivatia shaders; it stays 0 for HDRP/Lit.
        /// </summary>
        private float emisIntensity;

        /// <summary>
        /// HDRP data of lightToFlicker; its lightDimmer, not Light.intensity, is the value that
        /// gets scaled.
        /// </summary>
        private HDAdditionalLightData lightData;

        /// <summary>
        /// Full-on dimmer level, replaced in Awake by the dimmer the light has at start.
        /// </summary>
        private float lightIntensity = 1;
        /// <summary>
        /// Full-on fog quad alpha, taken from fogQuad in Awake; stays 1 when no fog quad is set.
        /// </summary>
        private float alphaVal = 1;

        [Header("fogQuad & Light Renderer is automatically set if ChargeLight is added below")]
        public DynamicFog fogQuad;

        [Header("Extra FogQuads")]
        public DynamicFog[] extraFogQuads;
        //List of all Extra Fogquads alpha values (material color alpha) for optimization
        [HideInInspector]
        public List<float> _extraFogQuadsAlpha;

        [HideInInspector]
        public List<Color> _extraFogQuadsColors;

        public Renderer _mainEmissiveLightRenderer;

        [Header("Which material on _mainEmissiveLightRenderer to change")]
        public int materialNumberInRenderer;

        /// <summary>
        /// Strength of the emissive response to the curve. The material is scaled by 1 + M*f - M,
        /// which equals 1 - M*(1 - f): with M = 3, f = 1 gives 1, and f = 0.8 gives 1 + 2.4 - 3 =
        /// 0.4, so a larger M makes small dips in the curve darken the material more.
        /// </summary>
        public float _mainEmissiveLightRend_Multiplier = 3;

        [Header("Bounce Light - Extra lights that neeeds flicker ONLY")]
        public Light[] bounceLights;

        /// <summary>
        /// Baseline Light.intensity per bounce light, in the same order as bounceLights.
        /// </summary>
        [HideInInspector]
        public List<float> _bounceLightsDefaultIntensitySettings;

        [HideInInspector]
        public List<Color> _bounceLightsNonePowerColors;

        /// <summary>
        /// HDRP data per bounce light; Update and OnEnable/OnDisable scale these dimmers and index
        /// this list by the bounceLights position.
        /// </summary>
        [HideInInspector]
        public List<HDAdditionalLightData> _bounceLightsData;

        /// <summary>
        /// Full-on dimmer per bounce light, recorded in Awake and used as the baseline for each
        /// scaled write.
        /// </summary>
        [HideInInspector]
        public List<float> _bounceLightslightIntensity;

        [Header("Randomize start time for flicker")]
        public bool randomFlickerTime = false;
        /// <summary>
        /// Offset in seconds, between 0 and 5, added to Time.time so that several instances sharing
        /// one curve sit at different points of it; stays 0 unless randomFlickerTime is set.
        /// </summary>
        private float randomFlickerTimer;

        [Space]
        [Header("Add ChargeLight if need to work with ChargeLight Flicker")]
        public ChargeLight chargeLight;

        [Header("Add object if you want to enable / disable flicker if power released or interaction is engaged with if ChargeLight added")]
        public GameObject chargeLightOBJ;

        [Space]
        [Header("Specific Lightflicker on first time turning on")]
        public bool EnableSpecificTurnOnFlicer = false;
        /// <summary>
        /// True while the turn-on curve is playing. It starts true so the first enable plays it, is
        /// cleared once specificTimer passes lastKeyTime, and is set again on enable and disable
        /// unless onlyOnceSpecific is set.
        /// </summary>
        private bool specificTurnOn = true;
        /// <summary>
        /// When set, nothing is written once the turn-on curve has finished, so the outputs keep
        /// whatever the turn-on curve left or what other code gives them.
        /// </summary>
        public bool externalFlicker = false;
        /// <summary>
        /// When set, OnEnable and OnDisable no longer re-arm specificTurnOn, so the turn-on curve
        /// plays only after the first enable.
        /// </summary>
        public bool onlyOnceSpecific = false;
        /// <summary>
        /// Seconds since the turn-on curve began; advanced at the end of Update only while
        /// specificTurnOn is true.
        /// </summary>
        private float specificTimer = 0;
        public AnimationCurve specificLightFlicker;
        private Keyframe lastFrame;
        /// <summary>
        /// Time of the turn-on curve's last key; once specificTimer exceeds it, the looping flicker
        /// takes over.
        /// </summary>
        private float lastKeyTime;

        /// <summary>
        /// Raised at the end of every OnEnable, whether or not the turn-on curve is used.
        /// </summary>
        public event System.Action<Light_Flicker> switchedOn;
        /// <summary>
        /// Raised at the start of every OnDisable, before any output is zeroed.
        /// </summary>
        public event System.Action<Light_Flicker> switchedOff;

        /// <summary>
        /// Records the full-on value of each output so that later frames can scale from it. A null
        /// entry in bounceLights disables the component before anything is recorded. Otherwise
        /// every entry is added, so the per-bounce-light lists end up the same length as
        /// bounceLights, which Update, OnEnable and OnDisable rely on because they index those
        /// lists by position.
        /// </summary>
        void Awake()
        {
            bool dontEnableFlicker = false;
            for (int i = 0; i < bounceLights.Length; i++)
            {
                if (bounceLights[i] == null)
                {
                    dontEnableFlicker = true;
                }
            }
            if (dontEnableFlicker)
            {
                this.enabled = false;
            }
            else
            {

                // Falls back to the Light on this same GameObject when none was assigned.
                if (!lightToFlicker) { lightToFlicker = GetComponent<Light>(); }

                lightData = lightToFlicker.GetComponent<HDAdditionalLightData>();
                // The dimmer found at start becomes the full-on level: with a dimmer of 0.8 and a
                // curve value of 0.5, Update writes 0.4.
                lightIntensity = lightData.lightDimmer;

                if (randomFlickerTime) { randomFlickerTimer = UnityEngine.Random.Range(0.0f, 5.0f); }

                // The ChargeLight's renderer and fog quad replace the ones set on this component,
                // but each only when the ChargeLight has it set.
                if (chargeLight)
                {
                    if (chargeLight._mainEmissiveLightRenderer) { _mainEmissiveLightRenderer = chargeLight._mainEmissiveLightRenderer; }
                    if (chargeLight.fogQuad) { fogQuad = chargeLight.fogQuad; }
                }

                if (bounceLights != null)
                {
                    for (int i = 0; i < bounceLights.Length; i++)
                    {
                        if (bounceLights[i])
                        {
                            // The four lists are appended together, so index i refers to the same
                            // bounce light in each of them.
                            _bounceLightsDefaultIntensitySettings.Add(bounceLights[i].intensity);
                            _bounceLightsNonePowerColors.Add(bounceLights[i].color);
                            _bounceLightsData.Add(bounceLights[i].GetComponent<HDAdditionalLightData>());
                            // Reads back the entry just added at i; the positions match because no
                            // null entry can reach this loop.
                            _bounceLightslightIntensity.Add(_bounceLightsData[i].lightDimmer);
                        }

                    }
                }


                // The extra fog quads are recorded only inside this block, so without a fogQuad
                // they keep their own alpha and are never driven, since Update also checks fogQuad
                // first.
                if (fogQuad != null)
                {
                    fogQuad.UpdateInRuntime = true;
                    alphaVal = fogQuad.color.a;
                    fogQuad.color.a = alphaVal;

                    if (extraFogQuads != null)
                    {
                        for (int i = 0; i < extraFogQuads.Length; i++)
                        {
                            // Baseline alpha for each extra quad, kept in the same order as
                            // extraFogQuads.
                            _extraFogQuadsAlpha.Add(extraFogQuads[i].color.a);
                            _extraFogQuadsColors.Add(extraFogQuads[i].color);
                            extraFogQuads[i].color.a = _extraFogQuadsAlpha[i];
                            extraFogQuads[i].UpdateInRuntime = true;
                        }
                    }
                }

                if (_mainEmissiveLightRenderer)
                {
                    // Reading Renderer.materials gives this renderer its own material copies, so
                    // the later SetColor and SetFloat calls affect only this renderer. The shader
                    // name decides which property carries the brightness, and Update repeats the
                    // same name checks, so a material with any other shader is neither read nor
                    // written.
                    if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                    {
                        col = _mainEmissiveLightRenderer.materials[materialNumberInRenderer].GetColor("_BaseColor");
                    }
                    if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                    {
                        // For the Brivatia shaders the albedo colour is read into col, but later
                        // writes to these shaders only set _EmissiveIntensity from emisIntensity.
                        col = _mainEmissiveLightRenderer.materials[materialNumberInRenderer].GetColor("STANDARDSURFACE_ALBEDOCOLOUR");
                        emisIntensity = _mainEmissiveLightRenderer.materials[materialNumberInRenderer].GetFloat("_EmissiveIntensity");
                    }
                }

                if (EnableSpecificTurnOnFlicer)
                {
                    // The turn-on curve ends at the time of its last key; the timer starts from
                    // zero.
                    lastFrame = specificLightFlicker[specificLightFlicker.length - 1];
                    lastKeyTime = lastFrame.time;
                    specificTimer = 0;
                }



            }


        }

        /// <summary>
        /// Samples the looping curve, then takes one of two paths. With a ChargeLight whose
        /// haveOriginalFlicker is set, every result goes into that ChargeLight's secondary fields.
        /// Otherwise the results are written straight to the dimmers, fog alphas and material. On
        /// both paths the turn-on curve takes precedence over the looping curve while
        /// specificTurnOn is true.
        /// </summary>
        private void Update()
        {
            // Sampled once here and reused by every branch below.
            currentLightFlicker = lightFlicker.Evaluate(Time.time + randomFlickerTimer);


            /* Only do Charge Light stuff if Chargelight object is added and active */
            if (chargeLight && chargeLight.haveOriginalFlicker)
            {
                // While chargeLightOBJ is active the flicker is suspended, and each secondary
                // value eases toward its full-on baseline. With transitionSpeed 5 and deltaTime
                // 0.02 the lerp factor is 0.1, so a value moving from 0 toward 1 reads 0.1, 0.19,
                // 0.271 over three frames. An empty chargeLightOBJ sends control to the else
                // branch, so the flicker runs.
                if (chargeLightOBJ && chargeLightOBJ.activeInHierarchy)
                {
                    chargeLight.secondaryLightIntensity = Mathf.Lerp(chargeLight.secondaryLightIntensity, lightIntensity, chargeLight.transitionSpeed * Time.deltaTime);

                    if (bounceLights != null && chargeLight.bounceLights != null)
                    {
                        // The ChargeLight's secondary lists are indexed by the positions of
                        // bounceLights and extraFogQuads, so they must hold at least that many
                        // entries.
                        for (int i = 0; i < bounceLights.Length; i++)
                        {
                            chargeLight._bounceLightslightSecondaryIntensity[i] = Mathf.Lerp(chargeLight._bounceLightslightSecondaryIntensity[i], _bounceLightslightIntensity[i], chargeLight.transitionSpeed * Time.deltaTime);
                        }

                    }

                    if (fogQuad)
                    {
                        chargeLight.secondaryAlphaVal = Mathf.Lerp(chargeLight.secondaryAlphaVal, alphaVal, chargeLight.transitionSpeed * Time.deltaTime);
                        if (extraFogQuads != null)
                        {
                            for (int i = 0; i < extraFogQuads.Length; i++)
                            {
                                chargeLight._secondaryExtraFogQuadsAlpha[i] = Mathf.Lerp(chargeLight._secondaryExtraFogQuadsAlpha[i], _extraFogQuadsAlpha[i], chargeLight.transitionSpeed * Time.deltaTime);
                            }
                        }
                    }
                    if (_mainEmissiveLightRenderer)
                    {
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                        {
                            // Eases the ChargeLight's secondary base colour toward the recorded
                            // material colour at the same rate as the other values.
                            chargeLight._SecondaryMainBaseColor = Color.Lerp(chargeLight._SecondaryMainBaseColor, col, chargeLight.transitionSpeed * Time.deltaTime);
                        }
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                        {
                            // For the Brivatia shaders only the emissive float is eased; the
                            // colour is left alone.
                            chargeLight._SecondaryMainEmissiveNonePowerEmissiveVal = Mathf.Lerp(chargeLight._SecondaryMainEmissiveNonePowerEmissiveVal, emisIntensity, chargeLight.transitionSpeed * Time.deltaTime);
                        }
                    }
                }
                else
                {
                    // With chargeLightOBJ missing or inactive, the same scaled values as the
                    // direct path are produced, but they are stored in the ChargeLight.
                    if (EnableSpecificTurnOnFlicer)
                    {
                        if (specificTurnOn)
                        {
                            // The turn-on curve is sampled at seconds since the last enable rather
                            // than at game time.
                            chargeLight.secondaryLightIntensity = lightIntensity * specificLightFlicker.Evaluate(specificTimer);

                            if (bounceLights != null && chargeLight.bounceLights != null)
                            {
                                for (int i = 0; i < bounceLights.Length; i++)
                                {
                                    chargeLight._bounceLightslightSecondaryIntensity[i] = _bounceLightslightIntensity[i] * specificLightFlicker.Evaluate(specificTimer);
                                }
                            }

                            if (fogQuad)
                            {
                                chargeLight.secondaryAlphaVal = alphaVal * specificLightFlicker.Evaluate(specificTimer);
                                if (extraFogQuads != null)
                                {
                                    for (int i = 0; i < extraFogQuads.Length; i++)
                                    {
                                        chargeLight._secondaryExtraFogQuadsAlpha[i] = _extraFogQuadsAlpha[i] * specificLightFlicker.Evaluate(specificTimer);
                                    }
                                }
                            }

                            if (_mainEmissiveLightRenderer)
                            {
                                // Same emissive formula as the looping case: with the multiplier
                                // at 3 and a turn-on curve value of 0.9, this gives 1 + 2.7 - 3 =
                                // 0.7.
                                var multiplier = 1 + (_mainEmissiveLightRend_Multiplier * specificLightFlicker.Evaluate(specificTimer)) - _mainEmissiveLightRend_Multiplier;
                                if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                                {
                                    chargeLight._SecondaryMainBaseColor = col * multiplier;
                                }
                                if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                                {
                                    chargeLight._SecondaryMainEmissiveNonePowerEmissiveVal = emisIntensity * multiplier;
                                }
                            }

                            // The comparison is strict, so the frame in which the timer equals the
                            // last key still plays the turn-on curve, and the looping branch runs
                            // from the next frame. Clearing SpecificTurnOnFlick undoes the flag
                            // that OnEnable set on the ChargeLight.
                            if (specificTimer > lastKeyTime)
                            {
                                specificTurnOn = false;
                                if (chargeLight && chargeLight.haveOriginalFlicker)
                                {
                                    chargeLight.SpecificTurnOnFlick = false;
                                }
                            }
                        }
                        else
                        {
                            // With externalFlicker set, the secondary values are left untouched
                            // after the turn-on curve ends.
                            if (!externalFlicker)
                            {
                                // After the turn-on curve, the looping curve scales the same
                                // baselines.
                                chargeLight.secondaryLightIntensity = lightIntensity * currentLightFlicker;
                                if (bounceLights != null && chargeLight.bounceLights != null)
                                {
                                    for (int i = 0; i < bounceLights.Length; i++)
                                    {
                                        chargeLight._bounceLightslightSecondaryIntensity[i] = _bounceLightslightIntensity[i] * currentLightFlicker;
                                    }
                                }

                                if (fogQuad)
                                {
                                    chargeLight.secondaryAlphaVal = alphaVal * currentLightFlicker;
                                    if (extraFogQuads != null)
                                    {
                                        for (int i = 0; i < extraFogQuads.Length; i++)
                                        {
                                            chargeLight._secondaryExtraFogQuadsAlpha[i] = _extraFogQuadsAlpha[i] * currentLightFlicker;
                                        }
                                    }
                                }
                                if (_mainEmissiveLightRenderer)
                                {
                                    var multiplier = 1 + (_mainEmissiveLightRend_Multiplier * currentLightFlicker) - _mainEmissiveLightRend_Multiplier;
                                    if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                                    {
                                        chargeLight._SecondaryMainBaseColor = col * multiplier;
                                    }
                                    if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                                    {
                                        chargeLight._SecondaryMainEmissiveNonePowerEmissiveVal = emisIntensity * multiplier;
                                    }
                                }



                            }
                        }
                    }
                    else
                    {
                        // No turn-on curve is configured, so the looping curve drives the
                        // secondary values from the first frame.
                        chargeLight.secondaryLightIntensity = lightIntensity * currentLightFlicker;
                        if (bounceLights != null && chargeLight.bounceLights != null)
                        {
                            for (int i = 0; i < bounceLights.Length; i++)
                            {
                                chargeLight._bounceLightslightSecondaryIntensity[i] = _bounceLightslightIntensity[i] * currentLightFlicker;
                            }

                        }
                        if (fogQuad)
                        {
                            chargeLight.secondaryAlphaVal = alphaVal * currentLightFlicker;
                            if (extraFogQuads != null)
                            {
                                for (int i = 0; i < extraFogQuads.Length; i++)
                                {
                                    chargeLight._secondaryExtraFogQuadsAlpha[i] = _extraFogQuadsAlpha[i] * currentLightFlicker;
                                }
                            }
                        }
                        if (_mainEmissiveLightRenderer)
                        {
                            // At a curve value of 1 the multiplier is exactly 1, so the
                            // ChargeLight receives the recorded colour or intensity unchanged.
                            var multiplier = 1 + (_mainEmissiveLightRend_Multiplier * currentLightFlicker) - _mainEmissiveLightRend_Multiplier;
                            if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                            {
                                chargeLight._SecondaryMainBaseColor = col * multiplier;
                            }
                            if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                            {
                                chargeLight._SecondaryMainEmissiveNonePowerEmissiveVal = emisIntensity * multiplier;
                            }
                        }



                    }
                }
            }
            else /* Charge Light not added? Init normal flicker */
            {

                /* Init Specific Turn on if needed */
                if (EnableSpecificTurnOnFlicer)
                {
                    // Direct path, taken when there is no ChargeLight or its haveOriginalFlicker
                    // is false; values go straight to the HDRP dimmers, the fog quad colours and
                    // the renderer's material.
                    if (specificTurnOn)
                    {
                        // Writes the dimmer, so the light's intensity setting stays as authored
                        // and only its dimming changes.
                        lightData.lightDimmer = lightIntensity * specificLightFlicker.Evaluate(specificTimer);
                        if (bounceLights != null)
                        {
                            for (int i = 0; i < bounceLights.Length; i++)
                            {
                                // Bounce light dimmers are scaled by position, using the baselines
                                // recorded in Awake.
                                _bounceLightsData[i].lightDimmer = _bounceLightslightIntensity[i] * specificLightFlicker.Evaluate(specificTimer);
                            }

                        }
                        if (fogQuad)
                        {
                            // Fog quad alpha follows the same turn-on value, scaled from the alpha
                            // found at start.
                            fogQuad.color.a = alphaVal * specificLightFlicker.Evaluate(specificTimer);
                            if (extraFogQuads != null)
                            {
                                for (int i = 0; i < extraFogQuads.Length; i++)
                                {
                                    extraFogQuads[i].color.a = _extraFogQuadsAlpha[i] * specificLightFlicker.Evaluate(specificTimer);
                                }
                            }
                        }
                        if (_mainEmissiveLightRenderer)
                        {
                            var multiplier = 1 + (_mainEmissiveLightRend_Multiplier * specificLightFlicker.Evaluate(specificTimer)) - _mainEmissiveLightRend_Multiplier;
                            if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                            {
                                // Writes the scaled colour into this renderer's own material copy.
                                _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetColor("_BaseColor", col * multiplier);
                            }
                            if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                            {
                                _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetFloat("_EmissiveIntensity", emisIntensity * multiplier);
                            }
                        }

                        // Ends the turn-on curve exactly as on the ChargeLight path; the
                        // ChargeLight check here only matters when the ChargeLight has
                        // haveOriginalFlicker set, which this path excludes.
                        if (specificTimer > lastKeyTime)
                        {
                            specificTurnOn = false;
                            if (chargeLight && chargeLight.haveOriginalFlicker)
                            {
                                chargeLight.SpecificTurnOnFlick = false;
                            }
                        }
                    }
                    else
                    {
                        // With externalFlicker set, this path writes nothing after the turn-on
                        // curve ends.
                        if (!externalFlicker)
                        {

                            lightData.lightDimmer = lightIntensity * currentLightFlicker;
                            if (bounceLights != null)
                            {
                                for (int i = 0; i < bounceLights.Length; i++)
                                {
                                    _bounceLightsData[i].lightDimmer = _bounceLightslightIntensity[i] * currentLightFlicker;
                                }

                            }
                            if (fogQuad)
                            {
                                // Sampling the curve again with the same time argument in the same
                                // frame yields the same value as currentLightFlicker.
                                fogQuad.color.a = alphaVal * lightFlicker.Evaluate(Time.time + randomFlickerTimer);
                                if (extraFogQuads != null)
                                {
                                    for (int i = 0; i < extraFogQuads.Length; i++)
                                    {
                                        extraFogQuads[i].color.a = _extraFogQuadsAlpha[i] * currentLightFlicker;
                                    }
                                }
                            }
                            if (_mainEmissiveLightRenderer)
                            {
                                var multiplier = 1 + (_mainEmissiveLightRend_Multiplier * lightFlicker.Evaluate(Time.time + randomFlickerTimer)) - _mainEmissiveLightRend_Multiplier;
                                if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                                {
                                    _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetColor("_BaseColor", col * multiplier);
                                }
                                if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                                {
                                    _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetFloat("_EmissiveIntensity", emisIntensity * multiplier);
                                }
                            }



                        }
                    }
                }
                else
                {
                    // No turn-on curve is configured, so the looping curve drives every output
                    // directly from the first frame.
                    lightData.lightDimmer = lightIntensity * currentLightFlicker;
                    if (bounceLights != null)
                    {
                        for (int i = 0; i < bounceLights.Length; i++)
                        {
                            _bounceLightsData[i].lightDimmer = _bounceLightslightIntensity[i] * currentLightFlicker;
                        }

                    }
                    if (fogQuad)
                    {
                        // A curve value of 0.5 with a start alpha of 0.6 gives a fog alpha of 0.3.
                        fogQuad.color.a = alphaVal * currentLightFlicker;
                        if (extraFogQuads != null)
                        {
                            for (int i = 0; i < extraFogQuads.Length; i++)
                            {
                                extraFogQuads[i].color.a = _extraFogQuadsAlpha[i] * currentLightFlicker;
                            }
                        }
                    }
                    if (_mainEmissiveLightRenderer)
                    {
                        // At a curve value of 1 the multiplier is 1, so the material shows its
                        // recorded colour or emissive intensity.
                        var multiplier = 1 + (_mainEmissiveLightRend_Multiplier * currentLightFlicker) - _mainEmissiveLightRend_Multiplier;
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                        {
                            _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetColor("_BaseColor", col * multiplier);
                        }
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                        {
                            _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetFloat("_EmissiveIntensity", emisIntensity * multiplier);
                        }
                    }



                }
            }


            // The timer advances after this frame's outputs were written, so the first frame of
            // the turn-on samples the curve at 0. Once specificTurnOn is false the timer stops
            // until an enable or disable resets it.
            if (specificTurnOn) { specificTimer += Time.deltaTime; };
        }

        /// <summary>
        /// When the turn-on curve is used, zeroes every output so that the curve starts from dark,
        /// and resets the timer. When it is not used, only switchedOn is raised and the outputs
        /// keep their values until the next Update.
        /// </summary>
        void OnEnable()
        {
            if (EnableSpecificTurnOnFlicer)
            {
                specificTimer = 0;
                if (chargeLight && chargeLight.haveOriginalFlicker)
                {
                    // Tells the ChargeLight that the turn-on curve is playing; cleared again when
                    // the curve ends or the component is disabled.
                    chargeLight.SpecificTurnOnFlick = true;

                    // Zeroes the secondary values so the ChargeLight starts the turn-on from dark.
                    chargeLight.secondaryLightIntensity = 0;
                    if (bounceLights != null)
                    {
                        for (int i = 0; i < bounceLights.Length; i++)
                        {
                            // Zeroes only the positions the ChargeLight's list actually holds.
                            if (chargeLight && i <= chargeLight._bounceLightslightSecondaryIntensity.Count - 1)
                            {
                                chargeLight._bounceLightslightSecondaryIntensity[i] = 0;
                            }
                        }

                    }
                    if (fogQuad)
                    {
                        chargeLight.secondaryAlphaVal = 0;
                        if (extraFogQuads != null)
                        {
                            for (int i = 0; i < extraFogQuads.Length; i++)
                            {
                                chargeLight._secondaryExtraFogQuadsAlpha[i] = 0;
                            }
                        }
                    }
                    if (_mainEmissiveLightRenderer)
                    {
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                        {
                            // Multiplying a Color by 0 scales all four channels, alpha included,
                            // giving a fully transparent black.
                            chargeLight._SecondaryMainBaseColor = col * 0;
                        }
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                        {
                            chargeLight._SecondaryMainEmissiveNonePowerEmissiveVal = emisIntensity * 0;
                        }
                    }


                }
                else
                {
                    // Direct path: the light, bounce lights, fog quads and material are set dark
                    // until the first Update applies the turn-on curve.
                    lightData.lightDimmer = 0;
                    if (bounceLights != null)
                    {
                        for (int i = 0; i < bounceLights.Length; i++)
                        {
                            _bounceLightsData[i].lightDimmer = 0;
                        }

                    }
                    if (fogQuad)
                    {
                        fogQuad.color.a = 0;
                        if (extraFogQuads != null)
                        {
                            for (int i = 0; i < extraFogQuads.Length; i++)
                            {
                                extraFogQuads[i].color.a = 0;
                            }
                        }
                    }
                    if (_mainEmissiveLightRenderer)
                    {
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                        {
                            _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetColor("_BaseColor", col * 0);
                        }
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                        {
                            _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetFloat("_EmissiveIntensity", emisIntensity * 0);
                        }
                    }
                }
                // Re-arms the turn-on curve for this enable unless it was limited to the first
                // time.
                if (!onlyOnceSpecific)
                {
                    specificTurnOn = EnableSpecificTurnOnFlicer;
                }
            }

            // Raised last, after the outputs have been reset.
            switchedOn?.Invoke(this);
        }

        /// <summary>
        /// Raises switchedOff, then, when the turn-on curve is used, resets the timer and leaves
        /// every output dark while the component is disabled. Without the turn-on curve the outputs
        /// stay at whatever the last Update wrote.
        /// </summary>
        void OnDisable()
        {
            switchedOff?.Invoke(this);
            if (EnableSpecificTurnOnFlicer)
            {
                specificTimer = 0;
                if (chargeLight && chargeLight.haveOriginalFlicker)
                {
                    // The turn-on sequence cannot keep running while disabled, so the
                    // ChargeLight's flag is cleared here.
                    chargeLight.SpecificTurnOnFlick = false;

                    chargeLight.secondaryLightIntensity = 0;
                    if (bounceLights != null)
                    {
                        for (int i = 0; i < bounceLights.Length; i++)
                        {
                            // Zeroes each bounce light's secondary intensity by position.
                            chargeLight._bounceLightslightSecondaryIntensity[i] = 0;
                        }

                    }
                    if (fogQuad)
                    {
                        chargeLight.secondaryAlphaVal = 0;
                        if (extraFogQuads != null)
                        {
                            for (int i = 0; i < extraFogQuads.Length; i++)
                            {
                                chargeLight._secondaryExtraFogQuadsAlpha[i] = 0;
                            }
                        }
                    }
                    if (_mainEmissiveLightRenderer)
                    {
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                        {
                            chargeLight._SecondaryMainBaseColor = col * 0;
                        }
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                        {
                            chargeLight._SecondaryMainEmissiveNonePowerEmissiveVal = emisIntensity * 0;
                        }
                    }


                }
                else
                {
                    // Direct path: the light, bounce lights, fog quads and material are switched
                    // dark.
                    lightData.lightDimmer = 0;
                    if (bounceLights != null)
                    {
                        for (int i = 0; i < bounceLights.Length; i++)
                        {
                            _bounceLightsData[i].lightDimmer = 0;
                        }
                    }
                    if (fogQuad)
                    {
                        fogQuad.color.a = 0;
                        if (extraFogQuads != null)
                        {
                            for (int i = 0; i < extraFogQuads.Length; i++)
                            {
                                extraFogQuads[i].color.a = 0;
                            }
                        }
                    }
                    if (_mainEmissiveLightRenderer)
                    {
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "HDRP/Lit")
                        {
                            _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetColor("_BaseColor", col * 0);
                        }
                        if (_mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface" || _mainEmissiveLightRenderer.materials[materialNumberInRenderer].shader.name == "Brivatia/JS_StandardSurface_Environment")
                        {
                            _mainEmissiveLightRenderer.materials[materialNumberInRenderer].SetFloat("_EmissiveIntensity", emisIntensity * 0);
                        }
                    }
                }
                // Re-arming here as well as in OnEnable means the next enable starts the turn-on
                // curve again from timer 0.
                if (!onlyOnceSpecific)
                {
                    specificTurnOn = EnableSpecificTurnOnFlicer;
                }
            }
        }
    }
}
