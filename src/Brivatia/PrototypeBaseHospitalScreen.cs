/*
 * Animates a decorative screen from the player's charge power. Update waits for the game, caches
 * the charge component on first use and reads the current power each frame. It then moves two
 * particle graphs, tints a figure diagram and scrolls a text console. Blue charge, charging to
 * burst and red charge each produce a different graph and tint, and while blue or bursting,
 * console lines are coloured and arrive faster. Start must run first, since it caches the graphs'
 * start positions, shape modules and colour property ID, and fills the console.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace brivatia {
    public class PrototypeBaseHospitalScreen : MonoBehaviour {
        [Header("Graphs")]
        public ParticleSystem BlueGraphParticles = default;
        public ParticleSystem RedGraphParticles = default;
        public float GraphHeight = 0.5f;
        public float GraphJitterMin = 0.15f;
        public float GraphJitterMax = 0.3f;

        [Header("Figure diagram")]
        [Tooltip("Tested with shader 'HDRP/Unlit'")]
        public Renderer FigureDiagramRenderer = default;
        public Color DiagramColourWhileIdle;
        public Color DiagramColourWhileChargingBlue;
        public Color DiagramColourWhileChargingRed;
        public float DiagramFlickerMagnitude = 0.2f;
        public float DiagramFlickerSpeed = 5f;

        [Header("Lorem Ipsum Console")]
        public TextMeshPro LoremTextMesh = default;
        public Color LoremColourWhileChargingBlue;
        public Color LoremColourWhileChargingRed;
        public int LoremNumberOfLinesToDisplay = 10;
        public float LoremScrollMinDelay = 0.2f;
        public float LoremScrollMaxDelay = 2f;
        public float LoremScrollMinDelayWhileCharging = 0.05f;
        public float LoremScrollMaxDelayWhileCharging = 0.3f;
        public List<string> LoremIpsumLines = new List<string>();

        int DiagramFigureColorPropertyID;
        List<string> CurrentLoremLines;
        float TimeUntilNextLoremLine;
        string LoremBlueAsHtmlString;
        string LoremRedAsHtmlString;
        bool PreviousLoremLineWasColourful;

        EntityComponentChargePower chargePower;
        EntityComponentChargePower.Power currentCharge;
        Vector3 BlueGraphInitialPosition;
        Vector3 RedGraphInitialPosition;
        /// <summary>
        /// Setting radius on these cached modules changes the particle systems directly, as Unity's
        /// particle modules write through to their system.
        /// </summary>
        ParticleSystem.ShapeModule BlueGraphParticleShape;
        ParticleSystem.ShapeModule RedGraphParticleShape;

        void Start()
        {
            BlueGraphInitialPosition = BlueGraphParticles.transform.localPosition;
            RedGraphInitialPosition = RedGraphParticles.transform.localPosition;
            BlueGraphParticleShape = BlueGraphParticles.shape;
            RedGraphParticleShape = RedGraphParticles.shape;

            // Looked up once so each frame's SetColor uses the ID instead of the name.
            DiagramFigureColorPropertyID = Shader.PropertyToID("_UnlitColor");

            OnValidate();
            InitLoremIpsum();
        }

        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            if (!chargePower)
            {
                var playerEntity = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity;
                chargePower = playerEntity.GetEntityComponent<EntityComponentChargePower>();
            }

            currentCharge = chargePower.currentPower;

            UpdateGraphs();
            UpdateLoremIpsum();
        }

        void UpdateGraphs()
        {
            var blueTarget = 0f;
            var redTarget = 0f;
            var jitterBlue = GraphJitterMin;
            var jitterRed = GraphJitterMin;
            var diagramTargetColour = DiagramColourWhileIdle;
            // Perlin noise is near 0 to 1, so with magnitude 0.2 this flickers between about 0.8
            // and 1 and scales how far the tint goes.
            var diagramLerpValue = 1f - (DiagramFlickerMagnitude * Mathf.PerlinNoise(Time.timeSinceLevelLoad * DiagramFlickerSpeed, 0f));

            // Checked in order: blue charge wins over charging to burst, which wins over red. With
            // none of these, both graphs stay at their start and jitter stays at the minimum.
            if (currentCharge == EntityComponentChargePower.Power.Blue)
            {
                blueTarget = chargePower.currentIntensity;
                jitterBlue = Mathf.Lerp(GraphJitterMin, GraphJitterMax, chargePower.currentIntensity);
                diagramTargetColour = Color.Lerp(DiagramColourWhileIdle, DiagramColourWhileChargingBlue, chargePower.currentIntensity * diagramLerpValue);
            }
            else if (chargePower.isChargingToBurst)
            {
                // While charging to burst, the red graph sits at a fixed 0.3 with full jitter, and
                // the tint goes 70 percent of the way, times the flicker.
                redTarget = 0.3f;
                jitterRed = GraphJitterMax;
                diagramTargetColour = Color.Lerp(DiagramColourWhileIdle, DiagramColourWhileChargingRed, 0.7f * diagramLerpValue);
            }
            else if (currentCharge == EntityComponentChargePower.Power.Red)
            {
                // Full red charge raises the red graph fully with no jitter and tints by intensity
                // without flicker.
                redTarget = 1f;
                jitterRed = 0f;
                diagramTargetColour = Color.Lerp(DiagramColourWhileIdle, DiagramColourWhileChargingRed, chargePower.currentIntensity);
            }

            // Height terms take half a jitter radius, scaled by the graph's world x-scale, off
            // GraphHeight; e.g. height 0.5, jitter 0.3 and scale 1 give 0.35.
            var finalGraphBlue = GraphHeight - 0.5f * jitterRed * BlueGraphParticles.transform.lossyScale.x;
            var finalGraphRed = GraphHeight - 0.5f * GraphJitterMax * RedGraphParticles.transform.lossyScale.x;

            // Each graph rises above its start by a height term times its target, so a target of 0
            // puts it back at its initial local position.
            BlueGraphParticles.transform.localPosition = BlueGraphInitialPosition + (Vector3.up * finalGraphRed * blueTarget);
            RedGraphParticles.transform.localPosition = RedGraphInitialPosition + (Vector3.up * finalGraphBlue * redTarget);

            BlueGraphParticleShape.radius = jitterBlue;
            RedGraphParticleShape.radius = jitterRed;

            FigureDiagramRenderer.material.SetColor(DiagramFigureColorPropertyID, diagramTargetColour);
        }

        void InitLoremIpsum()
        {
            CurrentLoremLines = new List<string>();
            // Starting at 1 and stopping before N-1 fills N-2 lines, e.g. 8 for the default 10.
            // That count then stays fixed, since each scroll removes one line and adds one.
            for (int i = 1; i < LoremNumberOfLinesToDisplay - 1; i++)
            {
                CurrentLoremLines.Add(GetRandomLoremLine());
            }

            DisplayCurrentLoremLinesOnTextMesh();
        }

        void DisplayCurrentLoremLinesOnTextMesh()
        {
            var currentLoremCompiled = "";

            foreach (var line in CurrentLoremLines)
            {
                currentLoremCompiled += line + "\n";
            }

            LoremTextMesh.text = currentLoremCompiled;
        }

        string GetRandomLoremLine()
        {
            // The int overload of Random.Range excludes the maximum, so any index is valid;
            // LoremIpsumLines must not be empty.
            return LoremIpsumLines[UnityEngine.Random.Range(0, LoremIpsumLines.Count)];
        }

        void UpdateLoremIpsum()
        {
            // Entering a charging state after a plain line zeroes the timer, so the first coloured
            // line appears at once instead of after the idle delay.
            if (!PreviousLoremLineWasColourful)
            {
                if (currentCharge == EntityComponentChargePower.Power.Blue || chargePower.isChargingToBurst)
                {
                    TimeUntilNextLoremLine = 0;
                }
            }

            if (TimeUntilNextLoremLine <= 0)
            {
                CurrentLoremLines.RemoveAt(0);

                if (currentCharge == EntityComponentChargePower.Power.Blue)
                {
                    // The colour tag is TextMeshPro rich text; the hex string lacks a leading '#',
                    // so it is added here.
                    CurrentLoremLines.Add("<color=#" + LoremBlueAsHtmlString + "> " + GetRandomLoremLine() + "</color>");
                    PreviousLoremLineWasColourful = true;
                    TimeUntilNextLoremLine = UnityEngine.Random.Range(LoremScrollMinDelayWhileCharging, LoremScrollMaxDelayWhileCharging);
                }
                else if (chargePower.isChargingToBurst)
                {
                    CurrentLoremLines.Add("<color=#" + LoremRedAsHtmlString + "> " + GetRandomLoremLine() + "</color>");
                    PreviousLoremLineWasColourful = true;
                    TimeUntilNextLoremLine = UnityEngine.Random.Range(LoremScrollMinDelayWhileCharging, LoremScrollMaxDelayWhileCharging);
                }
                else
                {
                    CurrentLoremLines.Add(GetRandomLoremLine());
                    PreviousLoremLineWasColourful = false;
                    TimeUntilNextLoremLine = UnityEngine.Random.Range(LoremScrollMinDelay, LoremScrollMaxDelay);
                }

                DisplayCurrentLoremLinesOnTextMesh();
            }

            TimeUntilNextLoremLine -= UnityEngine.Time.deltaTime;
        }

        /// <summary>
        /// The hex colour strings are filled here; Start also calls this so they are set in builds.
        /// </summary>
        void OnValidate()
        {
            // ToHtmlStringRGB gives six hex digits with no alpha and no '#'.
            LoremBlueAsHtmlString = ColorUtility.ToHtmlStringRGB(LoremColourWhileChargingBlue);
            LoremRedAsHtmlString = ColorUtility.ToHtmlStringRGB(LoremColourWhileChargingRed);
        }
    }
}
