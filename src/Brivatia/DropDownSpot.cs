/*
 * While grabbed, pulling the left stick down past -0.1 moves the player to the dummy's position.
 */
using UnityEngine;

namespace brivatia {
    public class DropDownSpot : BaseInteractible
    {
        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            float ho,ver;
            GetLeftStick(out ho, out ver);

            if (ver < -0.1f)
            {
                johnTransform.position = johnDummy.transform.position;
            }
        }
    }
}
