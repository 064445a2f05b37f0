/*
 * While setBoolVar is on, each update sets one named bool on the assigned Animator. GetDebug
 * always returns true with a fixed label.
 */
using UnityEngine;

namespace brivatia
{			
	public class EntityComponentAnimatorControlTestLook : EntityComponent
	{		
		public Animator animator;

		public string boolVarName = "";
		public bool   boolVarValue = true;
		
		public bool setBoolVar = false;

		public Vector3 forward = Vector3.forward;
		public Vector3 right = Vector3.right;
		public Vector3 up = Vector3.up;
		
		override public void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			if(animator && setBoolVar)
			{
				animator.SetBool(boolVarName, boolVarValue);
			}
		}

		override public bool GetDebug(out string text)
		{
			text = string.Format("TEST LOOK:");

			return true;
		}
	}
}
