using Cinemachine;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// @ingroup GroupUnrealWorld
	public class CameraOcclusionManager : MonoBehaviour
	{
		public CinemachineVirtualCamera owningCamera;

		[Header("Here we specify the objects that must be on when this camera is active")]
		public List<NamedReference> objectsToEnable;

		[Header("Here we specify the objects that can be off when this camera is active - unless another active camera wants them on")]
		public List<NamedReference> objectsToDisable;

		public Vector2 activeBlendRange = new Vector2(0.01f, 1.0f);
		List<GameObject> liveObjectsToEnable = new List<GameObject>();
		List<GameObject> liveObjectsToDisable = new List<GameObject>();

		bool isRegistered;

		/// <summary>
		/// Rebuilds whenever the live count differs from the described count, so a reference that
		/// never resolves makes every call rebuild both lists.
		/// </summary>
		public List<GameObject> GetObjectsToEnable()
		{
			// if the count we have doesnt match the count in the description should this camera ever be primary then pull out fresh references
			//this is because some may have loaded late in a different scene for exmaple
			if (liveObjectsToEnable.Count != objectsToEnable.Count)
			{
				BuildObjectList();
			}

			return liveObjectsToEnable;
		}

		public List<GameObject> GetObjectsToDisable()
		{

			// if the count we have doesnt match the count in the description should this camera ever be primary then pull out fresh references
			//this is because some may have loaded late in a different scene for exmaple
			if (liveObjectsToDisable.Count != objectsToDisable.Count)
			{
				BuildObjectList();
			}

			return liveObjectsToDisable;
		}

		/// <summary>
		/// Unregisters only if registration succeeded; if the occlusion manager is gone at this
		/// point the flag stays set and no re-registration happens in Update.
		/// </summary>
		private void OnDisable()
		{
			if (isRegistered)
			{
				GameOcclusionManager occlusion_manager = AppManagerSomerville.GetOcclusionManager();
				if (occlusion_manager)
				{
					occlusion_manager.Register(false, this);
					isRegistered = false;
				}
			}
		}

		private void Update()
		{
			// Registration waits until the game and main player are ready; the object lists are
			// built on every attempt even when no occlusion manager was found, so an unregistered
			// camera keeps rebuilding each frame.
			if (!isRegistered && AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				GameOcclusionManager occlusion_manager = AppManagerSomerville.GetOcclusionManager();
				if (occlusion_manager)
				{
					occlusion_manager.Register(true, this);
					isRegistered = true;
				}

				BuildObjectList();
			}
		}

		/// <summary>
		/// The blend is fixed at zero and the brain is not read, so with the default range of 0.01
		/// to 1 this returns false.
		/// </summary>
		public bool IsActiveCamera(CinemachineBrain brain)
		{
			float blend = 0;
			return blend >= activeBlendRange.x && blend <= activeBlendRange.y;
		}

		// pull out references to the objects that are named within the table
		// we actually want to save off gameObject references so that we can activate and deactivate the entire object and not just one component
		private void BuildObjectList()
		{
			liveObjectsToEnable.Clear();
			for (int objToEnable = 0; objToEnable < objectsToEnable.Count; ++objToEnable)
			{
				Transform foundComp = objectsToEnable[objToEnable].GetComponentOnInstance<Transform>(includeInactive: true);
				if (foundComp)
				{
					liveObjectsToEnable.Add(foundComp.gameObject);
				}
			}

			liveObjectsToDisable.Clear();
			for (int objToDisable = 0; objToDisable < objectsToDisable.Count; ++objToDisable)
			{
				Transform foundComp = objectsToDisable[objToDisable].GetComponentOnInstance<Transform>(includeInactive: false);
				if (foundComp)
				{
					liveObjectsToDisable.Add(foundComp.gameObject);
				}
			}
		}
	}
}
