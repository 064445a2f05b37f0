// The two input tables the game reads and that Unity keeps as data, built in their plainest working form:
// the project's Input Manager (input -> button/axis name; Unity's defaults for a new project, keyboard and mouse part) and the
// game's input controller prefab (InputControllerSomerville.AvailableControls: game control -> button/axis name).
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Control = brivatia.InputControllerSomerville.eControlType;
using Mode = brivatia.InputControllerSomerville.eInputMode;

namespace Host
{
    public static class InputSettings
    {
        /// <summary>The Input Manager: which keys drive which button or axis name.</summary>
        public static void Apply()
        {
            // Negative key first, then positive, then the alternates: Left and A push Horizontal
            // down, Right and D push it up. For Vertical, Down and S are negative.
            Input.DefineAxis("Horizontal", KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D);
            Input.DefineAxis("Vertical", KeyCode.DownArrow, KeyCode.UpArrow, KeyCode.S, KeyCode.W);
            Input.DefineButton("Fire1", KeyCode.LeftControl);
            Input.DefineButton("Fire2", KeyCode.LeftAlt);
            Input.DefineButton("Fire3", KeyCode.LeftShift);
            Input.DefineButton("Jump", KeyCode.Space);
            Input.DefineButton("Submit", KeyCode.Return);
            Input.DefineButton("Cancel", KeyCode.Escape);
            Input.DefineButton("Previous Item", KeyCode.Q);
            Input.DefineButton("Next Item", KeyCode.E);
            Input.DefineMouseAxis("Mouse X", 0, 0.1f);
            Input.DefineMouseAxis("Mouse Y", 1, 0.1f);
        }

        /// <summary>The controller's table: each game control reads one button or axis name.</summary>
        public static List<InputControllerSomerville.InputDefinition> Controls()
        {
            List<InputControllerSomerville.InputDefinition> list = new List<InputControllerSomerville.InputDefinition>();
            Add(list, Control.MoveHorizontal, "Horizontal", Mode.AnalogueFullRange);
            Add(list, Control.MoveVertical, "Vertical", Mode.AnalogueFullRange);
            // MoveLeft reads only Horizontal's negative half, and MoveRight only its positive
            // half. So one axis drives both, and each stays at zero for the other direction.
            Add(list, Control.MoveLeft, "Horizontal", Mode.AnalogueNegativeOnly);
            Add(list, Control.MoveRight, "Horizontal", Mode.AnaloguePositiveOnly);
            Add(list, Control.MoveUp, "Vertical", Mode.AnaloguePositiveOnly);
            Add(list, Control.MoveDown, "Vertical", Mode.AnalogueNegativeOnly);
            Add(list, Control.ContextActionA, "Fire1", Mode.DigitalButton);
            Add(list, Control.ContextActionB, "Jump", Mode.DigitalButton);
            Add(list, Control.ContextActionPrimaryCharge, "Fire2", Mode.DigitalButton);
            Add(list, Control.ContextActionSecondaryCharge, "Fire3", Mode.DigitalButton);
            Add(list, Control.SecondaryHorizontal, "Mouse X", Mode.AnalogueFullRange);
            Add(list, Control.SecondaryVertical, "Mouse Y", Mode.AnalogueFullRange);
            // The menu directions share the movement axes and halves, so the same keys move the
            // player and the menu selection.
            Add(list, Control.MenuMoveUp, "Vertical", Mode.AnaloguePositiveOnly);
            Add(list, Control.MenuMoveDown, "Vertical", Mode.AnalogueNegativeOnly);
            Add(list, Control.MenuMoveLeft, "Horizontal", Mode.AnalogueNegativeOnly);
            Add(list, Control.MenuMoveRight, "Horizontal", Mode.AnaloguePositiveOnly);
            Add(list, Control.MenuSelect, "Submit", Mode.DigitalButton);
            Add(list, Control.MenuCancel, "Cancel", Mode.DigitalButton);
            // PauseGame and MenuCancel both read Cancel (Escape), so Escape both opens the pause
            // menu and backs out of a page.
            Add(list, Control.PauseGame, "Cancel", Mode.DigitalButton);
            // StartGame and MenuSelect both read Submit (Return).
            Add(list, Control.StartGame, "Submit", Mode.DigitalButton);
            Add(list, Control.DebugMenuLeft, "Previous Item", Mode.DigitalButton);
            Add(list, Control.DebugMenuRight, "Next Item", Mode.DigitalButton);
            return list;
        }

        static void Add(List<InputControllerSomerville.InputDefinition> list, Control control, string unityName, Mode mode)
        {
            InputControllerSomerville.InputDefinition d = new InputControllerSomerville.InputDefinition();
            // The definition's name is the control's enum name.
            d.name = control.ToString();
            d.gameType = control;
            d.useUnityInputString = unityName;
            d.type = mode;
            list.Add(d);
        }
    }
}
