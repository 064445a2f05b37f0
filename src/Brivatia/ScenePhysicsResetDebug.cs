/*
 * When m_ResetPhysics is ticked, the next Update moves the active scene by (20,0,20), resets its
 * physics and unticks the flag, so each tick acts once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
    public class ScenePhysicsResetDebug : MonoBehaviour
    {
        public bool m_ResetPhysics = false;
        void Update()
        {
            if (m_ResetPhysics)
            {
                UnityUtils.RelocateScene(SceneManager.GetActiveScene(), new Vector3(20, 0, 20));
                UnityUtils.ResetScenePhysics(SceneManager.GetActiveScene());
                m_ResetPhysics = false;
            }
        }
    }
}
