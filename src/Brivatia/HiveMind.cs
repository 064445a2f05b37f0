using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;


namespace brivatia
{
    /// <summary>
    /// Holds no member list of its own: members, spread and the NPC target position are read
    /// through the membership property on each access, so changes made here are seen by any other
    /// HiveMind using the same master group.
    /// </summary>
    public class HiveMind :  MonoBehaviour
    {

        /// <summary>
        /// Returned by interaction zones through FirstInteractionConditionValid and checked in
        /// GetIndexOfActiveAlternateLeader to decide whether the last member may take over as
        /// leader while the player is busy.
        /// </summary>
        public enum eInteractionConditions
        {
            None,
            DontSwapControlOnChargingOrUse,
            OnlySwapControlWhenCharging
        }
        
        /// <summary>
        /// Read in UpdateInteractions outside snake mode to decide whether members should interact
        /// this frame; None leaves interaction_wanted false, so members are stopped.
        /// </summary>
        public enum eInteractionStyle
        {
            None,
            OnlyWhenUserInteracts,
            InteractWhenNearby,
            InteractWhenNearbyOrWhenUserInteracts
        }
        
        /// <summary>
        /// Only InteractionOrderedCircle and InteractionDictatesPosition are checked, in
        /// CheckForInteractionBasedPosition, and only for members busy with a target interaction;
        /// other values fall through to the normal group position.
        /// </summary>
        public enum eMemberPositioningStyle
        {
            None,
            CrowdAroundPlayer,                // crowd around the player, create the group cluster effect that everyone can hold hands etc
            InteractionOrderedCircle,            // everyone interacts - a circle is drawn around the control characters target centre and each interaction gets a slice of pie
            InteractionDictatesPosition            // everyone interacts - the closest free person will be used and they will stay exactly where they are - aka just keep big buttons in the world that need to be pressed - no positional control by the player
        }

        
        /// <summary>
        /// Read by IsRunningAllowed to decide when the group counts as tight enough to walk, and by
        /// OnStopControl, which clears walk-only mode on members whenever this is not None.
        /// </summary>
        public enum eMovementStyle
        {
            None,
            WalkWhenInTightGroup,
            WalkWhenRedPowerUsedInTightGroup
        }
        
        /// <summary>
        /// One of the two configured styles becomes ActiveLeadersControlStyle each frame in
        /// UpdateGroupLeader, and that value routes movement, spread, interaction allocation and
        /// snake logic.
        /// </summary>
        public enum eGroupControlStyle
        {
            None,
            GroupFollowsPlayerCharacter,                    // the group follow the player around - they never get out of direct control areas - make a swarm of friendly followers
            PlayerControlsGroup,                            // player controls the whole group - and can push them around - either in a following mode only (between everyone) or full control (with another active participant in the group
            DirectControlOverAllMembers,
            SnakeStyleControl                        // player uses the snake group style - ends are tethered - and power sharing can occur - player can still use the end of the line as a control mechanism
        }

        /// <summary>
        /// Only used by UpdateDirectControlGroupSpread to choose whether members spread from the
        /// player's position or from the average position of player and members.
        /// </summary>
        public enum eGroupSizeControlStyle
        {
            None,
            PlayerIsCentreForGroupSize,
            AverageIsCentreForGroupSize
        }

        /// <summary>
        /// AlwaysHoldHands lets chain neighbours hold hands at any time in snake mode;
        /// HoldHandsWhenCloseEnough also needs the end member within power range and someone
        /// interacting or a charge power in use.
        /// </summary>
        public enum eHoldHandStyle
        {
            None,
            HoldHandsWhenCloseEnough,
            AlwaysHoldHands
        }

        /// <summary>
        /// Used in IsWantedAsGroupMember for entities listed in membersIds that are not yet
        /// members: Autojoin accepts them at once, GroupCollection only within the monitor's join
        /// range, and None accepts none.
        /// </summary>
        public enum eMemberJoinStyle
        {
            None,
            Autojoin,
            GroupCollection
        }

        /// <summary>
        /// States of the snake control-swap machine in UpdateSnakeMode. With
        /// keepSwappingControlOfSnakeEnd the cycle runs BothFree, PlayerAttachedNPCFree,
        /// BothAttachedPlayerNext, BothAttachedReleasePlayer, NPCAttachedPlayerFree,
        /// BothAttachedNPCNext, ReleaseNPC and back to PlayerAttachedNPCFree; without it BothFree
        /// leads to the three PlayerAttachedNPCControlOnly states instead.
        /// </summary>
        enum eSnakeToggleState
        {
            None,
            BothFree,
            PlayerAttachedNPCFree,
            BothAttachedPlayerNext,        // the player is next to have control given to the NPC only
            BothAttachedReleasePlayer,
            NPCAttachedPlayerFree,
            BothAttachedNPCNext,        // the player is next to have control given to the NPC only
            ReleaseNPC,
            PlayerAttachedNPCControlOnly_NotInteracting,
            PlayerAttachedNPCControlOnly_Interacting,
            PlayerAttachedNPCControlOnly_ReleaseNPC,
        }

        /// <summary>
        /// Written only by UpdateSnakeMode; starting at OutsideRange keeps snake power sharing and
        /// the charge effect off until the end member's distance has been measured at least once.
        /// </summary>
        private eSnakeEndUserState snakeEndUserState = eSnakeEndUserState.OutsideRange;
        
        
        
        [Header("Use a priority to decide when several HiveMinds could be active - the highest priority will win")]
        public int Priority;
        
        /// <summary>
        /// Used while the player leads, that is while no alternate leader is active and the snake
        /// state machine is in BothFree.
        /// </summary>
        [Header("Control style when main player leading group")]
        public eGroupControlStyle groupControlStyle = eGroupControlStyle.DirectControlOverAllMembers;
        /// <summary>
        /// Also gates the alternate leader itself: when this is None,
        /// GetIndexOfActiveAlternateLeader returns -1 and no member can take over.
        /// </summary>
        [Header("If we alternate leader when main player is interacting - then they use this control style")]
        public eGroupControlStyle alternateLeaderGroupControlStyle = eGroupControlStyle.SnakeStyleControl;
        /// <summary>
        /// Chooses the centre that UpdateDirectControlGroupSpread pushes members toward or away
        /// from.
        /// </summary>
        [ConditionalHide("groupControlStyle", ConditionalHideAttribute.Comparer.Equals, (int)eGroupControlStyle.DirectControlOverAllMembers)]
        public eGroupSizeControlStyle groupSizeControlStyle = eGroupSizeControlStyle.AverageIsCentreForGroupSize;
        
        [Space]
        [Header("Set this to direct Bento to move around with the group in a realistic manner - not running into them etc")]
        public bool includeDogInThisGroup;
        [Header("This object will be moved around for the dog to follow")]
        GameObject dogFollowTarget = null;
        /// <summary>
        /// Resolved once into runtimeDog through ReferencingUtils; resolution is retried each frame
        /// until it succeeds.
        /// </summary>
        public UnityEngine.Object dogAsset;
        EntityBase runtimeDog = null;
        EntityComponentAINavigationInteractionBehaviours dogAINavigation;

        
        [Header("SnakeMode - This controls whether we can regain control of player after npc interacts with an item")]
        public bool keepSwappingControlOfSnakeEnd = true;
        [ConditionalHide("keepSwappingControlOfSnakeEnd", ConditionalHideAttribute.Comparer.Equals, 0)]
        public bool allowNPCWalkAwayFromInteractionToStopOperatingIt = true;
        /// <summary>
        /// When true, MovementLatch is held while the player or alternate leader uses an
        /// interaction that steals movement input, and only interactions that block movement count
        /// as stationary use; when false the latch drops as soon as input stops and any item in use
        /// counts.
        /// </summary>
        public bool requireInteractionsCompletedBeforeControlSwap = true;

        [Header("Should we share the player charge power to everyone (on by default in snake mode)?")]
        public bool sharePowerInGroupMode = false;

        /// <summary>
        /// Set when BothFree passes straight to the interacting control-only state; marked as
        /// ignored when the member walks away and cleared once the member can no longer interact
        /// with it.
        /// </summary>
        private CharacterItemInteractionBase lastInteractionUsed;

        
        
        [Space]
        public eMemberJoinStyle memberJoinStyle = eMemberJoinStyle.GroupCollection;

        public eInteractionStyle interactionStyle = eInteractionStyle.OnlyWhenUserInteracts;
        
        [ConditionalHide("interactionStyle", ConditionalHideAttribute.Comparer.NotEqual, 1)]
        public float nearbyInteractionRange = 2f;


        [Header("Should the membership be maintained - useful for passing membership on to next HiveMind")]
        public bool onceJoinedKeepMembership = true;
        
        
        public eMemberPositioningStyle memberPositioningStyle = eMemberPositioningStyle.CrowdAroundPlayer;

        [ConditionalHide("memberPositioningStyle", ConditionalHideAttribute.Comparer.Equals, 2)]
        public Transform interactionCircleCentre;
        [ConditionalHide("memberPositioningStyle", ConditionalHideAttribute.Comparer.Equals, 2)]
        public float interactionCircleRadius = 3f;

        [Header("What happens to group size when red/blue power is used?")]
        public bool allowGroupSpreadControl = true;
        /// <summary>
        /// Multiplied by the frame time to form the step passed to Utils.ApproachPerFrame each
        /// frame while the spread factor moves toward its target.
        /// </summary>
        public float groupExpandRate = 0.5f;

        /// <summary>
        /// x is the spiral scale at spread factor 0 and y at spread factor 1;
        /// CalcSpiralGroupPosition maps the spread factor onto this range.
        /// </summary>
        public Vector2 spreadScales = new Vector2(1f, 3f);
        /// <summary>
        /// Takes the place of spreadScales.x while red power is active, so red can pull the spiral
        /// in tighter than the normal minimum.
        /// </summary>
        public float closestSpread = 0.5f;
        
        /// <summary>
        /// Spiral layout for members: member 0 sits at the start angle and radius, and each later
        /// member adds the angle and radius steps, with the angle step shrinking by gp_angleMod
        /// each time. Member 1 gets +120 degrees and radius 1.3; member 2 gets +228 degrees (120 +
        /// 108) and radius 1.6, since gp_radiusMod of 1 keeps the radius step at 0.3.
        /// </summary>
        private float gp_startRadius = 1f;
        private float gp_angleStep = 120f;
        
        private float gp_radiusStep = 0.3f;
        private float gp_angleMod = 0.9f;
        private float gp_radiusMod = 1f;
        
        /// <summary>
        /// Camera-aligned movement input on the floor plane; zeroed when it is below the
        /// character's walk threshold, so members fed this direction stay still under stick noise.
        /// </summary>
        private Vector3 FloorAlignedDirection = Vector3.zero;

        
        
        [Header("Make group rotate around when using charge")]
        public  float groupSpinRateOnPrimaryCharge = 90f;
        /// <summary>
        /// Degrees per second taken off the spiral start angle while blue power is active; left at
        /// its default of 0 the group does not turn under blue.
        /// </summary>
        public  float groupSpinRateOnSecondaryCharge;


        [Header("Is this only active when the user is within a certain area?")]
        public ZoneBase optionalZone;

        [Header("Add IDs for entities (with EntityComponentHiveMindUser) that we want to join us")]
        public List<AssetTagID> membersIds;
        
        [Header("New style items to control")]
        public List<HiveMindInteractionZone> interactionZones;
        
        [Header("Old style - list of Items to control")]
        public List<UnityEngine.Object> interactions;
        [Header("If you dont supply a prefab an empty game object will automatically be created for each member")]
        public GameObject optionalPrefabForTargetObject;

        [Header("Optional parent for spawned target objects")]
        public Transform targetSpawnParent;

        [Space]
        [Header("Extra data required for Snake mode")]
        public AssetTagID characterWhoHasControlOfOtherEnd;
        
        
        public eMovementStyle movementStyle = eMovementStyle.WalkWhenRedPowerUsedInTightGroup;
        
        
        /// <summary>
        /// Resolved form of the interactions list; a shorter result than the source list means some
        /// references did not resolve.
        /// </summary>
        protected List<CharacterItemInteractionBase> cachedInteractions = new List<CharacterItemInteractionBase>();

        private string hiveMindDebug = "";
        
        [Header("The power radius is calculated from this value multiplied by total members")]
        public float chargeSharingDistancePerPerson = 0.5f;
        [Header("Allow an extra distance before charge is lost")]
        public float chargeSharingExtraBuffer = 0.5f;

        [ConditionalHide("groupControlStyle", ConditionalHideAttribute.Comparer.Equals, (int)eGroupControlStyle.SnakeStyleControl)]
        [Header("Slow character down when end of snake tethered?")]
        public bool slowCharacterWhenSnakeTethered = false;
        
