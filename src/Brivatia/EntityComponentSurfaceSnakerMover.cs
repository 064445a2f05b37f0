/*
 * Drives a SurfaceSnaker from the mover's navigation targets and makes the owning entity follow
 * it. Each OnUpdate feeds the current sub-target to the snaker or clears it, then steps it with
 * UpdateSnaker. It then copies the snaker's position and rotation to the owner in one of three
 * ePositionType ways and can also move a look-target object. Arrival comes from the snaker's own
 * HasReachedTarget, not from distance checks here. SetFrozen pauses all of this, and OnReset hands
 * the snaker's per-frame stepping to this component.
 */
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityComponentSurfaceSnakerMover")]
    public class EntityComponentSurfaceSnakerMover : EntityComponentSimpleMover
    {
        [Header("Surface Hugger we control")]
        public SurfaceSnaker surfaceHugger;

        [Header("Optional - this object will be moved to maintain a look target for this snaker")]
        public GameObject lookTargetObject;
        /// <summary>
        /// Chooses where the entity sits: the snaker's centre projected onto the surface, the
        /// snake's centre, or a position and rotation computed by the snaker itself.
        /// </summary>
        public enum ePositionType
        {
            PositionAtSurfaceY,
            PositionAtCentreYOfSnake,
            PositionAtMidpoint
        };
        public ePositionType positionType = ePositionType.PositionAtCentreYOfSnake;
        public Vector3 lookTargetOffset = new Vector3(0, 0, 2f);
        public float eyeLevel = 0.66f;
        public float stopWhenInRange = 0.5f;

        [Header("Adjustment to match speed to path following")]
        public float pathMovementScale = 2f;
        /// <summary>
        /// False, because movement comes from the snaker and not from a character mover component.
        /// </summary>
        protected override bool WeUseCharacterMoverComponent
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Example: a pathMovementScale of 2 with a movement scale of 0.5 gives 1.
        /// </summary>
        public override float PathMovementScale
        {
            get
            {
                return pathMovementScale * CurrentMovementScale;
            }
        }

        /// <summary>
        /// Path queries start from the snaker's centre, so paths are planned from where the snake
        /// actually is.
        /// </summary>
        public override Vector3 GetPositionForPathNavigation => surfaceHugger.Centre;

        /// <summary>
        /// The sub-target is forwarded at once only when path data is valid; OnUpdate also re-sends
        /// CurrentSubTargetPosition every frame while a target is set.
        /// </summary>
        public override void SetTargetAndSubTarget(bool pathDataValid, Vector3 subTarget , Vector3 reachableTarget, Vector3 finalTarget, float optionalDesiredYaw, bool yawActive)
        {
            base.SetTargetAndSubTarget(pathDataValid, subTarget, reachableTarget, finalTarget, optionalDesiredYaw, yawActive);
            if (pathDataValid)
            {
                surfaceHugger.SetTargetPosition(subTarget);
            }
        }
        /// <summary>
        /// Always returns true; the reached flag comes straight from the snaker, and withinDistance
        /// is not consulted.
        /// </summary>
        public override bool HasReachedCurrentTarget(out bool hasReachedTarget, float withinDistance = 0)
        {
            hasReachedTarget = surfaceHugger.HasReachedTarget;
            return true;
        }
        public override void OnReset()
        {
            base.OnReset();

            surfaceHugger.DisableUnityUpdate();
            surfaceHugger.OnStart();
        }
        /// <summary>
        /// Forces one position copy on the first update even with no target; OnReset does not set
        /// it back, so this happens once per component instance.
        /// </summary>
        private bool initialiseFromSurfaceHugger = true;
        bool movementDisabled = false;
        public override void OnUpdate(float elapsed)
        {
            if (gameObject.activeInHierarchy == false)
                return;

            if (elapsed <= 0)
                return;

            if (movementDisabled)
                return;

            // The reached state is sampled before this frame's UpdateSnaker, so OnReachedTarget
            // reflects the previous step's result.
            surfaceHugger.speedScale = CurrentMovementScale;
            bool reachedTarget = false;
            bool setFromSnakerPosition = false;
            if (hasTarget && surfaceHugger.HasReachedTarget)
            {
                reachedTarget = true;
            }

            if (hasTarget)
            {
                setFromSnakerPosition = true;
                surfaceHugger.SetTargetPosition(CurrentSubTargetPosition);
                if (reachedTarget)
                {
                    OnReachedTarget();
                }
            }
            else
            {
                surfaceHugger.ClearTargetPosition();
            }

            surfaceHugger.SlowSSDUsed = false;
            surfaceHugger.UpdateSnaker(elapsed);

            if (initialiseFromSurfaceHugger)
            {
                initialiseFromSurfaceHugger = false;
                setFromSnakerPosition = true;
            }

            if (setFromSnakerPosition)
            {
                // Rotation eases toward the snaker's smoothed rotation at up to 360 degrees per
                // second, for example 7.2 degrees in a 0.02 s frame; the midpoint branch instead
                // sets position and rotation outright.
                if (positionType == ePositionType.PositionAtSurfaceY)
                {
                    owner.MoveToNewPosition(surfaceHugger.CentreOnSurface);
                    owner.MoveToNewRotation(Quaternion.RotateTowards(owner.WorldRotation, surfaceHugger.CurrentSmoothRotation, elapsed * 360));
                }
                else if (positionType == ePositionType.PositionAtCentreYOfSnake)
                {
                    owner.MoveToNewPosition(surfaceHugger.Centre);
                    owner.MoveToNewRotation(Quaternion.RotateTowards(owner.WorldRotation, surfaceHugger.CurrentSmoothRotation, elapsed * 360));

                }
                else
                {
                    Vector3 position;
                    Quaternion rotation;

                    surfaceHugger.CalcEntityPositionRotation(out position, out rotation);
                    owner.MoveToNewPosition(position);
                    owner.MoveToNewRotation(rotation);
                }
            }

            // In midpoint mode the look target sits eyeLevel above the snake centre along the
            // owner's up axis; otherwise the snaker computes a smoothed look position from
            // lookTargetOffset.
            if (lookTargetObject)
            {
                if (positionType == ePositionType.PositionAtMidpoint)
                {
                    lookTargetObject.transform.position = surfaceHugger.Centre + owner.transform.up * eyeLevel;
                }
                else
                {
                    lookTargetObject.transform.position = surfaceHugger.CalcSmoothLookPosition(lookTargetOffset);
                }
            }

            UpdateSmoothVelocityParameters(elapsed);
        }
        /// <summary>
        /// While frozen, OnUpdate returns early, so the snaker is neither targeted nor stepped and
        /// the owner stays where it is.
        /// </summary>
        public void SetFrozen(bool wantFrozen)
        {
            movementDisabled = wantFrozen;
        }
        /// <summary>
        /// Lets the snaker react to a teleport after the base mover has handled it.
        /// </summary>
        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
            base.OnOwnerTeleported(isNavLinkTeleport);
            surfaceHugger.OnOwnerTeleported();
        }
        /// <summary>
        /// The text always begins with the speed-mode prefix, so this always returns true.
        /// </summary>
        public override bool GetDebug(out string text)
        {
            text = string.Format("[Snaker:{0}:x{1}]", OverrideSpeedMode.ToString(), CurrentMovementScale);
            if (movementDisabled)
            {
                text += "[Frozen]";
            }
            if (HasReachedCurrentTarget(out bool reached) && reached == true)
            {
                text += "[ReachedTarget]";
            }
            if (!hasTarget)
            {
                text += "[NoTargetPositionSet]";
            }
            return !string.IsNullOrEmpty(text);
        }

    }
}
