/*
 * Runs one menu each frame. It calls EnsureRegistered on the menu manager and counts as active
 * when both wantedOn and wantedInteractive are set. On becoming active it selects the default
 * selectable, and it passes the active flag to every UIItemBase beneath it. It also times how long
 * it has been unwanted for CanBeDestroyed, and while active it reads controller input to trigger,
 * move or adjust the current item.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UnityMenuCollection : MonoBehaviour
    {
        public ToolTipData.eToolTipTypes menuToolTip = ToolTipData.eToolTipTypes.ControlsA;
        
        [Header("Is this an in game menu that pauses the game when it comes on?")]
        public bool pausesGamePlayWhenActive = false;

        public float delayDestructionPeriod = 2f;
        public bool wantedOn = true;
        public bool wantedInteractive = true;
        public Selectable defaultSelectedGameObject;

        /// <summary>
        /// True once the menu has been unwanted longer than delayDestructionPeriod; becoming wanted
        /// again resets the timer to 0.
        /// </summary>
        public virtual bool CanBeDestroyed
        {
            get { return (!wantedOn && destructionTimer > delayDestructionPeriod); }
        }

		[Header("You can state the only buttons that the user can select here")]
		public List<Selectable> whiteList;
		
		/// <summary>
		/// A null or empty whitelist is refilled with the selectables under this object, skipping
		/// inactive ones, while a list that already has entries is kept.
		/// </summary>
		void OnValidate()
		{
			if (whiteList==null || whiteList.Count == 0)
			{
				whiteList = new List<Selectable>();
				whiteList.AddRange(gameObject.GetComponentsInChildren<Selectable>());
			}
		}
		
		// Private Management Data
		bool wasActive = false;
        /// <summary>
        /// Unscaled seconds spent with wantedOn false, reset to 0 on every frame it is true.
        /// </summary>
        float destructionTimer = 0;
		/// <summary>
		/// Becomes true only when Initialise finds a selectable; until then each input frame
		/// retries and handles nothing else.
		/// </summary>
		bool initialised = false;

        private const InputControllerSomerville.eControlType input_up = InputControllerSomerville.eControlType.MenuMoveUp;
        private const InputControllerSomerville.eControlType input_down = InputControllerSomerville.eControlType.MenuMoveDown;
        private const InputControllerSomerville.eControlType input_left = InputControllerSomerville.eControlType.MenuMoveLeft;
        private const InputControllerSomerville.eControlType input_right = InputControllerSomerville.eControlType.MenuMoveRight;
        private const InputControllerSomerville.eControlType input_press_real = InputControllerSomerville.eControlType.MenuSelect;
		private const InputControllerSomerville.eControlType input_press_test = InputControllerSomerville.eControlType.ContextActionA;

        protected Selectable activeSelectable;
		
		/// <summary>
		/// Keeps an existing activeSelectable, otherwise takes the first selectable under this
		/// object; when none is found, initialised stays false.
		/// </summary>
		void Initialise()
		{
			if (activeSelectable == null)
			{
				activeSelectable = gameObject.GetComponentInChildren<Selectable>();
			}
			initialised = activeSelectable != null;
		}
       
        /// <summary>
        /// For each menu item below with a tooltip, adds its type only when the first selectable
        /// under that item is the active selectable.
        /// </summary>
        public List< ToolTipData.eToolTipTypes> GatherToolTips()
        {
            List < ToolTipData.eToolTipTypes> list = new List<ToolTipData.eToolTipTypes>();
            UnityMenuItem[] menuItems = gameObject.GetComponentsInChildren<UnityMenuItem>();
            foreach(UnityMenuItem item in menuItems)
            {
                if (item && item.hasToolTip != ToolTipData.eToolTipTypes.None)
                {
                    var selectable = item.gameObject.GetComponentInChildren<Selectable>();
                    if (selectable && activeSelectable == selectable)
                    {
                        list.Add(item.hasToolTip);
                    }
                }
            }
            return list;
        }

        void Start()
        {
        
        }

        void Update()
        {
            float elapsed = Time.unscaledDeltaTime;

            AppManagerSomerville.singleton.unityMenuManager.EnsureRegistered(this);

            bool nowActive = wantedInteractive && wantedOn;
			
			// upon activation select the active button
			if (!wasActive && nowActive && defaultSelectedGameObject)
			{
				// Sets both the event system selection and this menu's own record, so controller
				// movement starts from the default.
				EventSystem.current.SetSelectedGameObject(defaultSelectedGameObject.gameObject);
				activeSelectable = defaultSelectedGameObject;
			}
			
            // wasActive is only updated here, after the activation check above has read last
            // frame's value; reversing the two would hide the activation edge.
            if (wasActive != nowActive)
            {
                OnActiveChange(nowActive);
            }

            var uiAnimScripts = GetComponentsInChildren<UIItemBase>(true);
            foreach(UIItemBase script in uiAnimScripts)
            {
                if (script)
                {
                    script.isWantedOn = nowActive;
                }
            }

            if (!wantedOn)
            {
                destructionTimer += elapsed;
            }
            else
            {
                destructionTimer = 0;
            }

            if(wantedOn && wantedInteractive)
            {
                UpdateManualUIControl(elapsed);
            }
        }

        void OnActiveChange(bool wanted)
        {
            wasActive = wanted;
        }

        void UpdateManualUIControl(float elapsed)
        {
            if (DebugManager.IsDebugRuntimeMenuActive)
            {
                return;
            }
            // anything on our controllers etc?
            if (AppManagerSomerville.IsInUse)
            {
				if (!initialised)
				{
					// The frame that initialises returns without reading input, so a press on that
					// frame is dropped.
					Initialise();
					return;
				}
				
                if (activeSelectable==null)
                {
                    return;
                }
				
				// Tried in this order, and the first handled action ends the frame, so
				// ContextActionA wins over a direction pressed on the same frame.
				InputControllerSomerville.eControlType[] types = new InputControllerSomerville.eControlType[]{InputControllerSomerville.eControlType.ContextActionA, input_up,input_down,input_left,input_right };
				
				// any registered input types?
				foreach(InputControllerSomerville.eControlType type in types)
					if (TryAction(type))
						return;
            }
        }

        bool IsButtonPressed(InputControllerSomerville.eControlType input)
        {
            var controller = AppManagerSomerville.singleton.inputControllerManager.currentInputController;
            // Only the frame the control went down counts, so holding a direction moves once; with
            // no current controller this is false.
            if (controller && controller.GetInput(input, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                return true;
            else return false;
        }
		
		bool TryAction(InputControllerSomerville.eControlType input)
		{
			if(!IsButtonPressed(input))
                return false;
			
			// do we have a menu item?
            UnityMenuItem menuItem = activeSelectable.transform.parent.gameObject.GetComponent<UnityMenuItem>();


            // The menu item is taken from the active selectable's parent; a confirm with no item
            // there finds no move below and returns false.
            if (input == input_press_real || input == input_press_test)
            {
                if (menuItem)
                {
                    menuItem.OnExternalTrigger();
                    return true;
                }
            }
			
			// do we have a selectable to move too?
			Selectable nextSelectable = null;
			switch(input)
			{
				case input_up: nextSelectable=activeSelectable.FindSelectableOnUp();break;
				case input_down: nextSelectable=activeSelectable.FindSelectableOnDown();break;
				case input_left: nextSelectable=activeSelectable.FindSelectableOnLeft();break;
				case input_right: nextSelectable=activeSelectable.FindSelectableOnRight();break;
			}
			
			// do any whitelists zero this out?
			if (nextSelectable && whiteList != null && whiteList.Count > 0 && !whiteList.Contains(nextSelectable))
				nextSelectable=null;
			
			// ok we couldnt select such a thing so NEXT check if it was a valid menuItem?
            if (nextSelectable == null)
            {
                // With no allowed move, left or right adjusts the item by -0.1 or +0.1; the result
                // of OnExternalAdjust is not checked, so this counts as handled either way.
                if (menuItem)
                {
                    if (input == input_left || input == input_right)
                    {
                        float val = (input == input_left) ? -0.1f : 0.1f;
                        menuItem.OnExternalAdjust(val);
                        return true;
                    }
                }
                // nothing to do
                return false;
            }
			
			// if we have a replacement then use it!
			nextSelectable.Select();
			activeSelectable=nextSelectable;
			return true;
		}
    }
}
