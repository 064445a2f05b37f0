/*
 * A trapdoor interactible whose grab and end updates are empty and don't call the base, so neither
 * does anything.
 */
using UnityEngine;

namespace brivatia
{
    public class SupermarketTrapdoor : BaseInteractible
    {
        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
        }

        protected override void OnEndUpdate(float deltaTime)
        {
        }
    }
}
