// The content of the level scene, as the scene file would hold it: the player's spawner (PlayerMasterSpawner) for the
// player's asset tag, which spawns the player from the entity bank once the game is ready, or brings the player there
// when it already stands. Scenes are engine data and not written; the stand-in loads a scene empty, so this fills it
// when it loads (sceneLoaded), its objects made in that scene and woken there, as a loaded scene's objects are.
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
        readonly AssetTagID m_PlayerTag;
        PlayerMasterSpawner m_Spawner;

        public LevelScene(string sceneName, AssetTagID playerTag)
        {
            m_SceneName = sceneName;
            m_PlayerTag = playerTag;
        }

        /// <summary>The player entity the loaded level's spawner spawned (or brought over), or null.</summary>
        public EntityPlayer Player
        {
            get { return m_Spawner ? m_Spawner.DebugGetLastEntitySpawnedOrShared(false) as EntityPlayer : null; }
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
                m_Spawner = PlaceSpawner(scene, m_PlayerTag);
            }
        }

        /// <summary>The player's spawner at the level's start, built inactive, moved into the scene, then woken there. It
        /// spawns the player when the game reloads at this scene, or puts the player standing elsewhere here; the player
        /// keeps its prefab's name.</summary>
        static PlayerMasterSpawner PlaceSpawner(Scene scene, AssetTagID playerTag)
        {
            GameObject go = new GameObject("PlayerMasterSpawner");
            go.SetActive(false);
            go.transform.position = new Vector3(0f, 1f, 0f);
            PlayerMasterSpawner spawner = go.AddComponent<PlayerMasterSpawner>();
            spawner.entityToSpawn = playerTag;
            spawner.style = EntitySpawner.eStyle.SpawnOrPositionHereWhenReloadingAtThisPoint;
            spawner.namingMode = BaseSpawner.eNamingMode.UsePrefabName;
            SceneManager.MoveGameObjectToScene(go, scene);
            go.SetActive(true);
            return spawner;
        }
    }
}
