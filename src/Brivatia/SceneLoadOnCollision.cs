/*
 * Activates the referenced NextSceneStreamControl's object whenever any collider enters this
 * trigger, with no check on what entered.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneLoadOnCollision : MonoBehaviour
    {
        public NextSceneStreamControl m_NextSceneStreamControl;

        private void OnTriggerEnter(Collider other)
        {
            m_NextSceneStreamControl.gameObject.SetActive(true);
        }

    }

}
