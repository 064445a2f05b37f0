/*
 * Pulls a target transform horizontally toward an anchor transform whenever the target is farther
 * away than a minimum distance. It can also track tension in an Obi rope to decide when the tether
 * should be released. Update passes frame time to DoUpdate once the game is ready. DoUpdate
 * resolves and caches the target and anchor from their serialized references, moves and turns the
 * target, then runs the rope step when a rope is assigned. The rope step moves a generated helper
 * object to an anchor point computed by one of two strategies chosen by TetherType, publishes the
 * tether distance, and sets DisableTether after the rope stays slack for TetherReleasePeriod
 * seconds.
 */
namespace brivatia
{
    public class TetherToObject : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// When true, DoUpdate skips the pull toward the anchor but still runs the rope step.
        /// </summary>
        [UnityEngine.Header("If something else - like a rope will keep this item in check then set this to prevent code moving item around too")]
        public bool disableMovingThisItemDueToTether = false;

        /// <summary>
        /// When set, each DoUpdate also runs the rope step, which moves the generated anchor object
        /// and updates DisableTether.
        /// </summary>
        [UnityEngine.Header("If this is tethered via Obi then set that here")]
        public Obi.ObiRope useRopeTaughtnessToTetherObject = null;

        [UnityEngine.Header("Leave blank to control this gameObject or explicitly set object/spawner component/ref etc of object to control here")]
        public UnityEngine.Object itemToMove = null;

        [UnityEngine.Header("Item/Spawner/Ref of object we stay in range of")]
        public UnityEngine.Object itemAnchor = null;

        /// <summary>
        /// When set and IsWantedOn returns false, DoUpdate returns before doing anything.
        /// </summary>
        public JSObiItemShapeTriggered shapeTrigger { get; set; }

        /// <summary>
        /// Multiplier on the rope's rest length. With a rest length of 3 and the default 1.1, the
        /// rope counts as taut once its measured length exceeds 3.3.
        /// </summary>
        [UnityEngine.Header("Here you can adjust how much the rope gets stretched before character is stopped - careful not to allow too much as rope may slip through colliders")]
        public float tetherWhenAtStretch = 1.1f;
        public bool useRopeFarEnd = true;

        /// <summary>
        /// x is the distance below which the target is left alone. The span x..y is remapped onto
        /// positionLerpRateRange to get the pull speed.
        /// </summary>
        [UnityEngine.Header("Set a lerpRate if you want to smoothly lerp to new position rather than snap each frame")]
        public UnityEngine.Vector2 tetherRange = new UnityEngine.Vector2(1,2);    // minimum distance we want to stay from target and max we allow
        public UnityEngine.Vector2 positionLerpRateRange = new UnityEngine.Vector2(0.5f,8);   // the tether range is remapped to this lerp rate range - [0] will move completely to [1] at dist and will be [0] at the other extreme 

        /// <summary>
        /// Passed to RotateTowards as degrees per second once multiplied by elapsed.
        /// </summary>
        [UnityEngine.Header("Set this above zero to make this item rotate in direction of pull when dragged by anchor item")]
        public float yawLerpRate = 0.0f;      // set to > 0 we'll turn item as we pull it

        /// <summary>
        /// Reset to tetherRange.x on each DoUpdate, then overwritten by the rope strategy's
        /// distance when a rope is assigned.
        /// </summary>
        public float CurrentTetherDistance { get; set; }
        
        /// <summary>
        /// Clearing this stops only the pull toward the anchor; the rope step still runs.
        /// </summary>
        public void SetTetherActive(bool active)
        {
            isActive = active;
        }

        private UnityEngine.Transform runtimeTarget = null;
        private UnityEngine.Transform runtimeAnchor = null;
        /// <summary>
        /// Resolved once from itemAnchor, then copied into runtimeAnchor at the start of every
        /// DoUpdate, replacing whatever runtimeAnchor held before.
        /// </summary>
        private UnityEngine.Transform finalAnchor = null;
        bool isActive = true;
        private int lastDebug = -1;

        /// <summary>
        /// Yaw state for the held-rope strategy: the target angle read from the rope end, plus the
        /// SmoothDampAngle value and velocity that carry over between frames.
        /// </summary>
        private float targetRopeTetherYaw;
        private float smoothedRopeTetherYaw;
        private float smoothedRopeTetherVelocity;

        /// <summary>
        /// Created on first rope update and named after this object. It serves as the rope anchor
        /// transform.
        /// </summary>
        private UnityEngine.GameObject runtimeRopeAnchorObject;
        private bool ropeIsTaught;
        /// <summary>
        /// Seconds the rope must stay slack before DisableTether becomes true.
        /// </summary>
        private const float TetherReleasePeriod = 0.1f;
        private float TetherIdleCounter = 0;

