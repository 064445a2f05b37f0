/*
 * Watches how fast a target moves and, when the speed test passes and the target is inside the
 * optional zone, switches one object on and another off. Update resolves the target, turns the
 * position change since the last frame into a velocity, and passes it to IsSpeedTriggering, which
 * smooths it and tests it against a threshold or a range. The result then either stops the
 * component after the first hit or drives an active state that can linger for stayActivePeriod
 * seconds.
 */
using UnityEngine;

namespace brivatia
{
    public class MotionTrigger : MonoBehaviour
    {
        public enum eAction
        {
            OnceTriggeredStopMonitoring,
            ContinuouslyMonitorSpeed
        }

        public enum eCheckType
        {
            SpeedAboveThreshold,
            SpeedInRange
        }

        [Header( "Set this to find out what speed your target is travelling at - then adjust the threshold etc" )]
        public bool _showDebugSpeedInConsole;

        [Space]
        public eAction action; //once we trigger do we stop or continue monitoring for motion indefintely - with the plus of activation on trigger
        [Header( "What item are we checking the speed of?" )]
        public Object targetToMonitor;

        [Space]
        public eCheckType checkType;

        /// <summary>
        /// The 0 and 1 here are eCheckType's integer values, so reordering that enum changes which
        /// field each condition is paired with.
        /// </summary>
        [ConditionalHide( "checkType", ConditionalHideAttribute.Comparer.Equals, 0 )]
        public float speedThreshold = 4f;

        [ConditionalHide( "checkType", ConditionalHideAttribute.Comparer.Equals, 1 )]
        [MinMax( 0f, 100f )]
        public Vector2 speedRange;

        [Header( "Does the target need to be in a zone?" )]
        public ZoneBase zone;

        //if the check occurs too often (by speed tick) we don't want the check to flop back and forth so allow a linger system to kick in
        [ConditionalHide( "action", ConditionalHideAttribute.Comparer.Equals, 1 )]
        public float stayActivePeriod;

        [Header( "What happens when zone/speed detected ..." )]
        public GameObject activateOnTrigger;
        public GameObject deactivateOnTrigger;

        private Vector3 lastPosition;
        private bool lastPositionValid;
        private Vector3 lastVelocity;
        private float smoothedSpeed;
        private float _smoothedSpeedVelocity;
        private Transform targetObject;
        private bool isActive;

        /// <summary>
        /// Seconds spent active, counted from the frame after activation and reset to 0 on every
        /// inactive frame.
        /// </summary>
        private float activeTimer;

        public void Update()
        {
            bool fixedFrame = false;
            float elapsed = Time.deltaTime;

            if ( targetObject == null )
            {
                targetObject = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>( targetToMonitor, false );

                if ( targetObject == null )
                {
                    return;
                }
            }

            if ( lastPositionValid )
            {
                Vector3 copy = targetObject.position - lastPosition;
                // Expresses the frame's movement in the target's own axes; only its length is used
                // later, and the rotation leaves that unchanged.
                copy = Quaternion.Inverse( targetObject.rotation ) * copy;

                // A zero frame time skips the division and leaves fixedFrame false, so the check
                // waits for the next frame.
                if ( elapsed > 0 )
                {
                    lastVelocity = copy / elapsed;
                    fixedFrame = true;
                }
            }

            lastPosition = targetObject.position;
            lastPositionValid = true;

            //not validate? skip check
            if ( !fixedFrame )
            {
                // The first frame after enabling or resetting only stores a position, so no speed
                // is tested until two samples exist.
                return;
            }

            //speed and zone check?
            bool shouldTrigger = false;

            if ( IsSpeedTriggering() )
            {
                //a zone defined?
                shouldTrigger = zone != null ? zone.IsInside( targetObject.position ) : true;
            }

            if ( isActive )
            {
                activeTimer += elapsed;
            }
            else
            {
                activeTimer = 0f;
            }

            // With a linger period the state turns on as soon as the test passes, and turns off
            // only when the test fails after activeTimer reaches stayActivePeriod; e.g., with a
            // period of 2, active at t=0 and failing from t=0.5, it stays on until about t=2.
            if ( action == eAction.ContinuouslyMonitorSpeed && stayActivePeriod > 0f )
            {
                if ( isActive && !shouldTrigger && activeTimer >= stayActivePeriod )
                {
                    isActive = false;
                }
                else if ( shouldTrigger )
                {
                    isActive = true;
                }
            }
            else
            {
                isActive = shouldTrigger;
            }

            Utils.EnsureActive( activateOnTrigger, isActive );
            Utils.EnsureActive( deactivateOnTrigger, !isActive );

            if ( shouldTrigger && action == eAction.OnceTriggeredStopMonitoring )
            {
                this.enabled = false; //once we hit it stop looking
                // Clearing the smoothing and the stored position makes a later re-enable start
                // from a fresh sample instead of reusing the old speed.
                smoothedSpeed = 0f;
                _smoothedSpeedVelocity = 0f;
                lastPositionValid = false;
            }
        }

        private bool IsSpeedTriggering()
        {
            // SmoothDamp uses a 0.2 second smoothing time and runs only on frames with a valid
            // velocity, so a brief spike is damped before it is tested.
            smoothedSpeed = Mathf.SmoothDamp( smoothedSpeed, lastVelocity.magnitude, ref _smoothedSpeedVelocity, 0.2f );

            float showValue = smoothedSpeed;

            // The range test includes both ends, while the threshold test needs a speed strictly
            // greater than the threshold.
            if ( checkType == eCheckType.SpeedInRange && showValue >= speedRange.x && showValue <= speedRange.y )
            {
                return true;
            }
            else if ( checkType == eCheckType.SpeedAboveThreshold && showValue > speedThreshold )
            {
                return true;
            }

            return false;
        }
    }
}
