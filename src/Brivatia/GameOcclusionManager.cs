/*
 * Each frame, decides which scene objects the camera occlusion managers want shown or hidden, and
 * applies that with SetActive. OnUpdate looks up the Cinemachine brain again on every call and
 * skips the frame if none is found. Otherwise it runs the simple mode, which gathers lists only
 * from managers whose camera is the brain's active one. Register maintains the shared,
 * duplicate-free list of CameraOcclusionManager entries that both update modes read. In both
 * modes, a request to enable an object wins over a request to disable it. SetActive is called only
 * when activeSelf differs from the wanted state.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
namespace brivatia
{
	public class GameOcclusionManager : MonoBehaviour
	{
		/// <summary>
		/// Filled only through Register. Entries that Unity has destroyed stay in the list and are
		/// skipped by the truthiness checks in the update loops.
		/// </summary>
		private List<CameraOcclusionManager> cameraManagers = new List<CameraOcclusionManager>();
		private CinemachineBrain brain;

		public virtual void OnUpdate(float elapsed)
		{
			// The brain is fetched again on every call, so a camera rig replaced at runtime is
			// picked up on the next frame. A null result stops the update before any object is
			// toggled.
			EnsureCameraBrainExists();
			if (!brain)
			{
				return;
			}
			UpdateCamerasSimpleMode(elapsed);
		}

		/// <summary>
		/// Cameras that are not active also contribute here: their enable objects are hidden, and
		/// their disable objects go into reshowList to be turned back on. Example: object X is on
		/// the disable list of camera A (active) and camera B (inactive). X lands in both
		/// disableList and reshowList, is hidden, and is then removed from reshowList so it stays
		/// hidden.
		/// </summary>
		private void UpdateCamerasComplex(float elapsed)
		{
			List<GameObject> reshowList = new List<GameObject>();
			List<GameObject> enableList = new List<GameObject>();
			List<GameObject> disableList = new List<GameObject>();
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
						if (isActiveCamera)
						{
							if (!enableList.Contains(gameObject))
							{
								enableList.Add(gameObject);
							}
						}
						else if (!disableList.Contains(gameObject))
						{
							disableList.Add(gameObject);
						}
					}
					for (int k = 0; k < objectsToDisable.Count; k++)
					{
						GameObject objectToDisable = objectsToDisable[k];
						if (isActiveCamera)
						{
							if (!disableList.Contains(objectToDisable))
							{
								disableList.Add(objectToDisable);
							}
						}
						else if (!reshowList.Contains(objectToDisable))
						{
							reshowList.Add(objectToDisable);
						}
					}
				}
			}
			// An object that appears in both the enable and disable lists is only enabled.
			for (int l = 0; l < enableList.Count; l++)
			{
				if (disableList.Contains(enableList[l]))
				{
					disableList.Remove(enableList[l]);
				}
			}
			for (int m = 0; m < enableList.Count; m++)
			{
				if (!enableList[m].activeSelf)
				{
					enableList[m].SetActive(true);
				}
			}
			for (int n = 0; n < disableList.Count; n++)
			{
				GameObject hiddenObject = disableList[n];
				if (hiddenObject.activeSelf)
				{
					hiddenObject.SetActive(false);
				}
				// An object the active camera hides is dropped from reshowList, so the reshow pass
				// below cannot turn it on again.
				if (reshowList.Contains(hiddenObject))
				{
					reshowList.Remove(hiddenObject);
				}
			}
			for (int index = 0; index < reshowList.Count; index++)
			{
				if (!reshowList[index].activeSelf)
				{
					reshowList[index].SetActive(true);
				}
			}
		}
		private void EnsureCameraBrainExists()
		{
			brain = AppManagerSomerville.FindCinemachineBrain();
		}

		/// <summary>
		/// Passing true adds item once; passing false removes it if present. Repeating a call in
		/// either direction changes nothing further.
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
		/// Managers whose camera is not the brain's active one are read but add nothing, so their
		/// objects keep whatever active state they already had.
		/// </summary>
		private void UpdateCamerasSimpleMode(float elapsed)
		{
			List<GameObject> enableList = new List<GameObject>();
			List<GameObject> disableList = new List<GameObject>();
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
						if (isActiveCamera && !enableList.Contains(gameObject))
						{
							enableList.Add(gameObject);
						}
					}
					for (int k = 0; k < objectsToDisable.Count; k++)
					{
						GameObject objectToDisable = objectsToDisable[k];
						if (isActiveCamera && !disableList.Contains(objectToDisable))
						{
							disableList.Add(objectToDisable);
						}
					}
				}
			}
			// Removing from disableList while iterating enableList is fine because a different list is
			// modified.
			foreach (GameObject enabledObject in enableList)
			{
				if (disableList.Contains(enabledObject))
				{
					disableList.Remove(enabledObject);
				}
			}
			// By this point the two lists share no objects, so enabling before disabling does not
			// change the outcome.
			for (int l = 0; l < enableList.Count; l++)
			{
				if (!enableList[l].activeSelf)
				{
					enableList[l].SetActive(true);
				}
			}
			for (int m = 0; m < disableList.Count; m++)
			{
				if (disableList[m].activeSelf)
				{
					disableList[m].SetActive(false);
				}
			}
		}
	}
}