        public enum eTetherType
        {
            None,
            Experimental,
        }
        /// <summary>
        /// Only Experimental selects the fixed-point strategy, so the default None uses the
        /// held-end strategy.
        /// </summary>
        public eTetherType TetherType { get; set; } = eTetherType.None;
        public bool DisableTether { get; set; } = false;

        /// <summary>
        /// The getter returns whatever runtimeAnchor holds at that moment. After a rope update,
        /// that is the generated helper object.
        /// </summary>
        public UnityEngine.GameObject ItemAnchor {
            get
            {
                return runtimeAnchor ? runtimeAnchor.gameObject : null;
            }
            set
            {
                runtimeAnchor = value.transform;
            }
        }

        private void Update()
        {
            if (!AppManagerSomerville.IsGameReady) return;

            DoUpdate(UnityEngine.Time.deltaTime);
        }

        public void DoUpdate(float elapsed)
        {
            // A zero elapsed time returns at once, so such a call moves nothing and leaves the
            // rope state unchanged.
            if (elapsed == 0) return;

            if (shapeTrigger && !shapeTrigger.IsWantedOn()) return;

            // Resolved on first use and cached, falling back to this transform when itemToMove is
            // not set. A null result is retried on the next call.
            if (runtimeTarget == null)
            {
                if (itemToMove)
                {
                    runtimeTarget = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<UnityEngine.Transform>(itemToMove);
                }
                else if (runtimeTarget == null)
                {
                    runtimeTarget = this.transform;
                }
            }

            if ((finalAnchor == null) && itemAnchor)
            {
                finalAnchor = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<UnityEngine.Transform>(itemAnchor);
            }

            CurrentTetherDistance = tetherRange.x;
            runtimeAnchor = finalAnchor;

            if (runtimeTarget && runtimeAnchor && isActive && !disableMovingThisItemDueToTether)
            {
                UnityEngine.Vector3 delta = runtimeAnchor.position - runtimeTarget.position;
                // Dropping the height difference makes the distance test and the pull act in the
                // horizontal plane only.
                delta.y = 0;

                if (delta.sqrMagnitude > (tetherRange.x * tetherRange.x))
                {
                    // The remapped value is a speed. For example, at remap 4 and elapsed 0.02 the
                    // target moves 0.08 units toward the anchor.
                    float remap = Utils.RangeToRange(delta.magnitude, tetherRange.x, tetherRange.y, positionLerpRateRange.x, positionLerpRateRange.y);

                    UnityEngine.Vector3 normalDelta = delta.normalized;
                    runtimeTarget.position += normalDelta * (elapsed * remap);

                    if (yawLerpRate > 0)
                    {
                        // -normalDelta points from the anchor toward the target. The target's
                        // forward therefore turns away from the anchor, with its back facing the
                        // anchor.
                        UnityEngine.Quaternion newRotation = UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.forward, -normalDelta);

                        // The turn is capped at elapsed * yawLerpRate degrees per call.
                        runtimeTarget.rotation = UnityEngine.Quaternion.RotateTowards(runtimeTarget.rotation, newRotation, (elapsed * yawLerpRate));
                    }
                }
            }

