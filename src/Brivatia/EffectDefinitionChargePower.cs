/*
 * Effect that plays while the main player's charge power is in chosen states, relying on the base
 * effect for starting and stopping.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EffectDefinitionChargePower : EffectDefinitionBase
    {
        [Header("Only active in certain states?")]
        public List<EntityComponentChargePower.State> active;

        [Header("Should we turn off in certain states?")]
        public List<EntityComponentChargePower.State> deactive;

        EntityComponentChargePower chargePower;
        
        [Header("Also requires a gameobject to be active too?")]
        public GameObject optionalGameObjectMustBeActive;
        
        public override bool IsWantedActive()
        {
            // While not ready, the component found last time is kept and used.
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                chargePower = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
            }

            if (chargePower && (!optionalGameObjectMustBeActive || optionalGameObjectMustBeActive.activeInHierarchy))
            {
                EntityComponentChargePower.State state = chargePower.CurrentState;
                // An empty active list allows every state, and deactive always wins; with active
                // empty and one state in deactive, only that state turns the effect off.
                return (active.Count == 0 || active.Contains(state)) && !deactive.Contains(state);
            }
            else
            {
                return false;
            }
        }
    }
}
