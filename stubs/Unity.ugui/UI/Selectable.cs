// Stands in for the Unity UI package (UnityEngine.UI.Selectable): the base of the controls that can be selected.
// It keeps whether it is interactable (also barred by a disabled-interaction CanvasGroup above it), knows whether
// it holds the selection, selects itself through the current EventSystem, and finds its neighbours among the
// enabled selectables as Unity's automatic navigation does (best score of distance along the direction over the
// squared distance, from the object's position).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        private bool m_Interactable = true;
        private bool m_HasSelection;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>
        /// Only Normal, Selected and Disabled ever occur, because hover and press are not tracked
        /// here, unlike Unity.
        /// </summary>
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                return m_HasSelection ? SelectionState.Selected : SelectionState.Normal;
            }
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            // Every CanvasGroup up to the root is checked, while Unity stops climbing at a group
            // that ignores parent groups.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
            {
                return;
            }
            eventSystem.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_HasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_HasSelection = false;
        }

        /// <summary>
        /// Navigation here is always automatic; the explicit and disabled navigation modes of Unity
        /// do not exist.
        /// </summary>
        public virtual Selectable FindSelectableOnUp()
        {
            return FindSelectable(transform.rotation * Vector3.up);
        }

        public virtual Selectable FindSelectableOnDown()
        {
            return FindSelectable(transform.rotation * Vector3.down);
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            return FindSelectable(transform.rotation * Vector3.left);
        }

        public virtual Selectable FindSelectableOnRight()
        {
            return FindSelectable(transform.rotation * Vector3.right);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Selectables.Contains(this))
            {
                s_Selectables.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            m_HasSelection = false;
            base.OnDisable();
        }

        private Selectable FindSelectable(Vector3 direction)
        {
            direction = direction.normalized;
            Vector3 from = transform.position;
            float bestScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (Selectable candidate in s_Selectables)
            {
                if (candidate == this || candidate == null || !candidate.IsInteractable())
                {
                    continue;
                }
                Vector3 toCandidate = candidate.transform.position - from;
                float along = Vector3.Dot(direction, toCandidate);
                if (along <= 0f)
                {
                    continue;
                }
                float score = along / toCandidate.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }
    }
}
