using UnityEngine;

namespace brivatia
{
    //this simple class rolls components down a slope if unoccupied ... nice for balls etc
    public class SimpleSliderComponent : MonoBehaviour
    {
        public Transform optionalTransformToMonitor;

        public Transform optionalTargetToEffect;

        public bool enableSlideDownhill = true;

        //mode for roll slope - shows the range of slope over which the ball is effected ..
        [MinMax( 0f, 90f )]
        public Vector2 rollSlopeRange = new Vector2( 0f, 30f );

        //how quickly we accelerate
        [Header("How fast we speed up on a slope")]
        [MinMax( 0f, 10f )]
        public Vector2 rollSlopeAccelerationRange = new Vector2( 1f, 1f ); //0 - no effect, positive number it rolls to speed at

        //maximum speed it can reach on a slope
        [Header("Max speed we can reach on a slope")]
        [MinMax( 0f, 10f )]
        public Vector2 rollSlopeMaxSpeedRange = new Vector2( 0f, 4f ); //0 - no effect, negative number it rolls to slop at ..

        [Header("If this is attached to an interactable item then connect it here - that way we don't apply when in use")]
        public CharacterItemInteractionBase owningInteraction;

        private float currentSpeed;

        private void Update()
        {
            // While the item is held the speed is reset to zero so it will not lurch when let go.
            if (owningInteraction && owningInteraction.IsInUse)
            {
                currentSpeed = 0;
                return; //no movement
            }

            float elapsed = Time.deltaTime;

            Vector3 slopeSenseDirection = optionalTransformToMonitor ? optionalTransformToMonitor.forward.normalized : transform.forward.normalized;

            //where are we on our slope .. 
            float ofSlope = Vector3.Angle( Vector3.up, slopeSenseDirection ) - 90f;
            float ofSlopeAbs = Mathf.Abs( ofSlope );  //-90 to 90 - if ball is effected
            bool inReverse = ofSlope < 0f;

            // Steeper slopes within rollSlopeRange map to higher target speed and acceleration;
            // for example a 15 degree slope on the defaults targets 2.
            float rollSpeed = Utils.RangeToRange( ofSlopeAbs, rollSlopeRange.x, rollSlopeRange.y, rollSlopeMaxSpeedRange.x, rollSlopeMaxSpeedRange.y );
            float rollAcceleration = Utils.RangeToRange( ofSlopeAbs, rollSlopeRange.x, rollSlopeRange.y, rollSlopeAccelerationRange.x, rollSlopeAccelerationRange.y );

            //reverse direction flips forwards to backwards
            if ( inReverse )
            {
                rollSpeed = -rollSpeed;
            }

            currentSpeed = Utils.ApproachPerFrame( currentSpeed, rollSpeed, rollAcceleration * elapsed );

            //move me
            if ( currentSpeed != 0f )
            {
                Transform move = optionalTargetToEffect ? optionalTargetToEffect : transform;
                // Movement is along the sensed forward direction, so the object follows the slope
                // line.
                move.position += currentSpeed * slopeSenseDirection * elapsed;
            }
        }
    }
}