        [ConditionalHide("groupControlStyle", ConditionalHideAttribute.Comparer.Equals, (int)eGroupControlStyle.SnakeStyleControl)]
        public eHoldHandStyle holdHandsStyle = eHoldHandStyle.AlwaysHoldHands;
        /// <summary>
        /// Counts consecutive frames in which a hand-holding position was found for the lone
        /// member; reset to 0 on the first failure.
        /// </summary>
        private int InHoldingHandsPositionCounter {get; set; } = 0;
        /// <summary>
        /// Fractions of the snake's max radius between which speed restriction is measured; with
        /// max radius 2.5 that is from 1.25 to 2.5.
        /// </summary>
        private float _speedLimitStart = 0.5f;
        private float _speedLimitEnd = 1f;
        /// <summary>
        /// Time the player has been locked into hand holding with the first member; hand-holding IK
        /// is applied only once this passes half a second.
        /// </summary>
        private float CurrentTimeCloseEnoughToHoldHands { get; set; }

        /// <summary>
        /// Neighbouring members do not hold hands while the earlier member of the pair stands
        /// inside any of these zones.
        /// </summary>
        public List<ZoneBase>         preventHoldingHandsInTheseZones;
        
        private PlayerCharacterInput playerCharacterInput = new PlayerCharacterInput();
        
        bool HasMovementInput { get; set; }
        /// <summary>
        /// Set when control passes to a new end in snake mode; while set, the release transitions
        /// wait. GetPlayerInputs clears it only on a frame with no movement input, so the player
        /// must let go of the stick before the next swap can happen.
        /// </summary>
        bool MovementLatch { get; set; }
        /// <summary>
        /// Recomputed each frame in UpdateGroupLeader; every other routing decision reads this
        /// instead of the configured styles.
        /// </summary>
        eGroupControlStyle ActiveLeadersControlStyle { get; set; }

        /// <summary>
        /// Current state of the snake swap machine; UpdateSnakeMode forces it back to BothFree
        /// whenever there is no alternate leader.
        /// </summary>
        eSnakeToggleState currentToggleState = eSnakeToggleState.BothFree;
        private PlayerCharacterInputState inputState;
        private EntityComponentMasterPlayerController masterPlayerController;
        private StateDrivenCharacterBase stateDrivenCharacter;
        private EntityComponentPathFollower playerPathFollower;
        /// <summary>
        /// The snake follower belongs to the shared master group; snake mode runs only while this
        /// is non-null and the active style is SnakeStyleControl.
        /// </summary>
        SnakeFollower SnakeFollower     {
            get
            {
                return membership.snakeFollower;
            }
        }

        /// <summary>
        /// Replaced each active frame by GetCurrentInteractions; its index order sets each
        /// interaction's slice angle in the ordered-circle layout.
        /// </summary>
        List<CharacterItemInteractionBase> currentInteractions = new List<CharacterItemInteractionBase>();
        /// <summary>
        /// Origin for spiral and ordered-circle positions: the player position under
        /// GroupFollowsPlayerCharacter and direct-control spreading, and the NPC target position
        /// under PlayerControlsGroup.
        /// </summary>
        private Vector3 currentGroupCentre;
        private Vector3 averageGroupCentre;
        private Bounds currentGroupBounds;
        EntityComponentChargePower chargePower;
        /// <summary>
        /// Base angle of the spiral; red and blue charge turn it, which rotates every member's
        /// spiral slot together.
        /// </summary>
        private float groupStartAngle;
        /// <summary>
        /// Set once registration with the master group succeeds, so RegisterHiveMind is called a
        /// single time per instance.
        /// </summary>
        private bool isRegistered;
        /// <summary>
        /// Position captured when a release starts; ReleaseNPC waits until the alternate leader is
        /// more than one unit from it before handing back control.
        /// </summary>
        private Vector3 LastInteractionPosition;

        /// <summary>
        /// Fetches the master group on every access instead of caching it, so a new master group is
        /// picked up at once.
        /// </summary>
        public HiveMindGroupMonitor membership
        {
            get
            {
                return HiveMindGroupMonitor.GetMasterGroup();
            }
        }
        
        /// <summary>
        /// Reports CurrentActive, which only OnStartControl and OnStopControl change, not
        /// WantedActive.
        /// </summary>
        public bool IsActive
        {
            get { return CurrentActive; }
        }
        
        /// <summary>
        /// Null when there is no master group; UpdateMembership checks for that, while most other
        /// methods assume a group exists.
        /// </summary>
        protected List<EntityComponentHiveMindUser> currentMembers
        {
            get
            {
                if (!membership)
                {
                    return null;
                }

                return membership.CurrentMembers;
            }
        }
        
        /// <summary>
        /// Stored on the master group, so the target the player is steered to under
        /// PlayerControlsGroup is shared by every HiveMind.
        /// </summary>
        Vector3 NPCPlayerTargetPosition
        {
            get
            {
                return membership.PlayerTargetPosition;
            }
            set
            {
                membership.PlayerTargetPosition = value;
            }
        }


        /// <summary>
        /// Desired activity from the zone or OnEnable; DoDisable sets it false.
        /// </summary>
        public bool WantedActive
        {
            get;protected set;
        }

        bool CurrentActive
        {
            get;
            set;
        }
        /// <summary>
        /// Looks up the current player's charge power on first use and caches it in chargePower for
        /// later calls.
        /// </summary>
        EntityComponentChargePower ChargePower
        {
            get
            {
                return chargePower ?? (chargePower = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentChargePower>());
            }
        }
        /// <summary>
        /// 0 means the tightest layout and 1 the widest; stored on the master group so the spread
        /// persists across HiveMinds.
        /// </summary>
        private float currentSpreadFactor
        {
            get
            {
                return membership.CurrentSpreadFactor;
            }
            set
            {
                membership.CurrentSpreadFactor = value;
            }
        }
        
