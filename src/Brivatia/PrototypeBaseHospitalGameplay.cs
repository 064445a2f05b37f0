using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    // The gameplay segment that takes place in polycosm 1.1 where the player uses the supercharged fists to blast prompts
    public class PrototypeBaseHospitalGameplay : MonoBehaviour
    {
        [Header("Screen Dimensions")]
        public Transform ScreenParentTransform;
        public float PromptScreenHeight = 1.0f; // The height of the screen the shapes appear on, in metres used for game logic
        public float PromptScreenWidth = 1.0f; // The width of the screen the shapes appear on, in metres used for game logic

        public float EdgeThickness = 0.1f; // The radius of the circle that is swallowed by the diamond when a prompt is animating on screen. *Note that a full rectangle with a width of 1 unit would require a circle of radius 0.5 for the diamond to fully swallow it during the start animation.
        public float MinimumPromptSize = 0.2f; // The scale of the shape when the animation starts, in concrete terms this is 0.2 units on the Cinema 4D model, so can be controlled using the scale property on the MeshRenderer.
        [Header("Button Prompt Shapes")]
        public GameObject BlueCursorTemplate;
        public GameObject RedCursorTemplate;
        public GameObject PurpleCursorTemplate;
        private float LayerSeparation = 0.001f; // The local Unity units between each layer
        public Color BluePromptColour = Color.blue;
        public float BluePromptBrightness = 1; // used for Emissive colour tint, keeps graph simpler if the emissive intensity isn't used and everything is just squashed into this one parameter
        public Color BlueCursorColour = Color.blue;
        public float BlueCursorBrightness = 1; // used for Emissive colour tint, keeps graph simpler if the emissive intensity isn't used and everything is just squashed into this one parameter
        public Color RedPromptColour = Color.red;
        public float RedPromptBrightness = 1; // used for Emissive colour tint, keeps graph simpler if the emissive intensity isn't used and everything is just squashed into this one parameter
        public Color RedCursorColour = Color.red;
        public float RedCursorBrightness = 1; // used for Emissive colour tint, keeps graph simpler if the emissive intensity isn't used and everything is just squashed into this one parameter
        public Color PurplePromptColour = new Color(1, 0, 1);
        public float PurplePromptBrightness = 1; // used for Emissive colour tint, keeps graph simpler if the emissive intensity isn't used and everything is just squashed into this one parameter
        public Color SuccessColour = Color.green;
        public float SuccessColourBrightness = 5; // This should be very bright.
        public Color FailColour = Color.gray;
        public float FailColourBrightness = 1;
        [Header("Button Prompt Colours")]
        public Material ScreenBackgroundMaterial;
        public Material TemplateEmissiveMaterial;

        [Header("Intro Sequence")]
        public float IntroDurationBeforeGameplay = 8;// The time before charge powers can be activated
        public float PauseAfterBothPowersUsedForFirstTime = 3; // The time between them finishing the fight and floopy 'getting up'
        public BrivatiaSequenceController ScreenPivotTimeline;
        public float PauseAfterScreenPivots = 5f; // The time between the screen being in place and the first challenge beginning
        [Header("VFX")]
        public ParticleSystem SolidifyingSedimentVFX;

        [Header("Challenges")]
        public List<Challenge> ChallengesInOrder = new();

        [Header("Outro Sequence")]
        [Tooltip("This is triggered when the last prompt finishes appearing on the prompt screen.")]
        public LinearGameplayLogic LinearLogicForOutroSequence;

        [Header("Difficulty")]
        public float HoldTimeTolerance = 0.3f;

        [Header("Cosmetic 'Charge Lights'")]
        public List<Light> CosmeticLights = new();
        public List<Renderer> CosmeticLightMeshes = new();
        public float CosmeticLightAnimationDamping = 0.5f; // the smooth damp SmoothTime
        public Color UnchargedLightColour = Color.white; // This should act like a 'spectrum'. -1.0f is totally red, 0 is uncharged, 1.0f is totally blue.
        public float UnchargedLightIntensity = 1000; // Lumens
        public float UnchargedLightMeshBrightness = 1; // used for Emissive colour tint, keeps graph simpler if the emissive intensity isn't used and everything is just squashed into this one parameter
        public Color BlueLightColour = Color.white; // The 'charge sliders' will change both these mesh tints and the lights colours smoothly, to produce a very un-noticealbel effect
        public float BlueLightIntensity = 1000;// Lumens
        public float BlueLightMeshBrightness = 1; // used for Emissive colour tint, keeps graph simpler if the emissive intensity isn't used and everything is just squashed into this one parameter
        public Color RedLightColour = Color.white;
        public float RedLightIntensity = 1000;// Lumens
        public float RedLightMeshBrightness = 1; // used for Emissive colour tint, keeps graph simpler if the emissive intensity isn't used and everything is just squashed into this one parameter

        // private/runtime properties
        private bool PlayerHasChargedBlueAtLeastOnce = false;
        private bool PlayerHasChargedRedAtLeastOnce = false;
        private bool GameplaySequenceHasBegun = false;
        private eChargeTypes ChargeState = eChargeTypes.NoCharge;
        private EntityComponentChargePower ChargePowerEC;

        private Material BluePromptMaterial;
        private Material BlueCursorMaterial;
        private Material RedPromptMaterial;
        private Material RedCursorMaterial;
        private Material PurplePromptMaterial;
        private Material SuccessMaterial;
        private Material FailMaterial;
        private Material CosmeticChargeLightMaterial;

        private List<GameObject> InstantiatedCursors = new();

        private int NumberOfCompletedChallenges = 0; // zero indexed
        private bool AllChallengesComplete = false;
        private float HeightOfTopOfScreen;
        private float CosmeticLightLerp = 0;
        private float CosmeticLightLerpVelocity = 0;

        void Start()
        {
            // Create my new instances of materials
            BluePromptMaterial = CreateEmissiveMaterial("Blue Prompt Material", BluePromptColour, BluePromptBrightness);
            BlueCursorMaterial = CreateEmissiveMaterial("Blue Cursor Material", BlueCursorColour, BlueCursorBrightness);

            RedPromptMaterial = CreateEmissiveMaterial("Red Prompt Material", RedPromptColour, RedPromptBrightness);
            RedCursorMaterial = CreateEmissiveMaterial("Red Cursor Material", RedCursorColour, RedCursorBrightness);
            PurplePromptMaterial = CreateEmissiveMaterial("Red Prompt Material", PurplePromptColour, PurplePromptBrightness);

            SuccessMaterial = CreateEmissiveMaterial("Success Material", SuccessColour, SuccessColourBrightness);
            FailMaterial = CreateEmissiveMaterial("Fail Material", FailColour, FailColourBrightness);

            CosmeticChargeLightMaterial = CreateEmissiveMaterial("Cosmetic Charge Light Material", UnchargedLightColour, UnchargedLightMeshBrightness);
            foreach (Renderer lightMesh in CosmeticLightMeshes)
            {
                lightMesh.material = CosmeticChargeLightMaterial;
            }

            // The screen is centred on its parent, so its top edge is half the height above the
            // origin.
            HeightOfTopOfScreen = PromptScreenHeight * 0.5f;

            // The coroutine is started by name, so renaming GameplayLoop breaks this call without
            // a compile error.
            StartCoroutine("GameplayLoop");
        }

        private Material CreateEmissiveMaterial(string name, Color newColour, float brightness)
        {
            var mat = new Material(TemplateEmissiveMaterial);
            // With emissive intensity switched off, the brightness is folded directly into the
            // emissive colour below.
            mat.SetFloat("_UseEmissiveIntensity", 0); // To make the graph simpler, I use the value it was using just as a control for Emissive
            mat.name = name + " (Generated)";
            UpdateMaterial(mat, newColour, brightness);
            return mat;
        }

        private void UpdateMaterial(Material mat, Color newColour, float brightness)
        {
            if (mat != null)
            {
                // The emissive colour is the base colour scaled by the brightness. For example,
                // green with a brightness of 5 gives (0, 5, 0).
                mat.SetColor("_BaseColor", newColour);
                mat.SetColor("_EmissiveColor", newColour * brightness);
            }
        }

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // The component is looked up once, on the first ready frame, and cached. Until the
                // game reports ready, neither Update nor the charge state runs.
                if (!ChargePowerEC)
                {
                    ChargePowerEC = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentChargePower>();
                }

                // Blue is tested first, so it wins if the power is blue while a burst is charging.
                if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Blue)
                {

                    ChargeState = eChargeTypes.Blue;
                    PlayerHasChargedBlueAtLeastOnce = true;
                }
                else if (ChargePowerEC.isChargingToBurst)
                {
                    ChargeState = eChargeTypes.Red;
                    PlayerHasChargedRedAtLeastOnce = true;
                }
                else
                {
                    ChargeState = eChargeTypes.NoCharge;
                }

                UpdateCosmeticChargeLights();
                UpdateVFX();
            }
        }

        // Becomes the entry point for GAmeplay logic :
        IEnumerator GameplayLoop()
        {
            // Give the player 8 seconds (configurable) to explore before gameplay starts (at a usable scene scale, its easy to murder the player)
            yield return new WaitForSeconds(IntroDurationBeforeGameplay);

            // Wait for the player to perform the correct actions :
            while (!PlayerHasChargedBlueAtLeastOnce || !PlayerHasChargedRedAtLeastOnce)
            {
                yield return null;
            }

            // Both powers must have been used at least once before this pause. Either power may be
            // used first.
            yield return new WaitForSeconds(PauseAfterBothPowersUsedForFirstTime); // Waiting for the player to 'get up' on their own before the gameplay sequence begins

            // Ensure that the screen is facing the player using the provided pivot animation in the scene
            ScreenPivotTimeline.RequestStartPlaying();
            // This is set as soon as the pivot starts, before the first challenge appears.
            // HasGameplaySequenceStarted reports it.
            GameplaySequenceHasBegun = true;
            yield return new WaitForSeconds(PauseAfterScreenPivots);

            // Go down the sequence of challenges :
            for (int challengeIndex = 0; challengeIndex < ChallengesInOrder.Count; challengeIndex++)
            {
                Challenge currentChallenge = ChallengesInOrder[challengeIndex];
                Debug.Log("Starting " + currentChallenge.name);

                if (currentChallenge.Prompts.Count > 0)
                {
                    // The screen height is split evenly into one row per prompt. For a height of 1
                    // and 4 prompts, each row is 0.25.
                    float spaceBetweenPrompts = PromptScreenHeight / currentChallenge.Prompts.Count;
                    // The first prompt sits in the middle of the top row. With the numbers above
                    // it is at 0.5 - 0.125 = 0.375, and the rows that follow are at 0.125, -0.125
                    // and -0.375.
                    float heightOfFirstPrompt = HeightOfTopOfScreen - (spaceBetweenPrompts * 0.5f);

                    // The size is bounded by the screen width or the row height, whichever is
                    // smaller. For a 1x1 screen with 2 prompts: min(1, 0.5) * 2 * 0.9 = 0.9.
                    float maxPromptSizeDuringThisChallenge = Mathf.Min(PromptScreenWidth, PromptScreenHeight / currentChallenge.Prompts.Count) * 2 * 0.9f; // The times two is becauee the cinema 4D model is a bit confusing, and that's x2 the size, and then using 90% of that

                    // Find which hold time is used for this challenge.. initially the idea is to make the shapes animate on screen for the segment with the longest
                    // hold time 
                    float longestButtonHoldRequired = 0;
                    // This is the longest hold in the challenge; prompt sizes and cursor growth
                    // are measured against it.
                    foreach (Prompt prompt in currentChallenge.Prompts)
                    {
                        longestButtonHoldRequired = Mathf.Max(longestButtonHoldRequired, prompt.TargetHoldTime);
                    }

                    /// ----------------------------- Challenge Setup -----------------------------
                    for (int pIndex = 0; pIndex < currentChallenge.Prompts.Count; pIndex++)
                    {
                        Prompt prompt = currentChallenge.Prompts[pIndex];
                        Debug.Log("Creating prompt " + pIndex.ToString("F0"));
                        // Spawn the needed max shape in and make the appropriate number of column splits to fit all the max size objects in :
                        switch (prompt.PromptType)
                        {
                            case eChargeTypes.Blue:
                                prompt.PromptOutline = InstantiateShape(prompt.PromptType, BluePromptMaterial);
                                break;
                            case eChargeTypes.Red:
                                prompt.PromptOutline = InstantiateShape(prompt.PromptType, RedPromptMaterial);
                                break;
                            case eChargeTypes.Purple:
                                prompt.PromptOutline = InstantiateShape(prompt.PromptType, PurplePromptMaterial);
                                break;                              
                        }

                        prompt.PromptInnerFill = InstantiateShape(prompt.PromptType, ScreenBackgroundMaterial);

                        float heightOfPrompt = heightOfFirstPrompt - (pIndex * spaceBetweenPrompts);
                        prompt.PromptOutline.transform.localPosition = new Vector3(0, heightOfPrompt, 0); // moves the circle, then only the diamond vertically between prompts. The circle layer is always in the same column. 
                        // The fill sits one layer separation in front of the outline so that it
                        // draws over it and leaves only a ring of the outline visible.
                        prompt.PromptInnerFill.transform.localPosition = new Vector3(0, heightOfPrompt, -LayerSeparation); // Slightly in front of the background screen

                        // Work out how large we want the prompt to be after the first anim. A period of very minor prompt animations is about to start after this first one
                        float promptSizeBeforeAnim = MinimumPromptSize;
                        // Prompts scale with their hold time relative to the longest hold in the
                        // challenge. For a 1x1 screen with 2 prompts, the max is 0.9, so a 1.5
                        // second hold against a longest of 3 gives 0.45. The size is never below
                        // MinimumPromptSize.
                        float promptSizeAfterAnim = Mathf.Max(promptSizeBeforeAnim, maxPromptSizeDuringThisChallenge * (currentChallenge.Prompts[pIndex].TargetHoldTime / longestButtonHoldRequired));
                        float promptAnimProgress = 0;

                        // Traverse from small shape to largest for the prompt appearing :
                        while (promptAnimProgress < 1)
                        {
                            float lerpValue = Mathf.Lerp(promptSizeBeforeAnim, promptSizeAfterAnim, promptAnimProgress);

                            prompt.PromptOutline.transform.localScale = new Vector3(lerpValue, lerpValue, lerpValue);
                            // The inner fill is the outline size minus the edge thickness, with a
                            // floor of 0. For example, 0.2 - 0.1 gives 0.1; with a thickness
                            // larger than the size, the fill is hidden at 0.
                            float clampedSize = Mathf.Clamp(lerpValue - EdgeThickness, 0, float.PositiveInfinity);
                            prompt.PromptInnerFill.transform.localScale = new Vector3(clampedSize, clampedSize, clampedSize);
                            // Progress grows by 1/TargetHoldTime per second, so a prompt takes its
                            // own hold time to appear. For example, a 3 second hold takes 3
                            // seconds. The 0.1 floor keeps a zero hold time from dividing by zero;
                            // such a prompt appears in 0.1 seconds.
                            promptAnimProgress += Time.deltaTime / Mathf.Clamp(prompt.TargetHoldTime, 0.1f, float.PositiveInfinity);

                            yield return null;
                        }
                    }

                    // The last challenge's prompts will be on screen by now, play the outro Linear logic here (if the outro is provided):
                    if (challengeIndex == ChallengesInOrder.Count - 1 && LinearLogicForOutroSequence != null)
                    {
                        Debug.Log("Playing the outro Linear Logic");
                        LinearLogicForOutroSequence.Play();
                    }

                    /// ----------------------------- END Challenge Setup -----------------------------

                    /// ----------------------------- Challenge Logic -----------------------------
                    var startedHoldingTriggerToEarly = ChargeState != eChargeTypes.NoCharge;

                    for (int pIndex = 0; pIndex < currentChallenge.Prompts.Count; pIndex++)
                    {
                        Prompt prompt = currentChallenge.Prompts[pIndex];
               
                        if (startedHoldingTriggerToEarly)
                        {
                            while (ChargeState != eChargeTypes.NoCharge)
                            {
                                yield return null;
                            }
                        }

                        bool allowRepeatAttempts = true; // set to false after success, or failure if RestartAfterFailure is true
                        while (allowRepeatAttempts)
                        {
                            // An attempt starts on the first frame that any charge is seen.
                            while (ChargeState == eChargeTypes.NoCharge)
                            {
                                yield return null;
                            }

                            // The cursor type is captured at the start of the attempt, so it is
                            // scored on the charge that began the attempt.
                            GameObject cursor = null;
                            eChargeTypes cursorType = eChargeTypes.NoCharge;
                            switch (ChargeState)
                            {
                                case eChargeTypes.Blue:
                                    cursor = InstantiateShape(eChargeTypes.Blue, BlueCursorMaterial);
                                    cursorType = eChargeTypes.Blue;
                                    break;
                                case eChargeTypes.Red:
                                    cursor = InstantiateShape(eChargeTypes.Red, RedCursorMaterial);
                                    cursorType = eChargeTypes.Red; 
                                    break;
                            }

                            // Cursors are tracked here so that a failure can recolour them and the
                            // cleanup can destroy them.
                            InstantiatedCursors.Add(cursor);

                            // Placed in a column (Yes, they should be in the same Rows, but im too lazy to add offsets)
                            float heightOfPrompt = heightOfFirstPrompt - (pIndex * spaceBetweenPrompts);
                            // The cursor sits two layer separations in front of the screen, ahead
                            // of the inner fill, which sits at one.
                            cursor.transform.localPosition = new Vector3(0, heightOfPrompt, -LayerSeparation * 2);

                            float promptAnimProgress = 0;

                            // Grow the cursor. It begins slightly bigger than the smallest prompt, and grows inside the prompt in BOTH directions due to the edge thickness. 
                            // The small initial size causes it to grow in a way that makes it hard to tell how long the player has been holding it now. 
                            while (ChargeState != eChargeTypes.NoCharge)
                            {
                                // Mathf.Lerp clamps its t value to 0..1, so the cursor stops
                                // growing once the hold reaches longestButtonHoldRequired. Holding
                                // longer still counts in the timing but no longer changes the
                                // size.
                                float lerpValue = Mathf.Lerp(MinimumPromptSize, maxPromptSizeDuringThisChallenge * (1.0f - EdgeThickness), promptAnimProgress / longestButtonHoldRequired);
                                cursor.transform.localScale = new Vector3(lerpValue, lerpValue, lerpValue);

                                promptAnimProgress += Time.deltaTime;

                                yield return null;
                            }

                            // The player can now let go, and we can evaluate how high they made the cursor
                            if ((cursorType == prompt.PromptType || prompt.PromptType == eChargeTypes.Purple) &&
                                promptAnimProgress > prompt.TargetHoldTime - (0.5f * HoldTimeTolerance) &&
                                promptAnimProgress < prompt.TargetHoldTime + (0.5f * HoldTimeTolerance))
                            {
                                // yes
                                Debug.Log("Success!");
                                cursor.SetActive(false);
                                prompt.PromptInnerFill.SetActive(false);
                                prompt.PromptOutline.GetComponent<MeshRenderer>().material = SuccessMaterial;
                                allowRepeatAttempts = false;

                                // Now check if the entire challenge has been completed, and wait for the amount of time specified in the challenge data
                                if (pIndex == currentChallenge.Prompts.Count - 1)
                                {
                                    Debug.Log("Completed challenge");
                                    // This counts only challenges finished successfully; restarts
                                    // do not change it.
                                    NumberOfCompletedChallenges++;

                                    // The order matters: the completed prompt stays visible for a
                                    // moment, then the challenge's objects are destroyed, then the
                                    // challenge's own delay runs.
                                    yield return new WaitForSeconds(1.5f); // a delay to look at the completed prompt before cleanup begins
                                    CleanUpAfterChallenge(currentChallenge);
                                    yield return new WaitForSeconds(currentChallenge.DelayAfterChallenge);
                                }
                            }
                            else
                            {
                                // nope
                                Debug.Log("Fail!");

                                if (currentChallenge.RestartAfterFailure)
                                {
                                    // restart
                                    SetAllVisualsToFailedColour(currentChallenge);
                                    // This gives the player time to see the failed colours before
                                    // everything is removed and the challenge restarts.
                                    yield return new WaitForSeconds(2.0f);
                                    CleanUpAfterChallenge(currentChallenge);

                                    // Restart challenge :
                                    challengeIndex -= 1;
                                    // This pushes pIndex past the last prompt, so the remaining
                                    // prompts of the failed run are skipped and the outer loop
                                    // moves on to the repeat.
                                    pIndex = currentChallenge.Prompts.Count;
                                    allowRepeatAttempts = false;
                                    yield return new WaitForSeconds(1.5f);
                                }
                                else
                                {
                                    // repeat the current prompt
                                    allowRepeatAttempts = true;
                                    // clean up this fail only
                                    var c1 = InstantiatedCursors[InstantiatedCursors.Count - 1];
                                    InstantiatedCursors.RemoveAt(InstantiatedCursors.Count - 1);
                                    Destroy(c1);
                                }
                            }
                            cursor = null;
                        }
                    }
                }
            }

            // This is reached only after every challenge has completed, because a restart replays
            // the challenge instead of moving past it.
            AllChallengesComplete = true;

            yield return null;
        }

        private void SetAllVisualsToFailedColour(Challenge challenge)
        {
            foreach (Prompt prompt in challenge.Prompts)
            {
                if (prompt.PromptOutline != null)
                {
                    prompt.PromptOutline.GetComponent<MeshRenderer>().material = FailMaterial;
                }
            }

            foreach (var cursor in InstantiatedCursors)
            {
                if (cursor != null)
                {
                    cursor.GetComponent<MeshRenderer>().material = FailMaterial;
                }
            }
        }

        /// <summary>
        /// Prompt objects are set to null after destruction, so a later recolour or cleanup pass
        /// skips them.
        /// </summary>
        private void CleanUpAfterChallenge(Challenge challenge)
        {
            foreach (Prompt prompt in challenge.Prompts)
            {
                if (prompt.PromptOutline != null)
                {
                    Destroy(prompt.PromptOutline);
                    prompt.PromptOutline = null;
                }

                if (prompt.PromptInnerFill != null)
                {
                    Destroy(prompt.PromptInnerFill);
                    prompt.PromptInnerFill = null;
                }
            }

            foreach (GameObject cursor in InstantiatedCursors)
            {
                Destroy(cursor);
            }
            InstantiatedCursors.Clear();
        }

        /// <summary>
        /// Each new object is parented to the screen, so the positions set on it are in the
        /// screen's local space.
        /// </summary>
        public GameObject InstantiateShape(eChargeTypes shape, Material mat)
        {
            GameObject obj = null;
            switch (shape)
            {
                case eChargeTypes.Blue:
                    obj = Instantiate(BlueCursorTemplate, ScreenParentTransform);
                    break;
                case eChargeTypes.Red:
                    obj = Instantiate(RedCursorTemplate, ScreenParentTransform);
                    break;
                case eChargeTypes.Purple:
                    obj = Instantiate(PurpleCursorTemplate, ScreenParentTransform);
                    break;
            }

            // Each object is given its own material, overriding the template's material.
            obj.GetComponent<MeshRenderer>().material = mat;
            // The templates may be inactive in the scene; this makes each copy visible.
            obj.SetActive(true);

            return obj;
        }

        public void UpdateCosmeticChargeLights()
        {
            // Fist step: have a float travel from -1 to 1.
            var target = 0f;
            switch (ChargeState)
            {
                case eChargeTypes.Blue:
                    target = ChargePowerEC.currentIntensity;
                    break;
                case eChargeTypes.Red:
                    target = -0.7f;
                    break;
            }
            // A red power overrides the switch result, so the lights follow the negative of the
            // charge intensity rather than the fixed -0.7.
            if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Red)
            {
                target = -ChargePowerEC.currentIntensity;
            }
            // SmoothDamp eases toward the target over roughly the damping time, so the lights
            // never jump when a charge starts or stops.
            CosmeticLightLerp = Mathf.SmoothDamp(CosmeticLightLerp, target, ref CosmeticLightLerpVelocity, CosmeticLightAnimationDamping);

            Color lightsColour = UnchargedLightColour;
            float lightsIntensity = UnchargedLightIntensity;
            float lightMeshBrightness = UnchargedLightMeshBrightness;

            // The sign selects the colour. Positive values blend toward blue; zero or negative
            // values blend toward red. At 0 the blend weight is 0, which gives the uncharged
            // values.
            if (CosmeticLightLerp > 0)
            {
                lightsColour = Color.Lerp(UnchargedLightColour, BlueLightColour, CosmeticLightLerp);
                lightsIntensity = Mathf.Lerp(UnchargedLightIntensity, BlueLightIntensity, CosmeticLightLerp);
                lightMeshBrightness = Mathf.Lerp(UnchargedLightMeshBrightness, BlueLightMeshBrightness, CosmeticLightLerp);
            }
            else
            {
                lightsColour = Color.Lerp(UnchargedLightColour, RedLightColour, -CosmeticLightLerp);
                lightsIntensity = Mathf.Lerp(UnchargedLightIntensity, RedLightIntensity, -CosmeticLightLerp);
                lightMeshBrightness = Mathf.Lerp(UnchargedLightMeshBrightness, RedLightMeshBrightness, -CosmeticLightLerp);
            }

            CosmeticChargeLightMaterial.SetColor("_BaseColor", lightsColour);
            CosmeticChargeLightMaterial.SetColor("_EmissiveColor", lightsColour * lightMeshBrightness);
            foreach (Light light in CosmeticLights)
            {
                light.color = lightsColour;
                light.intensity = lightsIntensity;
            }
        }

        private void UpdateVFX()
        {
            // The effect starts once, the first time red power is seen, and is not stopped here.
            if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Red)
            {
                if (SolidifyingSedimentVFX != null)
                {
                    if (!SolidifyingSedimentVFX.isPlaying)
                    {
                        SolidifyingSedimentVFX.Play();
                    }
                }
            }
        }

        /// <summary>
        /// OnValidate runs in the editor. The generated materials do not exist before Start, and
        /// UpdateMaterial skips them while they are null.
        /// </summary>
        private void OnValidate()
        {
            // Set the numbers of each challenge to remove the need to retype when adding and removing
            for (int challengeIndex = 0; challengeIndex < ChallengesInOrder.Count; challengeIndex++)
            {
                // The names are numbered from 1 for display, while the list index starts at 0.
                ChallengesInOrder[challengeIndex].name = "Challenge " + (challengeIndex + 1).ToString("F0");
            }

            // Keep the generated materials in sync with the values set in the inspector
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                UpdateMaterial(BluePromptMaterial, BluePromptColour, BluePromptBrightness);
                UpdateMaterial(BlueCursorMaterial, BlueCursorColour, BlueCursorBrightness);
                UpdateMaterial(RedPromptMaterial, RedPromptColour, RedPromptBrightness);
                UpdateMaterial(RedCursorMaterial, RedCursorColour, RedCursorBrightness);
                UpdateMaterial(PurplePromptMaterial, PurplePromptColour, PurplePromptBrightness);
            }

            // This is kept in step with PromptScreenHeight when it is edited in the inspector.
            HeightOfTopOfScreen = PromptScreenHeight * 0.5f;
        }

        private void OnDrawGizmosSelected()
        {
            Vector3 pos = ScreenParentTransform.position;
            Quaternion rot = ScreenParentTransform.rotation;
            float halfWidth = PromptScreenWidth * 0.5f;
            float halfHeight = PromptScreenHeight * 0.5f;

            Vector3 topRight = pos + (rot * new Vector3(halfWidth, halfHeight));
            Vector3 bottomRight = pos + (rot * new Vector3(halfWidth, -halfHeight));
            Vector3 bottomleft = pos + (rot * new Vector3(-halfWidth, -halfHeight));
            Vector3 topleft = pos + (rot * new Vector3(-halfWidth, halfHeight));

            Gizmos.color = Color.green;
            Gizmos.DrawLine(topRight, bottomRight);
            Gizmos.DrawLine(bottomRight, bottomleft);
            Gizmos.DrawLine(bottomleft, topleft);
            Gizmos.DrawLine(topleft, topRight);
        }

        public bool HasGameplaySequenceStarted()
        {
            return GameplaySequenceHasBegun;
        }

        public int GetNumberOfCompletedChallenges()
        {
            return NumberOfCompletedChallenges;
        }

        public enum eChargeTypes
        {
            Blue,
            Red,
            Purple,
            NoCharge,
        }

        [System.Serializable]
        public class Challenge
        {
            [HideInInspector]
            public string name;
            /// <summary>
            /// The list order sets the display order, from top to bottom.
            /// </summary>
            public List<Prompt> Prompts = new();// order of the icons on the screen set by which order they are in this list
            public float DelayAfterChallenge = 1.0f;
            /// <summary>
            /// When this is false, a failure only removes that attempt's cursor and the same prompt
            /// is tried again.
            /// </summary>
            public bool RestartAfterFailure = true;
        }

        [System.Serializable]
        public class Prompt
        {
            public eChargeTypes PromptType;
            /// <summary>
            /// These are runtime objects created during setup and destroyed by
            /// CleanUpAfterChallenge, so they are not serialized.
            /// </summary>
            public GameObject PromptOutline { get; set; }
            public GameObject PromptInnerFill { get; set; }
            public float TargetHoldTime = 3.0f;
        }
    }
}
