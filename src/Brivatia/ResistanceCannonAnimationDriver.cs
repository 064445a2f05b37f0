/*
 * Each frame, after the base driver's own update, writes the inherited currentDriverValue to one
 * Animator target chosen in the inspector: a named float parameter or the weight of a named layer.
 * The layer's index is looked up once in Start and then reused.
 */
using UnityEngine;

namespace brivatia {
    public class ResistanceCannonAnimationDriver : ResistanceCannonDriverBase {
        [Header("Animator To Drive")]
        public Animator animator;

        public enum eWhatToDrive { FloatParameter, LayerWeight }

        public eWhatToDrive whatToDrive;
        
        [ConditionalHide(nameof(whatToDrive), (int) eWhatToDrive.FloatParameter)]
        public string parameterToDrive;
        
        [ConditionalHide(nameof(whatToDrive), (int) eWhatToDrive.LayerWeight)]
        public string layerToAffect;
        private int layerIndex;
        
        /// <summary>
        /// The layer index is resolved only here, and only when LayerWeight is selected. Switching
        /// whatToDrive or renaming layerToAffect at runtime leaves layerIndex at its old value,
        /// which stays at the int default of 0 if FloatParameter was selected at Start.
        /// </summary>
        public void Start() {
            if (animator != null && whatToDrive == eWhatToDrive.LayerWeight) { layerIndex = animator.GetLayerIndex(layerToAffect); }
        }

        public override void Update() {
            base.Update();
            ApplyValueToAnimator();
        }

        /// <summary>
        /// Exits quietly while no Animator is assigned, so the base driver can still run on an
        /// object with no animator.
        /// </summary>
        private void ApplyValueToAnimator() {
            if (!animator) { return; }

            switch (whatToDrive) {
                case eWhatToDrive.FloatParameter:
                    animator.SetFloat(parameterToDrive, currentDriverValue);
                    break;
                case eWhatToDrive.LayerWeight:
                    animator.SetLayerWeight(layerIndex, currentDriverValue);
                    break;
            }
        }

        public override void Reset() {
            base.Reset();
            // Fills the animator from the same GameObject when the component is added or reset in
            // the editor.
            animator = GetComponent<Animator>();
        }

        public override void OnValidate() {
            base.OnValidate();
        }
    }
}