        // combine lists of interactions from zones and local store
        private List<CharacterItemInteractionBase> GetCurrentInteractions()
        {
            // Starts from the resolved local interactions, then appends each active zone's
            // interactions in zone order, skipping any already present from an earlier source;
            // null zones are skipped and zone activity is tested at the player's position.
            List<CharacterItemInteractionBase> result = new List<CharacterItemInteractionBase>();

            result.AddRange(cachedInteractions);
            
            for(int z=0;z<interactionZones.Count;z++)   
            {
                var zone = interactionZones[z];
                if (zone && zone.IsActive(stateDrivenCharacter.OwnerPositionTracker.position))
                {
                    for (int i = 0; i < zone.CachedInteractions.Count; i++)
                    {
                        var item = zone.CachedInteractions[i];

                        if (!result.Contains(item))
                        {
                            result.Add(item);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Zones are checked in list order and the first non-None condition is returned; null zones
        /// count as None, so an empty or all-None list gives None.
        /// </summary>
        eInteractionConditions FirstInteractionConditionValid(EntityComponentInteractionController interactionController)
        {
            for (int z = 0; z < interactionZones.Count; z++)
            {
                var zone = interactionZones[z];
                var condition = zone ? zone.FirstInteractionConditionValid(interactionController) : eInteractionConditions.None;
                if (condition != eInteractionConditions.None)
                {
                    return condition;
                }
            }

            return eInteractionConditions.None;
        }

        /// <summary>
        /// Puts the group centre on the player, then grows zero-size bounds from the player to
        /// cover every member and pads them by BoundsExpansion. The average includes the player:
        /// player at 0 and members at 2 and 4 along one axis give (0 + 2 + 4) / 3 = 2. Members are
        /// not null-checked here.
        /// </summary>
        private void UpdateGroupCentreBasedOnPlayer()
        {
            if (!AppManagerSomerville.Helper_PlayerEntity)
                return;

            currentGroupCentre = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            averageGroupCentre = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            currentGroupBounds =
                new Bounds(AppManagerSomerville.Helper_PlayerEntity.WorldPosition, Vector3.zero);

            var numInGroup = 1;
            var sumPositionsInGroup = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            for (var i = 0; i < currentMembers.Count; i++)
            {
                sumPositionsInGroup += currentMembers[i].OwnerPositionTracker.position;
                numInGroup++;
                currentGroupBounds.Encapsulate(currentMembers[i].OwnerPositionTracker.position);
            }

            currentGroupBounds.Expand(BoundsExpansion);

            averageGroupCentre = sumPositionsInGroup / numInGroup;

            if (HelperEditorSettings.DebugHiveMindDebugInfo && CurrentActive)
            {
                DebugManager.DrawAxisAlignedWireCube(
                    currentGroupBounds.center + new Vector3(0.0f, 1.0f, 0.0f),
                    currentGroupBounds.size, Color.yellow);
            }
        }

        /// <summary>
        /// With a zone the wanted state is decided per frame in DoUpdate, so it is only forced on
        /// here when no zone is set.
        /// </summary>
        private void OnEnable()
        {
            if (optionalZone == null)
            {
                WantedActive = true;
            }
        }

        private void OnDisable()
        {
            DoDisable();
        }
        
        // Update is called once per frame
        void Update()
        {
            // Registration waits until a master group exists; until then the whole update is
            // skipped each frame.
            if (!isRegistered)
            {
                if (membership != null)
                {
                    membership.RegisterHiveMind(this);
                    isRegistered = true;
                }
                else
                {
                    return;
                }
            }
            
            
            float elapsed = Time.deltaTime;

            
            hiveMindDebug = "";

            // Checked after registration so the HiveMind is registered with the monitor even
            // before the game and main player are ready.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) return;
            
            // The master group is looked up again on each access and may have gone since
            // registration, so it is rechecked before updating.
            if (membership == null)
            {
                DebugManager.PostError(
                    $"HiveMind {   name} requires HiveMindGroupMonitor to hold members");
                return;
            }

            DoUpdate(elapsed);
        }

        /// <summary>
        /// Force-stops hive-mind interactions first, then runs UpdateMembership with the
        /// CurrentActive value left unchanged; when this HiveMind is inactive and does not keep
        /// members, every member is removed.
        /// </summary>
        void DoDisable()
        {
            WantedActive = false;
            UpdateInteractions(true);
            UpdateMembership(0f);
        }


        /// <summary>
        /// Player components are looked up only while stateDrivenCharacter is null, so this retries
        /// each frame until the player and its master controller exist; zones are asked to
        /// initialise on every call.
        /// </summary>
        void EnsureInitialised()
        {
            if (stateDrivenCharacter == null)
            {
                EntityBase player = AppManagerSomerville.Helper_PlayerEntity;
                if (player)
                {
                    playerPathFollower = player.GetEntityComponent<EntityComponentPathFollower>();
                    masterPlayerController = player.GetEntityComponent<EntityComponentMasterPlayerController>();
                    if (masterPlayerController)
                    {
                        stateDrivenCharacter = masterPlayerController.stateDrivenCharacter;
                    }
                }
            }

            for(int i = 0; i < interactionZones.Count; i++)
            {
                if (interactionZones[i])
                {
                    interactionZones[i].EnsureInitialised();
                }                
            }
        }

        /// <summary>
        /// Also run by OnControlStyleUpdate whenever the active style changes, so members receive
        /// OnStartControl again on each style switch. Under PlayerControlsGroup the NPC target is
        /// seeded at the player so the group does not jump toward a stale shared target.
        /// </summary>
        public void OnStartControl()
        {
            EnsureInitialised();
            CurrentActive = true;
            stateDrivenCharacter.SetNPCMode(false);
            
            //
            // get player position
            //
            if (groupControlStyle == eGroupControlStyle.PlayerControlsGroup)
            {
                NPCPlayerTargetPosition = stateDrivenCharacter.OwnerPositionTracker.position;
            }
            
            for (int i = 0; i < currentMembers.Count; i++)
            {
                if(currentMembers[i])
                    currentMembers[i].OnStartControl(this);
            }
        }

        /// <summary>
        /// Does nothing unless this HiveMind is active, so repeated calls stop members only once.
        /// </summary>
        public void OnStopControl()
        {
            if (CurrentActive)
            {
                CurrentActive = false;

                stateDrivenCharacter.SetNPCMode(false);
                // start running again after the player has regained control - this is important for active NPCs that are trying to jump!
                stateDrivenCharacter.HiveMindNoRunning = false;

                for (int i = 0; i < currentMembers.Count; i++)
                {
                    if (currentMembers[i])
                    {
                        currentMembers[i].OnStopControl();
                        if (movementStyle != eMovementStyle.None)
                        {
                            currentMembers[i].SetWalkOnlyMode(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The walk threshold is compared in squared form: with inputRequiredForWalk 0.2, input
        /// needs a squared length of at least 0.04. The movement latch is released only on a frame
        /// without input, and, when interactions must complete first, only once neither the player
        /// nor an active alternate leader uses an interaction that steals movement input.
        /// </summary>
        void GetPlayerInputs()
        {
            FloorAlignedDirection = new Vector3(
                (inputState).cameraFloorAligned3dMovementX,
                0,
                (inputState).cameraFloorAligned3dMovementZ);

            HasMovementInput = FloorAlignedDirection.sqrMagnitude >= stateDrivenCharacter.inputRequiredForWalk * stateDrivenCharacter.inputRequiredForWalk;
            if (!HasMovementInput)
            {
                if (MovementLatch)
                {
                    if (!requireInteractionsCompletedBeforeControlSwap)
                    {
                        MovementLatch = false;
                    }
                    else
                    {
                        if (!stateDrivenCharacter.interactionController.IsUsingInteractionThatStealsMovementInput())
                        {
                            if (!AlternateLeaderActive || !AlternateLeader.NavigationInteractionBehaviour.interactionController.IsUsingInteractionThatStealsMovementInput())
                            {
                                MovementLatch = false;
                            }
                        }
                    }
                }

                FloorAlignedDirection = Vector3.zero;
            }

            playerCharacterInput.OnReadInputs(true, false);

            inputState = playerCharacterInput.InputState;
        }

        /// <summary>
        /// Alternate leader fields are rebuilt every frame by UpdateGroupLeader: the index and
        /// member can be set while the active flag is false, which marks an eligible last member
        /// that is not leading yet.
        /// </summary>
        int AlternateLeaderIndex = -1;
        EntityComponentHiveMindUser AlternateLeader = null;
        bool AlternateLeaderActive = false;
        
        /// <summary>
        /// The alternate style applies when the last member is actively leading, and also while the
        /// snake machine is away from BothFree, so a swap cycle keeps its style until it returns
        /// there. lastStyle starts as None, so the first active frame also counts as a change and
        /// re-runs OnStartControl.
        /// </summary>
        void UpdateGroupLeader(float elapsed)
        {
            AlternateLeader = null;
            AlternateLeaderIndex = GetIndexOfActiveAlternateLeader(out AlternateLeaderActive);
            if (AlternateLeaderIndex != -1)
            {
                AlternateLeader = currentMembers[AlternateLeaderIndex];
            }
            
            bool nonPlayerInControl = AlternateLeaderActive || currentToggleState != eSnakeToggleState.BothFree;
            
            ActiveLeadersControlStyle = nonPlayerInControl ? alternateLeaderGroupControlStyle : groupControlStyle;   

            if (lastStyle != ActiveLeadersControlStyle)
            {
                OnControlStyleUpdate();
                lastStyle = ActiveLeadersControlStyle;
            }
        }

        /// <summary>
        /// In snake mode the player's own charge power is shared only while the end member is
        /// within range or in the transition band, and null is passed otherwise, which clears
        /// sharing. Outside snake mode sharing depends on sharePowerInGroupMode. Members without an
        /// interaction controller are skipped; the member itself is not null-checked.
        /// </summary>
        void UpdatePowerSharing(float elapsed)
        {
            // who is sharing power - just the player with snake - or everyone
            if (SnakeFollower && ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
            {
                EntityComponentChargePower powerToShare = null;
                if(snakeEndUserState != eSnakeEndUserState.OutsideRange)
                    powerToShare = stateDrivenCharacter.interactionController.HasOwnChargePower();

                for(int i = 0; i < currentMembers.Count; i++)
                {
                    var member = currentMembers[i];
                    if (member.NavigationInteractionBehaviour.interactionController)
                    {
                        member.NavigationInteractionBehaviour.interactionController.SetSharingCharge(powerToShare);
                    }
                }
            }
            else
            {
                EntityComponentChargePower powerToShare = null;
                if (sharePowerInGroupMode)
                {
                    powerToShare = stateDrivenCharacter.interactionController.HasOwnChargePower();
                }

                for(int i = 0; i < currentMembers.Count; i++)
                {
                    var member = currentMembers[i];
                    if (member.NavigationInteractionBehaviour.interactionController)
                    {
                        member.NavigationInteractionBehaviour.interactionController.SetSharingCharge(powerToShare);
                    }
                }
            }
        }

        /// <summary>
        /// Returns early until the player's state-driven character is known. Membership is updated
        /// before the active check so members can leave an inactive HiveMind; everything after that
        /// check runs only while control has been started.
        /// </summary>
        public virtual void DoUpdate(float elapsed)
        {
            EnsureInitialised();
            if(stateDrivenCharacter == null)
            {
                return;
            }
            
            //
            // sync interaction cache
            //
            if (cachedInteractions.Count != interactions.Count)
            {
                cachedInteractions = ReferencingUtils.ResolveListOfItems<CharacterItemInteractionBase>(interactions);
                if (cachedInteractions.Count < interactions.Count)
                {
                    DebugManager.PostError($"HiveMind {name} has missing interactions - did interaction spawners get deleted?");
                }
            }

            // Follows the player's position each frame, so leaving the zone drops WantedActive at
            // once.
            if (optionalZone)
            {
                WantedActive = optionalZone.IsInside(AppManagerSomerville.Helper_PlayerEntity.WorldPosition);
            }

            timeSinceMembershipChange += elapsed;
            UpdateMembership(elapsed);
            
            if (!CurrentActive)
            {
                return;
            }

            // Cleared here each active frame; the snake states later in the same frame set it
            // again when the camera should follow the alternate leader.
            AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity = null;
            
            GetPlayerInputs();
            
            currentInteractions = GetCurrentInteractions();

            
            UpdateGroupLeader(elapsed);

            // superTightCurrent moves toward 1 while red power is held and back toward 0
            // afterwards; UpdateGroupSpread keeps the target spread at 0 while it is above 0, so
            // the group stays tight briefly after red ends.
            superTightWanted = ChargePower && ChargePower.currentPower == EntityComponentChargePower.Power.Red;
            superTightCurrent = Utils.ApproachPerFrame(superTightCurrent, superTightWanted ? 1 : 0, elapsed);
            
            UpdatePowerSharing(elapsed);

            //
            // routing of logic depending on style wanted
            //
            if (SnakeFollower && ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
            {
                UpdateSnakeMode(elapsed);
            }
            else
            {
                for (var i = 0; i < currentMembers.Count; i++)
                {
                    currentMembers[i].DoSetHandHoldingIK(null);
                }                
            }



            //
            // am I a group follower?
            //
            UpdateGroupMovement(elapsed);

            
            // Runs after group movement so the centre and NPC target used for member positions are
            // current; interaction allocation inside it can then replace follow targets that
            // movement just set.
            UpdateLogic(elapsed);
            
            //
            // spread order by charge
            //
            UpdateGroupSpread(elapsed);

            // Runs after the snake update so the charge effect uses this frame's range state and
            // alternate leader.
            UpdateSnakeEffects(elapsed);

            UpdateDogLogic(elapsed);
        }
        
        /// <summary>
        /// Red pulls the spread target to 0 and turns the group forward; blue pushes it to 1 and
        /// turns it back; after red ends, superTightCurrent keeps the target at 0 until it decays.
        /// With no charge power the target stays at the current value, so no change is made, and
        /// with update false the spiral steering only resets members' reached flags.
        /// </summary>
        void UpdateGroupSpread(float elapsed)
        {
            if (allowGroupSpreadControl)
            {
                bool update = false;
                if (ChargePower)
                {
                    float targetSpread = currentSpreadFactor;
                    if (ChargePower.currentPower == EntityComponentChargePower.Power.Red)
                    {
                        update = true;
                        targetSpread = 0.0f;
                        groupStartAngle += elapsed * groupSpinRateOnPrimaryCharge;
                    }
                    else if (ChargePower.currentPower == EntityComponentChargePower.Power.Blue)
                    {
                        update = true;
                        targetSpread = 1.0f;
                        groupStartAngle -= elapsed * groupSpinRateOnSecondaryCharge;
                    }
                    else if (superTightCurrent > 0.0f)
                    {
                        update = true;
                        targetSpread = 0.0f;
                    }

                    if (currentSpreadFactor != targetSpread)
                    {
                        currentSpreadFactor = Utils.ApproachPerFrame(
                            currentSpreadFactor,
                            targetSpread, elapsed * groupExpandRate);
                    }
                }

                UpdateDirectControlGroupSpreadAroundPlayer(elapsed, update);
            }

        }

        /// <summary>
        /// None on start guarantees that the first evaluated style counts as a change in
        /// UpdateGroupLeader.
        /// </summary>
        private eGroupControlStyle lastStyle = eGroupControlStyle.None;

        /// <summary>
        /// Restarting control re-seeds the NPC target and re-runs each member's start hook under
        /// the newly active style.
        /// </summary>
        void OnControlStyleUpdate()
        {
            OnStartControl();
        }
        
        
        /// <summary>
        /// Averages the player with every non-null member; player at 0 and members at 3 and 6 on
        /// one axis give 9 / 3 = 3.
        /// </summary>
        Vector3 GetAverageCentreOfGroup()
        {
            var total = masterPlayerController.OwnerPositionTracker.position;
            var count = 1;
            for (var i = 0; i < currentMembers.Count; i++)
            {
                var groupMember = currentMembers[i];
                if (groupMember)
                {
                    total += groupMember.OwnerPositionTracker.position;
                    count++;
                }
            }

            return total / count;
        }



        /// <summary>
        /// Index -1 means the player, so callers can loop from -1 to cover the player and every
        /// member; a destroyed member yields null.
        /// </summary>
        EntityComponentAINavigationInteractionBehaviours GetNavigationComponent(int groupIndex)
        {
            if (groupIndex == -1)
            {
                return masterPlayerController.GetOwner()
                    .GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
            }

            var groupMember = currentMembers[groupIndex];
            if (groupMember)
            {
                return groupMember.NavigationInteractionBehaviour;
            }

            return null;
        }

        /// <summary>
        /// Walks the spiral steps up to the member's index, then scales the radius by the spread
        /// factor mapped onto the closest..widest range and rotates it around the vertical axis. At
        /// spread 0 without red, with start angle 0, member 1 lands 1.3 units from the centre at
        /// 120 degrees; under red the same slot uses closestSpread as its scale.
        /// </summary>
        Vector3 CalcSpiralGroupPosition(int userIndex)
        {
            float P_angle = groupStartAngle;
            float P_radius = gp_startRadius;
            float P_angleStep = gp_angleStep;
            float P_radiusStep = gp_radiusStep;

            for (var i = 0; i < userIndex; i++)
            {
                P_angle += P_angleStep;
                P_radius += P_radiusStep;
                P_angleStep *= gp_angleMod;
                P_radiusStep *= gp_radiusMod;
            }

            float useClosest = ChargePower && (ChargePower.currentPower == EntityComponentChargePower.Power.Red)
                ? closestSpread
                : spreadScales.x;

            float useScale = Utils.RangeToRange(
                currentSpreadFactor,
                0.0f,
                1.0f,
                useClosest, spreadScales.y);

            return Quaternion.AngleAxis(P_angle, Vector3.up) * new Vector3(0, 0, P_radius * useScale) +
                   currentGroupCentre;
        }
        
        /// <summary>
        /// Works only under direct control. On frames without a spread change every member's
        /// reached flag is reset; otherwise the centre moves to the player and each member is
        /// steered by a unit direction toward its spiral slot. A member counts as arrived within
        /// 0.5 units and gets no steering within 0.1. This runs after UpdateMovement in the same
        /// frame, so it sets members' direct input again after the player's input has been applied.
        /// </summary>
        void UpdateDirectControlGroupSpreadAroundPlayer(float elapsed, bool doUpdate)
        {
            if (ActiveLeadersControlStyle != eGroupControlStyle.DirectControlOverAllMembers)
            {
                return;
            }

            if (!doUpdate)
            {
                for (var i = 0; i < currentMembers.Count; i++)
                {
                    membership.CurrentMembers[i].HasReachedGroupSpreadPosition = false;
                }

                return;
            }
            
            var averageCentre = masterPlayerController.OwnerPositionTracker.position;
            currentGroupCentre = averageCentre;
            for (var i = 0; i < currentMembers.Count; i++)
            {
                var navigationComponent = GetNavigationComponent(i);
                if (navigationComponent)
                {
                    var idealSpiralPosition = CalcSpiralGroupPosition(i);

                    if (HelperEditorSettings.DebugHiveMindDebugInfo)
                    {
                        DebugManager.DrawStar(Vector3.up, idealSpiralPosition, 0.4f, 0.2f, 10, Color.green);
                    }
                    
                    
                    var selfNavigationPosition = navigationComponent.OwnerPositionTracker.position;
                    var positionDifference = idealSpiralPosition - selfNavigationPosition;
                    var positionDifferenceMag = positionDifference.magnitude;

                    if (positionDifferenceMag < 0.5f &&
                        !membership.CurrentMembers[i].HasReachedGroupSpreadPosition)
                    {
                        membership.CurrentMembers[i].HasReachedGroupSpreadPosition = true;
                    }
                    
                    if (positionDifferenceMag > 0.1f)
                    {
                        

                        positionDifference = positionDifference.normalized;

                        var hasInput = true;

                        
                        navigationComponent.SetDirectInput(inputState, positionDifference, hasInput);
                    }
                }
                
            }
        }

        /// <summary>
        /// Pushes the player and every member relative to a centre: shrinking steers anyone more
        /// than one unit away inward with a unit vector and gives no input to anyone closer, while
        /// growing steers everyone outward with the unnormalised offset, so farther members get a
        /// longer input vector. A sizeChange of 0 does nothing.
        /// </summary>
        void UpdateDirectControlGroupSpread(float elapsed, float sizeChange)
        {
            if (ActiveLeadersControlStyle != eGroupControlStyle.DirectControlOverAllMembers)
            {
                return;
            }

            if (sizeChange == 0.0f)
            {
                return;
            }
            
            var centreOfGroup = masterPlayerController.OwnerPositionTracker.position;

            if (groupSizeControlStyle == eGroupSizeControlStyle.AverageIsCentreForGroupSize)
            {
                centreOfGroup = GetAverageCentreOfGroup();
            }
            
            for (var i = -1; i < currentMembers.Count; i++)
            {
                var navigationComponent = GetNavigationComponent(i);
                if (navigationComponent)
                {
                    var selfNavigationPosition = navigationComponent.OwnerPositionTracker.position;

                    var calcSpreadForce = centreOfGroup - selfNavigationPosition;

                    var hasInput = true;
                    if (sizeChange < 0)
                    {
                        if (calcSpreadForce.magnitude > 1f)
                        {
                            calcSpreadForce.Normalize();
                        }
                        else
                        {
                            hasInput = false;
                        }
                    }
                    else
                    {
                        calcSpreadForce = -calcSpreadForce;
                    }

                    if (hasInput)
                    {
                        hasInput = true;
                    }
                    
                    navigationComponent.SetDirectInput(inputState, calcSpreadForce, hasInput);
                }
            }
        }

        /// <summary>
        /// The timer restarts on every join or leave; the actual list change and any snake
        /// repositioning are done by the master group.
        /// </summary>
        public void OnMembershipChange(EntityComponentHiveMindUser user, bool join)
        {
            timeSinceMembershipChange = 0f;
            
            //
            // for snake style positioning - moving the characters so that they are in snake style positions
            //
            membership.OnMembershipChange(this, user, join);
        }

        /// <summary>
        /// Externally added members are always wanted. A listed tag keeps an existing member
        /// regardless of range, so GroupCollection range applies only to joining; unlisted entities
        /// are never wanted unless added externally.
        /// </summary>
        bool IsWantedAsGroupMember(EntityComponentHiveMindUser entityComponentHiveMindUser)
        {
            if (membership.ExternallyAddedMembers.Contains(entityComponentHiveMindUser))
            {
                return true;
            }
            
            var assetTagID = entityComponentHiveMindUser.GetOwner().assetTagID;
            if (membersIds.Contains(assetTagID))
            {
                if (currentMembers.Contains(entityComponentHiveMindUser))
                {
                    return true;
                }

                switch (memberJoinStyle)
                {
                    case eMemberJoinStyle.Autojoin:
                    {
                        return true;
                    }
                    case eMemberJoinStyle.GroupCollection:
                    {
                        if (membership.IsWithinGroupJoinRange(
                            masterPlayerController.GetOwner(),
                            entityComponentHiveMindUser.OwnerPositionTracker.position))
                        {
                            return true;
                        }
                    }
                    break;
                }
            }

            return false;
        }


        /// <summary>
        /// Collects leavers and joiners first and applies them after the scans, so the shared
        /// member list is not changed while it is being iterated. Leavers are processed before
        /// joiners. An entity found by tag without EntityComponentHiveMindUser posts an error on
        /// every frame it is found.
        /// </summary>
        void UpdateMembership(float elapsed)
        {
            if (currentMembers == null)
                return;
            
            //
            // Everyone joins automatically
            //
            List<EntityComponentHiveMindUser> removed = new List<EntityComponentHiveMindUser>();
            List<EntityComponentHiveMindUser> added = new List<EntityComponentHiveMindUser>();

            //
            // all walk away from me
            //
            if (!CurrentActive)
            {
                // Only while inactive; an active HiveMind removes members one by one through
                // IsWantedAsGroupMember instead.
                if (!onceJoinedKeepMembership)
                {
                    removed.AddRange(currentMembers);
                }
            }
            else
            {
                for (var i = 0; i < currentMembers.Count; i++)
                {
                    var groupMember = currentMembers[i];
                    if (!IsWantedAsGroupMember(groupMember))
                    {
                        removed.Add(groupMember);
                    }
                }

                //
                // pick up externally added members
                //
                for (var j = 0; j < membership.ExternallyAddedMembers.Count; j++)
                {
                    EntityComponentHiveMindUser member = membership.ExternallyAddedMembers[j];
                    // Externally added members join even while they are outside the join range,
                    // since they skip the tag and range tests.
                    if (!membership.CurrentMembers.Contains(member))
                    {
                        added.Add(member);
                    }
                }

                foreach (var assetTagId in membersIds)
                {
                    var entitiesWithId = AppManagerSomerville.singleton.gameStatus.entityManager
                        .FindEntities(assetTagId);
                    for (var i = 0; i < entitiesWithId.Count; i++)
                    {
                        var entity = entitiesWithId[i];
                        EntityComponentHiveMindUser hiveMindUser =
                            entity.GetEntityComponent<EntityComponentHiveMindUser>();
                        if (hiveMindUser)
                        {
                            // Checks both the current list and this frame's joiners, so an entity
                            // listed under two tags is added once.
                            if (!currentMembers.Contains(hiveMindUser) && !added.Contains(hiveMindUser))
                            {
                                if (IsWantedAsGroupMember(hiveMindUser))
                                {
                                    added.Add(hiveMindUser);
                                }
                            }
                        }
                        else
                        {
                            DebugManager.PostError(
                                $"{   entity.name} needs EntityComponentHiveMindUser to join HiveMind {name}");
                        }
                    }
                }
            }

            //
            // REMOVE
            //
            foreach (EntityComponentHiveMindUser i in removed)
            {
                OnMembershipChange(i, false);
            }

            //
            // ADD
            //

            foreach (EntityComponentHiveMindUser i in added)
            {
                OnMembershipChange(i, true);
            }

            //
            // Check for snake group one end needing to be the authority
            //
            if (characterWhoHasControlOfOtherEnd && currentMembers.Count > 1)
            {
                // last member in unique cases needs to be correct
                var index = currentMembers.Count - 1;
                if (currentMembers[index].GetOwner().assetTagID != characterWhoHasControlOfOtherEnd)
                {
                    var indexFound = membership.FindFirstMemberMatching(characterWhoHasControlOfOtherEnd);
                    if (indexFound != -1)
                    {
                        membership.SwapMembers(indexFound, currentMembers.Count - 1);
                    }
                }
            }
        }

        float timeSinceMembershipChange = 0f;

        #region HandHolding
        
        /// <summary>
        /// Counts the player as one of the links: two members at 0.5 per person give (2 + 1) × 0.5
        /// = 1.5.
        /// </summary>
        float SnakeGroupRadius()
        {
            float radius = (currentMembers.Count + 1) * chargeSharingDistancePerPerson;

            return radius;
        }

        enum eSnakeEndUserState
        {
            None,
            WithinRange,            
            WithinTransitionArea,        // when outside the range, start messing about with power sharing
            OutsideRange,            // the min distance away for snake mode calculations
        }

        /// <summary>
        /// Measures the player-to-last-member distance against the snake radius and radius plus
        /// buffer. With radius 2 and max 2.5, 1.8 is within range, 2.3 is in the transition band
        /// and 3 is outside. A speed restriction is computed only when the leader faces more than
        /// 80 degrees away from the other end: the vector is flipped so it points from the current
        /// leader toward the other end. The restriction maps the distance between 0.5 and 1 times
        /// max_radius onto 0 to 1.
        /// </summary>
        eSnakeEndUserState UpdateEndUserWithinPowerRangeOfPlayer(float elapsed, out float restrictionToApply,out Vector3 centre,out float max_radius)
        {
            centre = stateDrivenCharacter.owningEntity.WorldPosition;
            float radius = SnakeGroupRadius();
            max_radius = radius + chargeSharingExtraBuffer;

            eSnakeEndUserState result = eSnakeEndUserState.OutsideRange;

            restrictionToApply = 0f;
            
            if (currentMembers.Count > 0)
            {
                // The last member is looked up through the master group; if it cannot be resolved
                // the state stays OutsideRange and no restriction is applied.
                EntityBase lastMember = membership.TryGetEntity(currentMembers.Count - 1);
                if (lastMember)
                {
                    var currentDistanceSqr = (centre - lastMember.WorldPosition).sqrMagnitude;
                    if (currentDistanceSqr <= (radius * radius))
                    {
                        result = eSnakeEndUserState.WithinRange;
                    }else if (currentDistanceSqr <= (max_radius * max_radius))
                    {
                        result = eSnakeEndUserState.WithinTransitionArea;
                    }
                    
                    //
                    // if trail behind goes in a different direction then we should start limiting the speed on our direction
                    //
                    Vector3 toLastMemberFromPlayer = centre - lastMember.PositionTracker.position;
                    if (!AlternateLeaderActive)
                    {
                        toLastMemberFromPlayer = -toLastMemberFromPlayer;
                    }

                    if (Mathf.Abs(Vector3.SignedAngle(
                            AlternateLeaderActive ? lastMember.PositionTracker.forward : stateDrivenCharacter.OwnerPositionTracker.forward,
                            toLastMemberFromPlayer, Vector3.up)) > 80)
                    {
                        var speedLimitStartDistance = _speedLimitStart * max_radius;
                        var speedLimitEndDistance = _speedLimitEnd * max_radius;
                        restrictionToApply = Utils.RangeToRange(Mathf.Sqrt(currentDistanceSqr),speedLimitStartDistance,speedLimitEndDistance,(0f), (1f));

                        if (HelperEditorSettings.DebugHiveMindDebugInfo)
                        {
                            DebugManager.DrawCircle(Vector3.up, centre, speedLimitStartDistance, 19,
                                Color.yellow);
                            DebugManager.DrawCircle(Vector3.up, centre, speedLimitEndDistance, 19,
                                Color.yellow);
                        }
                    }
                }
            }

            if (HelperEditorSettings.DebugHiveMindDebugInfo)
            {
                DebugManager.DrawCircle(Vector3.up, centre, radius, 16,
                    Color.yellow);
                DebugManager.DrawCircle(Vector3.up, centre, radius, 16,
                    Color.green);
                DebugManager.DrawCircle(Vector3.up, centre, max_radius, 16,
                    Color.red);
            }

            return result;
        }

        #endregion
        
        
        /// <summary>
        /// GroupFollowsPlayerCharacter and PlayerControlsGroup place members on the spiral; every
        /// other style asks for a snake position.
        /// </summary>
        Vector3 CalcGroupMembersIdealPosition(int userIndex, ref bool invalidTarget)
        {
            if (ActiveLeadersControlStyle == eGroupControlStyle.GroupFollowsPlayerCharacter || ActiveLeadersControlStyle == eGroupControlStyle.PlayerControlsGroup)
            {
                return CalcSpiralGroupPosition(userIndex);
            }

            return CalcSnakeGroupPosition(userIndex, ref invalidTarget);
        }


        


        /// <summary>
        /// Asks the member's mover for a hand-holding spot next to its partner; each success adds
        /// one to the counter and a failure resets it to 0 and reports the target as unusable.
        /// </summary>
        bool SearchForBestPartnerFollowPosition(EntityComponentHiveMindUser user,out Vector3 target)
        {
            bool doBreak = false;

            if (!user.NavigationInteractionBehaviour.simpleMover.GetIdealHandHoldingPosition(out target))
            {
               doBreak = true;     
            }

            if (doBreak)
            {
                InHoldingHandsPositionCounter = 0;
            }
            else
            {
                InHoldingHandsPositionCounter += 1;
            }
            
            return !doBreak;
        }
        
        
        /// <summary>
        /// With a snake follower, the member's slot comes from the follower; a lone member instead
        /// seeks a hand-holding spot and flags an invalid target when none is found, which makes
        /// the caller skip the update. Without a slot, each member follows the one before it and
        /// member 0 follows the player, standing one unit back along the line from itself: target
        /// at (0,0,0) and member at (3,0,0) give (1,0,0).
        /// </summary>
        Vector3 CalcSnakeGroupPosition(int userIndex, ref bool invalidTarget)
        {
            // if we are in the line then just ask where we should go
            if (SnakeFollower)
            {
                Vector3 pos;

                int index = userIndex;
                if (SnakeFollower.TryGetPosition(index, out pos))
                {
                    //
                    // Search for a better hand holding position if no one else is around
                    //
                    if (membership.CurrentMembers.Count == 1 && masterPlayerController)
                    {
                        if (!SearchForBestPartnerFollowPosition(currentMembers[userIndex],out pos))
                        {
                            invalidTarget = true;
                        }

                        return pos;
                    }  
                
                    return pos;
                }
            }

            //
            // do the classic other leader/player positioning
            //
            var navigationComponent = GetNavigationComponent(userIndex);
            var followTarget = masterPlayerController.OwnerPositionTracker.position;
            if (userIndex > 0)
            {
                followTarget = GetNavigationComponent(userIndex - 1).OwnerPositionTracker.position;
            }

            var selfNavigationPosition = navigationComponent.OwnerPositionTracker.position;
            var positionDifference = followTarget - selfNavigationPosition;
            positionDifference = positionDifference.normalized;

            return followTarget + (-positionDifference * 1.0f);
        }

        /// <summary>
        /// Prefers an active interaction of the player's that blocks movement; otherwise returns
        /// the first current interaction the player uses, or null.
        /// </summary>
        CharacterItemInteractionBase GetItemUsedByPlayer()
        {
            if (stateDrivenCharacter && stateDrivenCharacter.interactionController)
            {
                if (stateDrivenCharacter.interactionController.DoesAnyActiveInteractionPreventMovement(out var activeInteraction))
                {
                    return activeInteraction;
                }

                for (var i = 0; i < currentInteractions.Count; i++)
                {
                    if (currentInteractions[i] &&
                        currentInteractions[i]
                            .InUseBy(masterPlayerController.GetOwner()))
                    {
                        return currentInteractions[i];
                    }
                }
            }

            return null;

        }
        
        /// <summary>
        /// When interactions need not complete before a swap, any item the player is using counts
        /// and the conditions stay None. Otherwise only a movement-blocking interaction that does
        /// not steal movement input counts, and the zones' first valid condition is reported with
        /// it.
        /// </summary>
        bool IsOwningPlayerInteractingWithStationaryItem(out eInteractionConditions conditions)
        {
            conditions = eInteractionConditions.None;
            
            if (!requireInteractionsCompletedBeforeControlSwap)
            {
                var item = GetItemUsedByPlayer();
                if (item)
                {
                    return true;
                }
            }
            
            if (stateDrivenCharacter && stateDrivenCharacter.interactionController)
            {
                if (stateDrivenCharacter.interactionController.DoesAnyActiveInteractionPreventMovement() && !stateDrivenCharacter.interactionController.IsUsingInteractionThatStealsMovementInput())
                {
                    conditions =  FirstInteractionConditionValid(stateDrivenCharacter.interactionController);
                    return true;
                }
            }

            return false;
        }


        
        /// <summary>
        /// Returns the last member's index whenever there are members, the alternate style is not
        /// None and, if a tagged end character is set, that character is last, even when isActive
        /// comes back false. DontSwapControlOnChargingOrUse keeps the member from leading;
        /// OnlySwapControlWhenCharging allows it only while the player's charge state is not None.
        /// The member leads only while the player is interacting with a stationary item.
        /// </summary>
        int GetIndexOfActiveAlternateLeader(out bool isActive)
        {
            isActive = false;
            if (currentMembers.Count > 0 && alternateLeaderGroupControlStyle != eGroupControlStyle.None)
            {
                if (characterWhoHasControlOfOtherEnd)
                {
                    if (currentMembers[currentMembers.Count - 1].GetOwner()
                            .assetTagID != characterWhoHasControlOfOtherEnd)
                    {
                        return -1;
                    }
                }

                bool conditionMet = true;
                // player is charging or using an item
                bool doPlayerChargingOrUsingItem =
                    stateDrivenCharacter.chargePower.CurrentState != EntityComponentChargePower.State.None;

                var condition = FirstInteractionConditionValid(stateDrivenCharacter.interactionController);
                if(condition == eInteractionConditions.DontSwapControlOnChargingOrUse)
                {
                    conditionMet = false;
                }
                else if (condition == eInteractionConditions.OnlySwapControlWhenCharging)
                {
                    if( !doPlayerChargingOrUsingItem)
                    {
                        conditionMet = false;
                    }
                }    
                
                if (conditionMet)
                {
                    isActive = IsOwningPlayerInteractingWithStationaryItem(out eInteractionConditions interactionConditions);
                }

                return currentMembers.Count - 1;
            }

            return -1;
        }



        
        float snakeToggleStateTimer = 0f;
        EntityComponentHiveMindUser lastSnakeEndUser = null;
        /// <summary>
        /// Direct control feeds the player's input direction to every member. Snake style feeds it
        /// only to an active alternate leader and places all other members by follow targets. Every
        /// other style places all members by follow targets.
        /// </summary>
        void UpdateMovement(float elapsed)
        {
            if (ActiveLeadersControlStyle == eGroupControlStyle.DirectControlOverAllMembers)
            {
                for (var i = 0; i < currentMembers.Count; i++)
                {
                    UpdateDirectionBasedControl(elapsed, i, HasMovementInput, FloorAlignedDirection, true);
                }
            }
            else if (ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
            {
                if (AlternateLeaderActive)
                {
                    UpdateDirectionBasedControl(elapsed, AlternateLeaderIndex, HasMovementInput, FloorAlignedDirection, false);
                }
                
                for (var i = 0; i < currentMembers.Count; i++)
                {
                    if(!AlternateLeaderActive || i != AlternateLeaderIndex)
                        UpdatePositionBasedControl(elapsed, i);
                }
            }
            else
            {
                for (var i = 0; i < currentMembers.Count; i++)
                {
                    UpdatePositionBasedControl(elapsed, i);
                }
            }
        }
        
        /// <summary>
        /// Passes the player's input state and floor direction straight to the member's navigation;
        /// destroyed members are skipped.
        /// </summary>
        void UpdateDirectionBasedControl(float elapsed, int idx, bool has_input, Vector3 floor_aligned_input, bool checkForNoOneElseThere)
        {
            var group_member = currentMembers[idx];

            if(group_member)
            {
                group_member.NavigationInteractionBehaviour.SetDirectInput(inputState, floor_aligned_input, has_input);
            }
        }

        /// <summary>
        /// Members without a follow target are left alone, and busy members move only when their
        /// target interaction allows moving around. An interaction-based position takes priority
        /// over the group layout; in snake style the player's rotation is passed with the target so
        /// members face the way the player faces.
        /// </summary>
        void UpdatePositionBasedControl(float elapsed, int idx)
        {
            var group_member = currentMembers[idx];
            if (group_member)
            {
                if (group_member.FollowTarget)
                {
                    if (!group_member.IsBusy || (group_member.IsUsingTargetInteraction && group_member.TargetInteraction.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround)))
                    {
                        var doUpdate = true;

                        Vector3 idealPosition = Vector3.zero;
                        bool ignoreIdealPosition = CheckForInteractionBasedPosition(idx, ref idealPosition);
                        
                        if (!ignoreIdealPosition)
                        {
                            bool invalidTarget = false;
                            idealPosition = CalcGroupMembersIdealPosition(idx, ref invalidTarget);

                            if (invalidTarget)
                            {
                                doUpdate = false;
                            }

                            if (HelperEditorSettings.DebugHiveMindDebugInfo)
                            {
                                DebugManager.DrawStar(Vector3.up, idealPosition, 0.4f, 0.2f, 10,
                                    invalidTarget?Color.red:Color.green);
                            }
                        }
                        

                        
                        if (doUpdate)
                        {
                            if (ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
                            {
                                Quaternion rotation = masterPlayerController.OwnerPositionTracker.rotation;

                                group_member.UpdateFollowTarget(idealPosition, rotation);
                            }
                            else
                            {
                                group_member.UpdateFollowTarget(idealPosition);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GroupFollowsPlayerCharacter only re-centres on the player. PlayerControlsGroup puts the
        /// player in NPC mode while there are members and moves a shared target at 4 units per
        /// second along the input, which the player then walks toward; with no input the target
        /// snaps back to the player, and with no members the player is not in NPC mode and the
        /// target tracks the player.
        /// </summary>
        void UpdateGroupMovement(float elapsed)
        {
            if (ActiveLeadersControlStyle == eGroupControlStyle.GroupFollowsPlayerCharacter)
            {
                UpdateGroupCentreBasedOnPlayer();
                return;
            }

            if (ActiveLeadersControlStyle == eGroupControlStyle.PlayerControlsGroup)
            {
                stateDrivenCharacter.SetNPCMode(CurrentActive && currentMembers.Count > 0);
                if (currentMembers.Count == 0)
                {
                    NPCPlayerTargetPosition = stateDrivenCharacter.OwnerPositionTracker.position;
                }
                else
                {
                    if (HasMovementInput)
                    {
                        float targetSpeed = 4f;
                        var moveDirection = new Vector3(
                            inputState.cameraFloorAligned3dMovementX,
                            0f,
                            inputState.cameraFloorAligned3dMovementZ);

                        bool followingPath = playerPathFollower && playerPathFollower.IsFollowingPathOrZoneCentre;
                        // Rotates the input into the path's frame, drops the sideways x part and
                        // rotates back, so only movement along the path facing remains: with a
                        // path yaw of 0, input (1,0,1) becomes (0,0,1).
                        if (followingPath)
                        {
                            // only allow movement along the facing of the path
                            float pathYaw = playerPathFollower.GetLegalYaw(playerPathFollower.currentPathFacingYaw);
                            moveDirection = Quaternion.AngleAxis(-pathYaw, Vector3.up) * moveDirection;
                            moveDirection.x = 0f;
                            moveDirection = Quaternion.AngleAxis(pathYaw, Vector3.up) * moveDirection;
                        }

                        NPCPlayerTargetPosition += moveDirection * targetSpeed * elapsed;

                        // Snaps the target onto the path only between 10% and 90% of the path,
                        // leaving the ends free.
                        if (followingPath && playerPathFollower.RatioAlongPath >= 0.1f && playerPathFollower.RatioAlongPath <= 0.9f)
                        {
                            var alignedPosition = NPCPlayerTargetPosition;
                            if (playerPathFollower.CalcAlignedPosition(ref alignedPosition))
                            {
                                NPCPlayerTargetPosition = alignedPosition;
                            }
                        }

                        var targetDelta = NPCPlayerTargetPosition - stateDrivenCharacter.OwnerPositionTracker.position;
                        // Keeps the target at most MaxTargetDistanceFromCharacter ahead; a target
                        // 8 units away is pulled back to 5 units along the same direction.
                        if (targetDelta.magnitude > MaxTargetDistanceFromCharacter)
                        {
                            NPCPlayerTargetPosition = targetDelta.normalized * MaxTargetDistanceFromCharacter +
                                                      stateDrivenCharacter.OwnerPositionTracker.position;
                        }
                    }
                    else
                    {
                        NPCPlayerTargetPosition = stateDrivenCharacter.OwnerPositionTracker.position;
                    }

                    stateDrivenCharacter.SetNPCTarget(NPCPlayerTargetPosition);
                    currentGroupCentre = NPCPlayerTargetPosition;
                }

                currentGroupBounds = new Bounds(NPCPlayerTargetPosition, Vector3.zero);
                for (var i = 0; i < currentMembers.Count; i++)
                {
                    currentGroupBounds.Encapsulate(currentMembers[i].OwnerPositionTracker.position);
                }

                currentGroupBounds.Expand(BoundsExpansion);

                if (HelperEditorSettings.DebugHiveMindDebugInfo)
                {
                    DebugManager.DrawAxisAlignedWireCube(
                        currentGroupBounds.center + new Vector3(0.0f, 1.0f, 0.0f),
                        currentGroupBounds.size, Color.yellow);
                    DebugManager.DrawArrow(NPCPlayerTargetPosition + new Vector3(0.0f, 3.0f, 0.0f),
                        NPCPlayerTargetPosition, Color.green);
                    DebugManager.DrawStar(Vector3.up, NPCPlayerTargetPosition, 0.5f, 0.25f, 10, Color.green);
                }
            }
        }
        
         /// <summary>
         /// Applies only to members busy with a target interaction. InteractionDictatesPosition
         /// keeps them where they stand. InteractionOrderedCircle gives each interaction an equal
         /// slice by its index in the current list, so with four interactions index 1 sits at 90
         /// degrees at the spread-scaled circle radius; an interaction missing from the list falls
         /// back to the normal layout.
         /// </summary>
         bool CheckForInteractionBasedPosition(int userIndex, ref Vector3 position)
        {
            var entityComponentHiveMindUser = currentMembers[userIndex];
            if (entityComponentHiveMindUser.IsBusy && entityComponentHiveMindUser.IsUsingTargetInteraction)
            {
                if (memberPositioningStyle == eMemberPositioningStyle.InteractionDictatesPosition)
                {
                    position = entityComponentHiveMindUser.OwnerPositionTracker.position;
                    return true;
                }
                else
                {
                    if (memberPositioningStyle == eMemberPositioningStyle.InteractionOrderedCircle)
                    {
                        var indexOfInteraction = currentInteractions.IndexOf(entityComponentHiveMindUser.TargetInteraction);
                        if (indexOfInteraction != -1)
                        {
                            Transform centre = interactionCircleCentre ? interactionCircleCentre : null;
                            Vector3 fromPosition = centre ? centre.position : currentGroupCentre;

                            float angle = indexOfInteraction * 360f / currentInteractions.Count;

                            float useScale = Utils.RangeToRange(
                                currentSpreadFactor,
                                0.0f,
                                1.0f,
                                0.5f, 1.5f);

                            position = Quaternion.AngleAxis(angle, Vector3.up) *
                                       new Vector3(0, 0, interactionCircleRadius * useScale) + fromPosition;
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        private bool superTightWanted;
        private float superTightCurrent;

        /// <summary>
        /// Padding added to the group bounds around the player and members.
        /// </summary>
        private const float BoundsExpansion = 2f;
        /// <summary>
        /// Caps how far ahead of the player the shared NPC target may be placed under
        /// PlayerControlsGroup.
        /// </summary>
        private const float MaxTargetDistanceFromCharacter = 5f;

        /// <summary>
        /// Movement goes first so interaction allocation can replace follow targets with
        /// interaction locations in the same frame.
        /// </summary>
        void UpdateLogic(float elapsed)
        {
            UpdateMovement(elapsed);
            UpdateInteractions(false);
        }
        
        
        
        /// <summary>
        /// First member, in list order, that is not busy, or -1.
        /// </summary>
        int FindMemberWhoIsNotBusy()
        {
            for (var i = 0; i < currentMembers.Count; ++i)
            {
                if (!currentMembers[i].IsBusy)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// First member whose target interaction is the given item, or -1.
        /// </summary>
        int FindMemberWhoIsInteractingWithItem(CharacterItemInteractionBase item)
        {
            for (var i = 0; i < currentMembers.Count; ++i)
            {
                if (currentMembers[i].TargetInteraction == item)
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Distance is measured on the floor plane with height ignored, and compared squared: a
        /// range of 2 admits squared distances up to 4. Busy members are skipped unless their index
        /// is includeCurrentUser, so the current operator can keep an interaction; ties go to the
        /// earlier index. In snake style only the last member is considered.
        /// </summary>
        int FindNearestFreeMemberWhoCanInteract(Vector3 position, float range,int includeCurrentUser = -1)
        {
            var range_sqr = range * range;
            var closest_dist = 0.0f;
            var closest_member_index = -1;

            for (var i = 0; i < currentMembers.Count; i++)
            {
                //
                // in snake mode only the end of the line can take on interactions
                //
                if (ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
                {
                    if (i != currentMembers.Count - 1)
                    {
                        continue;
                    }
                }

                var groupMember = currentMembers[i];
                
                if (groupMember.IsBusy && i != includeCurrentUser)
                {
                    continue;
                }

                var position_diff = groupMember.OwnerPositionTracker.position - position;
                position_diff.y = 0f;
                var dist = position_diff.sqrMagnitude;
                if (dist > range_sqr)        // ignore if the range to the object is too far away
                {
                    continue;
                }

                if ((closest_member_index == -1) || (dist < closest_dist))
                {
                    closest_member_index = i;
                    closest_dist = dist;
                }
            }

            return closest_member_index;
        }

        /// <summary>
        /// When interactions are wanted, each free, active interaction that no member targets goes
        /// to the nearest free member, which starts operating it and moves to its ideal location;
        /// while the player interacts the range is effectively unlimited. When not wanted, whoever
        /// targets an in-use interaction is stopped, but only if the hive mind started that use.
        /// </summary>
        void AllocateUsersToAllInteractions(bool playerIsInteracting, bool interaction_wanted)
        {
            for (var i = 0; i < currentInteractions.Count; i++)
            {
                var interaction = currentInteractions[i];

                if (interaction_wanted)
                {
                    // try to find closest free interaction in range
                    if (!interaction.IsInUse && interaction.gameObject.activeInHierarchy &&
                        FindMemberWhoIsInteractingWithItem(interaction) == -1)
                    {
                        var closest_member_index = -1;
                        var range = playerIsInteracting ? 10000f : nearbyInteractionRange;

                        closest_member_index =
                            FindNearestFreeMemberWhoCanInteract(interaction.OurPosition, range);
                        if (closest_member_index != -1)
                        {
                            var user = currentMembers[closest_member_index];
                            user.DoOperate(interaction);
                            interaction.GetIdealInteractionLocation(out Vector3 idealPosition, out Quaternion idealRotation);
                            user.UpdateFollowTarget(idealPosition);
                        }
                    }
                }
                else
                {
                    // this makes them stop if the user was MEANT to be interacting with something
                    if (interaction.IsInUse)
                    {
                        var index = FindMemberWhoIsInteractingWithItem(interaction);
                        if (index != -1)
                        {
                            var user = currentMembers[index];
                            if (user.TargetInteraction == interaction)
                            {
                                user.StopOperratingIfHiveMindTriggeredThisInteraction();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only assigns; with interaction_wanted false the loop does nothing and stopping is left
        /// to UpdateInteractions. A current operator who has moved out of range is released first;
        /// if a different member is now nearest, the previous operator is released, and an
        /// interaction that member's controller ignores is skipped, leaving it without an operator
        /// this frame.
        /// </summary>
        void AllocateInteractionsToNearbyUser(bool playerIsInteracting, bool interaction_wanted)
        {
            // interaction range only applies
            // this is where they can CHOOSE NOT TO INTERACT
            var range_sqr = nearbyInteractionRange * nearbyInteractionRange;

            for (var i = 0; i < currentInteractions.Count; i++)
            {
                var interaction = currentInteractions[i];
                if (interaction_wanted)
                {
                    if (!interaction.IsInUse && interaction.gameObject.activeInHierarchy)
                    {
                        var closest_member_index = -1;
                        var currentUser = FindMemberWhoIsInteractingWithItem(interaction);
                        if (currentUser != -1)
                        {
                            // if the current close person moved out of range for this interaction - then stop them and let someone else have it
                            var posDelta = (interaction.InteractionCentre -
                                            currentMembers[currentUser].OwnerPositionTracker.position);
                            
                            if (posDelta.sqrMagnitude > range_sqr)
                            {
                                currentMembers[currentUser].DoOperate(null);
                                currentUser = -1;
                            }
                        }

                        // find the nearest free person that can do it

                            closest_member_index = FindNearestFreeMemberWhoCanInteract(interaction.InteractionCentre,
                                nearbyInteractionRange, currentUser);

                            if (closest_member_index != -1)
                            {
                                if((currentUser != -1) && (currentUser != closest_member_index))
                                {
                                    // free up the last person interacting - a new closer person has arrived
                                    currentMembers[currentUser].DoOperate(null);
                                }
                            
                                if (currentMembers[closest_member_index].NavigationInteractionBehaviour.interactionController.DoWeIgnoreThisInteraction(interaction))
                                {
                                    continue;
                                }
                                currentMembers[closest_member_index].DoOperate(interaction);
                                
                            }

                    }
                }
                
            }
        }
        
        /// <summary>
        /// With forceDisable, both allocators run with interactions unwanted and then every busy
        /// member is stopped where the hive mind started its use. Otherwise the wanted flag comes
        /// from the snake state or interactionStyle, the allocator matching the active style runs,
        /// and busy members are stopped or cleared afterwards.
        /// </summary>
        private void UpdateInteractions(bool forceDisable = false)
        {
            if (!membership)
            {
                return;
            }
            
            if (forceDisable)
            {
                if (ActiveLeadersControlStyle == eGroupControlStyle.DirectControlOverAllMembers || ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
                {
                    AllocateInteractionsToNearbyUser(false, false);
                }
                else
                {
                    AllocateUsersToAllInteractions(false, false);
                }

                for (var i = 0; i < currentMembers.Count; i++)
                {
                    if (currentMembers[i].IsBusy)
                    {
                        currentMembers[i].StopOperratingIfHiveMindTriggeredThisInteraction();
                    }
                }

                return;
            }

            var playerInteractionIndex = -1;
            // Scans every interaction, so when the player uses several the last match in list
            // order is kept; only whether any match exists is used afterwards.
            for (var i = 0; i < currentInteractions.Count; i++)
            {
                if (currentInteractions[i].InUseBy(AppManagerSomerville.Helper_PlayerEntity))
                {
                    playerInteractionIndex = i;
                }
            }

            bool player_interaction_wanted = playerInteractionIndex != -1;

            // Charging counts either the action button held or any active charge on the player's
            // interaction controller.
            bool charging = inputState.actionAHeld ||
                            (stateDrivenCharacter.interactionController.GetActiveCharge() != 0);
            bool interaction_wanted = false;

            if (ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
            {
                // In snake mode members interact only while the swap machine is in a state other
                // than BothFree and ReleaseNPC.
                if (currentToggleState == eSnakeToggleState.ReleaseNPC ||
                    currentToggleState == eSnakeToggleState.BothFree)
                {
                    interaction_wanted = false;
                }
                else
                {
                    interaction_wanted = inputState.actionAHeld | charging | player_interaction_wanted;

                }
            }
            else if (interactionStyle == eInteractionStyle.OnlyWhenUserInteracts)
            {
                interaction_wanted = player_interaction_wanted;
            }
            else if (interactionStyle == eInteractionStyle.InteractWhenNearby)
            {
                interaction_wanted = charging;
            }
            else if (interactionStyle == eInteractionStyle.InteractWhenNearbyOrWhenUserInteracts)
            {
                interaction_wanted = player_interaction_wanted | charging;
            }
            
            if (ActiveLeadersControlStyle == eGroupControlStyle.DirectControlOverAllMembers || ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
            {
                AllocateInteractionsToNearbyUser(player_interaction_wanted, interaction_wanted);
            }
            else
            {
                AllocateUsersToAllInteractions(player_interaction_wanted, interaction_wanted);
            }
            
            //
            // Stopping
            //
            for (var i = 0; i < currentMembers.Count; i++)
            {
                // check for stopping here when we have decided they should
                // which wont be right for some items
                EntityComponentHiveMindUser entityComponentHiveMindUser = currentMembers[i];
                // Busy members are stopped when interactions are no longer wanted or they have no
                // target; a member whose target is in use by another character is cleared so it
                // can be reassigned.
                if (entityComponentHiveMindUser.IsBusy)
                {
                    if (!interaction_wanted || entityComponentHiveMindUser.TargetInteraction == null)
                    {
                        currentMembers[i].StopOperratingIfHiveMindTriggeredThisInteraction();
                    }
                    else
                    {
                        if (entityComponentHiveMindUser.TargetInteraction &&
                            entityComponentHiveMindUser.TargetInteraction.IsInUse &&
                            !entityComponentHiveMindUser.TargetInteraction.InUseBy(entityComponentHiveMindUser
                                .GetOwner()))
                        {
                            currentMembers[i].DoOperate(null);
                        }
                    }
                }
            }
        }


        
        /// <summary>
        /// Running stops when the group counts as tight: under WalkWhenInTightGroup a spread below
        /// 0.5, and under WalkWhenRedPowerUsedInTightGroup red power with the spread exactly at 0.
        /// With spread 0.3 under the first style, running is not allowed.
        /// </summary>
        bool IsRunningAllowed()
        {
            var allow = false;
            if (movementStyle == eMovementStyle.WalkWhenInTightGroup)
            {
                allow = currentSpreadFactor < 0.5f;
            }
            else
            {
                if (movementStyle == eMovementStyle.WalkWhenRedPowerUsedInTightGroup)
                {
                    allow = chargePower &&
                            chargePower.currentPower == EntityComponentChargePower.Power.Red &&
                            currentSpreadFactor == 0f;
                }
            }

            return !allow;
        }
        
        
        /// <summary>
        /// Hysteresis flag for the dog's speed: slow mode ends when the player runs and the dog is
        /// more than 2 units away, and resumes only once the player is idle and the dog is within 2
        /// units.
        /// </summary>
        bool dogInSlowMode = true;
        /// <summary>
        /// Keeps a target point 2 units from the player on the side given by the player's yaw plus
        /// 90 degrees, which is the player's right, and has the dog's navigation follow it. The
        /// dog's angle around the player turns toward that side at up to 90 degrees per second by
        /// the shortest way, and its distance eases toward 2 with SmoothDamp over about half a
        /// second.
        /// </summary>
        void UpdateDogLogic(float elapsed)
        {
            if (!includeDogInThisGroup)
                return;

            if (runtimeDog == null)
            {
                runtimeDog = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(dogAsset);
                if (runtimeDog == null)
                    return;
                dogAINavigation = runtimeDog.GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
            }

            if(dogAINavigation == null)
                return;
            
            if (AppManagerSomerville.Helper_PlayerEntity)
            {
                var playerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                // Rotated into the player's local frame; only its length is used below, and
                // rotation does not change length.
                var playerToDogDelta =
                    Quaternion.Inverse(AppManagerSomerville.Helper_PlayerEntity.WorldRotation) * (runtimeDog.WorldPosition - playerPosition);

                float distance = 2f;

                // find a spot beside the player, smoothly turning and easing the distance

                var desiredCameraYaw = AppManagerSomerville.Helper_PlayerEntity.PositionTracker.eulerAngles.y;

                var desiredPosition = playerPosition;
                
                desiredPosition = Utils.RemoveStandardJitter(desiredPosition);
                
                desiredCameraYaw += 90f;

                // DeltaAngle gives the signed shortest turn, so going from 350 to 10 degrees turns
                // +20 instead of -340.
                var distYaw = Mathf.DeltaAngle(dogYaw, desiredCameraYaw);

                var speed = elapsed * 90f;

                if (Mathf.Abs(distYaw) > speed)
                {
                    dogYaw += distYaw < 0f ? -speed : speed;
                }
                else
                {
                    dogYaw = desiredCameraYaw;
                }
                

                dogDistance = Mathf.SmoothDamp(dogDistance, distance, ref dogDistanceVelocity,
                    0.5f);
            
                desiredPosition +=
                    Quaternion.AngleAxis(dogYaw, Vector3.up) * new Vector3(0.0f, 0.0f, dogDistance);
                
                
                if (dogFollowTarget == null)
                {
                    dogFollowTarget = new GameObject("DogTarget-HiveMind");
                    dogFollowTarget.transform.SetParent(transform);
                }
                
                dogFollowTarget.transform.position = desiredPosition;
                
                
                // ok now to deal with running away etc
                if (dogInSlowMode)
                {
                    if (AppManagerSomerville.Helper_PlayerEntity.SpawnedStateDrivenBase.speedMode ==
                        StateDrivenCharacterBase.eSpeedIntend.eRun && playerToDogDelta.magnitude > 2f)
                    {
                        dogInSlowMode = false;
                    }
                }
                else
                {
                    if (AppManagerSomerville.Helper_PlayerEntity.SpawnedStateDrivenBase.speedMode ==
                        StateDrivenCharacterBase.eSpeedIntend.eIdle && playerToDogDelta.magnitude < 2f)
                    {
                        dogInSlowMode = true;
                    }    
                }

                // Slow mode limits the dog to 60 percent speed; otherwise no override is applied.
                dogAINavigation.SetMovementScale(
                    dogInSlowMode ? EntityComponentSimpleMover.eOverrideSpeedMode._60Percent : EntityComponentSimpleMover.eOverrideSpeedMode.None);

                dogAINavigation.SetFollowTarget(dogFollowTarget);


                if (HelperEditorSettings.DebugHiveMindDebugInfo)
                {
                    DebugManager.DrawStar(Vector3.up, dogFollowTarget.transform.position, 0.5f, 0.25f, 10,
                        Color.green);
                }
            }
        }

        /// <summary>
        /// dogYaw and dogDistance start at 0, so the dog's spot first swings from world forward and
        /// eases outward from the player's position.
        /// </summary>
        private float dogYaw;
        private float dogDistance;
        private float dogDistanceVelocity;
        
        
        
        
        
        
        




        #region Snake Mode

        /// <summary>
        /// Null when the app manager singleton does not exist yet; UpdateSnakeEffects keeps trying
        /// each frame until it gets a prefab.
        /// </summary>
        public ParticleSystem SnakeEffectPrefab {
            get
            {
                if (!AppManagerSomerville.singleton)
                {
                    return null;
                }
                
                return AppManagerSomerville.singleton.masterGameStatusPrefab.hiveMindSnakeEffectPrefab;
            }            
        }

        /// <summary>
        /// Moves a point along the chain at 16 segment lengths per second, wrapping over the Count
        /// - 1 segments between members. With three members and timer 0.1, t is 1.6, so the point
        /// is 60% of the way from member 1 to member 2. Fewer than two members give the origin.
        /// </summary>
        Vector3 GetSnakeEffectPosition(float timer)
        {
            if (currentMembers.Count < 2)
            {
                return Vector3.zero;
            }
            
            var t = timer * 16f;

            t = t % (currentMembers.Count - 1);
            int index = (int)t;

            var first = currentMembers[index].OwnerPositionTracker.position;
            return (currentMembers[index + 1].OwnerPositionTracker.position - first) * (t % 1) + first;
        }

        /// <summary>
        /// Wanted only while the snake end is within range or in the transition band and the player
        /// has an active charge.
        /// </summary>
        bool IsChargeEffectWanted()
        {
            return (snakeEndUserState != eSnakeEndUserState.OutsideRange) && stateDrivenCharacter.interactionController.GetActiveCharge() != EntityComponentChargePower.Power.None;
        }


        /// <summary>
        /// Holds the prefab's emission multiplier, captured when the instance is created, so it can
        /// be restored after being set to 0.
        /// </summary>
        float snakeEffectRate = -1f;    // Needs to be Initialized
        /// <summary>
        /// Creates the effect once as a child of this object. While an alternate leader is active
        /// it moves toward the travelling chain point at 256 units per second; emission is switched
        /// between the stored rate and 0 each frame.
        /// </summary>
        void UpdateSnakeEffects(float elapsed)
        {
            snakeEffectTimer += elapsed;
            
            if (snakeEffectInstance == null && SnakeEffectPrefab)
            {
                snakeEffectInstance = Instantiate(SnakeEffectPrefab,transform);
                snakeEffectRate = snakeEffectInstance.emission.rateOverDistanceMultiplier;
            }

            if (snakeEffectInstance == null)
                return;

            if (AlternateLeaderActive)
            {
                var targetPosition = GetSnakeEffectPosition(snakeEffectTimer);

                snakeEffectInstance.transform.position = Vector3.MoveTowards(snakeEffectInstance.transform.position, targetPosition,
                    elapsed * 256f);
            }

            var module = snakeEffectInstance.emission;
            module.rateOverDistanceMultiplier = IsChargeEffectWanted() ? snakeEffectRate : 0f;
        }

        float snakeEffectTimer = 0f;
        Vector3 snakeEffectPosition = Vector3.zero;
        ParticleSystem snakeEffectInstance;


        /// <summary>
        /// True when the position is inside any listed non-null zone; an empty list gives false.
        /// </summary>
        bool CheckForNonHandHoldingZone(Vector3 position)
        {
            for (var i = 0; i < preventHoldingHandsInTheseZones.Count; i++)
            {
                if (preventHoldingHandsInTheseZones[i] &&
                    preventHoldingHandsInTheseZones[i].IsInside(position))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Drives the chain in order: the follower is pointed at the player with one segment per
        /// member plus the player, and its far end anchored to the alternate leader; then range and
        /// speed restriction are measured, the swap state machine advances at most one state, and
        /// hand holding and speed limits follow from the new state.
        /// </summary>
        void UpdateSnakeMode(float elapsed)
        {
            if (!masterPlayerController)
            {
                return;
            }

            
            // Offset of half a unit along x handed to the snake follower as its offset from the
            // player.
            var snakeDirectionZ = new Vector3(.5f, 0f, 0f);

            
            SnakeFollower.optionalTarget = masterPlayerController.OwnerPositionTracker;
            SnakeFollower.OptionalOffsetFromTarget = snakeDirectionZ;
            SnakeFollower.SetActiveSegmentTotal(currentMembers.Count + 1);


            // The far end is anchored to the alternate leader in every state except BothFree.
            // Without an alternate leader the chain falls back to BothFree.
            if (!AlternateLeader)
            {
                currentToggleState = eSnakeToggleState.BothFree;
            }
            var useLast = currentToggleState != eSnakeToggleState.BothFree;

            Transform lastTarget = null;
            if (useLast)
            {
                lastTarget = AlternateLeader.OwnerPositionTracker;
            }
            
            SnakeFollower.anchorTarget = lastTarget;
            SnakeFollower.OnUpdate(elapsed);
            
            eSnakeEndUserState inRange;
            float restrictRange;
            Vector3 restrictCentre;
            float restrictMaxRange;
            // The range state is stored for power sharing and the charge effect, which read it on
            // later frames.
            inRange = UpdateEndUserWithinPowerRangeOfPlayer(elapsed, out restrictRange, out restrictCentre,out restrictMaxRange);

            snakeEndUserState = inRange;
            
            eInteractionConditions interactionConditions;
            bool isPlayerInteracting = IsOwningPlayerInteractingWithStationaryItem(out interactionConditions);
            var isNPCInteracting = AlternateLeader && AlternateLeader.IsUsingTargetInteraction; 
            // A move-around interaction lets the member keep walking while it interacts, so the
            // swap states below do not release control during one.
            var isNPCMoveIntentionalInteraction = AlternateLeader && AlternateLeader.IsUsingTargetInteraction &&
                                                  AlternateLeader.TargetInteraction.IsActionAllowed(
                                                      PlayerStatus.ePlayerAction.MoveAround);
            var newState = eSnakeToggleState.None;
            

            switch (currentToggleState)
            {
                // Waits for the last member to start leading. Without swapping, control stays with
                // the member, entering the interacting or idle control-only state; with swapping,
                // the player is attached while the member leads freely.
                case eSnakeToggleState.BothFree:
                {
                    if (AlternateLeaderActive)
                    {
                        if (!keepSwappingControlOfSnakeEnd)
                        {
                            if (AlternateLeader.IsUsingTargetInteraction)
                            {
                                lastInteractionUsed = AlternateLeader.TargetInteraction;
                                
                                newState = eSnakeToggleState.PlayerAttachedNPCControlOnly_Interacting;
                            }
                            else
                            {
                                newState = eSnakeToggleState.PlayerAttachedNPCControlOnly_NotInteracting;
                            }
                        }
                        else
                        {
                            newState = eSnakeToggleState.PlayerAttachedNPCFree;
                        }
                    }
                }
                    break;
                // Every state except BothFree runs with a non-null AlternateLeader, because the
                // machine is forced back to BothFree above when there is none. The camera follows
                // the member; once it starts interacting the latch is set so the swap back waits
                // for fresh input.
                case eSnakeToggleState.PlayerAttachedNPCFree:
                {
                    AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity = AlternateLeader.GetOwner();
                    if (!AlternateLeaderActive)
                    {
                        newState = eSnakeToggleState.BothFree;
                    }
                    // player charge, player available, npc want an interaction
                    else if (isNPCInteracting)
                    {
                        MovementLatch = true;
                        // let the system decide
                        newState = eSnakeToggleState.BothAttachedPlayerNext;
                    }
                }
                    break;
                // Control stays with the member; once it starts a target interaction the machine
                // waits for that interaction, with the latch set.
                case eSnakeToggleState.PlayerAttachedNPCControlOnly_NotInteracting:
                {
                    AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity = AlternateLeader.GetOwner();
                    if (!AlternateLeaderActive)
                    {
                        newState = eSnakeToggleState.BothFree;
                    }
                    else
                    {
                        if (AlternateLeader.IsUsingTargetInteraction)
                        {
                            // we need to wait for the npc to do their thing and then move on
                            newState = eSnakeToggleState.PlayerAttachedNPCControlOnly_Interacting;
                            MovementLatch = true;
                        }
                    }
                }
                    break;
                // Outside move-around interactions, the member walking away while the latch is
                // clear and a static interaction is in use marks the last interaction as ignored
                // and releases the member; if the static interaction ends on its own, ignores are
                // cleared and the idle control-only state resumes.
                case eSnakeToggleState.PlayerAttachedNPCControlOnly_Interacting:
                {
                    AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity = AlternateLeader.GetOwner();
                    if (!AlternateLeaderActive)
                    {
                        
                        AlternateLeader.NavigationInteractionBehaviour.interactionController.ClearAllIgnoreInteractions();
                        newState = eSnakeToggleState.BothFree;
                    }
                    else
                    {
                        if (!isNPCMoveIntentionalInteraction)
                        {
                            var usingStealingInteraction =
                                AlternateLeader.NavigationInteractionBehaviour.interactionController
                                    .IsUsingInteractionThatStealsMovementInput();
                            var stopnpc = HasMovementInput && !usingStealingInteraction;

                            if (!MovementLatch && allowNPCWalkAwayFromInteractionToStopOperatingIt && AlternateLeader.IsUsingAnyStaticIntendedInteraction && stopnpc)
                            {
                                AlternateLeader.NavigationInteractionBehaviour.interactionController.SetInteractionIgnore(lastInteractionUsed, true);
                                newState = eSnakeToggleState.PlayerAttachedNPCControlOnly_ReleaseNPC;
                            }
                            else
                            {
                                if (!AlternateLeader.IsUsingAnyStaticIntendedInteraction)
                                {
                                    AlternateLeader.NavigationInteractionBehaviour.interactionController.ClearAllIgnoreInteractions();
                                    newState = eSnakeToggleState.PlayerAttachedNPCControlOnly_NotInteracting;
                                }
                            }
                        }
                    }
                }
                    break;
                // Every frame the member is told to ignore and stop this HiveMind's interactions,
                // until the last interaction is gone or the member can no longer interact with it.
                case eSnakeToggleState.PlayerAttachedNPCControlOnly_ReleaseNPC:
                {
                    AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity = AlternateLeader.GetOwner();
                    // send last interacting npc to do something else (still within the group)
                    AlternateLeader.IgnoreAndStopOperatingHiveMindInteractions(this.currentInteractions);

                    var stopMoveInteractionWhenNoLongerTarget =
                        lastInteractionUsed && lastInteractionUsed.CanClientInteract(AlternateLeader.GetOwner(),true);
                    if (!stopMoveInteractionWhenNoLongerTarget)
                    {
                        lastInteractionUsed = null;
                        newState = eSnakeToggleState.PlayerAttachedNPCControlOnly_NotInteracting;
                    }
                }
                    break;
                // The member is holding an interaction and the player is next in line; fresh
                // movement input with the latch clear records the player's position and releases
                // the player. If the member stops interacting the cycle restarts from BothFree.
                case eSnakeToggleState.BothAttachedPlayerNext:
                {
                    AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity = AlternateLeader.GetOwner();
                    if (!isNPCInteracting)
                    {
                        // it got broken in some way - start over
                        newState = eSnakeToggleState.BothFree;
                    }
                    else
                    {
                        if (!isNPCMoveIntentionalInteraction)
                        { 
                            if (keepSwappingControlOfSnakeEnd && !MovementLatch && HasMovementInput &&
                                !AlternateLeader.NavigationInteractionBehaviour.interactionController
                                    .IsUsingInteractionThatStealsMovementInput())
                            {
                                LastInteractionPosition = stateDrivenCharacter.OwnerPositionTracker.position;
                                newState = eSnakeToggleState.BothAttachedReleasePlayer;
                            }
                        }
                    }
                }
                    break;
                // The camera is not overridden here, so it returns to the player. While the player
                // still interacts, movement input force-stops the item in use; once the player is
                // free, its ignores are cleared and the member stays attached.
                case eSnakeToggleState.BothAttachedReleasePlayer:
                {
                    if (isPlayerInteracting)
                    {
                        if (HasMovementInput)
                        {
                            // get stateDrivenCharacter to stop
                            var interactionPreventingMovement = GetItemUsedByPlayer();
                            if (interactionPreventingMovement)
                            {
                                stateDrivenCharacter.interactionController
                                    .ForceStopInteracting(interactionPreventingMovement);
                            }
                        }
                    }
                    else
                    {
                        stateDrivenCharacter.interactionController.ClearAllIgnoreInteractions();
                        newState = eSnakeToggleState.NPCAttachedPlayerFree;
                    }
                }
                    break;
                // The member stays anchored on its interaction while the player roams; when the
                // player starts interacting too, the latch is set and the member is next to be
                // released.
                case eSnakeToggleState.NPCAttachedPlayerFree:
                {
                    if (!isNPCInteracting)
                    {
                        newState = eSnakeToggleState.BothFree;
                    }
                    else if (isPlayerInteracting)
                    {
                        MovementLatch = true;
                        // let the system decide
                        newState = eSnakeToggleState.BothAttachedNPCNext;
                    }
                }
                    break;
                // Fresh movement input with the latch clear, and no input-stealing interaction on
                // the player, records the member's position and starts releasing the member.
                case eSnakeToggleState.BothAttachedNPCNext:
                {
                    if (!MovementLatch && HasMovementInput &&
                        !stateDrivenCharacter.interactionController.IsUsingInteractionThatStealsMovementInput())
                    {
                        LastInteractionPosition = AlternateLeader.OwnerPositionTracker.position;
                        newState = eSnakeToggleState.ReleaseNPC;
                    }
                }
                break;
                // The member is kept off this HiveMind's interactions until it is more than one
                // unit from where it was released, measured as a squared distance above 1; then
                // ignores are cleared, its interaction is dropped and it leads freely again.
                case eSnakeToggleState.ReleaseNPC:
                {
                    if (!AlternateLeaderActive)
                    {
                        newState = eSnakeToggleState.BothFree;
                    }
                    else
                    {
                        // force npc into following mode until they are out of the interaction
                        AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity = AlternateLeader.GetOwner();
                        AlternateLeader.IgnoreAndStopOperatingHiveMindInteractions(this.currentInteractions);
                        var delta = LastInteractionPosition - AlternateLeader.OwnerPositionTracker.position;
                        if (delta.sqrMagnitude >1f)
                        {
                            AlternateLeader.NavigationInteractionBehaviour.interactionController.ClearAllIgnoreInteractions();
                            AlternateLeader.DoOperate(null);
                            newState = eSnakeToggleState.PlayerAttachedNPCFree;
                        }
                    }
                }
                    break;
            }

            // A None result means the state is unchanged this frame; the timer then measures how
            // long the current state has lasted.
            if (newState != eSnakeToggleState.None)
            {
                currentToggleState = newState;
                snakeToggleStateTimer = 0f;
            }
            else
            {
                snakeToggleStateTimer += elapsed;
            }


            //
            // handholding settings
            //

            bool hold_hands_allowed = false;

            hold_hands_allowed = holdHandsStyle == eHoldHandStyle.AlwaysHoldHands;

            if (!hold_hands_allowed)
            {
                // HoldHandsWhenCloseEnough also needs the end member in range or in the transition
                // band and either someone interacting or a charge power in use.
                hold_hands_allowed = holdHandsStyle == eHoldHandStyle.HoldHandsWhenCloseEnough &&
                                     inRange !=
                                     eSnakeEndUserState.OutsideRange &&
                                     (isPlayerInteracting || isNPCInteracting || (ChargePower && (ChargePower.currentPower != EntityComponentChargePower.Power.None)));
            }
            

            // Both neighbours must have been in an active HiveMind for at least this many seconds
            // before they hold hands, so new joiners do not grab hands at once.
            var delayBetweenHoldingHands = 1f;

            // Pairs each member with the next one in the chain; the zone test uses only the
            // earlier member's position.
            for (var i = 0; i < currentMembers.Count - 1; i++)
            {
                var allowHandHolding = false;
                if (currentMembers[i].CurrentTimeInActiveHiveMind >= delayBetweenHoldingHands &&
                    currentMembers[i + 1].CurrentTimeInActiveHiveMind >= delayBetweenHoldingHands)
                {
                    allowHandHolding = hold_hands_allowed && !CheckForNonHandHoldingZone(currentMembers[i].OwnerPositionTracker.position);
                }
                
                currentMembers[i].DoSetHandHoldingIK(allowHandHolding ? currentMembers[i + 1] : null);
            }

            // The player holds on channel 1 and the partner member on channel 0.
            var ownerChannelID = 1;
            var targetChannelID = 0;

            // Despite its name this is the member at index 0, the one linked to the player in the
            // chain.
            var lastMember = currentMembers.Count > 0 ? currentMembers[0].GetOwner() : null;
            var isLocked = false;
            // Hand holding with the player locks only after the player has been locked into hand
            // holding for more than half a second; the timer is reset whenever the player is not
            // locked, but left unchanged while hand holding is not allowed.
            if (hold_hands_allowed && lastMember && (currentMembers[0].CurrentTimeInActiveHiveMind >= delayBetweenHoldingHands))
            {
                //
                // for hand holding purposes we need to wait until you have walked at steady pace for a short while
                //
                if (stateDrivenCharacter.IsLockedIntoHandHolding)
                {
                    CurrentTimeCloseEnoughToHoldHands += elapsed;
                }
                else
                {
                    CurrentTimeCloseEnoughToHoldHands = 0f;
                }
                
                if (CurrentTimeCloseEnoughToHoldHands > 0.5f)
                {
                    isLocked = true;
                }
            }

            // The first member is offered as a potential partner whenever one exists; with no
            // members the player's partner lock is released.
            if (stateDrivenCharacter)
            {
                if (lastMember)
                {
                    stateDrivenCharacter.SetPotentialHandholdingPartner(lastMember);
                }
                else
                {
                    stateDrivenCharacter.ReleaseHandHoldingPartnerLock();
                }
            }

            // When locked, both IK managers point at each other; otherwise both sides are cleared
            // so neither holds an empty hand.
            if (isLocked)
            {
                stateDrivenCharacter.ikManager.SetHandHolding(ownerChannelID, lastMember);
                var entityComponentIkManagerBiped = lastMember.GetEntityComponent<EntityComponentIKManagerBiped>();
                if (entityComponentIkManagerBiped)
                {
                    entityComponentIkManagerBiped.SetHandHolding(targetChannelID, masterPlayerController.GetOwner());
                }
            }
            else
            {
                stateDrivenCharacter.ikManager.ClearHandHolding();
                if (lastMember && lastMember.cached_EntityComponentIKManager)
                {
                    lastMember.cached_EntityComponentIKManager.SetHandHolding(targetChannelID, null);
                }
            }

            // set speed
            float overridingSpeedScale = -1f;
            bool speedLimitIsActive = false;
            // The restriction of 0 to 1 maps onto a speed scale of 1 to 0, so a fully stretched
            // snake stops the leader; -1 with the limit inactive leaves the player's speed alone.
            if (slowCharacterWhenSnakeTethered && (isPlayerInteracting || isNPCInteracting) && restrictRange > 0f)
            {
                speedLimitIsActive = true;
                overridingSpeedScale = Utils.RangeToRange(restrictRange, 0f, 1f, 1f, 0f);
            }

            
            // apply speed override to first person
            if (AlternateLeader)
            {
                // The alternate leader is tethered to the player's position with the max radius,
                // and is set to idle once the restriction reaches 1.
                AlternateLeader.NavigationInteractionBehaviour.SetAnchorPoint(speedLimitIsActive,restrictCentre,restrictMaxRange);
                AlternateLeader.NavigationInteractionBehaviour.SetMovementScale(
                    speedLimitIsActive && restrictRange == 1f?EntityComponentSimpleMover.eOverrideSpeedMode.Idle:EntityComponentSimpleMover.eOverrideSpeedMode.None);
            }


            if (stateDrivenCharacter)
            {
                // Applied every snake frame, so the limit is lifted as soon as its conditions stop
                // holding.
                stateDrivenCharacter.SetSpeedLimit(speedLimitIsActive,
                    overridingSpeedScale);   
            }


            if (HelperEditorSettings.DebugHiveMindDebugInfo)
            {
                SnakeFollower.ShowDebug();
            }
        }


        #endregion
        


        /// <summary>
        /// Draws a debug overlay only with the debug flag on, a debug manager present and this
        /// HiveMind active: a summary row, a snake row in snake style, then one row per member,
        /// each 30 pixels below the last.
        /// </summary>
        private void OnGUI()
        {
            if (!HelperEditorSettings.DebugHiveMindDebugInfo)
            {
                return;
            }
            
            
            if (!DebugManager.singleton)
            {
                return;
            }

            if (!IsActive)
            {
                return;
            }

            var style = DebugManager.singleton.debugGUIStyle;
            var interactions = cachedInteractions.Count;
            
            var usedInteractions = 0;
            // Counts only resolved local interactions, not those added by zones.
            for (var i = 0; i < interactions; ++i)
            {
                if (cachedInteractions[i] && cachedInteractions[i].IsInUse)
                {
                    usedInteractions++;
                }
            }

            int offsetY = 10;
            int spacingY = 30;

            CharacterItemInteractionBase npcInteracting = null;
            if (AlternateLeaderActive)
            {
                npcInteracting = AlternateLeader.TargetInteraction;
            }

            var isNPCMoveIntentionalInteraction = AlternateLeader && AlternateLeaderActive && AlternateLeader.IsUsingTargetInteraction &&
                                                  AlternateLeader.TargetInteraction.IsActionAllowed(
                                                      PlayerStatus.ePlayerAction.MoveAround);
            
            // The field labelled lastInteractionUsed shows the active alternate leader's current
            // target interaction, not the lastInteractionUsed field.
            var msg = $"[{name}] x{currentMembers.Count} Using:{usedInteractions}/{interactions} Spread:{currentSpreadFactor:0.0} lastInteractionUsed {(npcInteracting?npcInteracting.name:"n/a")} {(MovementLatch?"!LATCHED!":"")}";
            UnityUtils.GUI_ColouredLabel(new Rect(10, offsetY, 1024, 128), msg, style,
                Color.yellow);
            offsetY += spacingY;
            if (ActiveLeadersControlStyle == eGroupControlStyle.SnakeStyleControl)
            {
                msg =
                    $" Leader:{(AlternateLeaderActive? AlternateLeader.GetOwner().name:stateDrivenCharacter.owningEntity.name)}{(isNPCMoveIntentionalInteraction?"[Moving Interaction] ":" ")} Style:{ActiveLeadersControlStyle.ToString()}";
                msg += $" State:{currentToggleState.ToString()}";
                GUI.Label(new Rect(10, offsetY, 1024, 128), msg, style);
                offsetY += spacingY;
            }
            
            for (var i = 0; i < currentMembers.Count; i++)
            {
                var groupMember = currentMembers[i];

                msg = $"#{i + 1} {groupMember.GetOwner().name} {groupMember.state}";
                GUI.Label(new Rect(10, offsetY, 1024, 128), msg, style);
                offsetY += spacingY;
            }
        }

        void OnDrawGizmos()
        {
           
        }

    }
}
