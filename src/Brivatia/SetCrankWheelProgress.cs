using System.Collections;
using UnityEngine;

namespace brivatia
{
    //sets the start value of a CrankWheel component to a certain value
    //needs to be attached to the same gameobject as a CrankWheel Component
    public class SetCrankWheelProgress : SpawnerLoadout
    {
        [Range(0f, 1f)] public float startValue = 1f;
        public bool useForLaterReloadPoints = true;

        public GameProgressionReloadPoint reloadPoint;

        CharacterItemInteractionCrankWheel crankWheel;

        IEnumerator Start()
        {
            // Stores the crank wheel in the field so GetInteraction can return it.
            crankWheel = GetComponent<CharacterItemInteractionCrankWheel>();
            if (crankWheel)
            {
                // Waits until the game and main player are ready before checking the reload point.
                while (!AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    yield return null;
                }

                if (ReloadPointValid())
                {
                    crankWheel.ApplyProgressValue(startValue);
                }

                //kill this component, as it was only used to set the initial progress
                Destroy(this);
            }
        }

        public override void OnSpawned(SpawnableItem owner)
        {
            if (ReloadPointValid())
            {
                // Looks only on the spawned owner, not its children.
                var crankWheel = owner.GetComponent<CharacterItemInteractionCrankWheel>();
                if (crankWheel)
                {
                    crankWheel.ApplyProgressValue(startValue);
                }
            }

            // Destroyed after one spawn whether or not a crank wheel was found.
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

        public CharacterItemInteractionCrankWheel GetInteraction()
        {
            return crankWheel;
        }
    }
}
