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
            // Seeding from the current pause state, and pausing the bodies here when the game is
            // already paused, leaves the first Update nothing to flip.
            wasPaused = AppManagerSomerville.singleton && AppManagerSomerville.singleton.IsGamePlayPaused;

            if ( wasPaused )
            {
                SetBodiesKinematic( true );
            }
        }

        private void SetBodiesKinematic( bool kinematic )
        {
            foreach ( var body in bodiesToPause )
            {
                body.isKinematic = kinematic;
            }
        }

        // Update, not FixedUpdate: the pause sets timeScale to 0, which stops fixed steps, so a
        // FixedUpdate would never see the pause begin.
        void Update()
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
