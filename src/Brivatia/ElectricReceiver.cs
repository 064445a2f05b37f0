/*
 * Turns one target GameObject on or off from a boolean, which inverseState can flip.
 */
using UnityEngine;

namespace brivatia
{
    public class ElectricReceiver : SpawnableItem
    {
        [SerializeField] private GameObject toEnable;
        [SerializeField] private bool inverseState;

        public void SetState(bool newState)
        {
            toEnable.SetActive(inverseState? !newState : newState);
        }
    }
}
