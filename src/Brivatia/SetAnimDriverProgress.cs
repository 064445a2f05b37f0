using System.Collections;
using UnityEngine;

namespace brivatia
{
    //sets the start value of an AnimationDriverBase component to a certain value
    //needs to be attached to the same gameobject as an AnimationDriverBase Component
    public class SetAnimDriverProgress : SpawnerLoadout
    {
        [Range(0f, 1f)]
        public float startValue = 1f;
        public bool useForLaterReloadPoints = true;

        public GameProgressionReloadPoint reloadPoint;

        AnimationDriverBase animDriver;

        IEnumerator Start()
        {
            // Stores the driver in the field so GetAnimDriver can return it.
            animDriver = GetComponent<AnimationDriverBase>();
            if (animDriver)
            {
                while (!AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    yield return null;
                }

                if (ReloadPointValid())
                {
                    // startValue is stored as well as forced so a later reset of the driver keeps
                    // the new value.
                    animDriver.startValue = startValue;
                    animDriver.ForceValue(startValue);
                }

                //kill this component, as it was only used to set the initial progress
                Destroy(this);
            }
        }

        public override void OnSpawned(SpawnableItem owner)
        {
            if (ReloadPointValid())
            {
                // Looks only on the owner itself, not its children.
                var animDriver = owner.GetComponent<AnimationDriverBase>();
                if (animDriver)
                {
                    animDriver.startValue = startValue;
                    animDriver.ForceValue(startValue);
                }
            }

            // Destroyed after one spawn whether or not the driver was found.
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

        public AnimationDriverBase GetAnimDriver()
        {
            return animDriver;
        }
    }
}
