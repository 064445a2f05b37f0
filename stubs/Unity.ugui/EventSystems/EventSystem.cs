// Stands in for the Unity UI package (UnityEngine.EventSystems.EventSystem): the first enabled event system is
// the current one; it keeps the selected object and, as Unity does, sends OnDeselect to the old selection's
// IDeselectHandler components and OnSelect to the new one's ISelectHandler components. Each frame its enabled
// input module processes the input (InputModules.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;

        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        /// <summary>True while a selection change is being sent, when a new one is refused.</summary>
        internal bool alreadySelecting { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this))
            {
                s_EventSystems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && module.isActiveAndEnabled)
            {
                module.Process();
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }

            alreadySelecting = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                BaseEventData eventData = new BaseEventData(this);
                Send<IDeselectHandler>(m_CurrentSelected, handler => handler.OnDeselect(eventData));
                m_CurrentSelected = selected;
                Send<ISelectHandler>(m_CurrentSelected, handler => handler.OnSelect(eventData));
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        // As Unity's ExecuteEvents.Execute: every enabled handler component of an active object gets the event.
        internal static void Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in target.transform.GetComponents<Component>())
            {
                T handler = component as T;
                if (handler == null)
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                call(handler);
            }
        }
    }
}
