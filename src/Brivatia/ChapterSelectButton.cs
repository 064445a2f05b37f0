/*
 * Runs one chapter entry in a chapter-select menu. While the button is selected, its checkpoint
 * markers are shown, and Up/Down moves step through the chapter's checkpoints, swapping the pill
 * image and the marker highlight. Chapters link in a chain through _nextChapter: enabling the
 * first chapter refreshes lock state along the whole chain, and a chapter with no unlocked
 * checkpoint cannot be pressed. LoadScene restarts the game from the chosen checkpoint.
 * _checkpoints must hold at least one entry, because enabling and selection index it directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace brivatia
{
    public class ChapterSelectButton: MonoBehaviour, ISelectHandler, IDeselectHandler, IMoveHandler
    {
        public Image _pillImage;
        public Image _overlayImage;
        public GameObject _checkpointRoot;
        public GameObject _lockedOverlay;
        public ChapterSelectButton _nextChapter;
        public bool _isFirstChapter;
        public string _parentMenu;

        public UnityEngine.UI.Selectable _backOption;

        [NonReorderable]
        public List<CheckPointUISettings> _checkpoints;

        public bool _loopCheckpoints;

        public float _scrollCooldownTime;

        /// <summary>
        /// Index into _checkpoints of the chosen checkpoint; it is reset to 0 on enable and kept
        /// within range by OnMove.
        /// </summary>
        private int _checkpointIndex;
        private float _scrollCooldownTimer;
        private bool _selectedAndActive;
        private Button _chapterButton;

        void Update()
        {
            if (_selectedAndActive && _scrollCooldownTimer <= 0 &&  !AppManagerSomerville.IsInUse)
            {
               return;
            }

            if (_scrollCooldownTimer > 0)
            {
                // Uses unscaled time, so the cooldown keeps running while the game's time scale is
                // zero.
                _scrollCooldownTimer -= Time.unscaledDeltaTime;
            }
        }

        /// <summary>
        /// Keeps the move only if the target checkpoint's marker reports itself unlocked, which is
        /// the state CheckLockedStatus pushed into it. Otherwise the index is set back to
        /// previousCheckpointIndex, so a locked checkpoint can't be chosen.
        /// </summary>
        void UpdateChapterPill(int previousCheckpointIndex)
        {
            if (_checkpoints[_checkpointIndex]._checkPointUI.IsUnlocked())
            {
                _pillImage.sprite = _checkpoints[_checkpointIndex]._checkpointImage;

                // Clearing the old highlight before setting the new one matters when a clamped
                // move left both indices equal: that checkpoint ends up selected.
                _checkpoints[previousCheckpointIndex]._checkPointUI.SetSelectedState(false);
                _checkpoints[_checkpointIndex]._checkPointUI.SetSelectedState(true);

                if (_checkpointIndex != previousCheckpointIndex)
                {
                    GameAudioManager.PlayMenuSliderMoveSound();
                }
            }
            else
            {
                _checkpointIndex = previousCheckpointIndex;
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            _selectedAndActive = true;

            _checkpointRoot.SetActive(true);
            _checkpoints[_checkpointIndex]._checkPointUI.SetSelectedState(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _selectedAndActive = false;
            _checkpointRoot.SetActive(false);
            _checkpoints[_checkpointIndex]._checkPointUI.SetSelectedState(false);
        }

        public void OnMove(AxisEventData eventData)
        {
            int prevIndex = _checkpointIndex;

            if (eventData.moveDir == MoveDirection.Up)
            {
                _checkpointIndex++;

                if (_checkpointIndex >= _checkpoints.Count)
                {
                    // Past the last entry: with 3 checkpoints and index 2, Up gives 3, which
                    // becomes 0 when looping and stays at 2 otherwise.
                    _checkpointIndex = _loopCheckpoints ? 0 : _checkpoints.Count - 1;
                }

                UpdateChapterPill(prevIndex);

                _scrollCooldownTimer = _scrollCooldownTime;
            }
            else if (eventData.moveDir == MoveDirection.Down)
            {
                // At the first checkpoint, Down leaves the chapter and moves focus to _backOption
                // instead of wrapping.
                if (_checkpointIndex > 0)
                {
                    _checkpointIndex--;

                    if (_checkpointIndex < 0)
                    {
                        _checkpointIndex = _loopCheckpoints ? _checkpoints.Count - 1 : 0;
                    }

                    UpdateChapterPill(prevIndex);
                }
                else
                {
                    _backOption.Select();
                }

                _scrollCooldownTimer = _scrollCooldownTime;
            }
        }

        void OnEnable()
        {
            // Only the first chapter starts the lock refresh, since CheckLockedStatus walks on
            // through _nextChapter to every later chapter.
            if (_isFirstChapter)
            {
                CheckLockedStatus();
            }

            _checkpointIndex = 0;

            _pillImage.sprite = _checkpoints[_checkpointIndex]._checkpointImage;
            // Checkpoint markers start visible only for the first chapter; other chapters show
            // them once selected.
            _checkpointRoot.SetActive(_isFirstChapter);
        }

        public void CheckLockedStatus()
        {
            // The next chapter is refreshed before this one, so the last chapter in the chain is
            // updated first.
            if (_nextChapter != null)
            {
                _nextChapter.CheckLockedStatus();
            }

            bool anyCheckpointsUnlocked = false;
            bool currentCheckpointUnlocked = false;

            for (int i = 0; i < _checkpoints.Count; i++)
            {
                currentCheckpointUnlocked = _checkpoints[i].IsUnlocked();
                // Forced so every marker is redrawn; only checkpoint 0 of the first chapter starts
                // highlighted.
                _checkpoints[i]._checkPointUI.SetFullState(currentCheckpointUnlocked, _isFirstChapter ? (i == 0) : false, true);
                anyCheckpointsUnlocked |= currentCheckpointUnlocked;
            }

            if (_chapterButton == null)
            {
                _chapterButton = GetComponent<Button>();
            }

            if (_chapterButton != null)
            {
                // A chapter with no checkpoints, or with none unlocked, can't be pressed.
                _chapterButton.interactable = anyCheckpointsUnlocked;
            }

            if (_lockedOverlay != null)
            {
                _lockedOverlay.SetActive(!anyCheckpointsUnlocked);
            }
        }

        public void LoadScene()
        {
            AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(_parentMenu, true);
            // The chosen checkpoint's load name is both set as the active reload point and used
            // for the restart request.
            AppManagerSomerville.singleton.SetActiveReloadPoint(_checkpoints[_checkpointIndex]._checkpointLoadName);
            AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint(_checkpoints[_checkpointIndex]._checkpointLoadName);

            GameAudioManager.PlayMenuConfirmSound();
        }
    }

    [System.Serializable]
    public class CheckPointUISettings
    {
        public Sprite _checkpointImage;
        public ChapterSelectCheckpoint _checkPointUI;
        public string _checkpointLoadName;
        public bool _alwaysUnlocked;

        /// <summary>
        /// The always-unlocked flag wins; otherwise the app manager decides from the checkpoint's
        /// load name.
        /// </summary>
        public bool IsUnlocked()
        {
            if (_alwaysUnlocked)
            {
                return true;
            }

            return AppManagerSomerville.IsUnlockedReloadPoint(_checkpointLoadName);            
        }
    }
}
