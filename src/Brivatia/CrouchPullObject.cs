/*
 * Slides the object along world X while grabbed, using the left stick's horizontal axis, and holds
 * the dummy in pose 0.
 */
using UnityEngine;

namespace brivatia {
    public class CrouchPullObject : BaseInteractible
    {
        [SerializeField] float moveSpeed = 1f;
        
        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            float ho,ver;
            GetRightStick(out ho, out ver);

            float le, down;
            GetLeftStick(out le, out down);

            // Example: full stick, moveSpeed 1 and a 0.02 s frame move it 0.02 units.
            float value = le * moveSpeed * deltaTime;

            transform.position += Vector3.right * (value);
            
            johnDummy.SetPose(0);
        }

    }
}
