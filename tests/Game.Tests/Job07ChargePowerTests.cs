// Job 7: charge powers, the player's blue, red and purple light cast from the held charge buttons.
using brivatia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class Job07ChargePowerTests
    {
    }

    /// <summary>Level content for the tests of jobs 7 to 13, made in the loaded level scene as its scene file would hold it.</summary>
    internal static class Scene
    {
        /// <summary>An inactive object in the level scene: add its components, set their fields, then activate it.</summary>
        public static GameObject NewObject(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByName(Host.BootAssets.LevelSceneName));
            return go;
        }

        /// <summary>A child object of parent.</summary>
        public static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }
    }
}
