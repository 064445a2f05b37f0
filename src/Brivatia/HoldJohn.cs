/*
 * A grabbable whose grab update is empty, so grabbing it adds no behaviour beyond the base
 * interaction.
 */
using UnityEngine;

namespace brivatia 
{
    public class HoldJohn : BaseInteractible
    {
        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            
        }
    }
}
