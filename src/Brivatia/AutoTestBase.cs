/*
 * Base for automated test behaviours toggled through RequestActivate. While active, Update
 * forwards the frame time to OnUpdate, and DoStart or DoEnd runs on each real change of state.
 */
using UnityEngine;

namespace brivatia
{
	public class AutoTestBase : MonoBehaviour
	{
		public string nameUsedInUI;
		
		protected bool currentlyActive;

		private void Update()
		{
			if (!currentlyActive)
				return;

			OnUpdate(Time.deltaTime);
		}

		protected virtual void DoStart()
		{
		}

		protected virtual void DoEnd()
		{
		}

		protected virtual void OnUpdate(float elapsed)
		{
		}

		public void RequestActivate(bool activate)
		{
			// A repeat request with the same state does nothing, so DoStart and DoEnd never run
			// twice in a row.
			if (currentlyActive == activate) return;
			
			currentlyActive = activate;
			
			if (activate)
				DoStart();
			else
				DoEnd();
		}

		public bool IsRunning()
		{
			return currentlyActive;
		}
	}
}
