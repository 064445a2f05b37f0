using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace brivatia {
    /// <summary>
    /// Check if an Animator's parameter is of a specified value
    ///
    /// Animator can be grabbed automatically by dragging the CharacterStateDrivenComponent in Editor
    /// </summary>
    public class LogicCommand_CheckAnimationParam : LogicCommand_Condition {
        /// <summary>
        /// Compares one animator parameter with a set value; passes when they match or when nothing
        /// can be checked.
        /// </summary>
        public Animator animator;
        
        [Tooltip("Or character entity with named reference")]
        public NamedReference namedReference;
        
        public RuntimeAnimatorController runtimeAnimatorController;
        
        public int m_ParamID = -1;
        public AnimatorControllerParameterType m_AnimParamType = AnimatorControllerParameterType.Bool;
        public float m_AnimFloatParam;
        public int m_AnimIntParam;
        public bool m_AnimBoolParam;
        public bool m_AnimTriggerParam;

        protected override eCSRDataStyle CSRDataStyle => eCSRDataStyle.SingleComponent;
        
        protected override Component GetCSRDataComponent() {
            return animator;
        }

        protected override void SetCSRDataComponent(Component component) {
            if (component) {
                animator = component.gameObject.GetComponent<Animator>();
            } else {
                animator = null;
            }
        }

        public override bool DoneExecuting() {
            base.DoneExecuting();
            EnsureRuntimeDataIsValid();

            // no animator passed in: search for one through the character reference
            if (animator == null && namedReference && namedReference != null) {
                Transform resolvedGameObject = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(namedReference);
                if (resolvedGameObject) {
                    animator = resolvedGameObject.GetComponentInChildren<Animator>();
                }
            }
            
            // did we manage to get one through any of the methods?
            if (animator && m_ParamID != -1) {
                switch (m_AnimParamType) {
                    case AnimatorControllerParameterType.Bool:
                        return m_AnimBoolParam == animator.GetBool(m_ParamID);
                    case AnimatorControllerParameterType.Int:
                        // Float compares exactly, so the parameter must hold the same value, not a
                        // near one.
                        return m_AnimIntParam.Equals(animator.GetInteger(m_ParamID));
                    case AnimatorControllerParameterType.Float:
                        return m_AnimFloatParam.Equals(animator.GetFloat(m_ParamID));
                }
            }
            return true; //Just fallthrough meaning true, stops stalling if wrong animator selected
        }
    }
}
