using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// While enabled, makes a child animator follow a master one: every frame the master's
	/// parameters are copied onto the child's parameters of the same name and type, so the child's
	/// state machine takes the same paths. The child defaults to the first Animator on or under this
	/// object; the master, when not set, is the nearest Animator above it, found again each frame
	/// until there is one (the item may be handed to its carrier after being enabled).
	/// </summary>
	public class MasterChildStateDriver : MonoBehaviour
	{
		public Animator master;
		public Animator child;

		void LateUpdate()
		{
			if (!child)
			{
				child = GetComponentInChildren<Animator>();
			}

			Animator source = master ? master : FindMasterAbove();
			if (!source || !child || source == child)
			{
				return;
			}

			AnimatorControllerParameter[] parameters = source.parameters;
			for (int i = 0; i < parameters.Length; i++)
			{
				CopyParameter(source, parameters[i]);
			}
		}

		Animator FindMasterAbove()
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				Animator animator = t.GetComponent<Animator>();
				if (animator && animator != child)
				{
					return animator;
				}
			}

			return null;
		}

		void CopyParameter(Animator source, AnimatorControllerParameter parameter)
		{
			if (!HasParameter(child, parameter))
			{
				return;
			}

			int id = parameter.nameHash;
			switch (parameter.type)
			{
				case AnimatorControllerParameterType.Float:
					child.SetFloat(id, source.GetFloat(id));
					break;
				case AnimatorControllerParameterType.Int:
					child.SetInteger(id, source.GetInteger(id));
					break;
				case AnimatorControllerParameterType.Bool:
					child.SetBool(id, source.GetBool(id));
					break;
				case AnimatorControllerParameterType.Trigger:
					// A trigger set on the master this frame is passed on once; the child consumes it.
					if (source.GetBool(id))
					{
						child.SetTrigger(id);
					}
					break;
			}
		}

		static bool HasParameter(Animator animator, AnimatorControllerParameter parameter)
		{
			AnimatorControllerParameter[] parameters = animator.parameters;
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i].nameHash == parameter.nameHash && parameters[i].type == parameter.type)
				{
					return true;
				}
			}

			return false;
		}
	}
}
