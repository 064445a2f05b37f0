// The content of the level scene, as the scene file would hold it: the player entity placed in the level. Scenes are
// engine data and not written; the stand-in loads a scene empty, so this fills it when it loads (sceneLoaded), its
// objects made in that scene and woken there, as a loaded scene's objects are.
using brivatia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace Host
{
    public sealed class LevelScene
    {
        static UnityAction<Scene, LoadSceneMode> s_Listener;

        readonly string m_SceneName;
        EntityPlayer m_Player;

        public LevelScene(string sceneName)
        {
            m_SceneName = sceneName;
        }

        /// <summary>The player entity of the loaded level, or null.</summary>
        public EntityPlayer Player
        {
            get { return m_Player; }
        }

        /// <summary>Fills the level scene each time it loads (one listener per player start).</summary>
        public void Listen()
        {
            if (s_Listener != null)
            {
                SceneManager.sceneLoaded -= s_Listener;
            }
            s_Listener = OnSceneLoaded;
            SceneManager.sceneLoaded += s_Listener;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == m_SceneName)
            {
                m_Player = PlacePlayer(scene);
            }
        }

        /// <summary>The player character (PlayerCharacter), built inactive, moved into the scene, then woken there.</summary>
        static EntityPlayer PlacePlayer(Scene scene)
        {
            EntityPlayer player = PlayerCharacter.Build("Player");
            GameObject go = player.gameObject;
            go.transform.position = new Vector3(0f, 1f, 0f);
            SceneManager.MoveGameObjectToScene(go, scene);
            go.SetActive(true);
            return player;
        }
    }
}
