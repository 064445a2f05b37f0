/*
 * Lets the player step through the graphics manager's available resolutions by polling menu input
 * each frame while this widget is selected. Each step changes the resolution immediately and
 * notifies the save manager. It then re-reads the index the graphics manager reports and shows it
 * as width X height. Orientation decides whether right/left or up/down step forward and back, and
 * an unscaled cooldown limits how often steps can happen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class ResolutionOptionWidget : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public MultiOptionWidgetOrientation _widgetOrientation = MultiOptionWidgetOrientation.Horizontal;

    public bool _loopOptions = false;

    public Animator _forwardAnimator = null;

    public Animator _backwardAnimator = null;

    public TextMeshProUGUI _optionText = null;

    public float _scrollCooldownTime = 0.0f;

    private float _scrollCooldownTimer = 0.0f;

    private bool _selectedAndActive = false;

    /// <summary>
    /// Index into _availableResolutions; it is read back from the graphics manager after every
    /// change.
    /// </summary>
    private int _currentResIndex = 0;

    public enum MultiOptionWidgetOrientation
    {
        Horizontal,
        Vertical,
    }

    private void OnEnable()
    {
        _selectedAndActive = false;

        _currentResIndex = AppManagerSomerville.singleton.graphicsManager.GetResolutionIndex();
        // Example: a 1920 by 1080 entry displays as "1920 X 1080".
        _optionText.text = AppManagerSomerville.singleton.graphicsManager._availableResolutions[_currentResIndex].width.ToString() + " X " + AppManagerSomerville.singleton.graphicsManager._availableResolutions[_currentResIndex].height.ToString();
    }

    private void Update()
    {
        // Input is polled only while selected with the cooldown expired, and the method returns
        // early when IsInUse is false.
        if (_selectedAndActive && _scrollCooldownTimer <= 0.0f)
        {
            if (!AppManagerSomerville.IsInUse)
                return;
            
            InputControllerSomerville currentInput = AppManagerSomerville.singleton.inputControllerManager.currentInputController;

            float analogueValue;

            // The eTrigger argument asks for press-frame input only, and the analogue value is not
            // used.
            bool goingForward = currentInput.GetInput((_widgetOrientation == MultiOptionWidgetOrientation.Horizontal ? InputControllerSomerville.eControlType.MenuMoveRight : InputControllerSomerville.eControlType.MenuMoveUp), out analogueValue, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
            bool goingBack = currentInput.GetInput((_widgetOrientation == MultiOptionWidgetOrientation.Horizontal ? InputControllerSomerville.eControlType.MenuMoveLeft : InputControllerSomerville.eControlType.MenuMoveDown), out analogueValue, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);

            int previousOptionIndex = _currentResIndex;

            //only respond to an input if we're not holding both of the buttons
            if (goingForward && !goingBack)
            {
                _currentResIndex++;
                if (_currentResIndex >= AppManagerSomerville.singleton.graphicsManager._availableResolutions.Count)
                {
                    // Example: with 5 resolutions at index 4, forward goes to 0 when looping.
                    // Otherwise the index stays at 4, and UpdateOption then does nothing.
                    _currentResIndex = _loopOptions ? 0 : AppManagerSomerville.singleton.graphicsManager._availableResolutions.Count - 1;
                }

                UpdateOption(previousOptionIndex);

                _forwardAnimator.SetTrigger("Highlighted");

                _scrollCooldownTimer = _scrollCooldownTime;
            }
            else if (!goingForward && goingBack)
            {
                _currentResIndex--;
                if (_currentResIndex < 0)
                {
                    // Backward from index 0 gives Count - 1 when looping; otherwise it stays at 0.
                    _currentResIndex = _loopOptions ? AppManagerSomerville.singleton.graphicsManager._availableResolutions.Count - 1 : 0;
                }

                UpdateOption(previousOptionIndex);

                _backwardAnimator.SetTrigger("Highlighted");

                _scrollCooldownTimer = _scrollCooldownTime;
            }
        }

        if (_scrollCooldownTimer > 0.0f)
        {
            _scrollCooldownTimer -= Time.unscaledDeltaTime;
        }
    }

    private void UpdateOption(int previousOptionIndex)
    {
        // An index that did not move produces no resolution change, no save notification and no
        // sound.
        if (previousOptionIndex != _currentResIndex)
        {
            AppManagerSomerville.singleton.graphicsManager.SetCurrentResolutionByIndex(_currentResIndex);

            AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);

            // Re-reading keeps both the index and the label in step with whatever the graphics
            // manager reports after the change.
            _currentResIndex = AppManagerSomerville.singleton.graphicsManager.GetResolutionIndex();
            _optionText.text = AppManagerSomerville.singleton.graphicsManager._availableResolutions[_currentResIndex].width.ToString() + " X " + AppManagerSomerville.singleton.graphicsManager._availableResolutions[_currentResIndex].height.ToString();

            GameAudioManager.PlayMenuOptionSelectSound();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        _selectedAndActive = true;

        _backwardAnimator.SetBool("Selected", true);
        _forwardAnimator.SetBool("Selected", true);
        GameAudioManager.PlayMenuSelectionChangeSound();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        _selectedAndActive = false;

        _backwardAnimator.SetBool("Selected", false);
        _forwardAnimator.SetBool("Selected", false);
    }

    /// <summary>
    /// Reloads the index and label from the graphics manager without applying anything or playing a
    /// sound.
    /// </summary>
    public void ResetToSavedValue()
    {
        _currentResIndex = AppManagerSomerville.singleton.graphicsManager.GetResolutionIndex();
        _optionText.text = AppManagerSomerville.singleton.graphicsManager._availableResolutions[_currentResIndex].width.ToString() + " X " + AppManagerSomerville.singleton.graphicsManager._availableResolutions[_currentResIndex].height.ToString();
    }
}
