/*
 * Animator-side component that, after the base hook handling, passes each root-motion move
 * callback on to the tester that added it, when one is set.
 */
namespace brivatia
{
	using UnityEngine;
	
	public class EntityComponentFixedUpdateTesterAnimatorHook : AnimatorHook
	{
		public EntityComponentFixedUpdateTesterAnimator fixedUpdateTester = null;

		public override void OnAnimatorHookMove()
		{
			base.OnAnimatorHookMove();
			if ( fixedUpdateTester )
			{
				fixedUpdateTester.OnAnimatorHookMove();
			}
		}
	}
}
