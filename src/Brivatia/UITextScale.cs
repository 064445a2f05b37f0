/*
 * Sets a Text component's font size every frame, in edit mode too, from the layout's height-scaled
 * size times textScale, truncated to an integer. The Text is taken from the same object when
 * unassigned, and nothing changes without a layout.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    [ExecuteInEditMode]
    public class UITextScale : MonoBehaviour
    {
        public UIMasterLayout layout;
        public float textScale = 1f;
        
        public Text textUI;

        void Start()
        {
            DoUpdate();
        }

        void Update()
        {
            DoUpdate();
        }

        void DoUpdate()
        {
            if (textUI == null)
            {
                textUI = GetComponent<Text>();
            }
            if (textUI && layout)
            {
                textUI.fontSize = (int)layout.GetFontSize(textScale);
            }
        }
    }
}
