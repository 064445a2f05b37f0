/*
 * Carries a nav-mesh inclusion flag and an agent-type selection; IsUsedByAnyAgents tests a list of
 * agent types against that selection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/NavMeshStatic")]
    public class NavMeshStatic : MonoBehaviour
    {
        public bool IncludeMeInNavMeshGeneration { get; set; } = true;

        public enum eSelectionType
        {
            AllAgents,
            NoAgents,
            SelectedAgentsOnly,
            ExcludeSelectedAgents,
        }
        public eSelectionType selectionType;
        public List<EntityComponentAINavigationInteractionBehaviours.eAgentType> agents;

        /// <summary>
        /// The parameter shadows the field, which is reached as this.agents. Selected mode returns
        /// true if any passed type is in the field list, and Exclude mode returns true if none are.
        /// Example: a field of [A] and a passed list of [B] give false for SelectedAgentsOnly and
        /// true for ExcludeSelectedAgents; an empty passed list counts as none found.
        /// </summary>
        public bool IsUsedByAnyAgents(List<EntityComponentAINavigationInteractionBehaviours.eAgentType> agents)
        {
            if (selectionType == eSelectionType.NoAgents)
            {
                return false;
            }
            else if (selectionType == eSelectionType.AllAgents)
            {
                return true;
            }
            else
            {
                bool anyFound = false;
                for (int i = 0; i < agents.Count; ++i)
                {
                    if (this.agents.Contains(agents[i]))
                    {
                        anyFound = true;
                    }
                }
                if (selectionType == eSelectionType.SelectedAgentsOnly)
                {
                    return anyFound;
                }
                return !anyFound;
            }
        }
    }
}