            if (useRopeTaughtnessToTetherObject)
            {
                UpdateTetherFromRope(elapsed);
            }
        }

        private void UpdateTetherFromRope(float elapsed)
        {
            if (runtimeRopeAnchorObject == null)
            {
                runtimeRopeAnchorObject = new UnityEngine.GameObject(string.Format("RopeAnchor-{0}", name));
            }
            // Points runtimeAnchor at the helper object. The next DoUpdate replaces it with
            // finalAnchor again.
            runtimeAnchor = runtimeRopeAnchorObject ? runtimeRopeAnchorObject.transform : null;

            if (HelperEditorSettings.ShowObiRopeDebug)
            {
                ObiUtils.DebugRenderRope(useRopeTaughtnessToTetherObject,UnityEngine.Color.yellow);
                ObiUtils.DebugRenderRopeEnd(useRopeTaughtnessToTetherObject, useRopeFarEnd, UnityEngine.Color.green);
            }
            bool isTaught;
            UnityEngine.Vector3 anchorCentre;
            float tetherDistance;

            if (TetherType == eTetherType.Experimental)
            {
                UpdateTetherFromRopeFixedPoint(elapsed, out isTaught, out anchorCentre, out tetherDistance);
            }
            else
            {
                UpdateTetherFromEndOfRopeHeld(elapsed, out isTaught, out anchorCentre, out tetherDistance);
            }

            // The helper object follows the anchor point produced by the chosen strategy.
            runtimeRopeAnchorObject.transform.position = anchorCentre;
            CurrentTetherDistance = tetherDistance;

            // release the tether once the rope has stayed slack for a short period
            if (!isTaught)
            {
                // Slack time accumulates across calls, and any taut frame resets it. At 60 frames
                // per second, roughly six slack frames in a row reach the 0.1 second period.
                TetherIdleCounter += elapsed;
            }
            else
            {
                TetherIdleCounter = 0;
            }

            DisableTether = (TetherIdleCounter >= TetherReleasePeriod);
        }

        /// <summary>
        /// Treats the rope as taut when its measured length exceeds rest length times
        /// tetherWhenAtStretch. The anchor is the position of the selected rope end, and the tether
        /// distance is the rope's rest length.
        /// </summary>
        private void UpdateTetherFromRopeFixedPoint(float elapsed, out bool ropeIsTaught, out UnityEngine.Vector3 anchorCentre, out float tetherDistance)
        {
            float nearEndTotalRestLength = useRopeTaughtnessToTetherObject.restLength;
            float nearEndTetherRopeIsTaughtDistance = nearEndTotalRestLength*tetherWhenAtStretch;

            UnityEngine.Vector3 endRopeDelta;
            var accurateRopeLength = ObiUtils.CalcAccurateRopeLength(useRopeTaughtnessToTetherObject, useRopeFarEnd == false, nearEndTetherRopeIsTaughtDistance, out endRopeDelta);
            bool _ropeIsTaught = accurateRopeLength > nearEndTetherRopeIsTaughtDistance;

            ropeIsTaught = _ropeIsTaught;

            anchorCentre = ObiUtils.GetRopeStartEndPosition(useRopeTaughtnessToTetherObject, !useRopeFarEnd);

            tetherDistance = nearEndTotalRestLength;
        }

        /// <summary>
        /// Uses the same taut test as the fixed-point strategy. The anchor is placed 4 units back
        /// from endRopeDelta along a smoothed yaw taken from the rope end direction, and the tether
        /// distance is fixed at 4.
        /// </summary>
        private void UpdateTetherFromEndOfRopeHeld(float elapsed, out bool ropeIsTaught, out UnityEngine.Vector3 anchorCentre, out float tetherDistance)
        {
            float nearEndTetherRopeIsTaughtDistance = useRopeTaughtnessToTetherObject.restLength * tetherWhenAtStretch;

            UnityEngine.Vector3 endRopeDelta;
            var accurateRopeLength = ObiUtils.CalcAccurateRopeLength(useRopeTaughtnessToTetherObject, useRopeFarEnd == false, nearEndTetherRopeIsTaughtDistance, out endRopeDelta);
            bool _ropeIsTaught = accurateRopeLength > nearEndTetherRopeIsTaughtDistance;

            ropeIsTaught = _ropeIsTaught;

            UnityEngine.Vector3 ropeStart, ropeEnd;

            ObiUtils.SearchForTetherPoint(useRopeTaughtnessToTetherObject, useRopeFarEnd, out UnityEngine.Vector3 anchorPosition);
            DebugManager.DrawCross(anchorPosition, 0.1f, UnityEngine.Color.cyan);

            // If no end direction is found, the previous target yaw is kept and smoothing
            // continues toward that last heading.
            if (ObiUtils.GetRopeEndDirection(useRopeTaughtnessToTetherObject, useRopeFarEnd, true, out ropeStart, out ropeEnd))
            {
                targetRopeTetherYaw = UnityEngine.Vector3.SignedAngle(UnityEngine.Vector3.forward, ropeEnd, UnityEngine.Vector3.up);
            }
            // With no deltaTime argument, SmoothDampAngle uses Time.deltaTime, so the elapsed
            // value passed in does not affect this smoothing. 0.4 is the approximate time in
            // seconds to reach the target.
            smoothedRopeTetherYaw = UnityEngine.Mathf.SmoothDampAngle(smoothedRopeTetherYaw, targetRopeTetherYaw, ref smoothedRopeTetherVelocity, 0.4f); /// yeah, can't be clocked out to elapsed because it's an acceleration thing..

            UnityEngine.Quaternion rotation = UnityEngine.Quaternion.AngleAxis(smoothedRopeTetherYaw, UnityEngine.Vector3.up);
            UnityEngine.Vector3 direction = rotation * UnityEngine.Vector3.forward;

            // For example, a smoothed yaw of 90 degrees gives direction +X, so the anchor sits 4
            // units along -X from endRopeDelta.
            anchorCentre = -direction * 4.0f + endRopeDelta;

            tetherDistance = 4.0f;
        }
    }
}
