using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// This is what we use to manage the RegisteredObjects of type ReflectedVariableGraph.
	/// It is responsible for telling those objects it is time to draw (OnDraw)
	///
	/// The only thing you should be hard coding is any Inith calls. If you need a Step function then put them in the object itself.
	/// </summary>  

	public class ReflectedVariableGraphManager : RegisteredObjectManagerSingleton<ReflectedVariableGraph>
	{
		Camera activeCamera = null;

		void Update()
		{
			
			// Adds the hook once, to the first main camera found after the game is ready; the
			// guard keeps later frames from adding duplicates.
			if(activeCamera == null &&
			   AppManagerSomerville.IsGameReady &&
			   activeCamera != AppManager.MainCamera)
			{
				
				activeCamera = AppManager.MainCamera;
				//This is where we are adding our hook! Camera prerender
				if(activeCamera)
				{
					activeCamera.gameObject.AddComponent<ReflectedVariableGraphManagerHook>().manager = this;
				}
			}
		}

		/// <summary>
		/// Runs from the camera pre-render hook, so Debug lines are issued for the frame about to
		/// render.
		/// </summary>
		public void OnMyPreRender()
		{
			foreach(var item in this.ActiveItems)
			{
				item.OnDraw();
			}
		}
	}
}
