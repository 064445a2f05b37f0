/*
 * Draws a vertical list menu with Unity's immediate-mode GUI and moves a highlight through it,
 * driven by keyboard or controller. SetOptions builds the rows: a title row, one row per option
 * and a cancel row. It also registers the menu with DebugManager as the active list menu. OnGUI
 * must run once before OnUpdate does anything, because it creates the GUIStyle that OnUpdate
 * checks for. Each OnUpdate reads input through UpdateInputs, moves or wraps the selected index,
 * calls OnExit or OnSelect, and recomputes the scroll offset that HelperAddItem uses to place
 * rows. Subclasses supply the options and override OnSelect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace brivatia
{ 
    public class RuntimeDebugListMenu
    {
        /// <summary>
        /// One row of the menu. title is the drawn text and may hold rich-text colour tags. id
        /// marks the row: the title and cancel rows use idTitle and idCancel, and option rows use
        /// the option string itself.
        /// </summary>
        [Serializable]
        public class MenuItem
        {
            public string title;
            public string id;

            public MenuItem(string _title, string _id)
            {
                title = _title;
                id = _id;
            }
        }

        /// <summary>
        /// Keyboard keys are read with Input.GetKeyDown alongside the controller bindings below,
        /// and either source sets the same flag.
        /// </summary>
        private KeyCode keyUp = KeyCode.UpArrow;
        private KeyCode keyDown = KeyCode.DownArrow;
        private KeyCode keyLeft = KeyCode.LeftArrow;
        private KeyCode keyRight = KeyCode.RightArrow;
        private KeyCode keySelect = KeyCode.Return;
        private KeyCode keyCancel = KeyCode.Escape;

        private InputControllerSomerville.eControlType inputSelect = InputControllerSomerville.eControlType.DebugGameActionA;
        private InputControllerSomerville.eControlType inputCancel = InputControllerSomerville.eControlType.DebugMenuClose;
        private InputControllerSomerville.eControlType inputUp = InputControllerSomerville.eControlType.DebugMenuUp;
        private InputControllerSomerville.eControlType inputDown = InputControllerSomerville.eControlType.DebugMenuDown;
        private InputControllerSomerville.eControlType inputLeft = InputControllerSomerville.eControlType.DebugMenuLeft;
        private InputControllerSomerville.eControlType inputRight = InputControllerSomerville.eControlType.DebugMenuRight;


        /// <summary>
        /// Once SetOptions has run, index 0 is the title row and the last index is the cancel row.
        /// </summary>
        protected List<MenuItem> items = new List<MenuItem>();
        /// <summary>
        /// Layout is given in 1920x1080 units and multiplied by screenScale when drawn. lineHeight
        /// (24) is 2 more than the row rect height (22), which leaves a gap between rows.
        /// </summary>
        Vector2 topLeft = new Vector2(24, 24);
        Rect lineRect = new Rect(0, 0, 512, 22);

        float lineHeight = 24;

        protected int currentItemIndex = 1; // we ignore the first entry in the list, it is the title

        Color colourTitle = new Color(0.1f, 0.2f, 0.3f);
        Color colourNonSelected = new Color(0.1f, 0.1f, 0.1f);
        Color colourSelected = new Color(0.0f, 0.4f, 0.0f);
        Color colourCancel = new Color(1.0f, 0.0f, 0.0f);
        private GUIStyle style;
        private Texture plainTexture;

        /// <summary>
        /// Subtracted from every row's y so that the selected row sits near the middle of the
        /// screen. It is recomputed on each OnUpdate.
        /// </summary>
        protected float scrollOffsetY;

        const string idTitle = "id:title";
        const string idCancel = "id:cancel";

        /// <summary>
        /// Appends rows to items rather than replacing them, so a second call adds a second set of
        /// rows. A null option array gives just the title and cancel rows.
        /// </summary>
        public void SetOptions(string _title, string[] _items, string _cancel)
        {
            string titleformat = "{0}"; // format with #index and content
            items.Add(new MenuItem(_title, idTitle));

            if (_items != null)
            {
                for (int i = 0; i < _items.Length; i++)
                {
                    string s = _items[i];
                    string text = string.Format(titleformat, s);
                    items.Add(new MenuItem(text, _items[i]));
                }
            }

            items.Add(new MenuItem(_cancel, idCancel));

            // Makes this the active list menu. OnExit undoes this by passing null.
            DebugManager.singleton.SetActiveRuntimeDebugListMenu(this);

            // de-selects current selected ui element, so it doesn't also receive input
            EventSystem.current.SetSelectedGameObject(null);
            // This texture is tinted per row in HelperAddItem to paint row backgrounds.
            plainTexture = DebugManager.singleton.plainWhiteTexture;
        }


        float age;
        float screenScale;

        /// <summary>
        /// Stick repeat state. A held stick fires once when it leaves the dead zone, then again
        /// after initialAutoRepeatPeriod seconds, then every autoRepeatInterval seconds.
        /// </summary>
        bool no_input_last_frame = false;
        float autoRepeatTimer = 0.0f;
        float initialAutoRepeatPeriod = 0.5f;
        float autoRepeatInterval = 0.05f;
        float dead_zone = 0.5f;
        /// <summary>
        /// Fills the out flags for one frame. Each flag comes from a controller press on this frame
        /// or a keyboard key-down, and up and down also come from the vertical stick. OnUpdate here
        /// does not act on left and right.
        /// </summary>
        void UpdateInputs(float elapsed, out bool left, out bool right, out bool up, out bool down, out bool select, out bool cancel)
        {

            left = right = up = down = select = cancel = false;

            bool auto_repeat = false;
            // The threshold works out to initialAutoRepeatPeriod, 0.5 s. Subtracting one interval
            // instead of resetting keeps the timer just under the threshold. At 60 fps with the
            // stick held, up fires on the first frame, again at about 0.5 s, then about every 0.05
            // s.
            if (autoRepeatTimer >= (initialAutoRepeatPeriod-autoRepeatInterval + autoRepeatInterval))
            {
                autoRepeatTimer -= autoRepeatInterval;
                auto_repeat = true;
            }

            // Right stick input for up and down only
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                InputControllerSomerville.eControlType.MoveHorizontal, out float horiz, 
                InputControllerSomerville.eTrigger.OnHeld);

            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
               InputControllerSomerville.eControlType.MoveVertical, out float vert,
               InputControllerSomerville.eTrigger.OnHeld);

            // These read no_input_last_frame before it is overwritten below, so they test the
            // previous frame. A vert of 0.7 gives up and -0.7 gives down, but only on the frame
            // the stick leaves the dead zone or on a repeat tick; 0.3 gives neither.
            bool analogue_up = (no_input_last_frame || auto_repeat) && (vert >= dead_zone);
            bool analogue_down = (no_input_last_frame || auto_repeat) && (vert <= -dead_zone);

            no_input_last_frame = Mathf.Abs(vert) < dead_zone;

            // Letting the stick back into the dead zone restarts the repeat delay.
            if (no_input_last_frame)
            {
                autoRepeatTimer = 0.0f;
            }
            else
            {
                autoRepeatTimer += elapsed;
            }

            // Controller buttons use the pressed-this-frame trigger, matching GetKeyDown, so
            // holding a button or key does not repeat; only the stick repeats.
            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(inputLeft, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly) ||
                Input.GetKeyDown(keyLeft) ||
                false)
            {
                left = true;
            }

            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(inputRight, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly) ||
                Input.GetKeyDown(keyRight) ||
                false)
            {
                right = true;
            }


            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(inputUp, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly) ||
                Input.GetKeyDown(keyUp) ||
                analogue_up)
            {
                up = true;
            }

            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(inputDown, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly) ||
                Input.GetKeyDown(keyDown) ||
                analogue_down)
            {
                down = true;
            }

            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(inputSelect, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly) ||
                Input.GetKeyDown(keySelect))
            {
                select = true;
            }

            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(inputCancel, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly) ||
                Input.GetKeyDown(keyCancel))
            {
                cancel = true;
            }
        }


        const float DefaultLineHeight = 14;
        /// <summary>
        /// This is null until OnGUI first runs, and OnUpdate returns early while it is null.
        /// </summary>
        protected GUIStyle Style
        {
            get
            {
                return style;
            }
        }

        public virtual void OnUpdate(float elapsed)
        {

            if (Style == null)
                return;


            // sizes based on 1920 x 1080 for testing
            float screenX = Screen.width;
            float screenY = Screen.height;

            float scaleX = screenX / 1920.0f;
            float scaleY = screenY / 1080.0f;

            float scale = Mathf.Min(scaleX, scaleY);

            // screenScale is at least 1, so smaller screens draw at 1920x1080 size. At 3840x2160
            // it is 2, and at 1280x720 the 0.67 becomes 1.
            screenScale = Mathf.Max(1, scale);




            if (Style != null)
            {
                // Font size follows width only. At 2560 wide, scaleX is 1.333, giving
                // (int)(14*1.333) = 18. The size is assigned only when it changes.
                float fontScale = Mathf.Max(1, scaleX);
                int fontSize = (int)(DefaultLineHeight * fontScale);
                if (Style.fontSize != fontSize)
                {
                    Style.fontSize = fontSize;
                }
            }

            // Tick input?
            if (age > 0)
            {
                // Skipped while age is still 0, so input is not read on the first update after the
                // style exists. It is read from the next update onward.
                UpdateInputs(elapsed, out bool left, out bool right, out bool up, out bool down, out bool select, out bool cancel);


                // Moving up from row 1 reaches 0 and wraps to the cancel row at Count-1, so
                // navigation cannot select the title. With a title, three options and cancel
                // (Count 5), up from 1 goes to 4.
                if (up)
                {
                    currentItemIndex--;
                    if (currentItemIndex <= 0) // locked into first item? don't select the title
                    {
                        currentItemIndex = items.Count - 1;
                    }
                }

                // Moving down past the cancel row wraps to row 1.
                if (down)
                {
                    currentItemIndex++;
                    if (currentItemIndex >= items.Count)
                    {
                        currentItemIndex = 1;
                    }
                }

                // Both flags are checked, so a frame with cancel and select calls OnExit and then
                // OnSelect.
                if (cancel)
                {
                    OnExit();
                }

                if (select)
                {
                    OnSelect();
                }
            }

            // set scroll offset
            float numLinesOnScreen = (Screen.height - (topLeft.y)*screenScale) / (lineHeight * screenScale);
            // Centres the selection. At 1080 high and scale 1, the lines on screen are
            // (1080-24)/24 = 44. Index 30 then gives an offset of (30-22)*24 = 192, and that row
            // draws at y = 24+720-192 = 552. Low indices give a negative offset that pushes rows
            // down.
            scrollOffsetY = (currentItemIndex - numLinesOnScreen / 2f) * (lineHeight * screenScale);





            age += elapsed;
        }
        /// <summary>
        /// GUI.skin is only usable during OnGUI, so the style is created here on first call. The
        /// class is not a MonoBehaviour, so a caller must invoke this from an OnGUI callback.
        /// </summary>
        public void OnGUI()
        {
            if(style == null)
            {
                style = new UnityEngine.GUIStyle(GUI.skin.button);
            }
            OnDrawUI();
        }
        /// <summary>
        /// The selected row is green and other rows dark grey. The id checks run after the
        /// selection check, so the title and cancel rows keep their own colours even when selected.
        /// </summary>
        public virtual void OnDrawUI()
        {
            for (int i = 0; i < items.Count; i++)
            {
                var col = i == currentItemIndex ? colourSelected : colourNonSelected;

                if (items[i].id == idTitle)
                {
                    col = colourTitle;
                }

                if (items[i].id == idCancel)
                {
                    col = colourCancel;
                }

                HelperAddItem(i, items[i].title, col);
            }
        }



        /// <summary>
        /// The row rect is lineRect scaled by screenScale, placed at x = 24*scale and y = (24 +
        /// line*24)*scale - scrollOffsetY. The tinted texture is drawn first so the label sits on
        /// top of it.
        /// </summary>
        void HelperAddItem(int line, string text, Color backGroundColour)
        {
            float x = topLeft.x*screenScale;
            float y = topLeft.y * screenScale + line *lineHeight *screenScale - scrollOffsetY;
            var r = new Rect(lineRect);
            r.width *= screenScale;
            r.height *= screenScale;
            r.x = x;
            r.y = y;
            GUI.DrawTexture(r, plainTexture, ScaleMode.StretchToFill, true, 0, backGroundColour, 0, 0);
            GUI.Label(r, text, Style);
        }


        /// <summary>
        /// Closes the menu by clearing DebugManager's active list menu. The cancel input calls this
        /// directly, and subclasses call it from OnSelect.
        /// </summary>
        public virtual void OnExit()
        {

            DebugManager.singleton.SetActiveRuntimeDebugListMenu(null);
        }

        /// <summary>
        /// Does nothing here. Row 0 is the title, so subclasses map currentItemIndex - 1 onto their
        /// own option lists.
        /// </summary>
        public virtual void OnSelect()
        {


        }


    }
}
