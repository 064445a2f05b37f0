/*
 * Shows one checkpoint marker on the Image it requires, picking sprite and colour from two flags,
 * unlocked and selected. Each setter redraws only when a flag changes, unless SetFullState is
 * forced. A locked marker shows the locked sprite whatever its selected flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    [RequireComponent(typeof(Image))]
    public class ChapterSelectCheckpoint : MonoBehaviour
    {
        public Sprite _lockedSprite;
        public Sprite _unlockedSprite;
        public Sprite _selectedSprite;

        public Color _lockedColour;
        public Color _unlockedColour;

        bool _unlocked;
        bool _selected;
        Image _checkpointImage;


        void Awake()
        {
            _checkpointImage = GetComponent<Image>();
        }

        public void SetLockState(bool unlocked)
        {
            if (_unlocked != unlocked)
            {
                _unlocked = unlocked;
                UpdateImage();
            }
        }

        public void SetSelectedState(bool selected)
        {
            if (_selected != selected)
            {
                _selected = selected;
                UpdateImage();
            }
        }

        public void SetFullState(bool unlocked, bool selected, bool forceUpdate)
        {
            // Forcing redraws even when the flags already match, for example the default false
            // state of a freshly created marker.
            if (forceUpdate || _unlocked != unlocked || _selected != selected)
            {
                _unlocked = unlocked;
                _selected = selected;
                UpdateImage();
            }
        }

        public bool IsUnlocked()
        {
            return _unlocked;
        }

        void UpdateImage()
        {
            // Skips drawing while the Image isn't cached yet, such as on an object that has never
            // been activated; OnEnable draws the current flags later.
            if (_checkpointImage)
            {
                if (_unlocked)
                {
                    _checkpointImage.color = _unlockedColour;
                    _checkpointImage.sprite = _selected ? _selectedSprite : _unlockedSprite;
                }
                else
                {
                    _checkpointImage.color = _lockedColour;
                    _checkpointImage.sprite = _lockedSprite;
                }
            }
        }

        void OnEnable()
        {
            UpdateImage();
        }
    }
}
