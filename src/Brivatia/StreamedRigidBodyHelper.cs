using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	// This is a bodge - so that in mip scenes we run as kinematic to force it not to fall through the world
	// Required as we swap between SoloMode(no rigidbodies) and MipMode(rigidbodies) with no clean code
	public class StreamedRigidBodyHelper : MonoBehaviour
	{
		/// <summary>
		/// Holds only the bodies this helper made kinematic. Bodies that were already kinematic are
		/// left alone when loading finishes.
		/// </summary>
		private List<Rigidbody> rigidBodiesToEnableAfterLoad = new List<Rigidbody>();

		/// <summary>
		/// Runs in Awake so the bodies are frozen before their first physics step.
		/// </summary>
		private void Awake()
		{
			// Should only run when we are streaming
			if ( AppManagerSomerville.IsGameReady && AppManagerSomerville.singleton.streamManager.IsBusy() )
			{
				// Disable all
				Rigidbody[] all = this.GetComponents<Rigidbody>();
				for( int i = 0; i < all.Length; ++i )
				{
					// Only searches this object, not its children.
					if( all[i].isKinematic == false )
					{
						all[i].isKinematic = true;  // Temporary for streamed game
						rigidBodiesToEnableAfterLoad.Add(all[i]);
					}
				}
			} else
			{
				// Outside streaming the component disables itself, so Update never runs.
				this.enabled = false;
			}
		}

		// Update is called once per frame
		void Update()
		{
			// Ready to enable them yet?
			if (!AppManagerSomerville.singleton.streamManager.IsBusy() )
			{
				for (int i = 0; i < rigidBodiesToEnableAfterLoad.Count; ++i) 
				{
					// Skips bodies destroyed while loading.
					if (rigidBodiesToEnableAfterLoad[i])
					{
						rigidBodiesToEnableAfterLoad[i].isKinematic = false;
					}
				}
				// Restores the bodies once and then stops polling.
				this.enabled = false;
			}
		}
	}
}
