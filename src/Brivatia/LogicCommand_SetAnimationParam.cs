/*
 * Sets one Animator parameter by id, using the type and value chosen in the inspector. The
 * Animator is either assigned directly or found under the named reference, and a CSR data override
 * lets it be swapped. With no animator found, or no parameter chosen, nothing is set but the
 * command still completes.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_SetAnimationParam : LogicCommand_Action
    {
		public Animator animator;
		[Tooltip("Or character entity with named reference")]
		public NamedReference namedReference;
		public RuntimeAnimatorController runtimeAnimatorController;

        /// <summary>
        /// Passed to the Animator as the parameter id. -1 means no parameter is chosen.
        /// </summary>
        public int m_ParamID = -1;
		public AnimatorControllerParameterType m_AnimParamType = AnimatorControllerParameterType.Bool;
		public float m_AnimFloatParam;
		public int m_AnimIntParam;
		public bool m_AnimBoolParam;
		/// <summary>
		/// For a Trigger parameter this picks firing or resetting.
		/// </summary>
		public bool m_AnimTriggerParam;

		// support LogicCommand Set CSR
		protected override eCSRDataStyle CSRDataStyle => eCSRDataStyle.SingleComponent;
		/// <summary>
		/// The CSR data is the animator alone. Setting it stores the Animator on the given
		/// component's GameObject, or clears it for null.
		/// </summary>
		protected override Component GetCSRDataComponent() => animator;
		protected override void SetCSRDataComponent(Component component)
		{
			if (component)
			{
				animator = component.gameObject.GetComponent<Animator>();
			}
			else animator = null;
		}


		public override bool DoneExecuting()
		{
			base.DoneExecuting();

			// Runs before the animator lookup below, so the data is checked first.
			EnsureRuntimeDataIsValid ();
			
			// Used only when no animator is assigned. The first Animator in the resolved object's
			// children is kept in animator, so later runs reuse it without resolving again.
			if(animator == null && namedReference && namedReference != null)
			{
				var targetTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(namedReference, false);
				
				if(targetTransform)
				{
					animator = targetTransform.GetComponentInChildren<Animator>();
				}
			}

			// Requires both an animator and a chosen parameter id. Otherwise this step is skipped.
			if (animator && m_ParamID != -1)
            {
                switch (m_AnimParamType)
                {
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(m_ParamID, m_AnimBoolParam);
                        break;
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(m_ParamID, m_AnimFloatParam);
                        break;
                    case AnimatorControllerParameterType.Trigger:
                        // true fires the trigger and false clears a pending one.
                        if (m_AnimTriggerParam) { animator.SetTrigger(m_ParamID); }
                        else { animator.ResetTrigger(m_ParamID); }
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(m_ParamID, m_AnimIntParam);
                        break;
                }
            }

			return true;
		}
    }
}
