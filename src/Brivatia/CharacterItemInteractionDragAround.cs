/*
 * Drives a character grabbing and dragging a heavy item through a state machine that OnFixed
 * advances once per physics step: Idle, ReachingForItem, DraggingItem, an optional Doing180,
 * PuttingDownItem and Finish. On leaving Idle, the client's approach angle picks an
 * InteractionArea. Its grab point, yaw and IK pose then feed every ideal-position calculation,
 * together with the shared ourYaw and originalGrabYaw fields. While dragging, physicsType and mode
 * choose one of four update routines: the item moves itself from input and pulls the character
 * along, the item follows a point derived from the character or its animated attach bone, or
 * springs push the client's body and the item's rigidbody toward each other. Item physics is
 * switched off when the grab starts, the character's speed multipliers are lowered on each
 * dragging step, and Finish restores both before clearing the client; after every state update
 * OnFixed hands the chosen IK pose the item's position and rotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// An interaction component placed on a draggable item; a client entity is assigned by the base
    /// class and then moved, posed and slowed by this component until the state machine returns to
    /// Idle.
    /// </summary>
    public class CharacterItemInteractionDragAround : CharacterItemInteractionBase
    {
        #region STATE_VARIABLES

        /// <summary>
        /// Starts in Idle so that IsAvailableForUse is true before any client has interacted.
        /// </summary>
        private eState currentState = eState.Idle;

        /// <summary>
        /// None is never stored in currentState; UpdateState uses it as the "no transition this
        /// step" result, and any other value both switches state and resets stateTimer.
        /// </summary>
        private enum eState
        {
            None,
            Idle,
            ReachingForItem,
            DraggingItem,
            Doing180,
            PuttingDownItem,
            Finish,
        }

        /// <summary>
        /// Seconds spent in the current state: reset to zero on every transition and advanced by
        /// elapsed on every step without one. ReachingForItem divides it by timeToReachOut to ramp
        /// the IK weight.
        /// </summary>
        private float stateTimer;

        #endregion

        #region PUBLIC_VARIABLES

        [Header("What style of dragging?")]
        [InspectorNote( "Physics type defines whether the item moves primarily using physics or animation.\n" +
                    "Dynamic: Item position is driven by physics, and when the character is interacting, spring forces are used to keep it locked to the character.\n" + 
                    "Kinematic: Item position is driven by either the character's animation position or something else, as defined by the Mode", order = 1)]
        public ePhysicsType physicsType = ePhysicsType.Kinematic;

        public enum ePhysicsType
        {
            Kinematic,
            Dynamic,
        }

        [InspectorNote("Mode defines whether the item or the character is primarily responsible for the position of the item. It does not apply when using Dynamic physics type.\n" + 
            "CharacterIsDraggedByItem: The item is animated and defines where the character should be positioned.\n" +
            "ItemIsDraggedByCharacter: The character defines where the item should be positioned.\n" + 
            "ItemAndCharacterDragEachOther: Deprecated, use physics type Dynamic for the same behaviour.")]
        [ConditionalHide(nameof(physicsType), (int)ePhysicsType.Kinematic)]
        public eMode mode = eMode.CharacterIsDraggedByItem;

        /// <summary>
        /// Only read when physicsType is Kinematic. ItemIsDraggedByCharacter further splits on
        /// whether the interaction controller allows animation-driven drag.
        /// </summary>
        public enum eMode
        {
            CharacterIsDraggedByItem,
            ItemIsDraggedByCharacter
        }

        [Header("Maintain a drag Offset From Character?")]
        public bool maintainDragOffsetFromPlayer = true;
        /// <summary>
        /// Offset in the drag frame rotated by ourYaw + originalGrabYaw.
        /// GetIdealInteractionLocation subtracts it from the item position to place the client, and
        /// GetOurIdealLocationFromCurrentClient adds it to the client position to place the item.
        /// With (0,0,1) and a combined yaw of 0, the client stands at item position minus one unit
        /// along Z.
        /// </summary>
        public Vector3 maintainClientLocalOffset = new Vector3(0.0f, 0.0f, 1.0f);

        [Header("What bone do we want to connect to?")]
        public BipedSkeletonDefinition.eBone attachmentBone = BipedSkeletonDefinition.eBone.Attach;

        /// <summary>
        /// Replaces the area's IK pose on any step where the client's facing, measured against the
        /// item's forward, falls near reverseRelativeYaw.
        /// </summary>
        public IKPoseBase reverseDragPose;
        public Transform poseTransformParent;

        [Header("When are we facing the reverse direction?")]
        public float reverseRelativeYaw = -90.0f;


        [Header("How fast we get the character to the correct drag offset when mode is CharacterIsDraggedByItem")]
        public float characterPositionLerpRateWhenDraggedByItem = 1.0f;

        [Header("Weight of item (changes animation speed) ")]
        [Range(0.45f, 1.0f)]
        public float weight = 1.0f;

        /// <summary>
        /// The bone we should attach items to when connecting with hands
        /// </summary>
        private BipedSkeletonDefinition.eBone dragBone = BipedSkeletonDefinition.eBone.Attach;

        /// <summary>
        /// Cached original parent so we can set the parent back when doing pickup/putdown etc
        /// </summary>
        private Transform originalParent;
        /// <summary>
        /// Tracks the last state requested through UpdateAttachment, so repeated requests for the
        /// same state return early and originalParent is not overwritten with the bone.
        /// </summary>
        private bool is_attached = false;


        [Header("To apply some rotation whilst being dragged set these")]
        public Transform dragLeanRotationParent;

        [Tooltip("Prop attach bone speed is baked into some animations that have interactions. Setting this checkbox uses that speed parameter to regulate the dynamic body drag speed,helping to sync the animation and the movement.")]
        public bool usePropAttachBoneSpeed;


        #region STARTING_INTERACTION_VALUES

        [Header("Starting Interaction Values")]
        [Tooltip("How far above or below the interaction's root can clients interact with this dragable?")]
        [Min(0.0f)]
        public float verticalInteractRange = 1.0f;

        [Header("Override/reduce the reach of the player - helps prevent player lerping from a long distance away")]
        public float overrideHorizontalReach = 0.4f;

        #endregion

        [Header("Letting Go")]
        [Tooltip("If the item moves of its own accord more than this distance from the character, they will stop interacting")]
        [Min(0.0f)]
        public float distanceFromIdealPositionToLetGo = 1.0f;

        [Header("Any colliders/rigidbodies need turning off when we pick item up?")]
        public bool disableCollidersDuringInteraction = true;
        public bool disableRigidBodyDuringInteraction = true;
        public bool disableCollisionsDuringInteraction = true;
        /// <summary>
        /// Read by Is180Allowed, which reports the inverse of this flag.
        /// </summary>
        public bool disable180DuringDrag = true;
        /// <summary>
        /// Only applies in CharacterIsDraggedByItem, and only while the move is not restricted to a
        /// path or zone.
        /// </summary>
        public bool setCharactersYawFromDrag = true;

        [Header("Dynamic Body Drag")]
        [InspectorNote("When using the drag each other mode, the velocity of this item is matched to the client's using a spring with this strength (mass relative so mass changes won't affect this)", order = 1)]
        public float dragVelocitySpringMultiplier = 50.0f;

        [InspectorNote("When using the drag each other mode, the XZ position of the client is sprung to the correct offset of the drag item using a spring with this strength (mass relative so mass changes won't affect this)", order = 1)]
        public float clientPositionSpringMultiplier = 200.0f;

        [InspectorNote("When the item has been sliding downhill, it takes this much time in seconds to scrub momentum off and come to a stop (if the character is trying to pull the other way)")]
        public float timeToRemoveMomentumAfterSlide = 1.0f;

        #endregion

        #region SMART_ELEMENT_CODE
        [System.Serializable]
        public class InteractionArea
        {
            public float startAngle;
            public GrabPoint grabPoint;
            public IKPoseBase IKPose;
            public bool active = true;

            [System.Serializable]
            public class List : Brivatia.DefaultValueList<InteractionArea>
            {
                /// <summary>
                /// A single area is returned whatever the angle or its active flag. Otherwise each
                /// entry n is paired with n+1, and the last entry is paired with the first. A
                /// normal pair claims angles above its start and up to its end. For a pair whose
                /// end is lower (the wrap), the start area is returned when the angle is below its
                /// start or at or above the end. The test only partitions the circle when areas are
                /// in ascending startAngle order, because earlier pairs must catch their angles
                /// first. With the defaults 45/135/225/315, an angle of 90 gives the area at 45,
                /// while both 10 and exactly 45 give the area at 315.
                /// </summary>
                public InteractionArea FindWithAngle(float approachAngleDegrees)
                {
                    if (Count == 1)
                    {
                        return this[0];
                    }

                    //find the interaction area that the client is closest to
                    for (int n = 0; n < Count; n++)
                    {
                        InteractionArea ias = this[n];
                        InteractionArea iae = this[(n + 1) % Count];
                        //deal with wrapping over 360
                        if (iae.startAngle < ias.startAngle)
                        {
                            if (ias.startAngle > approachAngleDegrees || iae.startAngle <= approachAngleDegrees)
                            {
                                return ias;
                            }
                        }
                        else
                        {
                            if (ias.startAngle < approachAngleDegrees && iae.startAngle >= approachAngleDegrees)
                            {
                                return ias;
                            }
                        }
                    }

                    // Reached for an empty list, or when no pair claims the angle, for example
                    // when every area has the same startAngle.
                    return null;
                }

                /// <summary>
                /// Builds four areas one unit from the pivot: start 45 with position (1,0,0) and
                /// yaw 270; start 135 with (0,0,-1) and yaw 0; start 225 with (-1,0,0) and yaw 90;
                /// start 315 with (0,0,1) and yaw 180. Each position comes from the sin and cos of
                /// (n+1)·90 degrees, and each yaw from ((n+1) mod 4)·90 + 180 wrapped to 360.
                /// </summary>
                public void ResetToDefault()
                {
                    Clear();

                    for (int n = 0; n < 4; n++)
                    {
                        float angleRadians = ((Mathf.PI / 2.0f) * (n + 1));   // sideways offsets around cube pivot 
                        Add(new InteractionArea
                        {
                            active = true,
                            grabPoint = new GrabPoint { position = new Vector3(Mathf.Sin(angleRadians), 0, Mathf.Cos(angleRadians)), additionalYaw = Mathf.Repeat((((n + 1) % 4) * 90) + 180.0f, 360.0f) },
                            IKPose = null,
                            startAngle = (n * 90.0f) + 45.0f
                        });
                    }
                }
            }

            /// <summary>
            /// Orders areas by ascending startAngle, the order FindWithAngle's pairing expects.
            /// </summary>
            public class Comparer : IComparer<InteractionArea>
            {
                public int Compare(CharacterItemInteractionDragAround.InteractionArea x, CharacterItemInteractionDragAround.InteractionArea y)
                {
                    if (x.startAngle < y.startAngle)
                    {
                        return -1;
                    }
                    if (x.startAngle == y.startAngle)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
        }

        /// <summary>
        /// Searched by approach angle both in CanClientInteract and when the Idle state picks the
        /// area to grab from.
        /// </summary>
        [NonReorderable, Brivatia.DrawInnerList]
        public InteractionArea.List interactionAreas = new InteractionArea.List();

        [System.Serializable]
        public struct GrabPoint
        {
            /// <summary>
            /// The position the client must go to in order to be able to drag this item
            /// </summary>
            public Vector3 position;

            /// <summary>
            /// The additional yaw angle the client must assume
            /// </summary>
            public float additionalYaw;

            /// <summary>
            /// Animator parameter driven by pulling from the sides.
            /// </summary>
            [InspectorNote("Value for the animator detailing whether the character will drag this object sideways or straight ahead - ranges from -1 to 1")]
            public float sidewaysAmount;

            [Tooltip("How much should the position shift relative to the drag item when it is downhill from the drag item? Prevents characters clipping into the item on steep inclines")]
            public Vector3 downhillShiftAmount;
        }

        #endregion

        /// <summary>
        /// Found among the children in OnStart. When present, the item's position is corrected
        /// along a path after each kinematic move, and the Dynamic drag stops pushing the item past
        /// the path's ends.
        /// </summary>
        private RestrictToPath restrictToPath;

        /// <summary>
        /// Length of ReachingForItem. With 0.05 and 0.02 s steps, the IK weight reads 0, 0.4, 0.8
        /// and then 1, and the state moves to DraggingItem on that fourth step.
        /// </summary>
        public float timeToReachOut = 0.05f;

        #region HELD_PROPERTIES

        /// <summary>
        /// The current ik pose that will be applied
        /// </summary>
        private IKPoseBase currentPose;

        /// <summary>
        /// The yaw of our character
        /// </summary>
        private float ourYaw;

        /// <summary>
        /// The original grab yaw rotation when the player interacted with us
        /// </summary>
        private float originalGrabYaw;
        /// <summary>
        /// Rebuilt from originalGrabYaw at the start of each UpdateState and again when a grab
        /// begins.
        /// </summary>
        private Quaternion originalGrabRotation;

        /// <summary>
        /// The interaction area the client grabbed us from
        /// </summary>
        private InteractionArea currentInteractionArea;

        /// <summary>
        /// The client's start pose, captured when the grab begins; the Dynamic reach blends from it
        /// to the ideal pose as the IK weight rises.
        /// </summary>
        private Vector3 clientPositionAtInteractStart;
        private Quaternion clientRotationAtInteractionStart;
        /// <summary>
        /// Collision mask of the client's object, captured at interaction start and used by the
        /// ground raycast under the client's ideal position.
        /// </summary>
        private LayerMask currentClientLayerMask;
        /// <summary>
        /// Refreshed at the end of every UpdateState that has a client, so it holds the client's
        /// position as of the last step.
        /// </summary>
        private Vector3 clientPrevPosition;

        /// <summary>
        /// Refreshed on each UpdateState that has a client. primaryYaw is the heading the item
        /// steers toward in CharacterIsDraggedByItem, and either flag keeps timeDragging counting.
        /// </summary>
        private bool hasPrimaryInput;
        private float primaryYaw;
        private bool hasSecondaryInput;
        private float secondaryYaw;

        /// <summary>
        /// Reused buffer so the ground probe allocates nothing; only the first four hits are
        /// considered.
        /// </summary>
        private RaycastHit[] idealPositionRaycastHits = new RaycastHit[4];

        /// <summary>
        /// Gives identity whenever the current area has its own IK pose. Because OnFixed only uses
        /// this when a pose exists, the grab yaw ends up applied only when the reverse pose stands
        /// in for an area that has none.
        /// </summary>
        private Quaternion OriginalGrabRotation
        {
            get
            {
                if (currentInteractionArea != null && currentInteractionArea.IKPose != null)
                {
                    return Quaternion.identity;
                }

                return originalGrabRotation;
            }
        }

        /// <summary>
        /// Standing capsule height of the client's player controller, or zero without a client or
        /// controller; a zero height gives the ground ray zero length.
        /// </summary>
        private float clientHeight
        {
            get
            {
                if (currentClient)
                {
                    EntityComponentMasterPlayerController playerController = currentClient.GetEntityComponent<EntityComponentMasterPlayerController>();
                    if (playerController)
                    {
                        return playerController.stateDrivenCharacter.standingCapsuleHeight;
                    }
                }

                return 0.0f;
            }
        }
        #endregion

        #region HELD_GAME_MODE_PROPERTIES

        /// <summary>
        /// Forward speed of the item in CharacterIsDraggedByItem. It is reset to zero when a grab
        /// begins and eased toward its target by dragAcceleration or dragDeceleration.
        /// </summary>
        private float currentDragSpeed;

        /// <summary>
        /// Persists between steps so the Dynamic drag force fades in and out over
        /// timeToRemoveMomentumAfterSlide instead of switching at once.
        /// </summary>
        private float itemVelocitySpringModifierSmoothed;
        #endregion

        #region CALLBACK_FUNCTIONS
        /// <summary>
        /// Caches the drag-style data and path restriction from the children, giving the drag data
        /// a reference back to this component, and picks the first non-kinematic rigidbody before
        /// any state update runs.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            dragData = GetComponentInChildren<InteractionDataDragStyle>();
            if (dragData)
            {
                dragData.OnStart(this);
            }

            restrictToPath = GetComponentInChildren<RestrictToPath>();

            UpdateDynamicBody();
        }

        #endregion

        #region UTILITIES
        /// <summary>
        /// False without an interaction controller. When true, placement follows the attach bone's
        /// animated position instead of fixed offsets.
        /// </summary>
        private bool UseAnimationDrivenDrag()
        {
            return interactionController && interactionController.characterCanUseAnimationDrivenDrag;
        }
        #endregion

        #region STATIC_METHODS
        /// <summary>
        /// Applies only the base class's restrictions; dragging adds none of its own.
        /// </summary>
        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
        {
            if (!base.IsActionAllowed(action))
                return false;

            return true;
        }

        /// <summary>
        /// Always 1, so the speeds it multiplies in UpdateCharacterDragsItemAnimation stay as
        /// written.
        /// </summary>
        private float TimeHeldScaler()
        {
            return 1.0f;
        }

        /// <summary>
        /// Does this interaction need to be processed?
        /// </summary>
        public override bool IsAvailableForUse()
        {
            // Only an idle, enabled item can start a new interaction; CanClientInteract checks
            // this first.
            return currentState == eState.Idle && !isDisabled;
        }

        public override bool IsInUse
        {
            // A client that is still assigned keeps the item in use even on a step where the state
            // has already returned to Idle.
            get { return currentState != eState.Idle || currentClient; }
        }

        #endregion
        #region UTILITY_FUNCTIONS

        private EntityComponentIKManagerBiped IKManager()
        {
            if (!currentClient)
            {
                return null;
            }

            return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
        }

        /// <summary>
        /// Called whenever there is a state change which requires a switch between player kinematic mode and not
        /// </summary>
        protected void SetPhysicsComponents(bool active)
        {
            if (disableCollidersDuringInteraction)
            {
                foreach (var kvp in colliders)
                {
                    kvp.enabled = active;
                }
            }

            if (disableRigidBodyDuringInteraction)
            {
                foreach (var kvp in rigidbodies)
                {
                    kvp.isKinematic = !active;
                }
            }

            if (disableCollisionsDuringInteraction)
            {
                foreach (var client in currentClient.allColliders)
                {
                    foreach (var collider in colliders)
                    {
                        Physics.IgnoreCollision(client, collider, !active);
                    }
                }
            }
        }

        /// <summary>
        /// Needs an interaction in progress and a positive weight, so the pose is not driven during
        /// Idle or the zero-weight first reaching step.
        /// </summary>
        public override bool IsIKActive()
        {
            return IsInUse && currentIKWeight > 0;
        }

        /// <summary>
        /// Reset to zero at the start of each UpdateState and raised only by states that hold the
        /// item, so it never keeps a value from an earlier step.
        /// </summary>
        private float currentIKWeight;
        /// <summary>
        /// Time spent reaching or dragging while there is input or AI control; it drops back to
        /// zero on any such step without input.
        /// </summary>
        private float timeDragging = 0.0f;

        private InteractionDataDragStyle dragData;
        /// <summary>
        /// Speeds are in units per second and rates per second squared for the
        /// CharacterIsDraggedByItem routine; rotationRate is in degrees per second, and the lean
        /// values are the tilt angle and degrees per second of the lean parent.
        /// </summary>
        public float dragAcceleration = 1.0f;
        public float dragDeceleration = 2.0f;
        public float maxDragSpeed = 1.0f;
        public float rotationRate = 360.0f;
        public float maxDragLeanAngleToApply = 5.0f;
        public float leanRate = 5.0f;
        public float leanRateBackToRest = 45.0f;

        /// <summary>
        /// First non-kinematic rigidbody among the item's rigidbodies, or null. The Dynamic drag
        /// applies forces only when one exists.
        /// </summary>
        private Rigidbody dynamicBody = null;


        /// <summary>
        /// Re-run every physics step because SetPhysicsComponents can change isKinematic. With
        /// disableRigidBodyDuringInteraction set, every body is kinematic during the interaction,
        /// so this finds none and the Dynamic drag skips its force block.
        /// </summary>
        private void UpdateDynamicBody()
        {
            dynamicBody = null;
            if (rigidbodies != null && rigidbodies.Length > 0)
            {
                foreach (Rigidbody rb in rigidbodies)
                {
                    if (rb.isKinematic == true)
                        continue;

                    dynamicBody = rb;
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing until the game and main player are ready or when the step has no elapsed
        /// time. Otherwise it refreshes the dynamic body, then runs the state machine, then feeds
        /// the pose, so the pose uses this step's choice and weight.
        /// </summary>
        public override void OnFixed(float elapsed)
        {
            base.OnFixed(elapsed);

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }


            if (elapsed > 0.0f)
            {
                UpdateDynamicBody();

                UpdateState(elapsed);

                if (entityComponentIKManager && IsIKActive() && currentPose)
                {
                    // The pose target is poseTransformParent when set, otherwise the item itself.
                    Transform t = poseTransformParent != null ? poseTransformParent : transform;
                    
                    Vector3 position = t.position;
                    Quaternion rotation = t.rotation;
                    if (originalGrabYaw != 0.0f)
                    {
                        // Some items need additional rotational offsets to be grabbed from certain angles
                        rotation = OriginalGrabRotation * rotation;
                    }
                    currentPose.SetData(entityComponentIKManager.bipedIKManager, position, rotation);
                }
            }
        }


        #endregion

        #region INTERACTION

		/// <summary>
		/// Flat distance a client may be from the bounding zone and still interact.
		/// </summary>
		private float HorizontalReach (EntityBase client) 
		{
			if ( overrideHorizontalReach > 0.0f )
			{
				return overrideHorizontalReach;
			}
			else
			{
                return client.cached_EntityComponentInteractionController.HorizontalReach;
			}
		}

		/// <summary>
		/// Checks run in order: the item must be idle and enabled, the client non-null, near
		/// enough, and of a matching base. The client must be able to interact, face within 90
		/// degrees of the item, and stand within reach of the bounding zone. Then the required
		/// input is checked unless ignored, and finally the approach angle must map to an active
		/// area, with the client not higher than verticalInteractRange in item space.
		/// </summary>
		public override bool CanClientInteract( EntityBase client, bool ignoreInputRequirements )
		{
			//nobody can use this if it's in another state
			if ( !IsAvailableForUse() )
			{
				return false;
			}

            if (client == null)
            {
                return false;
            }

            //not too close or too far
            if (IsFarEnoughAwayToIgnore(client, 2.0f))
			{
				return false;
			}
            
            if (!DoesClientBaseMatch(client))
            {
                return false;
            }

            bool ableToInteract = IsAbleToInteract(client);

            if (ableToInteract)
            {
                //should we ignore this because we are within 90 degrees of this transforms forward direction?
                Vector3 flatVector = transform.position - client.WorldPosition;
                flatVector.y = 0;
                float angleDegreesFromForward = Vector3.SignedAngle(Vector3.forward, flatVector.normalized, Vector3.up);
                if (Mathf.Abs(Mathf.DeltaAngle(client.WorldRotation.eulerAngles.y, angleDegreesFromForward)) > 90)
                {
                    ableToInteract = false;
                }
            }

            if (ableToInteract && boundingZone)
            {
                // Only the flat distance to the zone's closest point counts, measured against
                // HorizontalReach.
                Vector3 vectorToClosestPoint = (boundingZone.GetClosestPoint(client.WorldPosition) - client.WorldPosition);
                vectorToClosestPoint.y = 0;  // ignore if they are in front of or whatever relative to the bounding zone

                ableToInteract = (vectorToClosestPoint.magnitude > HorizontalReach(client)) ? false : true;
            }

			//the client must have the required input to use this
            if ( ableToInteract && !ignoreInputRequirements )
            {
				ableToInteract = HasRequiredInput( client, false );
                // For this input style the client must also be under AI control; a
                // player-controlled client is rejected even with the input held.
                if (inputStyle == eUserInputStyle.ForNPCUseOnly_DEPRECATING_USE_CLIENTBASE)
                {
                    if (!FindInteractionController(client).IsUnderAIControl)
                        return false;
                }
			}	
			
            if ( ableToInteract )
            {
                float angle = CalcInteractionAngle(client.WorldPosition, transform);
                bool angleAllowed = CanInteractFromAngle( angle );
                // Only an upper limit is tested on the client's local height.
                bool heightAllowed = transform.InverseTransformPoint( client.WorldPosition ).y <= verticalInteractRange;
                return angleAllowed && heightAllowed;
            }
			
			return false;
		}       
        /// <summary>
        /// Captures the client's collision mask and position before the state machine picks up the
        /// client on the next step.
        /// </summary>
        public override void OnInteractionStart(EntityBase client)
        {
            base.OnInteractionStart(client);
            currentClientLayerMask = UnityUtils.GetObjectCollisionLayerMask(client.gameObject);
            clientPrevPosition = client.WorldPosition;
            
        }
        /// <summary>
        /// Wraps the angle into 0..360 so it can be compared with the areas' startAngles.
        /// </summary>
        private static float CalcInteractionAngle(Vector3 clientPosition, Transform transform)
        {
            return Mathf.Repeat(Utils.CalcInteractionAngle(clientPosition, transform), 360.0f);
        }

        /// <summary>
        /// Can a client interact with us from this approach angle?
        /// </summary>
        private bool CanInteractFromAngle(float angleDegrees)
        {
            InteractionArea area = interactionAreas.FindWithAngle(angleDegrees);
            return area != null && area.active;
        }

        public override bool Is180Allowed
        {
            get
            {
                return !disable180DuringDrag;
            }
        }

        #endregion

        #region UPDATE_STATEMACHINE

        /// <summary>
        /// Runs once per physics step. Per-step outputs (IK weight, pose, lean) are reset, the
        /// current state's case picks newState, and a non-None result switches state and resets the
        /// timer. Then timeDragging, the lean parent and the client's previous position are
        /// updated.
        /// </summary>
        private void UpdateState(float elapsed)
        {
            currentIKWeight = 0.0f;
            eState newState = eState.None;
            // Defaults to the grabbed area's pose, possibly null; the reverse check below can
            // replace it while a client is present.
            currentPose = currentInteractionArea?.IKPose;
            // Identity with the back-to-rest rate unless a drag routine supplies a lean, so the
            // lean parent returns to rest on any step that does not lean.
            Quaternion dragLeanRotation = Quaternion.identity;
            float currentLeanRate = leanRateBackToRest;

            if (currentClient)
            {
                hasPrimaryInput = interactionController.GetUserInputPrimaryRotationAngle(ref primaryYaw);
                hasSecondaryInput = interactionController.GetUserInputSecondaryRotationAngle(ref secondaryYaw);

                // Signed yaw from the item's forward to the client's facing, in -180..180.
                float relativeYaw = Vector3.SignedAngle(transform.forward, currentClient.PositionTracker.forward, Vector3.up);
                // Uses reverseDragPose when the client's yaw relative to the item's forward is
                // within 90 degrees of reverseRelativeYaw.
                if (reverseDragPose && Mathf.Abs(Mathf.DeltaAngle(relativeYaw, reverseRelativeYaw)) < 90.0f)
                {
                    currentPose = reverseDragPose;
                }
            }

            originalGrabRotation = Quaternion.AngleAxis(originalGrabYaw, Vector3.up);

            switch (currentState)
            {
                case eState.Idle:
                    // A grab starts only when the client's approach angle maps to an active area.
                    // The area, grab yaw, the client's start pose and ourYaw are all captured on
                    // this step, and item physics is switched off before reaching begins.
                    if (currentClient != null && HasRequiredInputAndAbleToInteract())
                    {
                        float angle = CalcInteractionAngle(currentClient.WorldPosition, transform);
                        currentInteractionArea = null;
                        if (CanInteractFromAngle(angle))
                        {
                            currentInteractionArea = interactionAreas.FindWithAngle(angle);
                            originalGrabYaw = currentInteractionArea.grabPoint.additionalYaw;
                            originalGrabRotation = Quaternion.AngleAxis(originalGrabYaw, Vector3.up);
                            clientPositionAtInteractStart = currentClient.WorldPosition;
                            clientRotationAtInteractionStart = currentClient.WorldRotation;
                            SetPhysicsComponents(false);
                            currentDragSpeed = 0.0f;
                            // Faces the drag heading opposite the item's forward; an item at yaw
                            // 30 gives 210.
                            ourYaw = transform.rotation.eulerAngles.y + 180.0f;
                            timeDragging = 0.0f;
                            newState = eState.ReachingForItem;
                        }
                    }
                    break;

                case eState.ReachingForItem:
                    // Ramps from 0 toward 1 over timeToReachOut, clamped so extra time in the
                    // state keeps it at 1.
                    currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0.0f, 1.0f);

                    // Only Dynamic items with a character-controller client slide the client from
                    // its start pose to the grab pose, blended by the same weight as the IK.
                    if (physicsType == ePhysicsType.Dynamic && currentClient.unityCharacterController)
                    {
                        Vector3 idealPosition;
                        Quaternion idealRotation;
                        CalculateClientIdealPositionRotation(false, out idealPosition, out idealRotation);

                        Vector3 reachPosition = Vector3.Lerp(clientPositionAtInteractStart, idealPosition, currentIKWeight);
                        currentClient.MoveToNewPosition(reachPosition, false);

                        Quaternion reachRotation = Quaternion.Slerp(clientRotationAtInteractionStart, idealRotation, currentIKWeight);
                        currentClient.MoveToNewRotation(reachRotation);
                    }

                    // Releasing the input during the reach skips putting down and goes to Finish.
                    if (!HasRequiredInput(currentClient, false))
                    {
                        newState = eState.Finish;
                    }
                    else if (stateTimer >= timeToReachOut)
                    {
                        newState = eState.DraggingItem;
                    }
                    break;

                case eState.DraggingItem:
                    {
                        // Applied on every dragging step so the heavy-item speed holds; Finish
                        // sets both multipliers back to 1.
                        EntityComponentMasterPlayerController playerController = currentClient.GetEntityComponent<EntityComponentMasterPlayerController>();
                        if (playerController != null)
                        {
                            playerController.stateDrivenCharacter.userdefWalkSpeedMultiplier = playerController.stateDrivenCharacter.speedLimitWithHeavyItem / weight;
                            playerController.stateDrivenCharacter.userdefRunSpeedMultiplier = playerController.stateDrivenCharacter.speedLimitWithHeavyItem / weight;
                        }

                        // The client lets go when the controller now ignores this interaction,
                        // when the item is disabled, or when player input is not allowed by the
                        // game status.
                        bool letGo = interactionController.DoWeIgnoreThisInteraction(this) || IsDisabled;
                        if (!letGo && !AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
                        {
                            letGo = true;
                        }

                        if (letGo)
                        {
                            newState = eState.PuttingDownItem;
                        }
                        else if (interactionController.IsDoing180())
                        {
                            newState = eState.Doing180;
                        }
                        else
                        {
                            // Each routine returns None to stay, PuttingDownItem when the input is
                            // released, or, for Dynamic, DraggingItem or Finish.
                            switch (physicsType)
                            {
                                case ePhysicsType.Kinematic:
                                    switch (mode)
                                    {
                                        case eMode.CharacterIsDraggedByItem:
                                            newState = UpdateCharacterIsDraggedByItem(elapsed, ref dragLeanRotation, ref currentLeanRate);
                                            break;
                                        case eMode.ItemIsDraggedByCharacter:
                                            if (UseAnimationDrivenDrag())
                                            {
                                                newState = UpdateCharacterDragsItemAnimation(elapsed, ref dragLeanRotation, ref currentLeanRate);
                                            }
                                            else
                                            {
                                                newState = UpdateCharacterDragsItem(elapsed, ref dragLeanRotation, ref currentLeanRate);
                                            }
                                            break;
                                    }
                                    break;

                                case ePhysicsType.Dynamic:
                                    newState = UpdateItemAndCharacterDragEachOther(elapsed);
                                    break;
                            }
                        }
                        break;
                    }

                // Waits for the turn to end, then goes back to ReachingForItem, which restarts the
                // IK ramp from zero because the timer is reset.
                case eState.Doing180:
                    if (!interactionController.IsDoing180())
                    {
                        newState = eState.ReachingForItem;
                    }
                    break;

                // Holds full IK weight for this one step, detaches the item, and leaves the
                // physics restore to Finish on the next step.
                case eState.PuttingDownItem:
                    currentIKWeight = 1.0f;
                    UpdateAttachment(false);
                    newState = eState.Finish;
                    break;

                // Restores item physics and the client's speed multipliers, then clears the client
                // so IsInUse drops and the item can be grabbed again.
                case eState.Finish:
                    {
                        SetPhysicsComponents(true);

                        EntityComponentMasterPlayerController playerController = currentClient.GetEntityComponent<EntityComponentMasterPlayerController>();
                        if (playerController != null)
                        {
                            playerController.stateDrivenCharacter.userdefWalkSpeedMultiplier = 1.0f;
                            playerController.stateDrivenCharacter.userdefRunSpeedMultiplier = 1.0f;
                        }

                        currentClient = null;
                        newState = eState.Idle;
                        break;
                    }
            }

            // A transition resets the timer to zero; staying adds this step's time.
            if (newState != eState.None)
            {
                currentState = newState;
                stateTimer = 0.0f;
            }
            else
            {
                stateTimer += elapsed;
            }

            // Only reaching and dragging affect timeDragging; it keeps its value through the other
            // states.
            if (currentState == eState.ReachingForItem || currentState == eState.DraggingItem)
            {
                if (hasPrimaryInput || hasSecondaryInput || interactionController.IsUnderAIControl)
                {
                    timeDragging += elapsed;
                }
                else
                {
                    timeDragging = 0.0f;
                }
            }

            // Turns the lean parent toward this step's target lean at currentLeanRate degrees per
            // second.
            if (dragLeanRotationParent)
            {
                dragLeanRotationParent.localRotation = Quaternion.RotateTowards(dragLeanRotationParent.localRotation, dragLeanRotation, elapsed * currentLeanRate);
            }

            if (currentClient)
            {
                clientPrevPosition = currentClient.WorldPosition;
            }
        }

        /// <summary>
        /// Attaching stores the current parent and re-parents to the client's drag bone while
        /// keeping the world pose. If the IK manager or bone is missing, the item stays where it is
        /// but is still marked attached. Detaching restores the stored parent.
        /// </summary>
        public void UpdateAttachment(bool want_attached)
        {
            if (want_attached == is_attached)
            {
                return;
            }

            if (want_attached)
            {
                originalParent = transform.parent;

                EntityComponentIKManagerBiped ikManager = IKManager();
                if (ikManager)
                {
                    GameObject bone = ikManager.bipedSkeletonInstance.GetBone(dragBone, false);
                    if (bone)
                    {
                        transform.SetParent(bone.transform, true);
                    }
                }
            }
            else
            {
                transform.SetParent(originalParent);
            }

            is_attached = want_attached;
        }

        /// <summary>
        /// Steers ourYaw toward the input heading at rotationRate and moves the item along ourYaw
        /// at currentDragSpeed, only along the path direction when restricted. It then sets the
        /// lean, runs the path correction, and pulls the client toward the current pose. The result
        /// is PuttingDownItem once the input is released, otherwise None.
        /// </summary>
        private eState UpdateCharacterIsDraggedByItem(float elapsed, ref Quaternion drag_lean_rotation, ref float lean_rate)
        {
            Vector3 restrictionDirection;
            PathBase restrictionPath;
            bool isRestricted = interactionController.IsRestrictedToPathOrZone(out restrictionDirection, out restrictionPath);

            eState newState = eState.None;
            currentIKWeight = 1.0f;

            float targetDragSpeed = 0.0f;
            if (hasPrimaryInput)
            {
                float targetYaw = primaryYaw;
                // The difference is taken before ourYaw turns, so the speed decision uses this
                // step's starting heading.
                float yawDifference = Mathf.DeltaAngle(ourYaw, targetYaw);
                ourYaw = Mathf.MoveTowardsAngle(ourYaw, targetYaw, elapsed * rotationRate);
                if (yawDifference < 45.0f)
                {
                    targetDragSpeed = maxDragSpeed;
                }
            }

            // Accelerates and decelerates at separate rates. With dragAcceleration 1, maxDragSpeed
            // 1 and 0.02 s steps, speed reaches full after 50 steps (one second); with
            // dragDeceleration 2 it stops from full in half a second.
            currentDragSpeed = Mathf.MoveTowards(currentDragSpeed, targetDragSpeed, currentDragSpeed < targetDragSpeed ? elapsed * dragAcceleration : elapsed * dragDeceleration);

            if (currentDragSpeed > 0.0f)
            {
                Quaternion dragRotation = Quaternion.AngleAxis(ourYaw, Vector3.up);
                Vector3 movement = dragRotation * Vector3.forward * currentDragSpeed * elapsed;

                if (isRestricted)
                {
                    // only allow movement along the restriction direction
                    movement = Quaternion.FromToRotation(restrictionDirection, Vector3.forward) * movement;
                    movement.x = 0.0f;
                    movement.y = 0.0f;
                    movement = Quaternion.FromToRotation(Vector3.forward, restrictionDirection) * movement;
                }

                transform.position += movement;

                if (setCharactersYawFromDrag && !isRestricted)
                {
                    // Writes the drag heading straight onto the client's position tracker, so the
                    // character turns with the item instantly.
                    currentClient.PositionTracker.rotation = dragRotation;
                }
            }

            if (currentDragSpeed > 0.0f)
            {
                // The yaw of the drag heading relative to the item is snapped to a multiple of 90
                // by Utils.Snap, and the lean axis is turned a further 90 degrees from that, so
                // the tilt is about a horizontal axis at right angles to the snapped drag
                // direction.
                Vector3 leanAxis = Quaternion.AngleAxis(Utils.Snap(ourYaw - transform.eulerAngles.y, 90.0f) + 90.0f, Vector3.up) * Vector3.forward;
                drag_lean_rotation = Quaternion.AngleAxis(maxDragLeanAngleToApply, leanAxis);
                lean_rate = leanRate;
            }

            if (restrictToPath)
            {
                bool positionWasUpdated, wasClippedToEnd;
                // Lets the path component correct the position just moved; its two outputs are not
                // needed here.
                restrictToPath.DoManualUpdate(out positionWasUpdated, out wasClippedToEnd);
            }

            if (currentDragSpeed > 0.0f && currentPose != null)
            {
                // Skipped when there is no IK pose on the area and no reverse pose.
                Vector3 posePosition = currentPose.transform.position;
                // Moves the client at most characterPositionLerpRateWhenDraggedByItem units per
                // second toward the pose, so the character trails the item instead of snapping to
                // it.
                currentClient.PositionTracker.position = Vector3.MoveTowards(currentClient.PositionTracker.position, posePosition, characterPositionLerpRateWhenDraggedByItem * elapsed);
            }

            if (!HasRequiredInput(currentClient, false))
            {
                newState = eState.PuttingDownItem;
            }

            return newState;
        }

        /// <summary>
        /// Available only with animation-driven drag and a real attach bone. The client ideal is
        /// the item position plus the vector from the bone's pre-IK position to the client,
        /// flattened to the item's height, and the rotation is ourYaw + originalGrabYaw. Otherwise
        /// it returns false with a zero position and identity rotation.
        /// </summary>
        public bool GetNEWIdealInteractionLocation(out Vector3 position, out Quaternion rotation)
        {
            if (UseAnimationDrivenDrag() && attachmentBone != BipedSkeletonDefinition.eBone.None && attachmentBone != BipedSkeletonDefinition.eBone.Root)
            {
                Vector3 bonePosition = Vector3.zero;
                if (entityComponentIKManager.bipedSkeletonInstance.GetBonePreIK(attachmentBone, ref bonePosition))
                {
                    if (HelperEditorSettings.ShowDragDebug)
                    {
                        DebugManager.DrawCross(bonePosition, 0.1f, Color.blue);
                    }

                    Vector3 boneToClient = GetCurrentClient().WorldPosition - bonePosition;
                    float yaw = ourYaw + originalGrabYaw;
                    rotation = Quaternion.AngleAxis(yaw, Vector3.up);
                    position = transform.position + boneToClient;
                    position.y = transform.position.y;
                    return true;
                }
            }

            position = Vector3.zero;
            rotation = Quaternion.identity;
            return false;
        }

        /// <summary>
        /// For Dynamic items, this overrides the base result using the area at inputPosition's
        /// angle. Even before any grab it writes currentInteractionArea and ourYaw, which later
        /// calculations read.
        /// </summary>
        public override void GetIdealInteractionLocation(Vector3 inputPosition, out Vector3 position, out Quaternion rotation)
        {
            GetIdealInteractionLocation(out position, out rotation);

            if (physicsType == ePhysicsType.Dynamic)
            {
                float angle = CalcInteractionAngle(inputPosition, transform);
                if (CanInteractFromAngle(angle))
                {
                    InteractionArea area = interactionAreas.FindWithAngle(angle);
                    currentInteractionArea = area;
                    ourYaw = transform.rotation.eulerAngles.y + 180.0f;
                    CalculateClientIdealPositionRotation(true, out position, out rotation);
                }
            }
        }

        /// <summary>
        /// Tries three sources in order: the attach-bone placement, the first drag-style location
        /// when valid, and finally a point behind OurPosition by maintainClientLocalOffset rotated
        /// to ourYaw + originalGrabYaw.
        /// </summary>
        public override void GetIdealInteractionLocation(out Vector3 position, out Quaternion rotation)
        {
            if (GetNEWIdealInteractionLocation(out position, out rotation))
            {
                return;
            }

            if (dragData)
            {
                InteractionDataDragStyle.InteractionLocation location = dragData.GetInteractionLocation(0);
                if (location != null && location.valid)
                {
                    location.CalcClientLocation(transform.position, transform.rotation, out position, out rotation);
                    return;
                }
            }

            rotation = Quaternion.AngleAxis(ourYaw + originalGrabYaw, Vector3.up);
            position = OurPosition + rotation * -maintainClientLocalOffset;

            if (HelperEditorSettings.ShowDragDebug)
            {
                DebugManager.DrawArrow(position, rotation * Vector3.forward + position, Color.blue, 0.0f, true, false);
            }
        }

        /// <summary>
        /// Starts from the client's position at the item's height. With animation-driven drag it
        /// uses the attach bone's pre-IK position instead. Without animation drag, a valid
        /// drag-style location decides the result on its own; otherwise the rotated drag offset is
        /// added when maintainDragOffsetFromPlayer is set.
        /// </summary>
        public void GetOurIdealLocationFromCurrentClient(Quaternion idealClientRotation, out Vector3 position)
        {
            Vector3 idealPosition = currentClient.WorldPosition;
            idealPosition.y = transform.position.y;

            if (UseAnimationDrivenDrag() && attachmentBone != BipedSkeletonDefinition.eBone.None && attachmentBone != BipedSkeletonDefinition.eBone.Root)
            {
                Vector3 bonePosition = Vector3.zero;
                if (entityComponentIKManager.bipedSkeletonInstance.GetBonePreIK(attachmentBone, ref bonePosition))
                {
                    idealPosition = bonePosition;
                    idealPosition.y = transform.position.y;
                }
            }

            if (!UseAnimationDrivenDrag() && dragData)
            {
                InteractionDataDragStyle.InteractionLocation location = dragData.GetInteractionLocation(0);
                if (location != null && location.valid)
                {
                    Vector3 clientPosition;
                    Quaternion clientRotation;
                    location.CalcClientLocation(transform.position, transform.rotation, out clientPosition, out clientRotation);
                    // Keeps the spacing the drag data defines: if that location puts the client
                    // one unit behind the item, the item is placed one unit ahead of the client's
                    // current position.
                    position = currentClient.WorldPosition + (transform.position - clientPosition);

                    if (HelperEditorSettings.ShowDragDebug)
                    {
                        DebugManager.DrawArrow(position, clientRotation * Vector3.forward + position, Color.green, 0.0f, true, false);
                    }
                    return;
                }
            }

            if (maintainDragOffsetFromPlayer)
            {
                idealPosition += Quaternion.AngleAxis(ourYaw + originalGrabYaw, Vector3.up) * maintainClientLocalOffset;
            }

            position = idealPosition;
        }

        /// <summary>
        /// Releasing input puts the item down. Otherwise the client turns toward its ideal rotation
        /// at 360 degrees per second and the item moves up to 10 units per second toward the point
        /// derived from the client. When the path correction then moves the item, the client is
        /// pulled toward its recomputed ideal at 2 units per second.
        /// </summary>
        private eState UpdateCharacterDragsItem(float elapsed, ref Quaternion drag_lean_rotation, ref float lean_rate)
        {
            if (!HasRequiredInput(currentClient, false))
            {
                return eState.PuttingDownItem;
            }

            Vector3 clientIdealPosition;
            Quaternion clientIdealRotation;
            GetIdealInteractionLocation(out clientIdealPosition, out clientIdealRotation);
            currentClient.PositionTracker.rotation = Quaternion.RotateTowards(currentClient.PositionTracker.rotation, clientIdealRotation, elapsed * 360.0f);

            Vector3 ourIdealPosition;
            GetOurIdealLocationFromCurrentClient(clientIdealRotation, out ourIdealPosition);

            if (HelperEditorSettings.ShowDragDebug)
            {
                DebugManager.DrawFlatStar(ourIdealPosition, 0.2f, Color.red);
            }

            transform.position = Vector3.MoveTowards(transform.position, ourIdealPosition, elapsed * 10.0f);

            bool positionWasUpdated, wasClippedToEnd;
            ApplyPathRestrictions(out positionWasUpdated, out wasClippedToEnd);

            if (positionWasUpdated)
            {
                Vector3 restrictedClientPosition;
                Quaternion restrictedClientRotation;
                GetIdealInteractionLocation(out restrictedClientPosition, out restrictedClientRotation);
                currentClient.PositionTracker.position = Vector3.MoveTowards(currentClient.PositionTracker.position, restrictedClientPosition, elapsed * 2.0f);
            }

            return eState.None;
        }

        /// <summary>
        /// With a path component, runs its correction and sets ourYaw to the item's yaw as it
        /// stands afterwards; without one, both outputs are false.
        /// </summary>
        private void ApplyPathRestrictions(out bool positionWasUpdated, out bool wasClippedToEnd)
        {
            if (restrictToPath)
            {
                restrictToPath.DoManualUpdate(out positionWasUpdated, out wasClippedToEnd);
                ourYaw = transform.rotation.eulerAngles.y;

                Vector3 clientPosition;
                Quaternion clientRotation;
                GetIdealInteractionLocation(out clientPosition, out clientRotation);
                return;
            }

            positionWasUpdated = false;
            wasClippedToEnd = false;
        }

        /// <summary>
        /// The offset from the item is the grab point rotated by the item, plus the downhill shift.
        /// With includeAttachBoneOffset and a readable attach bone, the offset is replaced by the
        /// bone-to-client vector turned from the client's current rotation to its ideal rotation.
        /// The result is then dropped onto the ground by a downward ray.
        /// </summary>
        private void CalculateClientIdealPositionRotation(bool includeAttachBoneOffset, out Vector3 clientIdealPosition, out Quaternion clientIdealRotation)
        {
            GrabPoint grabPoint = currentInteractionArea.grabPoint;
            Vector3 offset = transform.rotation * grabPoint.position;
            clientIdealRotation = Quaternion.AngleAxis(grabPoint.additionalYaw + ourYaw, transform.up);

            // shift the client away from the item when they are downhill of it
            Vector3 offsetDirection = offset.normalized;
            Vector3 downhillShift = transform.rotation * grabPoint.downhillShiftAmount;
            // The share of the shift follows how far the offset points down: an offset direction
            // with y = -0.5 gets half the shift, and a level or rising one gets none.
            float downhillAmount = Mathf.Clamp01(-offsetDirection.y);
            offset += downhillShift * downhillAmount;

            if (HelperEditorSettings.ShowDragDebug)
            {
                DebugManager.DrawCircle(Vector3.up, offset + transform.position, 0.15f, 10, ColourLibrary.Red.Ferrari, 0.0f, true, false);
            }

            Vector3 attachBonePosition = Vector3.zero;
            if (includeAttachBoneOffset && entityComponentIKManager && entityComponentIKManager.bipedSkeletonInstance.GetBonePreIK(attachmentBone, ref attachBonePosition))
            {
                Vector3 boneToClient = currentClient.WorldPosition - attachBonePosition;

                if (HelperEditorSettings.ShowDragDebug)
                {
                    DebugManager.DrawCircle(Vector3.up, attachBonePosition, 0.12f, 10, ColourLibrary.Red.Burgandy, 0.0f, true, false);
                }

                offset = Quaternion.Inverse(currentClient.WorldRotation) * clientIdealRotation * boneToClient;
            }

            clientIdealPosition = transform.position + offset;

            // find the ground below the ideal position, ignoring the item itself
            int hitCount = Physics.RaycastNonAlloc(new Ray(clientIdealPosition + Vector3.up * clientHeight, Vector3.down), idealPositionRaycastHits, clientHeight * 2.0f, currentClientLayerMask, QueryTriggerInteraction.Ignore);
            if (hitCount > 0)
            {
                float closestSqrDistance = float.MaxValue;
                Vector3 closestPoint = Vector3.zero;
                for (int n = 0; n < hitCount; n++)
                {
                    RaycastHit hit = idealPositionRaycastHits[n];
                    // Hits on the dragged body are skipped so the client is not placed on top of
                    // the item.
                    if (hit.rigidbody == dynamicBody)
                    {
                        continue;
                    }

                    float sqrDistance = (hit.point - clientIdealPosition).sqrMagnitude;
                    if (sqrDistance < closestSqrDistance)
                    {
                        closestSqrDistance = sqrDistance;
                        closestPoint = hit.point;
                    }
                }

                // The position is left unchanged when every hit was on the item itself.
                if (closestSqrDistance < float.MaxValue)
                {
                    clientIdealPosition = closestPoint;
                }
            }
        }

        /// <summary>
        /// Releases when input stops and finishes when the client drifts too far from its ideal.
        /// Otherwise it turns the client toward the ideal rotation and moves the client to the
        /// ideal, by spring force or by a direct move. It then springs the item's flat velocity
        /// toward the animator's velocity, adjusted for blocking walls, downhill slides, path ends
        /// and the prop attach speed.
        /// </summary>
        private eState UpdateItemAndCharacterDragEachOther(float elapsed)
        {
            if (HelperEditorSettings.ShowDragDebug)
            {
                DebugManager.StartTrackingTransform(transform, ColourLibrary.Yellow.Dijon);
                DebugManager.StartTrackingTransform(currentClient.PositionTracker, ColourLibrary.Green.Paris);
            }

            if (!HasRequiredInput(currentClient, false))
            {
                if (HelperEditorSettings.ShowDragDebug)
                {
                    DebugManager.StopTrackingTransform(transform);
                    DebugManager.StopTrackingTransform(currentClient.PositionTracker);
                }
                return eState.PuttingDownItem;
            }

            // Recomputed from the item's own yaw each step, so the client follows however the
            // physics has turned the item.
            ourYaw = transform.rotation.eulerAngles.y + 180.0f;

            Vector3 clientIdealPosition;
            Quaternion clientIdealRotation;
            CalculateClientIdealPositionRotation(true, out clientIdealPosition, out clientIdealRotation);

            if (Vector3.Distance(currentClient.WorldPosition, clientIdealPosition) > distanceFromIdealPositionToLetGo)
            {
                currentIKWeight = 0.0f;
                return eState.Finish;
            }

            Animator animator = interactionController.GetAnimator();
            StateDrivenCharacterBase stateDrivenCharacter = currentClient.GetEntityComponent<EntityComponentMasterPlayerController>()?.stateDrivenCharacter;

            if (dynamicBody)
            {
                // Without a state-driven character, input counts as full strength and the
                // direction stays zero.
                float inputMagnitude = 1.0f;
                Vector3 inputDirection = Vector3.zero;
                if (stateDrivenCharacter)
                {
                    PlayerCharacterInputState input = stateDrivenCharacter.GetHistoricInput(0);
                    inputMagnitude = Mathf.Clamp01(input.movement3dMagnitude);
                    inputDirection = new Vector3(input.cameraFloorAligned3dMovementX, 0.0f, input.cameraFloorAligned3dMovementZ);
                }

                // Uses the item's right axis flipped to point downward, so only a tilt about the
                // item's forward axis defines downhill.
                Vector3 downhillDirection = transform.right;
                if (downhillDirection.y > 0.0f)
                {
                    downhillDirection = -downhillDirection;
                }

                Vector3 itemToClient = Vector3.Normalize(currentClient.WorldPosition - transform.position);
                bool clientIsDownhill = false;
                float downhillDot = Vector3.Dot(downhillDirection, itemToClient);
                // A dot product above 0.7 means the direction from item to client lies within
                // about 46 degrees of downhill.
                if (downhillDot > 0.7f)
                {
                    if (HelperEditorSettings.ShowDragDebug)
                    {
                        Debug.Log("Client downhill of item: " + downhillDot, this);
                    }
                    clientIsDownhill = true;
                }

                currentClient.MoveToNewRotation(Quaternion.RotateTowards(currentClient.WorldRotation, clientIdealRotation, elapsed * 180.0f));

                bool clientFreeToMove = false;
                float clientFreeToMoveAmount = 0.0f;

                if (currentClient.rigidBody)
                {
                    if (HelperEditorSettings.ShowDragDebug)
                    {
                        DebugManager.DrawCross(currentClient.rigidBody.position, 0.1f, ColourLibrary.Blue.Azure);
                        Debug.DrawLine(currentClient.rigidBody.position, clientIdealPosition, ColourLibrary.Green.Emerald);
                        DebugManager.DrawCross(clientIdealPosition, 0.2f, ColourLibrary.Blue.Sapphire);
                    }

                    // spring the client towards the ideal position
                    Vector3 itemMovement = dynamicBody.velocity * elapsed;
                    Vector3 positionError = clientIdealPosition + itemMovement - currentClient.rigidBody.position;
                    float springStrength = currentClient.rigidBody.mass * clientPositionSpringMultiplier;
                    Vector3 springForce = positionError * springStrength;
                    springForce.y = 0.0f;
                    float damping = Mathf.Sqrt(currentClient.rigidBody.mass * springStrength) * 2.0f;
                    Vector3 dampingForce = -currentClient.rigidBody.velocity * damping;
                    dampingForce.y = 0.0f;
                    currentClient.rigidBody.AddForce(springForce + dampingForce);
                }
                else if (currentClient.unityCharacterController)
                {
                    bool hitSides = (currentClient.unityCharacterController.collisionFlags & CollisionFlags.Sides) != 0;
                    float inputAwayFromWall = 0.0f;
                    Vector3 sideHitNormal = currentClient.characterControllerHelper.lastSideHitNormal;
                    if (hitSides)
                    {
                        inputAwayFromWall = Mathf.Clamp01(Vector3.Dot(inputDirection, sideHitNormal));
                    }

                    // Fully free when no side was hit or the input pushes away from the wall.
                    // Pressing into a wall leaves only the wall normal's vertical part, so a
                    // normal with y = 0.3 gives 0.3 and a vertical wall gives 0.
                    clientFreeToMoveAmount = (!hitSides || inputAwayFromWall > 0.0f) ? 1.0f : Mathf.Clamp01(Mathf.Abs(sideHitNormal.y));
                    clientFreeToMove = clientFreeToMoveAmount > 0.0f;

                    if (HelperEditorSettings.ShowDragDebug)
                    {
                        DebugManager.DrawArrow(currentClient.WorldPosition, currentClient.WorldPosition + inputDirection, ColourLibrary.Blue.Cobalt, 0.05f, true, false);
                        DebugManager.DrawCross(currentClient.WorldPosition, 0.1f, ColourLibrary.Blue.Azure);
                        DebugManager.DrawCross(animator.rootPosition, 0.15f, ColourLibrary.Green.Sacramento);
                        DebugManager.DrawStar(Vector3.up, clientIdealPosition, 0.2f, 0.1f, 10, ColourLibrary.Magenta.Ruby, 0.0f, true);
                        if (hitSides)
                        {
                            Debug.DrawLine(currentClient.characterControllerHelper.lastSideHitPoint, currentClient.characterControllerHelper.lastSideHitPoint + sideHitNormal, ColourLibrary.Green.Emerald);
                        }
                        Debug.Log("Is client free to move: " + clientFreeToMove + " Amount: " + clientFreeToMoveAmount + " CollisionFlags: " + currentClient.unityCharacterController.collisionFlags, this);
                    }

                    // The client is placed on the ideal point only when free to move with input,
                    // or when it is downhill and must follow a sliding item.
                    if ((clientFreeToMove && inputMagnitude > 0.0f) || clientIsDownhill)
                    {
                        currentClient.MoveToNewPosition(clientIdealPosition, false);
                    }
                }

                // The item's target velocity follows the character's animated movement, scaled by
                // how freely the client can move; a blocked client gives zero velocity along the
                // item's right axis.
                Vector3 targetVelocity = animator.velocity;
                Vector3 targetDirection = targetVelocity.normalized;
                if (!clientFreeToMove)
                {
                    targetVelocity = Vector3.zero;
                    targetDirection = transform.right;
                }
                else
                {
                    targetVelocity *= clientFreeToMoveAmount;
                }

                // A downhill client with no input asks the item to stop, with downhill as the
                // reference direction.
                if (!(inputMagnitude > 0.0f) && clientIsDownhill)
                {
                    targetVelocity = Vector3.zero;
                    targetDirection = downhillDirection;
                }

                // don't drag the item past the ends of the path it is restricted to
                if (restrictToPath && restrictToPath.mode == RestrictToPath.eMode.RestrictToSpecificPath && restrictToPath.path)
                {
                    float splineTime = restrictToPath.path.FindClosestSplineTime(dynamicBody.transform.position, 1.0f);
                    // Past an end that may not be left, the target velocity is scaled by how much
                    // targetDirection points back toward the clamped point on the path: fully away
                    // gives zero, straight back keeps it.
                    if ((!restrictToPath.allowComeOffStart && splineTime < restrictToPath.usePathSubRange.x) || (!restrictToPath.allowComeOffEnd && splineTime > restrictToPath.usePathSubRange.y))
                    {
                        float clampedTime = Mathf.Clamp(splineTime, restrictToPath.usePathSubRange.x, restrictToPath.usePathSubRange.y);
                        Vector3 clampedPosition = restrictToPath.path.CalcFlooredSplinePosition(clampedTime, true);
                        Vector3 itemPosition = transform.position;
                        itemPosition.y = clampedPosition.y;
                        Vector3 toPath = clampedPosition - itemPosition;
                        // Ignored within 0.1 units of the clamped point, where the direction to it
                        // is too short to use.
                        if (toPath.sqrMagnitude > 0.01f)
                        {
                            float towardsPath = Mathf.Clamp01(Vector3.Dot(toPath.normalized, targetDirection));
                            targetVelocity *= towardsPath;
                        }
                    }
                }

                float propAttachSpeed;
                if (usePropAttachBoneSpeed && SomervilleUtils.AnimatorGetFloat(animator, entityComponentIKManager.bipedSkeletonInstance.definition.AnimDrivenParameter_PropAttachSpeed, out propAttachSpeed))
                {
                    float targetSpeed = targetVelocity.magnitude;
                    // The speed becomes the animator's attach speed times the earlier target speed
                    // clamped to 1, along targetDirection.
                    targetVelocity = targetDirection * propAttachSpeed * Mathf.Clamp01(targetSpeed);

                    if (HelperEditorSettings.ShowDragDebug)
                    {
                        Debug.Log("Anim attach speed : " + propAttachSpeed);
                    }
                }

                if (HelperEditorSettings.ShowDragDebug)
                {
                    Debug.DrawRay(dynamicBody.worldCenterOfMass, targetVelocity, ColourLibrary.Green.Mint);
                    Debug.DrawRay(dynamicBody.worldCenterOfMass, dynamicBody.velocity, ColourLibrary.Green.Jade);
                    Debug.Log("Draggable Client Animator Vel: " + animator.velocity.magnitude + " Body Vel: " + dynamicBody.velocity.magnitude + "Target Vel: " + targetVelocity.magnitude, this);
                }

                // spring the item's velocity towards the target velocity
                float springModifier = 0.0f;
                Vector3 flatBodyVelocity = dynamicBody.velocity;
                flatBodyVelocity.y = 0.0f;
                Vector3 velocityError = targetVelocity - flatBodyVelocity;
                bool movingWithTarget = Vector3.Dot(dynamicBody.velocity, targetVelocity) > 0.0f;
                bool slowerThanBody = targetVelocity.sqrMagnitude < dynamicBody.velocity.sqrMagnitude;
                // The spring is off only when the body already moves with the target and faster
                // than it, letting a sliding item coast; otherwise its strength follows the input
                // magnitude. A downhill client always gets full strength.
                if (!movingWithTarget || !slowerThanBody)
                {
                    springModifier = inputMagnitude;
                }
                if (clientIsDownhill)
                {
                    springModifier = 1.0f;
                }

                itemVelocitySpringModifierSmoothed = Utils.ApproachPerFrame(itemVelocitySpringModifierSmoothed, springModifier, timeToRemoveMomentumAfterSlide > 0.0f ? elapsed / timeToRemoveMomentumAfterSlide : 1.0f);

                // Zero force whenever the smoothed modifier is zero.
                Vector3 dragForce = velocityError * dynamicBody.mass * dragVelocitySpringMultiplier * itemVelocitySpringModifierSmoothed;
                dynamicBody.AddForce(dragForce);
            }

            currentIKWeight = 1.0f;
            currentPose = currentInteractionArea?.IKPose;
            // Returning DraggingItem counts as a transition, so stateTimer stays at zero
            // throughout a Dynamic drag.
            return eState.DraggingItem;
        }

        /// <summary>
        /// Places the item, at up to 2 units per second, toward the point derived from the client's
        /// animated attach bone, then applies the path correction. The client turns at 360 degrees
        /// per second and is only moved toward its ideal when the path clipped the item at an end
        /// or, under animation drag, when it is more than 0.2 units away.
        /// </summary>
        private eState UpdateCharacterDragsItemAnimation(float elapsed, ref Quaternion drag_lean_rotation, ref float lean_rate)
        {
            Vector3 newIdealPosition;
            Quaternion newIdealRotation;
            if (GetNEWIdealInteractionLocation(out newIdealPosition, out newIdealRotation) && HelperEditorSettings.ShowDragDebug)
            {
                DebugManager.DrawStar(Vector3.up, newIdealPosition, 0.4f, 0.2f, 10, Color.red, 0.0f, true);
                DebugManager.DrawArrow(newIdealPosition, newIdealRotation * Vector3.forward * 0.5f + newIdealPosition, Color.yellow, 0.0f, true, false);
            }

            eState newState = eState.None;
            currentIKWeight = 1.0f;

            Vector3 clientIdealPosition;
            Quaternion clientIdealRotation;
            GetIdealInteractionLocation(out clientIdealPosition, out clientIdealRotation);

            if (HelperEditorSettings.ShowDragDebug)
            {
                DebugManager.DrawFlatStar(clientIdealPosition, 0.2f, Color.red);
            }

            if (HelperEditorSettings.ShowDragDebug)
            {
                DebugManager.DrawArrow(currentClient.WorldPosition, clientIdealPosition, Color.blue, 0.0f, true, false);
            }

            bool moveClient = false;
            // Releasing input ends the drag, but this step's client rotation and move below still
            // run.
            if (!HasRequiredInput(currentClient, false))
            {
                newState = eState.PuttingDownItem;
            }
            else
            {
                Vector3 ourIdealPosition;
                GetOurIdealLocationFromCurrentClient(clientIdealRotation, out ourIdealPosition);
                transform.position = Vector3.MoveTowards(transform.position, ourIdealPosition, elapsed * 2.0f * TimeHeldScaler());

                bool positionWasUpdated, wasClippedToEnd;
                ApplyPathRestrictions(out positionWasUpdated, out wasClippedToEnd);
                if (wasClippedToEnd)
                {
                    moveClient = true;
                }
            }

            if (UseAnimationDrivenDrag() && !moveClient)
            {
                if ((clientIdealPosition - currentClient.PositionTracker.position).sqrMagnitude > 0.2f * 0.2f)
                {
                    moveClient = true;
                }
            }

            currentClient.PositionTracker.rotation = Quaternion.RotateTowards(currentClient.PositionTracker.rotation, clientIdealRotation, elapsed * 360.0f);

            if (moveClient)
            {
                currentClient.PositionTracker.position = Vector3.MoveTowards(currentClient.PositionTracker.position, clientIdealPosition, elapsed * 2.0f * TimeHeldScaler());
            }

            return newState;
        }

        public override bool IsUserInContactWithItem()
        {
            // Reaching and turning do not count as contact; only the DraggingItem state does.
            return currentState == eState.DraggingItem;
        }

        public override StateDrivenCharacterBase.eHighLevelAction ControlsUsersHighLevelAction()
        {
            // Always reports the heavy drag-push action to the character.
            return StateDrivenCharacterBase.eHighLevelAction.DragPushHeavy;
        }

        public override bool IsUsingIK
        {
            get
            {
                // True when any area has a pose, active or not; reverseDragPose is not considered.
                foreach (InteractionArea area in interactionAreas)
                {
                    if (area.IKPose != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool AllowUserTurnAround()
        {
            // Always refuses turning around.
            return false;
        }

        public override void UpdateAnimVars(StateDrivenCharacterAnimatorVars vars)
        {
            // Without an area the animator variables are left as they were.
            if (currentInteractionArea != null)
            {
                // Passes the grabbed area's -1 to 1 sideways value to the animator.
                vars.sideways_amount = currentInteractionArea.grabPoint.sidewaysAmount;
            }
        }

        #endregion
    }
}
