using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
namespace brivatia
{
	/// <summary>
	/// Collects enable/disable lists from registered camera managers and applies them each update;
	/// only the simple mode runs from OnUpdate.
	/// </summary>
	public class GameOcclusionManager : MonoBehaviour
	{
		private List<CameraOcclusionManager> cameraManagers = new List<CameraOcclusionManager>();
		private CinemachineBrain brain;

		public virtual void OnUpdate(float elapsed)
		{
			// The brain is looked up again every update, so a camera rig swapped between frames is
			// picked up; with no brain nothing is toggled.
			EnsureCameraBrainExists();
			if (!brain)
			{
				return;
			}
			UpdateCamerasSimpleMode(elapsed);
		}

		/// <summary>
		/// Active cameras' enable lists win, then disables apply, then objects that only inactive
		/// cameras wanted hidden are shown again unless something was disabled this frame.
		/// </summary>
		private void UpdateCamerasComplex(float elapsed)
		{
			List<GameObject> list = new List<GameObject>();
			List<GameObject> list2 = new List<GameObject>();
			List<GameObject> list3 = new List<GameObject>();
			for (int i = 0; i < cameraManagers.Count; i++)
			{
				CameraOcclusionManager cameraOcclusionManager = cameraManagers[i];
				if (cameraOcclusionManager)
				{
					List<GameObject> objectsToEnable = cameraOcclusionManager.GetObjectsToEnable();
					List<GameObject> objectsToDisable = cameraOcclusionManager.GetObjectsToDisable();
					bool flag = cameraOcclusionManager.IsActiveCamera(brain);
					for (int j = 0; j < objectsToEnable.Count; j++)
					{
						GameObject gameObject = objectsToEnable[j];
						if (flag)
						{
							// Lists deduplicate with Contains, so each pass costs O(n²) in shared
							// objects; fine for small lists only.
							if (!list2.Contains(gameObject))
							{
								list2.Add(gameObject);
							}
						}
						else if (!list3.Contains(gameObject))
						{
							list3.Add(gameObject);
						}
					}
					for (int k = 0; k < objectsToDisable.Count; k++)
					{
						GameObject gameObject2 = objectsToDisable[k];
						if (flag)
						{
							if (!list3.Contains(gameObject2))
							{
								list3.Add(gameObject2);
							}
						}
						else if (!list.Contains(gameObject2))
						{
							list.Add(gameObject2);
						}
					}
				}
			}
			// Enable beats disable: an object named in both an active camera's enable list and any
			// disable set stays on.
			for (int l = 0; l < list2.Count; l++)
			{
				if (list3.Contains(list2[l]))
				{
					list3.Remove(list2[l]);
				}
			}
			for (int m = 0; m < list2.Count; m++)
			{
				if (!list2[m].activeSelf)
				{
					list2[m].SetActive(true);
				}
			}
			for (int n = 0; n < list3.Count; n++)
			{
				GameObject gameObject3 = list3[n];
				if (gameObject3.activeSelf)
				{
					gameObject3.SetActive(false);
				}
				// An object hidden this frame is dropped from the re-show list so the last loop
				// cannot turn it straight back on.
				if (list.Contains(gameObject3))
				{
					list.Remove(gameObject3);
				}
			}
			for (int num = 0; num < list.Count; num++)
			{
				if (!list[num].activeSelf)
				{
					list[num].SetActive(true);
				}
			}
		}
		private void EnsureCameraBrainExists()
		{
			brain = AppManagerSomerville.FindCinemachineBrain();
		}

		/// <summary>
		/// Registration is idempotent; registering twice adds once and unregistering an absent item
		/// does nothing.
		/// </summary>
		public void Register(bool register, CameraOcclusionManager item)
		{
			if (register)
			{
				if (!cameraManagers.Contains(item))
				{
					cameraManagers.Add(item);
				}
			}
			else if (cameraManagers.Contains(item))
			{
				cameraManagers.Remove(item);
			}
		}

		/// <summary>
		/// Only active cameras contribute; objects of inactive cameras keep whatever state they
		/// already have.
		/// </summary>
		private void UpdateCamerasSimpleMode(float elapsed)
		{
			List<GameObject> list = new List<GameObject>();
			List<GameObject> list2 = new List<GameObject>();
			for (int i = 0; i < cameraManagers.Count; i++)
			{
				CameraOcclusionManager cameraOcclusionManager = cameraManagers[i];
				if (cameraOcclusionManager)
				{
					List<GameObject> objectsToEnable = cameraOcclusionManager.GetObjectsToEnable();
					List<GameObject> objectsToDisable = cameraOcclusionManager.GetObjectsToDisable();
					bool isActiveCamera = cameraOcclusionManager.IsActiveCamera(brain);
					for (int j = 0; j < objectsToEnable.Count; j++)
					{
						GameObject gameObject = objectsToEnable[j];
						if (isActiveCamera && !list.Contains(gameObject))
						{
							list.Add(gameObject);
						}
					}
					for (int k = 0; k < objectsToDisable.Count; k++)
					{
						GameObject gameObject2 = objectsToDisable[k];
						if (isActiveCamera && !list2.Contains(gameObject2))
						{
							list2.Add(gameObject2);
						}
					}
				}
			}
			// Removing from list2 while iterating list is fine because a different list is
			// modified.
			foreach (GameObject gameObject3 in list)
			{
				if (list2.Contains(gameObject3))
				{
					list2.Remove(gameObject3);
				}
			}
			for (int l = 0; l < list.Count; l++)
			{
				// Checking activeSelf first avoids redundant SetActive calls and the
				// enable/disable callbacks they trigger.
				if (!list[l].activeSelf)
				{
					list[l].SetActive(true);
				}
			}
			for (int m = 0; m < list2.Count; m++)
			{
				if (list2[m].activeSelf)
				{
					list2[m].SetActive(false);
				}
			}
		}
	}
}
