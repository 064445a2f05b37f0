using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;

namespace brivatia
{
    //sets the start value of a Interaction01 component to a certain value
    //needs to be attached to the same gameobject as a Interaction01 Component
    public class Set01Progress : SpawnerLoadout
    {
        [Range(0f, 1f)]
        public float startValue = 1f;
        public bool useForLaterReloadPoints = true;

        public GameProgressionReloadPoint reloadPoint;

        CharacterItemInteraction01 interaction01;

        IEnumerator Start()
        {
            // Stores the interaction in the field so GetInteraction can return it.
            interaction01 = GetComponent<CharacterItemInteraction01>();
            if (interaction01)
            {
                // Waits because the reload point check needs the app manager and game status.
                while (!AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    yield return null;
                }

                if (ReloadPointValid())
                {
                    interaction01.ApplyStartValue(startValue);
                }

                //kill this component, as it was only used to set the initial progress
                Destroy(this);
            }
        }

        public override void OnSpawned(SpawnableItem owner)
        {
            if (ReloadPointValid())
            {
                // Searches children of the spawned owner, unlike the animation and crank wheel
                // versions which look only on the owner.
                var interact = owner.GetComponentInChildren<CharacterItemInteraction01>();
                if (interact)
                {
                    interact.ApplyStartValue(startValue);
                }
            }

            // Destroyed whether or not the value was applied, so each loadout applies at most
            // once.
            Destroy(this);
        }

        public bool ReloadPointValid()
        {
            if (useForLaterReloadPoints)
            {
                return AppManagerSomerville.singleton.IsPastReloadPoint(reloadPoint);
            }
            else
            {
                return AppManagerSomerville.singleton.GetActiveReloadPointName() == reloadPoint.developerName;
            }
        }

        public CharacterItemInteraction01 GetInteraction()
        {
            return interaction01;
        }
    }
}
