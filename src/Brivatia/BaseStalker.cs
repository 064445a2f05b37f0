/*
 * Stalker component that keeps freeze and crouch flags and a look target; subclasses can override
 * Freeze and UnFreeze, which toggle the freeze flag.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivatia
{
    public class BaseStalker : MonoBehaviour
    {
        public bool freeze;
        public bool crouch;
        public GameObject lookAt;
        

     
        
        
        /// <summary>
        /// Freeze the stalker
        /// </summary>
        public virtual void Freeze()
        {
            freeze = true;
            Debug.Log("virtual");
        }
        
        /// <summary>
        /// Unfreeze the stalker
        /// </summary>
        public virtual void UnFreeze()
        {
            freeze = false;
        }

        /// <summary>
        /// The Inspector slider limits this blend to the 0 to 1 range, and it starts at 1.
        /// </summary>
        [Header("Interface")]
        [Range(0, 1)]
        public float proceduralAnimationBlend = 1;

    }
}
