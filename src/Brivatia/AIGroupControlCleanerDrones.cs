/*
 * Coordinates a set of cleaner drone brains that join through the base group-control class. On
 * join, it gives each brain its starting behaviour. On each update, it finds which member is
 * leading a conversation, gathers the drones in curious-following mode into a formation group, and
 * tracks where the player is and whether they are walking into the group. It then steps a
 * group-level master mode, driven by timers and conversation state. Drone brains call back in for
 * formation target and look positions (through the formation manager), for cleaning targets and
 * for points of interest. UpdateLogic separately resolves the configured target references and
 * links sediment coats for footstep cleaning.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// This is the "Group Manager" script that will ensure you get the combination of behaviours you are expecting from Drone AI
    ///
    /// You can drop in one or multiple of these as long as the Cleaner targets ref a unique set of Targets
    /// </summary>
    public class AIGroupControlCleanerDrones : AIGroupControlBase
    {
        public enum eCommunicationCommand
        {
            None,
            SetStandardDialoguesActive,
            CancelAllDialogues
        }
        
        /// <summary>
        /// What should the drones be doing when they become active?
        /// </summary>
        public enum eMode
        {
            /// <summary>
            /// None and StartCuriouslyFollowingPlayer are the only values that let the group state
            /// machine leave Idle. None and StartWithBrainsDisabled have no branch in
            /// OnMembershipChange, so joining brains get no start call for them.
            /// </summary>
            None,
            StartWithBrainsDisabled,
            StartInCleaningMode,
            StartInPOIInvestigateOnlyMode,
            StartByScanningPlayer,
            StartAsIdlePhysicsDrone,
            StartCuriouslyFollowingPlayer
        }

        /// <summary>
        /// Usually we want Drones to be able to chat with the player ...
        /// </summary>
        [Header("Usually we want Drones to be able to chat with the player ...")] 
        public eCommunicationCommand communicationCommand = eCommunicationCommand.SetStandardDialoguesActive;
        
        /// <summary>
        /// What should this group be doing initially?
        /// </summary>
        [Header("What should this group be doing initially?")] 
        public eMode startingMode= eMode.StartInCleaningMode;
        
        /// <summary>
        /// Enable debug info for help seeing what's going on
        /// </summary>
        [Header("Enable debug info for help seeing what's going on")] 
        public bool showGroupDebug;

        /// <summary>
        /// Cleaner targets & POI this group will care about
        /// </summary>
        [Header("Cleaner targets & POI this group will care about")]
        public List<Object> cleanerTargets;
        /// <summary>
        /// Neither curve setting is read by the code here; they are plain inspector data on the
        /// group.
        /// </summary>
        public bool useGrowthScaleCurve;
        public AnimationCurve growthScaleCurve;
        
        /// <summary>
        /// If you want these drones to clean footsteps too set it here
        /// </summary>
        [Header("If you want these drones to clean footsteps too set it here")]
        public bool cleanSedimentFootsteps;
        
        /// <summary>
        /// If Sediment Footsteps are enabled, which Body e.g footsteps are we cleaning up?
        /// </summary>
        public List<AssetTagID> whoseFootstepsWeClean;
        /// <summary>
        /// Rebuilt from scratch on every UpdateLogic pass until footstepSetupOk is set, so a
        /// partial match is discarded and retried.
        /// </summary>
        private List<EntityComponentSedimentCoat> coatsWeCareAbout = new List<EntityComponentSedimentCoat>();
        
        /// <summary>
        /// If player can leave footprints you can restrict where they can be placed by using zones
        /// </summary>
        [Header("If player can leave footprints you can restrict where they can be placed by using zones")]
        public ZoneBase footstepZones;

        /// <summary>
        /// Both lists stay null until UpdateLogic resolves cleanerTargets. FindBestTarget returns
        /// false while targets is null.
        /// </summary>
        private List<AICleanerTarget> targets;
        private List<DronePOIBase> poiTargets;
        
        /// <summary>
        /// If we are allowed to follow player when idle - this is how close the player must get to us before we start following them
        /// </summary>
        [Header("If we are allowed to follow player when idle - this is how close the player must get to us before we start following them")]
        public float maxDistanceWeCanSpotAndStartFollowingPlayerAt = 8;
        
        /// <summary>
        /// If the player charges when this close the drone can investigate them
        /// </summary>
        [Header("If the player charges when this close the drone can investigate them")] 
        public float maxDistanceWeSeePlayerChargeFrom = 5;
        
        /// <summary>
        /// Is there a place where they should not be able to become active?
        /// </summary>
        [Header("Physics Mode Data - Is there a place where they should not be able to become active?")]
        public ZoneBase preventWakeUpWhilstInThisZone;

        /// <summary>
        /// This is how we grow the size of the Drone based on sediment consumption from empty to full
        /// </summary>
        [Header("This is how we grow the size of the Drone based on sediment consumption from empty to full")]
        public float _sizeWhenEmpty = 1;
        public float _sizeWhenFull = 2;
        public float _defaultGrowthIncreaseWhenCleaning = 0.02f;

        /// <summary>
        /// Physics Mode Data - Wake up parameters
        /// </summary>
        [Header("Physics Mode Data - Wake up parameters")]
        public float timeMovingToTriggerWakeUpSequence = 0.2f;
        public float timeStationaryAfterMovingToBecomeActive = 1.0f;
        public float slowAsStationarySpeed = 0.25f;

        /// <summary>
        /// Physics Mode Data - How it takes to wake up - open eye and become active
        /// </summary>
        [Header("Physics Mode Data - How it takes to wake up - open eye and become active")]
        public Vector2 wakeUpPeriod = new Vector2(1, 2);

        /// <summary>
        /// If left empty in the inspector, EnsureInitialised fills this with a copy of the game
        /// settings' default formation prefab, parented to this object.
        /// </summary>
        public DroneFormationManager formationManager;
        
        private const float ReactToPlayerTappingTheirPowerPeriod = 2.25f;
        /// <summary>
        /// Set once every entry of cleanerTargets has resolved to either a cleaner target or a POI;
        /// until then UpdateLogic retries.
        /// </summary>
        private bool initialisedOk;
        private int initialiserCheck;
        private bool initialiseFailed;
        /// <summary>
        /// Set when every footstep tag has produced a sediment coat, or when the tag list is empty
        /// so the error dialog is only posted once.
        /// </summary>
        private bool footstepSetupOk;

        /// <summary>
        /// Drone fauna are meant to have a grouping to recognise a player heading their way etc.
        /// </summary>
        public enum eMasterMode
        {
            /// <summary>
            /// The initial mode. OnUpdate only leaves it when startingMode is None or
            /// StartCuriouslyFollowingPlayer. GetGroupManagedFollowingPosition makes no formation
            /// request in it, so target_position is returned as it was passed in.
            /// </summary>
            None,
            Idle,
            FollowingBehindPlayer,
            ReactToPlayerTappingTheirPower,
            ReactToPlayerHoldingTheirPowerDown,
            MovingBackFromReactToPlayerHoldingTheirPowerDown,
            DisperseAsPlayerApproached,
            HuddleAfterBeingDispersedByPlayer,
            InConversation,
            PlayerWalkedAwayFromConversation
        }

        public eMasterMode CurrentMasterMode { get; protected set; } = eMasterMode.Idle;
        /// <summary>
        /// Seconds spent in CurrentMasterMode. It is reset to zero on the update that changes mode,
        /// and accumulates elapsed on every other update.
        /// </summary>
        private float masterModeTimer = 0.0f;
        /// <summary>
        /// Only assigned (to 4) when the player walks away from a conversation, so it reads 0
        /// before that and 4 afterwards. It drives both the huddle/tap exit test and the look-swap
        /// phase.
        /// </summary>
        private float CurrentModePeriod { get; set; }
        private const float MinimumChargeTimeToRespondTo = 0.3f;
        /// <summary>
        /// Previous frame's red/blue charge time, kept so a tap that rises and drops between two
        /// updates is still seen.
        /// </summary>
        private float lastFramePlayerChargeTime = 0.0f;
        public bool PlayerHasChargedArm { get; protected set; }
        private bool currentPlayerChargeDealtWith = false;
        private bool CommunicationCommandExecuted { get; set; } = false;
        /// <summary>
        /// groupFollowPosition is the point the group follows, read by GetMonitoredTargetPosition.
        /// It becomes valid on the first update with a ready player and freezes while
        /// playerIsApproaching is true.
        /// </summary>
        private bool groupFollowPositionValid;
        private Vector3 groupFollowPosition;
        private bool playerIsApproaching;
        private Vector3 playerApproachPoint;
        /// <summary>
        /// Index into currentMembers, not into CurrentFormationGroup; -1 when no conversation has
        /// been picked up.
        /// </summary>
        private int currentLeadTalkerIndex = -1;
        public bool ConversationIsInProgress { get; protected set; }

        /// <summary>
        /// While true, InConversation ignores the player leaving the 4-unit range; UpdateComms
        /// clears it when the lead drone's conversation ends.
        /// </summary>
        public bool LockedIntoConversationIsInProgress { get; set; }

        /// <summary>
        /// Rebuilt on every OnUpdate from currentMembers in member order. Positions in this list
        /// are the formation indices handed to the formation manager.
        /// </summary>
        public List<EntityComponentAICleanerDroneBrain> CurrentFormationGroup;
        /// <summary>
        /// Reports the cached state from UpdateComms rather than querying the drones, so it lags
        /// drone comms by up to one update.
        /// </summary>
        public bool ConversationInProgress(out int mainTalkerIndex)
        {
            mainTalkerIndex = currentLeadTalkerIndex;
            return ConversationIsInProgress;
        }
        public struct ConversationDetails
        {
            public GameObject human;
            public GameObject monolith;
        }
        /// <summary>
        /// details stays default (both objects null) when no conversation is running. Otherwise
        /// monolith is the lead talker's tracked object and human is the player entity.
        /// </summary>
        public bool ConversationInProgress(out int talkerIndex, out ConversationDetails details)
        {
            details = new ConversationDetails();
            if (ConversationInProgress(out talkerIndex))
            {
                details.monolith = currentMembers[talkerIndex].OwnerPositionTracker.gameObject;
                details.human = AppManagerSomerville.Helper_PlayerEntity.gameObject; // should be pointing to player object
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the lowest currentMembers index whose brain is in the current formation group
        /// and whose comms report a conversation. Drones outside curious-following mode therefore
        /// cannot start a group conversation. The formation group read here is the one built on the
        /// previous update, since OnUpdate rebuilds it after UpdateComms.
        /// </summary>
        private int GetHeadTalkerDroneInConversation()
        {
            for (int groupIdx = 0; groupIdx < currentMembers.Count; groupIdx++)
            {
                if (currentMembers[groupIdx])
                {
                    var brain = currentMembers[groupIdx].GetOwner().GetEntityComponent<EntityComponentAICleanerDroneBrain>();
                    if (brain && CurrentFormationGroup.Contains(brain))
                    {
                        var comms = brain ? brain.droneComms : null;
                        if (comms && comms.IsConversationInProgress())
                        {
                            return groupIdx;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns "[n/a]" for out-of-range indices such as -1, so it is safe to call with a
        /// cleared lead talker index in log messages.
        /// </summary>
        private string GetDroneDebugName(int groupIndex)
        {
            if (groupIndex >= 0 && groupIndex < currentMembers.Count)
            {
                var me = currentMembers[groupIndex].GetOwner();
                var brain = me.GetEntityComponent<EntityComponentAICleanerDroneBrain>();
                var comms = brain ? brain.droneComms : null;
                return $"{me.name}:{(comms ? comms.CurrentState.ToString():"no-comms")}";
            }

            return "[n/a]";
        }

        /// <summary>
        /// Works in two phases. First it checks that the recorded lead talker still exists and
        /// still reports a conversation; if not, it clears both conversation flags and resets every
        /// member's comms. Then, if no conversation is recorded, it scans for a new lead talker.
        /// Because ConversationIsInProgress is cleared before CancelActiveConvsersation runs, that
        /// call skips its own flag block and only resets comms.
        /// </summary>
        private void UpdateComms(float elapsed)
        {
            if (ConversationIsInProgress)
            {
                bool stillinConversation = true;
                if (currentLeadTalkerIndex < 0 || currentLeadTalkerIndex >= currentMembers.Count)
                {
                    stillinConversation = false;
                }
                else
                {
                    var brain = currentMembers[currentLeadTalkerIndex].GetOwner()
                        .GetEntityComponent<EntityComponentAICleanerDroneBrain>();
                    var comms = brain ? brain.droneComms : null;
                    if (comms == null || !comms.IsConversationInProgress())
                    {
                        stillinConversation = false;
                    }
                }
                
                if (!stillinConversation)
                {
                    if (HelperEditorSettings.DebugShowCommunications)
                    {
                        Debug.Log($"DroneGroup - Conversation end for Drone {GetDroneDebugName(currentLeadTalkerIndex)}");
                    }
                    ConversationIsInProgress = false;
                    LockedIntoConversationIsInProgress = false;
                    CancelActiveConvsersation();
                }
            }

            if (!ConversationIsInProgress)
            {
                int talkerIndex = GetHeadTalkerDroneInConversation();
                if (talkerIndex != -1)
                {
                    ConversationIsInProgress = true;
                    currentLeadTalkerIndex = talkerIndex;
                    if (HelperEditorSettings.DebugShowCommunications)
                    {
                        Debug.Log($"DroneGroup - Conversation started by Drone {GetDroneDebugName(currentLeadTalkerIndex)}");
                    }
                }
            }
        }
        
        /// <summary>
        /// Resets the communication sequence on every member that has comms, whether or not a
        /// conversation was flagged, so all drones leave their exchange together.
        /// </summary>
        private void CancelActiveConvsersation()
        {
            if (ConversationIsInProgress)
            {
                if (HelperEditorSettings.DebugShowCommunications)
                {
                    Debug.Log($"CancelActiveConvsersation");
                }
                ConversationIsInProgress = false;
            }

            for (int groupIdx = 0; groupIdx < currentMembers.Count; groupIdx++)
            {
                if (currentMembers[groupIdx])
                {
                    var brain = currentMembers[groupIdx].GetOwner().GetEntityComponent<EntityComponentAICleanerDroneBrain>();
                    var comms = brain ? brain.droneComms: null;
                    if (comms)
                    {
                        comms.ResetCommunicationSequence();
                    }
                }
            }
        }

        /// <summary>
        /// Serialized per-target data. theWayHome chains targets toward a home entry marked with
        /// -1.
        /// </summary>
        [System.Serializable]
        public class TargetInfo
        {
            [Header("Where we are in the world")]
            public GameObject centre;

            [Header("Index of the next target we would go to to get towards home - if this is home set to -1")]
            public int theWayHome = -1;
        }

        public class GroupActivityData
        {
            public float groupActivityTimer = 0.0f;
            public Vector3 centrePosition;
            public List<EntityComponentAICleanerDroneBrain> currentMembers = new List<EntityComponentAICleanerDroneBrain>();
            public int chatterIndex = -1;
            public List<int> dronesWhoDoTheChat = new List<int>();
        }

        /// <summary>
        /// Returns false until the player has been ready on at least one update; the position is
        /// frozen while the player is treated as approaching.
        /// </summary>
        public bool GetMonitoredTargetPosition(out Vector3 position)
        {
            position = groupFollowPosition;
            return groupFollowPositionValid;
        }

        /// <summary>
        /// Drops the approach state and snaps the follow point to the player, so the group resumes
        /// tracking from the player's current position rather than the frozen one.
        /// </summary>
        private void CancelPlayerApproach()
        {
            playerIsApproaching = false;
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                groupFollowPositionValid = true;
                groupFollowPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            }
        }

        private const float FollowPlayerOrbitCentreDistance = 3.5f;

        /// <summary>
        /// Flattens each formation drone's offset from centre, then rotates it by minus
        /// followBehindWorldAngle so the follow-behind direction becomes +z. It returns the
        /// smallest z. Example: with an angle of 90 that direction is world +x; a drone 3 units
        /// along +x gives 3, and one 2 units along -x gives -2, so -2 is returned. An empty
        /// formation group returns 0.
        /// </summary>
        private float CalcClosestDistanceFromGroup(Vector3 centre)
        {
            var dronesForwardQuaternion = Quaternion.AngleAxis(-formationManager.followBehindWorldAngle, Vector3.up);
            float closestPosition = 0;
            for (int i = 0; i < CurrentFormationGroup.Count; ++i)
            {
                var relativePos = CurrentFormationGroup[i].OwnerPositionTracker.position - centre;
                relativePos.y = 0;
                relativePos = dronesForwardQuaternion * relativePos;
                float relativeDistance = relativePos.z;
                if (i == 0 || closestPosition > relativeDistance) closestPosition = relativeDistance;
            }

            if (HelperEditorSettings.ShowNavigationDebugInfo(null))
            {
                // Rotates forward by the positive angle to point back along the follow-behind
                // direction, drawing the arrow with the returned distance as its length.
                DebugManager.DrawArrow(centre, (Quaternion.AngleAxis(formationManager.followBehindWorldAngle, Vector3.up) * Vector3.forward) * closestPosition + centre, Color.blue, 0, true);
            }

            return closestPosition;
        }

        // always sets a target for us to follow - helps group AI behaviours
        private void MonitorPlayerPosition(float elapsed)
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                var playerPos = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                if (ConversationInRangeStill)
                {
                    var dist = ConversationOriginPosition - playerPos;
                    dist.y = 0;
                    if (dist.sqrMagnitude > 16)
                    {
                        ConversationInRangeStill = false;
                    }
                }
                
                if (!groupFollowPositionValid)
                {
                    groupFollowPositionValid = true;
                    groupFollowPosition = playerPos;
                }
                else
                {
                    var dp = playerPos - groupFollowPosition;
                    dp.y = 0;
                    // Horizontal moves under 0.1 units from the follow point are ignored, so
                    // standing still never triggers approach checks.
                    if (dp.magnitude >= 0.1f)
                    {
                        if (formationManager)
                        {
                            if (!playerIsApproaching)
                            {
                                // The player counts as approaching when their offset from the
                                // follow point lies within 45 degrees of the follow-behind
                                // direction. Example: with an angle of 180, moving toward world -z
                                // gives a signed angle of 180 and a difference of 0.
                                var angleBetween = Vector3.SignedAngle(Vector3.forward, dp, Vector3.up);
                                var deltaAngle = Mathf.Abs(Mathf.DeltaAngle(angleBetween, formationManager.followBehindWorldAngle));
                                if (deltaAngle < 45)
                                {
                                    playerIsApproaching = true;
                                    playerApproachPoint = playerPos;
                                }
                            }
                            else
                            {
                                // The approach ends only when every formation drone lies at least
                                // 1 unit further along the follow-behind direction than the
                                // player, and the player's yaw is within 45 degrees of facing the
                                // opposite way. An empty formation group gives 0, so that case
                                // never ends the approach here.
                                var stillinRangeDistance = CalcClosestDistanceFromGroup(playerPos);
                                if (stillinRangeDistance >= 1)
                                {
                                    var deltaAngle = Mathf.Abs(
                                        Mathf.DeltaAngle(AppManagerSomerville.Helper_PlayerEntity.WorldRotation.eulerAngles.y, formationManager.followBehindWorldAngle + 180.0f)
                                    );
                                    if (deltaAngle < 45)
                                    {
                                        playerIsApproaching = false;
                                    }
                                }
                            }
                        }
                        
                        if (!playerIsApproaching)
                        {
                            groupFollowPosition = playerPos;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The order matters: the formation manager must exist before SetMembers. Comms are checked
        /// before the formation group is rebuilt. The follow point is updated before the mode
        /// switch reads conversation state.
        /// </summary>
        protected override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            
            EnsureInitialised();

            UpdateComms(elapsed);

            CurrentFormationGroup = FindAllGroupInModes(new List<EntityComponentAICleanerDroneBrain.eMasterMode>()
            {
                EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget
            });
            formationManager.SetMembers(CurrentFormationGroup.Count);

            MonitorPlayerPosition(elapsed);
            
            var player = AppManagerSomerville.Helper_PlayerEntity;
            eMasterMode newMode = eMasterMode.None;

            // we need to remember the largest amount the player had charged - so if a player does this quickly in one frame we can react to it
            float playerCharge = AppManagerSomerville.Helper_CurrentPlayerRedBlueChargeTime;
            // A previous-frame charge over 0.2 counts as dealt with at once. A smaller charge only
            // counts when it has already dropped to 0, which is a tap shorter than two updates.
            if (!currentPlayerChargeDealtWith && lastFramePlayerChargeTime > 0)
            {
                if (lastFramePlayerChargeTime > 0.2f)
                {
                    currentPlayerChargeDealtWith = true;
                }
                else
                {
                    if (playerCharge == 0.0f)
                    {
                        // we get a tap that drops off too quickly for us to ignore it
                        currentPlayerChargeDealtWith = true;
                    }
                }
            }

            lastFramePlayerChargeTime = playerCharge;
            // Any update with zero charge clears the dealt-with flag again, including the update
            // that just set it.
            if (lastFramePlayerChargeTime == 0)
            {
                // player is not charged
                currentPlayerChargeDealtWith = false;
            }
            
            // Captured before the switch, so branches that cancel the conversation still see the
            // state from the start of this update.
            bool conversationInProgress = ConversationInProgress(out var sub);

            switch (CurrentMasterMode)
            {
                case eMasterMode.Idle:
                {
                    if (startingMode == eMode.None || startingMode == eMode.StartCuriouslyFollowingPlayer)
                    {
                        newMode = eMasterMode.FollowingBehindPlayer;
                    }
                }
                    break;
                case eMasterMode.FollowingBehindPlayer:
                {
                    if (conversationInProgress)
                    {
                        // Records where the player stood when the conversation began;
                        // MonitorPlayerPosition measures the 4-unit range from this point.
                        ConversationOriginPosition = player.WorldPosition;
                        ConversationInRangeStill = true;
                        newMode = eMasterMode.InConversation;
                    }
                }
                break;
                case eMasterMode.ReactToPlayerTappingTheirPower:
                case eMasterMode.HuddleAfterBeingDispersedByPlayer:
                {
                    // now move back with the group
                    if (conversationInProgress || masterModeTimer >= CurrentModePeriod)
                        newMode = eMasterMode.FollowingBehindPlayer;
                }
                    break;
                case eMasterMode.ReactToPlayerHoldingTheirPowerDown:
                {
                    if (conversationInProgress)
                    {
                        newMode = eMasterMode.MovingBackFromReactToPlayerHoldingTheirPowerDown;
                    }
                    else if (AppManagerSomerville.Helper_CurrentPlayerRedBlueChargeTime == 0 && masterModeTimer >= 2.0f)
                    {
                        newMode = eMasterMode.MovingBackFromReactToPlayerHoldingTheirPowerDown;
                    }
                }
                    break;
                case eMasterMode.MovingBackFromReactToPlayerHoldingTheirPowerDown:
                {
                    if (masterModeTimer >= 2.0f)
                    {
                        newMode = eMasterMode.FollowingBehindPlayer;
                    }
                }
                    break;
                case eMasterMode.DisperseAsPlayerApproached:
                {
                    if (conversationInProgress)
                    {
                        CancelPlayerApproach();
                        newMode = eMasterMode.FollowingBehindPlayer;
                    }
                    else
                    {
                        if (!playerIsApproaching)
                        {
                            newMode = eMasterMode.FollowingBehindPlayer;
                        }
                    }
                }
                    break;
                case eMasterMode.InConversation:
                {
                    // Leaving range moves the group to PlayerWalkedAwayFromConversation with a
                    // 4-second period. The next test only overrides that when the conversation had
                    // already ended at the start of this update, because conversationInProgress
                    // was captured before the cancel.
                    if (!LockedIntoConversationIsInProgress && !ConversationInRangeStill)
                    {
                        CancelActiveConvsersation();
                        CurrentModePeriod = 4.0f;
                        newMode = eMasterMode.PlayerWalkedAwayFromConversation;
                    }
                    if (!conversationInProgress)
                    {
                        newMode = eMasterMode.FollowingBehindPlayer;
                    }
                }
                    break;
                case eMasterMode.PlayerWalkedAwayFromConversation:
                {
                    // Strictly greater, so with a period of 4 the group huddles for just over 4
                    // seconds of accumulated time.
                    if (masterModeTimer > CurrentModePeriod)
                    {
                        newMode = eMasterMode.FollowingBehindPlayer;
                    }
                }
                    break;
            }

            // The update that changes mode restarts the timer at zero and does not add this
            // update's elapsed time.
            if (newMode != eMasterMode.None)
            {
                CurrentMasterMode = newMode;
                masterModeTimer = 0.0f;
            }
            else
            {
                masterModeTimer += elapsed;
            }
            
            DrawGroupManagedDebug();
        }

        /// <summary>
        /// Keeps currentMembers order, so formation indices stay stable while membership and drone
        /// modes stay unchanged. Members or brains that fail the Unity null check are skipped.
        /// </summary>
        private List<EntityComponentAICleanerDroneBrain> FindAllGroupInModes(
            List<EntityComponentAICleanerDroneBrain.eMasterMode> modes)
        {
            List<EntityComponentAICleanerDroneBrain> output = new List<EntityComponentAICleanerDroneBrain>();
        
            // for all the drones in this system
            for (int groupIdx = 0; groupIdx < currentMembers.Count; groupIdx++)
            {
                if (currentMembers[groupIdx])
                {
                    EntityComponentAICleanerDroneBrain brain = currentMembers[groupIdx].GetOwner().GetEntityComponent<EntityComponentAICleanerDroneBrain>();
                    if (brain && modes.Contains(brain.CurrentMode))
                    {
                        output.Add(brain);
                    }
                }
            }
        
            return output;
        }

        public Vector3 GetSpiralGroupPosition(int idx)
        {
            int definedSteps = 100;
            float distanceMultiplier = 2;
            // Passes idx + 1, so index 0 takes the sunflower's first point. The Vector2 result is
            // scaled by 4 and converted to a Vector3 with z set to 0.
            Vector2 planarVector = Utils.CalcSunflower(idx + 1, definedSteps, distanceMultiplier);
            return planarVector * 4.0f;
        }
        
        public void EnsureInitialised()
        {
            if (!formationManager)
            {
                formationManager =
                    Instantiate(AppManagerSomerville.singleton.gameSettings.defaultDroneFormationData, transform);
            }
        }

        /// <summary>
        /// index is a formation index into CurrentFormationGroup. It returns null when that drone
        /// has no user cleaner.
        /// </summary>
        public EntityComponentAICleanerDroneBrain GetBrainInFormation(int index)
        {
            var cleaner = CurrentFormationGroup[index].userCleaner;
            if (!cleaner) return null;
            return cleaner.brain;
        }

        /// <summary>
        /// total is always the formation group size; myIndex is -1 when the user's brain is not in
        /// curious-following mode.
        /// </summary>
        public bool GetMyFormationIndex(EntityComponentAIGroupControlUserCleaner user, out int myIndex, out int total)
        {
            total = CurrentFormationGroup.Count;
            if (CurrentFormationGroup.Contains(user.brain))
            {
                myIndex = CurrentFormationGroup.IndexOf(user.brain);
                return true;
            }
            myIndex = -1;
            return false;
        }
        
        /// <summary>
        /// Only joins do work here. Each joining cleaner brain gets a back-reference to this group
        /// and a start call matching startingMode; leaves are left to the base class.
        /// </summary>
        protected override void OnMembershipChange(EntityComponentAIGroupControlUser user, bool join)
        {
            base.OnMembershipChange(user, join);

            if (join)
            {
                var brainUser = user as EntityComponentAIGroupControlUserCleaner;
                if (brainUser && brainUser.brain)
                {
                    var brain = brainUser.brain;
                    brain.AIGroupControlCleanerDrones = this;

                    if (startingMode == AIGroupControlCleanerDrones.eMode.StartInCleaningMode)
                    {
                        brain.StartCleaning();
                    }
                    else if (startingMode == AIGroupControlCleanerDrones.eMode.StartInPOIInvestigateOnlyMode)
                    {
                        brain.StartPOIInvestigateMode();
                    }
                    else if (startingMode == AIGroupControlCleanerDrones.eMode.StartByScanningPlayer)
                    {
                        brain.StartScanningPlayerMode();
                    }
                    else if (startingMode == AIGroupControlCleanerDrones.eMode.StartAsIdlePhysicsDrone)
                    {
                        brain.StartInIdlePhysicsMode();
                    }
                    else if (startingMode == AIGroupControlCleanerDrones.eMode.StartCuriouslyFollowingPlayer)
                    {
                        brain.StartCuriousFollowingMode();
                    }

                }
            }
        }

        protected override void UpdateLogic(float elapsed)
        {
            base.UpdateLogic(elapsed);

            // if we're paused - don't do anything!
            if (elapsed == 0)
                return;

            // Resolution waits for the stream manager to be idle and is retried on every update
            // until the counts match. Example: 5 references giving 3 cleaner targets and 1 POI sum
            // to 4, so it tries again next update.
            if (!initialisedOk && !initialiseFailed)
            {
                if (!AppManagerSomerville.singleton.streamManager.IsBusy())
                {
                    //set up list of targets for buildings
                    targets = ReferencingUtils.ResolveListOfItems<AICleanerTarget>(cleanerTargets, true);
                    
                    //set up list of targets for buildings
                    poiTargets = ReferencingUtils.ResolveListOfItems<DronePOIBase>(cleanerTargets, true);;

                    if (targets.Count + poiTargets.Count == cleanerTargets.Count)
                    {
                        initialisedOk = true;
                    }
                }
            }
            if (cleanSedimentFootsteps)
            {
                if (!footstepSetupOk)
                {
                    coatsWeCareAbout.Clear();
                    if (whoseFootstepsWeClean.Count > 0)
                    {
                        //Get footstep targets from the entity who's ASM will have sediment
                        for (var e = 0; e < whoseFootstepsWeClean.Count; e++)
                        {
                            var entity = AppManagerSomerville.Helper_FindEntity(whoseFootstepsWeClean[e]);
                            if (entity)
                            {
                                var sedimentCoat = entity.GetEntityComponent<EntityComponentSedimentCoat>();
                                if (sedimentCoat)
                                {
                                    sedimentCoat.footstepGroupControlData = this;
                                    coatsWeCareAbout.Add(sedimentCoat);
                                }
                            }
                        }

                        if (coatsWeCareAbout.Count == whoseFootstepsWeClean.Count)
                        {
                            footstepSetupOk = true;
                        }
                    }
                    else
                    {
                        // no entities selected for footsteps
                        DebugManager.PostErrorDialog("Footstep Data Required", $"Need to add AssetId to whoseFootstepsWeClean to {name} to indicate which characters can have their sediment footsteps cleaned up");
                        footstepSetupOk = true; // we got it wrong
                    }
                }
            }
        }

        /// <summary>
        /// Skips targets that are missing, disabled, inactive, in use, emptied (Level at or below
        /// 0) or out of range; a range at or below 0 means unlimited. A candidate replaces the best
        /// so far if it is the first, closer, or of higher priority. Example: A with priority 2 at
        /// 10 units, then B with priority 1 at 5 units, leaves B chosen because it is closer. The
        /// zone test is only applied when a candidate would replace the best. It returns whether
        /// any target qualified.
        /// </summary>
        public bool FindBestTarget(EntityComponentAIGroupControlUserCleaner cleaner, float range, ZoneBase optionalZone, bool setActiveTarget)
        {
            int idx = -1;
            int bestLevel = -1;

            var list = targets;
            if (list != null)
            {
                float distSq = 0;
                bool rangeLimited = range > 0;
                float rangeSq = range * range;
                var pos = cleaner.OwnerPositionTracker.position;
                for (int i = 0; i < list.Count; ++i)
                {
                    var target = list[i];
                    if (!target)
                        continue;

                    if (!target.enabled || !target.gameObject.activeInHierarchy)
                        continue;
                    if (target.InUseBy) // someone else is cleaning this
                        continue;
                    if (target.Level <= 0)
                        continue;

                    var distTestSq = (target.transform.position - pos).sqrMagnitude;
                    if (rangeLimited && (distTestSq > rangeSq))
                        continue;
                    
                    if (idx == -1 || distTestSq < distSq || bestLevel < target.priorityLevel)
                    {
                        if (optionalZone && !optionalZone.IsInside(target.transform.position))
                            continue;

                        bestLevel = target.priorityLevel;
                        distSq = distTestSq;
                        idx = i;
                    }
                }

                if (idx != -1)
                {
                    if (setActiveTarget)
                    {
                        cleaner.ActiveTarget = list[idx];
                    }
                }
            }

            return idx != -1;
        }
        
        /// <summary>
        /// Returns every POI passing the enabled, range and optional zone tests, in list order and
        /// unsorted, as a new list on each call. A range at or below 0 means unlimited.
        /// </summary>
        public List<DronePOIBase> FindBestPOITargets(EntityComponentAIGroupControlUserCleaner cleaner, float range, ZoneBase optionalZone)
        {
            bool rangeLimited = range > 0;
            float rangeSq = range * range;
            var pos = cleaner.OwnerPositionTracker.position;

            List<DronePOIBase> pois = new List<DronePOIBase>();
            for (int i = 0; i < poiTargets.Count; ++i)
            {
                var target = poiTargets[i];
                if (!target)
                    continue;

                if (!target.enabled || !target.gameObject.activeInHierarchy)
                    continue;

                var distTestSq = (target.transform.position - pos).sqrMagnitude;
                if (rangeLimited && (distTestSq > rangeSq))
                    continue;

                if (!optionalZone || optionalZone.IsInside(target.transform.position))
                {
                    pois.Add(target);
                }
            }

            return pois;
        }
        
        /// <summary>
        /// Keeps the list free of duplicates in both directions and returns false either way. A
        /// later UpdateLogic resolution pass reassigns the list.
        /// </summary>
        public bool ExternallyAddRemoveCleanerTarget(AICleanerTarget target, bool add)
        {
            if (add)
            {
                if (!targets.Contains(target))
                    targets.Add(target);
            }
            else
            {
                if (targets.Contains(target))
                    targets.Remove(target);
            }

            return false;
        }

        /// <summary>
        /// True only in the two huddle-style modes where the group gathers around itself.
        /// </summary>
        public bool IsPOIDisabled()
        {
            return CurrentMasterMode == eMasterMode.ReactToPlayerTappingTheirPower || CurrentMasterMode == eMasterMode.HuddleAfterBeingDispersedByPlayer;
        }

        public void DrawGroupManagedDebug()
        {
            
        }

        private enum eLookStyle
        {
            None,
            LookAtEachOtherInHuddle,
        }

        public enum eFollowStyle
        {
            None,
            FollowInSingleFile,
            FollowCirclingAroundTarget,
            FollowingBehindAsGroup
        }

        private Vector3 ConversationOriginPosition;
        private bool ConversationInRangeStill;
        /// <summary>
        /// The period is split in half. In the first half, even indices look at the next index and
        /// odd indices at the previous one; in the second half this is swapped. Example with total
        /// 4: index 2 looks at 3 first, then at 1. A period of 0 makes the phase infinite, or NaN
        /// at timer 0, and both fail the 0.5 test, so the second-half pairing is used.
        /// </summary>
        private int GetMyLookTarget(int myIndex, int total, float timer, float period)
        {
            var phase = timer / period;
            int otherHalfLookAtIndex = 1;
            if (phase < 0.5f)
            {
                if ((myIndex & 0x01) == 0)
                {
                    otherHalfLookAtIndex = 1;
                }
                else
                {
                    otherHalfLookAtIndex = total - 1;
                }
            }
            else
            {
                if ((myIndex & 0x01) == 1)
                {
                    otherHalfLookAtIndex = 1;
                }
                else
                {
                    otherHalfLookAtIndex = total - 1;
                }

            }

            return (myIndex + otherHalfLookAtIndex) % total;
        }

        /// <summary>
        /// Places a point radius units from centre on the horizontal plane, yaw degrees clockwise
        /// from world forward. Example: yaw 90 and radius 2 give centre plus (2, 0, 0). The drone
        /// argument is not read.
        /// </summary>
        private Vector3 GetOrbitPosition(EntityComponentAICleanerDroneBrain drone, Vector3 centre, float yaw, float radius)
    {
        var orbitSpaceDir = Quaternion.AngleAxis(yaw, Vector3.up) * new Vector3(0, 0.0f, radius);
        return orbitSpaceDir + centre;
    }
        
        /// <summary>
        /// formation movement lookups
        /// </summary>
        public bool GetGroupManagedFollowingPosition(EntityComponentAICleanerDroneBrain drone, ref Vector3 target_position, ref bool has_look_target, ref Vector3 look_target)
        {
            // Returns false for drones outside the formation group or when there is no player,
            // leaving the ref outputs as passed in.
            if (!GetMyFormationIndex(drone.userCleaner, out var myIndex, out var total))
            {
                return false;
            }

            var lookStyle = eLookStyle.None;
            var player = AppManagerSomerville.Helper_PlayerEntity;
            if (!player)
            {
                return false;
            }

            // Each call re-requests the formation mode that matches the group's master mode, then
            // reads this drone's slot by formation index. Modes without a branch, such as Idle,
            // leave target_position untouched.
            if (formationManager)
            {
                if (CurrentMasterMode == eMasterMode.FollowingBehindPlayer)
                {
                    formationManager.RequestMode(this, DroneFormationManager.eMode.CuriouslyFollowingBehindPlayer);
                    formationManager.GetActiveTargetPosition(myIndex, out target_position);
                }
                else if (CurrentMasterMode == eMasterMode.ReactToPlayerTappingTheirPower || CurrentMasterMode == eMasterMode.HuddleAfterBeingDispersedByPlayer || CurrentMasterMode == eMasterMode.PlayerWalkedAwayFromConversation )
                {
                    lookStyle = eLookStyle.LookAtEachOtherInHuddle;
                    formationManager.RequestMode(this, DroneFormationManager.eMode.HuddleTogetherLocalChat);
                    formationManager.GetActiveTargetPosition(myIndex, out target_position);
                }
                else if (CurrentMasterMode == eMasterMode.ReactToPlayerHoldingTheirPowerDown)
                {
                    formationManager.RequestMode(this, DroneFormationManager.eMode.ReactingToPlayerChargingArm);
                    formationManager.GetActiveTargetPosition(myIndex, out target_position);
                }
                else if (CurrentMasterMode == eMasterMode.MovingBackFromReactToPlayerHoldingTheirPowerDown)
                {
                    formationManager.RequestMode(this, DroneFormationManager.eMode.MovingBackAfterReactingToPlayerChargingArm);
                    formationManager.GetActiveTargetPosition(myIndex, out target_position);
                }
                else if (CurrentMasterMode == eMasterMode.DisperseAsPlayerApproached)
                {
                    formationManager.RequestMode(this, DroneFormationManager.eMode.DisperseAsPlayerApproached);
                    formationManager.GetActiveTargetPosition(myIndex, out target_position);
                }
                else if (CurrentMasterMode == eMasterMode.InConversation)
                {
                    formationManager.RequestMode(this, DroneFormationManager.eMode.InConversation);
                    formationManager.GetActiveTargetPosition(myIndex, out target_position);

                }
            }
            
            // The player is the default look target; huddle modes replace it below when more than
            // one drone is in formation.
            has_look_target = true;
            look_target = player.PositionTracker.position;

            // add in presentation effects
            if (total > 1)
            {
                if (lookStyle == eLookStyle.LookAtEachOtherInHuddle)
                {
                    if (masterModeTimer >= 0.0f)
                    {
                        // Picks a partner from currentMembers using this drone's formation index
                        // together with the member count, timed by masterModeTimer and
                        // CurrentModePeriod.
                        var otherTargetIndex = GetMyLookTarget(myIndex, this.currentMembers.Count, masterModeTimer - 0.0f, CurrentModePeriod - 0.0f);
                        var otherTarget = currentMembers[otherTargetIndex];
                        look_target = otherTarget.OwnerPositionTracker.position;
                        has_look_target = true;
                    }
                }
            }
            
            return true;
        }

        public bool GetDebug(EntityComponentAICleanerDroneBrain drone, out string text)
        {
            // Builds a rich-text tag with the group mode in yellow. It adds the formation mode in
            // green and a 1-based slot such as 2/5 only when the drone is in formation. It always
            // returns true.
            text = $"[Group:{UnityUtils.AddRichTextColourTag(CurrentMasterMode.ToString(), Color.yellow)}";

            // What I'm doing specifically within my group
            if (GetMyFormationIndex(drone.userCleaner, out var myIndex, out var total))
            {
                text += $" {UnityUtils.AddRichTextColourTag(formationManager.GetCurrentModeName(), Color.green)} {myIndex+1}/{total}";
            }

            text += $"]";
            return true;
        }
    }
}
