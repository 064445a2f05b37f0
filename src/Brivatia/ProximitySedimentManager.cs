/*
 * Tracks every ProximitySediment area in the loaded scenes and, each frame, tells the
 * ProximityDrone found among its children whether the player is inside one of them. The area list
 * is rebuilt at Awake and after every scene load, and Update reads it to move the drone's tendril
 * state between IDLE and PLAYER_DETECTED.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivatia
{
	public class ProximitySedimentManager : MonoBehaviour
	{
		void Awake()
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;

			m_Sediment.Clear();

			FindAllSedimentInActiveScenes();

			m_Tendril = GetComponentInChildren<ProximityDrone>();
			if (m_Tendril == null)
			{
				Debug.LogError("ProximitySedimentManager: No tendril object found in childeren, tendril kill logic disabled.");
			}
		}

		void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
		{
			FindAllSedimentInActiveScenes();
		}

		void FindAllSedimentInActiveScenes()
		{
			List<ProximitySediment> Sediment = UnityUtils.FindAllComponentsInScene<ProximitySediment>(true, true);

			for (int i = 0; i < Sediment.Count; ++i)
			{
				if (false == m_Sediment.Contains(Sediment[i]))
				{
					m_Sediment.Add(Sediment[i]);
				}
			}

			// Second pass drops entries the new search no longer finds; the --j makes the element
			// that shifted into slot j get checked too.
			for (int j = 0; j < m_Sediment.Count; ++j)
			{
				if (false == Sediment.Contains(m_Sediment[j]))
				{
					m_Sediment.Remove(m_Sediment[j]);
					--j;
				}
			}
		}

		void Update()
		{
			if (AppManagerSomerville.Helper_PlayerEntity && m_Tendril != null)
			{
				Vector3 PlayerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
				bool PlayerInSediment = false;

				for (int i = 0; i < m_Sediment.Count; ++i)
				{
					if (m_Sediment[i].Area != null &&
						m_Sediment[i].Area.IsInside(PlayerPosition, false, true))
					{
						// Only IDLE is raised to PLAYER_DETECTED; any other state is kept while
						// the player stays inside.
						if (m_Tendril.m_ProximityDroneTendrilState == ProximityDrone.ProximityDroneTendrilState.IDLE)
						{
							m_Tendril.m_ProximityDroneTendrilState = ProximityDrone.ProximityDroneTendrilState.PLAYER_DETECTED;
						}

						PlayerInSediment = true;
						break;
					}
				}

				// Outside every area, any non-IDLE state is forced back to IDLE.
				if (false == PlayerInSediment)
				{
					if (m_Tendril.m_ProximityDroneTendrilState != ProximityDrone.ProximityDroneTendrilState.IDLE)
					{
						m_Tendril.m_ProximityDroneTendrilState = ProximityDrone.ProximityDroneTendrilState.IDLE;
					}
				}
			}
		}

		ProximityDrone m_Tendril;
		List<ProximitySediment> m_Sediment = new List<ProximitySediment>();
	}
}
