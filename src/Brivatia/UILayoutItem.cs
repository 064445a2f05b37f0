/*
 * Base for layout elements. Update forwards unscaled delta time to the virtual OnUpdate. The
 * layout property returns the assigned UIMasterLayout, or the static singleton when none is
 * assigned, and the singleton is null until some master layout has run Start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    [ExecuteInEditMode]
    public class UILayoutItem : MonoBehaviour
    {
        public UIMasterLayout optionalMasterLayout;
        protected UIMasterLayout layout
        {
            get
            {
                if (!optionalMasterLayout)
                {
                    return UIMasterLayout.singleton;
                }
                else return optionalMasterLayout;
            }
        }

        void Update()
        {
            float elapsed = Time.unscaledDeltaTime;
            OnUpdate(elapsed);
        }

        public virtual void OnUpdate(float elapsed)
        {
        }

        public virtual void OnDrawDebug()
        {
           
        }
    }
    
}
