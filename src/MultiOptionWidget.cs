/*
 * Lets a UI selectable cycle through a list of integer-valued options and writes the chosen value
 * straight into one save-data setting. OnEnable reads the saved value and selects the matching
 * entry, and that selection also re-applies the value through UpdateOption. Left and right move
 * events step the index with clamping or wrapping. Each step refreshes the label, applies the
 * setting, triggers animator feedback and starts a scroll cooldown. Select and deselect events
 * toggle the Selected flag on both arrow animators.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Localization;
using System.Collections.Generic;

public class MultiOptionWidget : MonoBehaviour, ISelectHandler, IDeselectHandler, IMoveHandler
{
    /// <summary>
    /// Chooses which save-data field is read and written. ResolutionOption has no case in either
    /// switch, so it neither loads nor stores a value.
    /// </summary>
    public MultiOptionType _optionType = MultiOptionType.RumbleOption;

    public MultiOptionWidgetOrientation _widgetOrientation = MultiOptionWidgetOrientation.Horizontal;

    /// <summary>
    /// When true, stepping past either end wraps to the other end; otherwise the index is clamped.
    /// </summary>
    public bool _loopOptions = false;

    public Animator _forwardAnimator = null;

    public Animator _backwardAnimator = null;

    public TextMeshProUGUI _optionText = null;

    public bool _useLocalisation = true;

    [NonReorderable]
    public List<MultiOptionWidget_Option> _options;

    public float _scrollCooldownTime = 0.0f;

    /// <summary>
    /// Index into _options of the displayed entry; it stays unchanged when no option matches the
    /// saved value.
    /// </summary>
    private int _optionIndex = 0;

    /// <summary>
    /// Set from _scrollCooldownTime after each step and counted down in Update using unscaled time.
    /// </summary>
    private float _scrollCooldownTimer = 0.0f;

    private bool _selectedAndActive = false;

    public enum MultiOptionType
    {
        RumbleOption,
        GraphicsOption,
        ResolutionOption,
        AAOption,
        AudioOutputOption,
        InputMode,
        ScreenMode,
        VSyncRate,
        ConsoleGraphicsMode,
    }

    public enum MultiOptionWidgetOrientation
    {
        Horizontal,
        Vertical,
    }

    private void OnEnable ()
    {
        // Reading the saved value on enable makes the label reflect any settings changed while the
        // widget was disabled.
        ResetToSavedValue();

        _selectedAndActive = false;
    }

    /// <summary>
    /// The timer only counts down while it is positive, using unscaled time so a paused timeScale
    /// does not freeze it. The early return applies only when the timer is already at or below
    /// zero.
    /// </summary>
    private void Update ()
    {
        if (_selectedAndActive && _scrollCooldownTimer <= 0.0f && !AppManagerSomerville.IsInUse)
            return;

        if (_scrollCooldownTimer > 0.0f)
        {
            _scrollCooldownTimer -= Time.unscaledDeltaTime;
        }
    }

    private void UpdateOption (int previousOptionIndex)
    {
        // When the chosen string is empty, the label falls back to _backupString.
        _optionText.text = _useLocalisation ? _options[_optionIndex]._optionDisplayName.GetLocalizedString() : _options[_optionIndex]._backupString;
        if (_optionText.text == "")
        {
            _optionText.text = _options[_optionIndex]._backupString;
        }

        // Each case writes the option value into its save field and calls
        // OnSettingsUpdated(false).
        switch (_optionType)
        {
            case MultiOptionType.RumbleOption:
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().rumbleOption = _options[_optionIndex]._optionValue;
                AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                break;
            case MultiOptionType.GraphicsOption:
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().graphicsLevelOption = _options[_optionIndex]._optionValue;
                AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                break;
            case MultiOptionType.AAOption:
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().aaOption = _options[_optionIndex]._optionValue;
                AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                break;
            case MultiOptionType.AudioOutputOption:
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().audioOutputOption = _options[_optionIndex]._optionValue;
                AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                break;
            case MultiOptionType.InputMode:
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData()._inputMode = _options[_optionIndex]._optionValue;
                // InputMode alone checks OnSettingsUpdated's result, and forces a QuickSave when
                // it returns false.
                if(!AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false))
                {
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().QuickSave();
                }
                break;
            case MultiOptionType.VSyncRate:
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData()._vSyncRate = _options[_optionIndex]._optionValue;
                AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                break;
            case MultiOptionType.ScreenMode:
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData()._windowedMode = _options[_optionIndex]._optionValue;
                AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                break;

            case MultiOptionType.ConsoleGraphicsMode:
                AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData()._consoleGraphicsMode = _options[_optionIndex]._optionValue;
                AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                break;
        }

        // Plays on every update, including the one triggered by the restore in OnEnable.
        GameAudioManager.PlayMenuOptionSelectSound();
    }

    public void OnSelect (BaseEventData eventData)
    {
        _selectedAndActive = true;

        _backwardAnimator.SetBool("Selected", true);
        _forwardAnimator.SetBool("Selected", true);
        GameAudioManager.PlayMenuSelectionChangeSound();
    }

    public void OnDeselect (BaseEventData eventData)
    {
        _selectedAndActive = false;

        _backwardAnimator.SetBool("Selected", false);
        _forwardAnimator.SetBool("Selected", false);
    }

    /// <summary>
    /// Linear search for the first option with this value. Duplicate values resolve to the earliest
    /// entry, and an unmatched value leaves the index and label as they were.
    /// </summary>
    private void SetOptionIndexByValue (int value)
    {
        bool stopCheckingOptions = false;
        for (int i = 0; i < _options.Count && !stopCheckingOptions; ++i)
        {
            if (value == _options[i]._optionValue)
            {
                int previousOptionIndex = _optionIndex;
                _optionIndex = i;
                UpdateOption(previousOptionIndex);
                stopCheckingOptions = true;
            }
        }
    }

    public void ResetToSavedValue ()
    {
        // The default branch and ResolutionOption both leave the widget unchanged.
        switch (_optionType)
        {
            default:
            break;

            case MultiOptionType.RumbleOption:
                SetOptionIndexByValue(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().rumbleOption);
            break;

            case MultiOptionType.GraphicsOption:
                SetOptionIndexByValue(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().graphicsLevelOption);
            break;

            case MultiOptionType.ResolutionOption:
            break;

            case MultiOptionType.AAOption:
                SetOptionIndexByValue(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().aaOption);
            break;

            case MultiOptionType.AudioOutputOption:
                SetOptionIndexByValue(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().audioOutputOption);
            break;

            case MultiOptionType.InputMode:
                SetOptionIndexByValue(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData()._inputMode);
            break;

            case MultiOptionType.VSyncRate:
                SetOptionIndexByValue(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData()._vSyncRate);
            break;

            case MultiOptionType.ScreenMode:
                SetOptionIndexByValue(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData()._windowedMode);
            break;

            case MultiOptionType.ConsoleGraphicsMode:
                SetOptionIndexByValue(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData()._consoleGraphicsMode);
                break;
        }
    }

    /// <summary>
    /// Only Left and Right move directions change the option; any other direction is ignored.
    /// </summary>
    public void OnMove (AxisEventData eventData)
    {
        int previousOptionIndex = _optionIndex;

        if (eventData.moveDir == MoveDirection.Right)
        {
            _optionIndex++;
            if (_optionIndex >= _options.Count)
            {
                // Example: with 3 options at index 2, Right gives 0 when looping. Otherwise the
                // index stays at 2, and the setting is still re-applied with sound.
                _optionIndex = _loopOptions ? 0 : _options.Count - 1;
            }

            UpdateOption(previousOptionIndex);

            _forwardAnimator.SetTrigger("Highlighted");

            _scrollCooldownTimer = _scrollCooldownTime;
        }
        else if (eventData.moveDir == MoveDirection.Left)
        {
            _optionIndex--;
            if (_optionIndex < 0)
            {
                // Left from index 0 gives Count - 1 when looping; otherwise the index stays at 0.
                _optionIndex = _loopOptions ? _options.Count - 1 : 0;
            }

            UpdateOption(previousOptionIndex);

            _backwardAnimator.SetTrigger("Highlighted");

            _scrollCooldownTimer = _scrollCooldownTime;
        }
    }
}

/// <summary>
/// One entry: the int stored in save data, its localized label, and a plain fallback label.
/// </summary>
[System.Serializable]
public class MultiOptionWidget_Option
{
    public int _optionValue;
    public LocalizedString _optionDisplayName;
    public string _backupString;
}
