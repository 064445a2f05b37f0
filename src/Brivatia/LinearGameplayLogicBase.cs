/*
 * Base MonoBehaviour that registers itself with LinearGameplayLogicManager and calls DoUpdate with
 * the frame delta on every Update.
 */
using UnityEngine;

namespace brivatia
{
	public class LinearGameplayLogicBase : MonoBehaviour
	{
		public enum eDebugStatus
		{
			None,
			Ready,
			Started,
			Finished
		}

		bool IAmRegistered = false;

		void Update()
		{
			// Retried every frame until a manager instance exists and accepts the registration.
			if(IAmRegistered == false)
			{
				if(LinearGameplayLogicManager.DoRegister(this, true))
				{
					IAmRegistered = true;
				}
			}

			DoUpdate(Time.deltaTime);
		}

		private void OnDisable()
		{
			if(IAmRegistered)
			{
				if(LinearGameplayLogicManager.DoRegister(this, false))
				{
					IAmRegistered = false;
				}
			}
		}

		protected virtual void DoUpdate(float elapsed)
		{
			
		}

		public virtual eDebugStatus GetDebugInfo()
		{
			return eDebugStatus.None;
		}
	}
}
