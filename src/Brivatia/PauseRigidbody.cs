using UnityEngine;

namespace brivatia
{
    //drivers like plane demo etc
    public class PauseRigidbody : MonoBehaviour
    {
        public Rigidbody[] bodiesToPause;

        private bool wasPaused;

        void Start()
        {
            // Seeding from the current pause state stops the first FixedUpdate from flipping
            // bodies that are already set up.
            wasPaused = AppManagerSomerville.singleton && AppManagerSomerville.singleton.IsGamePlayPaused;
        }

        private void SetBodiesKinematic( bool kinematic )
        {
            foreach ( var body in bodiesToPause )
            {
                body.isKinematic = kinematic;
            }
        }

        void FixedUpdate()
        {
            bool paused = false;

            if ( AppManagerSomerville.singleton )
            {
                paused = AppManagerSomerville.singleton.IsGamePlayPaused;
            }

            // Kinematic is only written when the pause state changes, so other code may set it
            // freely in between.
            if ( paused != wasPaused )
            {
                SetBodiesKinematic( paused );
            }

            wasPaused = paused;
        }
    }
}
