/*
 * Fades a front end on and off. RequestActive records the wanted state, and each Update moves a
 * level toward 1 or 0 at a rate scaled by comeOnRate. OnUpdate runs only while that level is above
 * zero, and the visuals object is shown only then. Subclasses react to requests through
 * OnWantedChanged.
 */
using UnityEngine;

namespace brivatia
{
    public class AppFrontEnd : MonoBehaviour
    {
        public float comeOnRate = 1.0f;
        public GameObject visualsParent;

        protected bool wantedOn = false;
        protected bool IsActive
        {
            get
            {
                return currentActive > 0;
            }
        }

        private float currentActive = 0;

        public void RequestActive(bool enable)
        {
            // A request for the state already wanted is ignored, so OnWantedChanged sees only real
            // changes.
            if (wantedOn != enable)
            {
                OnWantedChanged(enable);
            }
        }

        public virtual void OnWantedChanged(bool enable)
        {
            wantedOn = enable;
        }

        public void Update()
        {
            float deltaTime = Time.deltaTime;
            this.currentActive = Utils.ApproachPerFrame(currentActive, wantedOn ? 1 : 0, deltaTime * comeOnRate);
            // OnUpdate and the visuals follow this level rather than wantedOn, so after an off
            // request they stay active until the level reaches zero.
            if (IsActive)
            {
                this.OnUpdate(deltaTime);
            }
            UpdateVisuals();
        }

        protected void UpdateVisuals()
        {
            // The state is compared first so SetActive is called only on a change. visualsParent
            // must be assigned.
            if (visualsParent.activeSelf != this.IsActive)
            {
                visualsParent.SetActive(this.IsActive);
            }
        }

        public virtual void OnStart()
        {
            this.UpdateVisuals();
        }

        public virtual void OnUpdate(float elapsed)
        {
        }
    }
}
