/*
 * On Start, asks the game status's rigid-body manager once to apply explosionForce along the
 * object's forward direction from its position within explosionRadius; moving the object later has
 * no effect.
 */
using UnityEngine;

namespace brivatia
{
    public class DirectionalForce : MonoBehaviour
    {
        public float explosionForce = 1000;
        public float explosionRadius = 1;
        
        void Start()
        {
            AppManagerSomerville.singleton.gameStatus.rigidBodyManager.AddDirectionalForce(explosionForce,
                                                                                           transform.position,
                                                                                           transform.forward,
                                                                                           explosionRadius);
        }
    }
}
