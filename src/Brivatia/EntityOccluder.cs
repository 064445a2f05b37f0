using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Hides its target entity when the player is outside optionalZone or, with no zone set, too
    /// far away horizontally or vertically. The check runs once every updatePeriod seconds.
    /// </summary>
    [AddComponentMenu( "brivatia/Entity/EntityOccluder" )]
    public class EntityOccluder : MonoBehaviour
    {
        // Over-rider with positon test
        [Header( "To keep the update from being disabled we move this component outside of the entity when hidden first time" )]
        public bool _parentOccluderOutsideEntity = true;  
        public bool _startHidden = true;
        /// <summary>
        /// Keep this below the disable distance. The gap between 4 and 5 is hysteresis that stops
        /// visibility from flickering at the boundary.
        /// </summary>
        public float _enableOndistanceFromPlayer = 4f;
        public float _disableOndistanceFromPlayer = 5f; 
        public float _hideWhenHeightDifferenceOf = 2f; 

        [Header( "Or specify a zone when the player is inside we shall be visible" )]
        public ZoneBase optionalZone;

        [Header("When to make our occlusion check")]
        public float updatePeriod = 1f;

        public EntityBase targetEntity;

        private bool targetHasBeenOccluded = false;
        private float timer = 0f;
        private bool hasBeenReparented = false;

        void Update()
        {
            // Once reparented, this occluder no longer dies with its entity, so it removes itself
            // when the target is gone.
            if ( targetEntity == null && hasBeenReparented)
            {
                Destroy( gameObject );
                return;
            }

            if ( !AppManagerSomerville.IsGameAndMainPlayerReady )
            {
                return; // We need to know where the player is
            }

            float elapsed = Time.deltaTime;

            timer += elapsed;
            if ( timer >= updatePeriod )
            {
                timer = 0f;
                DoCheck();
            }
        }

        public void EnsureReparented()
        {
            // Remove ourselfs from our entity so it does not get 'sleep' optimisation
            if ( false == hasBeenReparented && _parentOccluderOutsideEntity )
            {
                hasBeenReparented = true;
                // Must run while the occluder can still update; while it stays a child, hiding the
                // entity would deactivate it too and it could never show the entity again.
                transform.SetParent( targetEntity.transform.parent );
            }
        }

        private void DoCheck()
        {
            EnsureReparented();

            // First time we run we need to 'hide' just in case
            bool shouldBeHidden = targetHasBeenOccluded;

            // Reference
            Vector3 playerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;

            // Bounds test
            if ( optionalZone )
            {
                shouldBeHidden = !optionalZone.IsInside( playerPosition );
            }
            // Or distance test
            else
            {
                Vector3 heightDifferenceVector = targetEntity.WorldPosition - ( playerPosition );
                // A height gap of 2 or more hides the entity whatever the horizontal distance.
                if ( Mathf.Abs( heightDifferenceVector.y ) >= _hideWhenHeightDifferenceOf )
                {
                    shouldBeHidden = true;
                }
                else
                {
                    // Don't auto hide if very high up or low down
                    heightDifferenceVector.y = 0f;

                    // Squared distances avoid a square root; the thresholds are squared to match,
                    // so 5 becomes 25.
                    float sqrDistance = heightDifferenceVector.sqrMagnitude;

                    // See if we should now be hidden
                    if ( false == shouldBeHidden
                        && sqrDistance >= ( _disableOndistanceFromPlayer * _disableOndistanceFromPlayer ) )
                    {
                        shouldBeHidden = true;
                    }
                    // Or visible (dupe for clarity)
                    else if ( shouldBeHidden
                        && sqrDistance < ( _enableOndistanceFromPlayer * _enableOndistanceFromPlayer ) )
                    {
                        shouldBeHidden = false;
                    }

                }
            }            

            // Make entity invisible using its own test
            if ( shouldBeHidden != targetHasBeenOccluded )
            {
                // Track if we are changing from visible to invisible and vice versa                
                targetHasBeenOccluded = shouldBeHidden;

                // Hide children
                Utils.EnsureActive( targetEntity.gameObject, !shouldBeHidden );

                if ( HelperEditorSettings.DebugShowEntityDebug )
                {
                    targetEntity.AddDebugAICommandLogging( "EntityOccluder " + ( shouldBeHidden ? "Hide" : "Show" ) );                   
                }
            }
        }
    }
}
