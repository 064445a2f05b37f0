/*
 * Subscribes in Awake to scene loads, and after every load finds each GuidComponent in the scene
 * and has every one not yet known to the GUID manager create and register its GUID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
    public class GUIDOnSceneLoadRegister : MonoBehaviour
    {
        private void Awake()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            RegisterGUIDs();
        }

        private void RegisterGUIDs()
        {
            List<GuidComponent> allGuidly = UnityUtils.FindAllComponentsInScene<GuidComponent>(true);
            for (int i = 0; i < allGuidly.Count; i++)
            {
                if (!GuidManager.ContainsGUIDAndGameObject(allGuidly[i]))
                {
                    allGuidly[i].CreateGuid("GUIDOnSceneLoadRegister"); //  Creates and registers the GUID
                }
            }
        }
    }
}
