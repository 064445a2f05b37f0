/*
 * Reads game controls from Unity's legacy Input Manager through InputDefinition rows. Each row
 * maps an eControlType to an axis or button name and a remapping mode. GetCurrentReading yields
 * the raw, remapped and editor-overridden reading. GetInput turns that reading into a
 * dead-zone-scaled value and a trigger result by comparing it with the reading stored for that
 * control at the previous OnLateUpdate. TestDigitalInput combines several GetInput calls into
 * gameplay questions, and IsCompatibleWithController decides whether this scheme serves a given
 * joystick name. Start must run Initialise before OnLateUpdate or GetInput use the per-control
 * history.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class InputControllerSomerville : InputControllerBase
    {
        [Header("Catch all id's here")]
        public bool useUnityIdPatternMatchString = false;
        /// <summary>
        /// In pattern mode every entry must appear as a substring of the id; one missing entry
        /// rejects it.
        /// </summary>
        public List<string> unityIdPatternMatchString;

        [Header("Specific Id's here")]
        public List<string> unityIds;
        public List<eControlType> debugShowSomervilleControls;

        /// <summary>
        /// Lowercases only the incoming id, not the patterns, so patterns must be written in lower
        /// case to match.
        /// </summary>
        public bool forceLowerCase = true;


        [System.Serializable]
        public class InputDefinition
        {
            [ConditionalHide("gameType", (int)eControlType.None)]
            public string name;
            public eControlType gameType;
            /// <summary>
            /// Name passed to Input.GetButton for DigitalButton rows and to Input.GetAxis for every
            /// other mode.
            /// </summary>
            public string useUnityInputString;
            public eInputMode type = eInputMode.AnalogueFullRange;
        }

        public bool showRawJoystickValues;

        /// <summary>
        /// Readings whose magnitude is at or below this are inactive; it is also the low end of the
        /// rescale in RemapWithDeadZone.
        /// </summary>
        private const float _physicalAnalogueDeadZone = 0.2f;
        private const float _physicalAnalogueDeadMax = 0.98f;

        public List<InputDefinition> AvailableControls;
        /// <summary>
        /// One slot per eControlType value, indexed by its integer. Each slot holds the reading
        /// taken at the last OnLateUpdate.
        /// </summary>
        private List<float> controlActiveLastFrame;

        /// <summary>
        /// A null id never matches. An exact match in unityIds wins first. In pattern mode with
        /// patterns "pad" and "x", the id "Pad X" is lowered to "pad x" and matches. An empty
        /// pattern list in that mode accepts any non-null id.
        /// </summary>
        public override bool IsCompatibleWithController(string controllerId)
        {
            if (controllerId == null)
            {
                return false;
            }

            if (unityIds != null)
            {
                if (unityIds.Count > 0)
                {
                    if (unityIds.Contains(controllerId))
                    {
                        return true;
                    }
                }
            }

            if (useUnityIdPatternMatchString)
            {
                if (forceLowerCase)
                {
                    controllerId = controllerId.ToLower();
                }

                for (int i = 0; i < unityIdPatternMatchString.Count; ++i)
                {
                    if (!controllerId.Contains(unityIdPatternMatchString[i]))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Answers higher-level questions by querying GetInput. These calls are virtual, so
        /// subclasses that override GetInput change what these answers read.
        /// </summary>
        public bool TestDigitalInput(eDigitalInput input, bool treatNoneAsTrue = false)
        {
            switch (input)
            {
                // Mantel needs B held. In one-button mode, A held also counts.
                case eDigitalInput.TriggerMantel:
                {
                    bool controllerCombo = 
                                HelperEditorSettings.enableOneInteractionButtonMode 
                                && GetInput(eControlType.ContextActionA, eTrigger.OnHeld);

                        if (GetInput(eControlType.ContextActionB, eTrigger.OnHeld) || controllerCombo)
                        {
                            return true;
                        }
                    }
                    return false;

                // Mirror of the mantel case: A held, or B held in one-button mode.
                case eDigitalInput.PrimaryGrabActive:
                    {
                        bool controllerCombo = 
                            HelperEditorSettings.enableOneInteractionButtonMode 
                                && GetInput(eControlType.ContextActionB, eTrigger.OnHeld);

                        if (GetInput(eControlType.ContextActionA, eTrigger.OnHeld) || controllerCombo)
                        {
                            return true;
                        }
                    }

                    return false;
                // Charge answers are gated on power ownership read through
                // AppManagerSomerville.singleton, which must exist when these cases are asked.
                case eDigitalInput.RedSecondaryChargeActive:
                    return AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsSecondaryPowerOwned
                       && GetInput(eControlType.ContextActionSecondaryCharge, eTrigger.OnHeld);

                case eDigitalInput.BluePrimaryChargeActive:
                    return AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsPrimaryPowerOwned
                       && GetInput(eControlType.ContextActionPrimaryCharge, eTrigger.OnHeld);

                // The combo charge needs both charge inputs held in the same frame, in addition to
                // ownership.
                case eDigitalInput.PurpleComboChargeActive:
                    return AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsComboPowerOwned
                       && GetInput(eControlType.ContextActionPrimaryCharge, eTrigger.OnHeld)
                       && GetInput(eControlType.ContextActionSecondaryCharge, eTrigger.OnHeld);

                case eDigitalInput.AnyPrimaryMovement:
                    // GetInput is true here only outside the dead zone, and the value checked is
                    // the rescaled one.
                    if (GetInput(eControlType.MoveHorizontal, out float value, eTrigger.OnHeld))
                    {
                        if (value != 0)
                        {
                            return true;
                        }
                    }

                    if (GetInput(eControlType.MoveVertical, out value, eTrigger.OnHeld))
                    {
                        if (value != 0)
                        {
                            return true;
                        }
                    }
                    return false;

                case eDigitalInput.AnySecondaryInteraction:
                    if (GetInput(eControlType.SecondaryHorizontal, out value, eTrigger.OnHeld))
                    {
                        if (value != 0)
                        {
                            return true;
                        }
                    }

                    if (GetInput(eControlType.SecondaryVertical, out value, eTrigger.OnHeld))
                    {
                        if (value != 0)
                        {
                            return true;
                        }
                    }
                    return false;

                case eDigitalInput.MovementUp:
                    if (GetInput(eControlType.MoveVertical, out value, eTrigger.OnHeld))
                    {
                        // Compared against the rescaled value. A reading must leave the dead zone
                        // and rescale to at least 0.5 to count as up.
                        if (value >= eDigitalInputMovementUpThreshold)
                        {
                            return true;
                        }
                    }
                    return false;

                case eDigitalInput.MovementDown:
                    if (GetInput(eControlType.MoveVertical, out value, eTrigger.OnHeld))
                    {
                        if (value <= -eDigitalInputMovementDownThreshold)
                        {
                            return true;
                        }
                    }
                    return false;
            }

            // None, the camera-related Y entries, Total and any other unhandled value all return
            // the caller's choice.
            return treatNoneAsTrue;
        }

        private void Start()
        {
            Initialise();
        }

        /// <summary>
        /// Sizes the history list to TotalControls zeros, so every eControlType can be indexed
        /// without bounds checks.
        /// </summary>
        protected void Initialise()
        {
            controlActiveLastFrame = new List<float>();

            for (int i = 0; i < (int)eControlType.TotalControls; ++i)
            {
                controlActiveLastFrame.Add(0);
            }

            // These editor-forcing settings are static and shared, so any instance that
            // initialises clears forcing for all schemes.
            HelperEditorSettings.useForcedPrimaryInput = false;
            HelperEditorSettings.forcePrimaryInput = Vector2.zero;
            HelperEditorSettings.useForcedSecondaryInput = false;
            HelperEditorSettings.forceSecondaryInput = Vector2.zero;
            HelperEditorSettings.forceContextActionA = false;
            HelperEditorSettings.forceContextActionB = false;
            HelperEditorSettings.forceContextActionBlue = false;
            HelperEditorSettings.forceContextActionRed = false;
        }

        public override void OnUpdate(float elapsed)
        {
        }

        /// <summary>
        /// Must run after every GetInput call of the frame. If it ran earlier, the just-pressed and
        /// just-released tests would compare a reading with itself and never fire.
        /// </summary>
        public override void OnLateUpdate()
        {
            for (int i = 0; i < (int)eControlType.TotalControls; ++i)
            {
                eControlType controlType = (eControlType)i;
                // Stores the unrescaled reading, which WasActiveLastFrame tests with the same
                // dead-zone rule GetInput applies to the current reading.
                controlActiveLastFrame[i] = GetCurrentReading(controlType, out InputDefinition definition);
            }
        }

        private bool WasActiveLastFrame(eControlType controlType)
        {
            return IsValueOutOfDeadZone(controlActiveLastFrame[(int)controlType]);
        }

        /// <summary>
        /// Linear search in list order; returns null for a control with no row.
        /// </summary>
        protected InputDefinition FindInputDefinition(eControlType type)
        {
            foreach (InputDefinition input in AvailableControls)
            {
                if (input.gameType == type)
                {
                    return input;
                }
            }

            return null;
        }

        public bool ContainsMappedControl(eControlType type)
        {
            return (FindInputDefinition(type) != null);
        }

        /// <summary>
        /// Unmapped controls read 0 before the editor overrides run.
        /// </summary>
        protected virtual float GetCurrentReading(eControlType type, out InputDefinition inputDefinition)
        {
            float value = 0;
            inputDefinition = FindInputDefinition(type);
            if (inputDefinition != null)
            {
                // First get the raw input from Unity
                if (inputDefinition.type == eInputMode.DigitalButton)
                {
                    value = Input.GetButton(inputDefinition.useUnityInputString) ? 1 : 0;
                }
                else
                {
                    value = Input.GetAxis(inputDefinition.useUnityInputString);
                }

                // Now use the type to remap if required
                switch (inputDefinition.type)
                {
                    // Keeps only the negative half and flips it: -0.6 becomes 0.6, and 0.3 becomes
                    // 0.
                    case eInputMode.AnalogueNegativeOnly:
                        if (value > 0)
                        {
                            value = 0;
                        }
                        else
                        {
                            value = -value;
                        }
                        break;

                    case eInputMode.AnaloguePositiveOnly:
                        if (value < 0)
                        {
                            value = 0;
                        }
                        break;

                    case eInputMode.AnalogueFullRangeInverted:
                        value = -value;
                        break;
                }
            }

            // Let the editor forcing override everything
            bool overrideResult = false;
            // Overrides apply even to unmapped controls, but GetInput still reports unmapped
            // controls as 0 and false.
            value = DoEditorInputOverrides(value, type, ref overrideResult);

            return value;
        }

        /// <summary>
        /// Each block replaces the value only for its own control types. The ref flag is set
        /// whenever an override applied; button overrides force a full 1.
        /// </summary>
        public float DoEditorInputOverrides(float value, eControlType type, ref bool result)
        {
            if (HelperEditorSettings.useForcedPrimaryInput)
            {
                if (type == eControlType.MoveHorizontal ||
                    type == eControlType.MoveVertical)
                {
                    value = type == eControlType.MoveHorizontal ? HelperEditorSettings.forcePrimaryInput.x : HelperEditorSettings.forcePrimaryInput.y;
                    value = AddInDeadZone(value);
                    result = true;
                }
            }

            if (HelperEditorSettings.useForcedSecondaryInput)
            {
                if (type == eControlType.SecondaryHorizontal ||
                    type == eControlType.SecondaryVertical)
                {
                    value = type == eControlType.SecondaryHorizontal ? HelperEditorSettings.forceSecondaryInput.x : HelperEditorSettings.forceSecondaryInput.y;
                    value = AddInDeadZone(value);
                    result = true;
                }
            }

            if (HelperEditorSettings.forceContextActionA &&
                type == eControlType.ContextActionA)
            {
                value = 1;
                result = true;
            }

            if (HelperEditorSettings.forceContextActionB &&
                type == eControlType.ContextActionB)
            {
                value = 1;
                result = true;
            }

            if (HelperEditorSettings.forceContextActionBlue &&
                type == eControlType.ContextActionPrimaryCharge)
            {
                value = 1;
                result = true;
            }

            if (HelperEditorSettings.forceContextActionRed &&
                type == eControlType.ContextActionSecondaryCharge)
            {
                value = 1;
                result = true;
            }

            return value;
        }

        /// <summary>
        /// Rescales the magnitude with Utils.RangeToRange from the dead-zone span to 0..1 and then
        /// restores the sign, so -0.59 and 0.59 give results of equal size and opposite sign.
        /// </summary>
        private float RemapWithDeadZone(float value)
        {
            float result = Utils.RangeToRange(
                            Mathf.Abs(value),
                            _physicalAnalogueDeadZone,
                            _physicalAnalogueDeadMax,
                            0.0f,
                            1.0f);

            if (value < 0)
            {
                result = -result;
            }

            return result;
        }

        private bool IsValueOutOfDeadZone(float value)
        {
            // Strictly greater: a reading of exactly 0.2 counts as inactive, while a digital
            // button reading 1 is active.
            return Mathf.Abs(value) > _physicalAnalogueDeadZone;
        }
        
        /// <summary>
        /// Questions understood by TestDigitalInput.
        /// </summary>
        public enum eDigitalInput
        {
            None,

            // C
            BluePrimaryChargeActive,
            RedSecondaryChargeActive,

            // G
            AnyPrimaryMovement,
            AnySecondaryInteraction,
            PrimaryGrabActive,

            // C:Sa
            MovementUp,
            MovementDown,

            // C:SI
            PrimaryCameraRelatedPositiveY,
            PrimaryCameraRelatedNegativeY,
            TriggerMantel,

            // Combos
            PurpleComboChargeActive,

            Total
        }

        /// <summary>
        /// The integer value of each entry indexes controlActiveLastFrame and is what Unity stores
        /// for serialized gameType fields. Inserting or reordering entries shifts both.
        /// TotalControls must stay last because it sizes the history list.
        /// </summary>
        public enum eControlType
        {
            None,

            // Core Game Controls
            MoveLeft,               // Used
            MoveRight,              // Used
            ContextActionA,         // Used
            ContextActionB,         // Used


            // Debug Menu Controls
            DebugMenuToggleOnOff,
            DebugMenuUp,
            DebugMenuDown,
            DebugMenuClose,
            DebugMenuLeft,
            DebugMenuRight,

            // More Controls
            MoveHorizontal,
            DebugGameActionA,

            DebugHotKeyDecrease,
            DebugHotKeyIncrease,
            MoveVertical,
            DebugHotKeyToggle,
            ContextActionPrimaryCharge,     // Used
            ContextActionSecondaryCharge,   // Used
            SecondaryHorizontal,            // Used
            SecondaryVertical,              // Used
            DebugMenuToggleOnOffHold,           // Used
            MenuMoveUp,
            MenuMoveDown,
            MenuMoveLeft,
            MenuMoveRight,
            MenuSelect,
            MenuCancel,
            PauseGame,
            StartGame,
            MoveUp,
            MoveDown,
            DebugScriptMenuToggle,
            UnusedSlot_03,
            UnusedSlot_04,
            UnusedSlot_05,
            UnusedSlot_06,
            UnusedSlot_07,
            UnusedSlot_08,
            UnusedSlot_09,
            UnusedSlot_10,
            UnusedSlot_11,
            UnusedSlot_12,
            UnusedSlot_13,
            UnusedSlot_14,
            UnusedSlot_15,
            UnusedSlot_16,
            UnusedSlot_17,
            UnusedSlot_18,
            UnusedSlot_19,
            UnusedSlot_20,
            UnusedSlot_21,
            UnusedSlot_22,
            UnusedSlot_23,
            UnusedSlot_24,
            UnusedSlot_25,
            UnusedSlot_26,
            UnusedSlot_27,
            UnusedSlot_28,
            UnusedSlot_29,
            UnusedSlot_30,
            UnusedSlot_31,
            UnusedSlot_32,
            UnusedSlot_33,
            UnusedSlot_34,
            UnusedSlot_35,
            UnusedSlot_36,
            UnusedSlot_37,
            UnusedSlot_38,
            UnusedSlot_39,

            Combo_00_DoorA,
            Combo_01_DoorB,
            Combo_02_DoorC,
            Combo_03_DoorD,
            Combo_04_RedRed,
            Combo_05_RedRedRed,
            Combo_06_BlueBlue,
            Combo_07_BlueRed,
            Combo_08_Unused,
            Combo_09_Unused,
            Combo_10_Unused,
            Combo_11_Unused,
            Combo_12_Unused,
            Combo_13_Unused,
            Combo_14_Unused,
            Combo_15_Unused,
            Combo_16_Unused,
            Combo_17_Unused,
            Combo_18_Unused,
            Combo_19_Unused,
            Combo_20_Unused,
            Combo_21_Unused,
            Combo_22_Unused,
            Combo_23_Unused,
            Combo_24_Unused,
            Combo_25_Unused,
            Combo_26_Unused,
            Combo_27_Unused,
            Combo_28_Unused,
            Combo_29_Unused,
            Combo_30_Unused,
            Combo_31_Unused,
            Combo_32_Unused,
            Combo_33_Unused,
            Combo_34_Unused,
            Combo_35_Unused,
            Combo_36_Unused,
            Combo_37_Unused,
            Combo_38_Unused,
            Combo_39_Unused,

            // The end 
            TotalControls
        }

        /// <summary>
        /// How a raw Input Manager reading is reshaped in GetCurrentReading. DigitalButton and
        /// AnalogueFullRange pass through unchanged.
        /// </summary>
        public enum eInputMode
        {
            DigitalButton,
            AnalogueFullRange,
            AnaloguePositiveOnly,
            AnalogueNegativeOnly,
            AnalogueFullRangeInverted
        }

        /// <summary>
        /// How GetInput judges a control. OnComboPerformed is sent to the combo manager instead of
        /// being tested against readings.
        /// </summary>
        public enum eTrigger
        {
            OnFrameWeWerePressedOnly,
            OnFrameWeWereReleasedOnly,
            OnHeld,
            OnNotActive,
            OnComboPerformed
        }

        /// <summary>
        /// Thresholds on the rescaled stick value; down is tested against the negated threshold.
        /// </summary>
        private float eDigitalInputMovementUpThreshold = 0.5f;
        private float eDigitalInputMovementDownThreshold = 0.5f;

        /// <summary>
        /// For the reading-based triggers, the result compares this frame's reading with the one
        /// stored at the last OnLateUpdate.
        /// </summary>
        public virtual bool GetInput(eControlType type, out float value, eTrigger trigger = eTrigger.OnHeld)
        {
            if (trigger == eTrigger.OnComboPerformed)
            {
                // Combos skip the mapping table entirely. The value is 1 or 0 to match the result,
                // and it is 0 when no combo manager is assigned.
                GameInputComboManager silo = AppManagerSomerville.singleton.inputControllerManager.comboManager;
                if (silo)
                {
                    if(silo.TestInput(type, false))
                    {
                        value = 1;
                        return true;
                    }
                }

                value = 0;
                return false;
            }

            bool result = false;
            value = 0;
            float currentReading = GetCurrentReading(type, out InputDefinition mapping);

            // Unmapped controls return false for every trigger, OnNotActive included, with value
            // 0.
            if (mapping != null)
            {
                bool wasActiveLastFrame = WasActiveLastFrame(type);
                bool isActive = IsValueOutOfDeadZone(currentReading);
                // The value is rescaled whatever the trigger, so callers always get a
                // dead-zone-adjusted number.
                value = RemapWithDeadZone(currentReading);

                switch (trigger)
                {
                    case eTrigger.OnHeld:
                        result = isActive;
                        break;

                    case eTrigger.OnNotActive:
                        result = !isActive;
                        break;

                    case eTrigger.OnFrameWeWerePressedOnly:
                        // For example, a stored 0.1 and a current 0.7 give true on this frame
                        // only. Next frame the stored value is 0.7, so it turns false.
                        result = isActive && !wasActiveLastFrame;
                        break;

                    case eTrigger.OnFrameWeWereReleasedOnly:
                        result = !isActive && wasActiveLastFrame;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Convenience form that drops the value. The call still dispatches to any subclass
        /// override of the three-argument GetInput.
        /// </summary>
        public bool GetInput(eControlType type, eTrigger trigger = eTrigger.OnHeld)
        {
            return GetInput(type, out float ignore, trigger);
        }
    }
}
