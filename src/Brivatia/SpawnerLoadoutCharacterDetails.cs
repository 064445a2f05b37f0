/*
 * After spawn, can switch the owner's navigation agent type and can put a dog brain into
 * follow-owner mode.
 */
using UnityEngine;
using UnityEngine.AI;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutCharacterDetails : SpawnerLoadout
    {
        public enum eAction
        {
            None,
            StartFollowingPlayer_BentoSupportedOnly
        }

        [Header("Want to start off in a certain mode?")]
        public eAction performAction;

        [Header("Change nav agent type?")]
        public bool overrideNavAgentType;
        public EntityComponentAINavigationInteractionBehaviours.eAgentType agentType;

        public override void OnSpawned(SpawnableItem owner)
        {
            var aiNav = GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>(owner);
            if (aiNav)
            {
                if (overrideNavAgentType)
                    aiNav.UpdateNavAgentType(agentType);

                // The follow action sits inside the navigation check, so it needs both the
                // navigation component and a dog brain.
                if (performAction == eAction.StartFollowingPlayer_BentoSupportedOnly)
                {
                    var dog = GetEntityComponent<EntityComponentAIDogBrain>(owner);
                    if (dog)
                        dog.OnNewMode(EntityComponentAIDogBrain.eMasterMode.FollowOwner);
                }
            }
        }
    }
}
