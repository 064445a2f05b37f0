using UnityEngine;

namespace brivatia
{
    // post motion recorder (must be updated after all motion) - 
    // but also recorded within console variiable panel hooks and activated from whatever runs first
    // recorded motion for target gameobject - we don't use rigidbody because of wanting to smooth out
    // rate and avoid collisions etc - we use it to match animations etc
    public class MotionRecorder : MonoBehaviour
    {
        Vector3 lastPosition;
        bool lastPositionValid;
        Vector3 lastVelocity;

        // note: we don't match methods to Entity due to race condition issues with late binding anims (requiring scripts are loaded and
        // execute on the visuals)
        // and the recorder, which will run later (volume scripts etc)
        public void OnUpdate(float elapsed)
        {
            // record motion vectors - easiest way to see vectors is via debugger watch and select rigidbody entity
            if( lastPositionValid)
            {
                // Per-update displacement; divided by elapsed below to give units per second.
                Vector3  velocity = transform.position - lastPosition;

                // convert to local space - this way if we rotate and velocity diminishes into world space the same
                // motions are detected as being the same into the direction we care about
                velocity = Quaternion.Inverse( transform.rotation ) * velocity;

                // A zero elapsed keeps the last velocity instead of dividing by zero.
                if( elapsed > 0)
                {
                    lastVelocity = velocity / elapsed;
                }
            }

            lastPosition = transform.position;
            // The first call only stores the position, so GetVelocity stays zero until the second
            // call.
            lastPositionValid = true;
        }

        public Vector3 GetVelocity()
        {
            return lastVelocity;
        }
    }
}
