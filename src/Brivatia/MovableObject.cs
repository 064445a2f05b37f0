/*
 * Drags the object with the player. The first grab update records the player's offset from it, and
 * later updates keep that offset until contact ends, when the next grab records a new one.
 */
using UnityEngine;

namespace brivatia {
    public class MovableObject : BaseInteractible
    {
        bool grabbed;

        Vector3 offset;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            if (!grabbed)
            {
                offset = johnTransform.position - transform.position;
                grabbed = true;
            }
            transform.position = johnTransform.position - offset;
        }
        
        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            
            grabbed = false;
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            
        }
    }
}
