/*
 * Decides when to hand this box's AI commands to a target entity's EntityComponentAIManager, based
 * on a trigger mode, an optional zone and whether the game and player are ready. Update gates
 * everything: the player must have existed once (or the game must be ready when that wait is off),
 * the box must not be cancelled, and the first initialisation waits out streaming and full
 * fade-outs. Initialize resolves the target entity and its manager, and Execute passes the box to
 * RunAIControlBox. The triggered, hasBeenTriggeredOnce, HasBeenCancelled and initialized flags
 * carry state between frames. On zone exit, onlyTriggerOnce decides whether the GameObject is
 * deactivated or the trigger is re-armed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace brivatia
{
    public class AIControlBox : MonoBehaviour
    {
        [Header("Set this to debug when this is triggered/cancelled")]
        public bool _debugMe;
        [SerializeField]
        private bool waitForPlayerToExistBeforeExecuting = true;
        [SerializeField]
        private ZoneBase zone;
        [SerializeField]
        private TransformReference triggerObject = default;
        public UnityEngine.Object targetAIObject;
        
        [SerializeField]
        private EntityReference targetAIRef;
        
        [SerializeField]
        private Color debugGizmoColour = new Color(0f, 1f, 1f, 0.2f);

        /// <summary>
        /// Stays -1 until SetDebugStatus first moves to Executing. It then takes the next value of
        /// the shared DebugExecutionCounter, so boxes can be ordered by start; the third box to
        /// start anywhere gets 3.
        /// </summary>
        public int _DebugExecutedAt { get; protected set; } = -1;
        /// <summary>
        /// Set by OnCancel to the index it is given; -1 means this box has not been cancelled.
        /// </summary>
        public int CancelledAtCommandExecutedIndex { get; protected set; } = -1;
        
        public static Color CommandInstructionColour = Color.green;
        public static Color CommandDataColour = Color.yellow;
        public static Color AIControlBoxStartColour = Color.cyan;
        public static Color AIControlBoxEndColour = Color.blue;
        /// <summary>
        /// Shared by every box and only incremented, inside SetDebugStatus.
        /// </summary>
        public static int DebugExecutionCounter = 0;

        
        public delegate void OnControlBoxComplete();

        /// <summary>
        /// Raised only through AIControlBoxComplete.
        /// </summary>
        public event OnControlBoxComplete onControlBoxComplete;
        
        [SerializeField, Tooltip("When to trigger the behaviour from this box")]
        public TriggerType trigger = TriggerType.OnEnable;
        
        /// <summary>
        /// When true, leaving the zone deactivates the GameObject and Initialize keeps triggered
        /// and HasBeenCancelled. When false, Initialize clears both so the box can fire again.
        /// </summary>
        [SerializeField, FormerlySerializedAs("destroyOnExit")]
        private bool onlyTriggerOnce = true;
        public enum PreviousActionImpact
            {
                Cancel,
                Delay,
                WaitUntilDone,
            }
        /// <summary>
        /// Within this class, only AIControlBoxIcon reads this value, to pick the edit-mode icon.
        /// </summary>
        public PreviousActionImpact onPreviousAction = PreviousActionImpact.WaitUntilDone;

        public enum TriggerType
        {
            OnPlayerEnter,
            OnTargetEnter,
            OnObjectEnter,
            /// <summary>
            /// Unity serializes enums by their numeric value, so changing these values changes what
            /// saved boxes load as.
            /// </summary>
            OnEnable = 10,
            ExternalTrigger = 20
        }
        
        private enum GroupTrigger
        {
            Anyone,
            Everyone,
        }

        public enum GroupTarget
        {
            Everyone,
            ThoseInZone,
            ClosestToPoint
        }
        
        
        [SerializeField]
        private GroupTrigger groupTrigger = GroupTrigger.Anyone;

        [SerializeField]
        private GroupTarget groupTarget = GroupTarget.Everyone;
        
        
        [SerializeField, FormerlySerializedAs("repeatWhileInside")]
        private bool loop;
        [SerializeField]
        private bool stopOnExit;
        
        /// <summary>
        /// When false, Update posts a deprecation error dialog and Execute skips the manager,
        /// setting only the flags.
        /// </summary>
        [SerializeField]
        private bool newAISystem = true;
        
        [HideInInspector]
        [SerializeField]
        public List<EntityAICommand> m_Commands = new List<EntityAICommand>();



        public bool duplicateNeedsInitialise { get; set; } = false;
        /// <summary>
        /// Blocks all triggering in Update until Trigger clears it, or until a non-once-only box
        /// re-runs Initialize.
        /// </summary>
        private bool HasBeenCancelled { get; set; }
        
        private bool AILoggingEnabled { get
            {
                return HelperEditorSettings.DebugShowEntityDebug;
            }
        }

        public EntityBase TargetAI { get { return targetAI; }}

        EntityBase       targetAI;
        [SerializeField] int instanceID;

        /// <summary>
        /// Latched true on the first frame the game and main player are ready; never reset.
        /// </summary>
        bool  playerHasExistedAtSomePoint = false;
        bool  initialized;
        bool  triggered;
        bool  hasBeenTriggeredOnce;

        EntityComponentAIManager m_AIManager;

        /// <summary>
        /// Gives the transform whose position is tested against the zone. OnEnable and
        /// ExternalTrigger use the box's own transform. The player case returns null until the
        /// player is ready.
        /// </summary>
        Transform TargetTransform
        {
            get
            {
                switch (trigger)
                {
                    case TriggerType.OnPlayerEnter:
                        if (AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.Helper_PlayerEntity)
                            return AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                        break;

                    case TriggerType.OnTargetEnter:
                        return targetAI?.transform;

                    case TriggerType.OnObjectEnter:
                        return triggerObject;

                    case TriggerType.OnEnable:
                    case TriggerType.ExternalTrigger:
                        return transform;
                }

                return null;
            }
        }

        public enum STATUS
        {
            Queued,
            Executing,
            Idle
        }


        /// <summary>
        /// This class only ever sets this field to Idle, in Initialize; IsAIControlBoxIdle and
        /// IsAIControlBoxFinished read it.
        /// </summary>
        public STATUS m_Status = STATUS.Idle;

        public enum eDebugStatus
        {
            None,
            Queued,
            Executing,
            Finished,
            CancelledBeforeCompleted
        }

       public  eDebugStatus DebugStatus { get; protected set; }

        /// <summary>
        /// Acts only on a real change, so repeating the same state neither takes a new counter
        /// number nor logs twice. Only Executing, Finished and CancelledBeforeCompleted are logged
        /// to the target, in the start colour for Executing and the end colour otherwise, and only
        /// when a target exists and entity debugging is on.
        /// </summary>
        public void SetDebugStatus(eDebugStatus newState)
        {
            if (DebugStatus!=newState)
            {
                DebugStatus = newState;

                if (newState == eDebugStatus.Executing)
                {
                   _DebugExecutedAt = ++DebugExecutionCounter;
                }

                if(targetAI && AILoggingEnabled)
                    if ((newState != eDebugStatus.None))
                        if((newState == eDebugStatus.Executing) || (newState == eDebugStatus.Finished)  || (newState == eDebugStatus.CancelledBeforeCompleted))
                {
                    Color debugColour = (newState == eDebugStatus.Executing) ? AIControlBoxStartColour : AIControlBoxEndColour;
                    targetAI.AddDebugAICommandLogging(UnityUtils.AddRichTextColourTag( name+ " ==== " + newState.ToString(), debugColour));
                        
                }
            }
        }
        
        public void AIControlBoxComplete()
        {
            if (onControlBoxComplete !=null)
                onControlBoxComplete();
        }

        public bool IsAIControlBoxIdle()
        {
            return m_Status == STATUS.Idle;
        }
        
        /// <summary>
        /// Idle alone is not enough, since a box is also Idle before it has ever run.
        /// </summary>
        public bool IsAIControlBoxFinished()
        {
            return ((m_Status == STATUS.Idle) && hasBeenTriggeredOnce);
        }

        private void DoDuplicateCheck()
        {
           
        }
        

        public eDebugStatus GetLiveDebugStatus()
        {
            return DebugStatus;
        }
        
        /// <summary>
        /// In edit mode, a WaitUntilDone box always shows the queued icon. Otherwise the icon
        /// follows DebugStatus, and None falls through to the plain icon.
        /// </summary>
        public Texture AIControlBoxIcon()
        {
            GlobalEditorSettings s = GlobalEditorSettings.Settings;

            if (s)
            {
                if (!Application.isPlaying)
                {
                    if (onPreviousAction == PreviousActionImpact.WaitUntilDone)
                        return s.aiControlBoxIconQueued;
                }
                
                switch (DebugStatus)
                {
                    case eDebugStatus.Executing:
                        return s.aiControlBoxIconExecuting;

                    case eDebugStatus.Finished:
                        return s.aiControlBoxIconFinished;

                    case eDebugStatus.CancelledBeforeCompleted:
                        return s.aiControlBoxIconCancelled;

                    case eDebugStatus.Queued:
                        return s.aiControlBoxIconQueued;
                }
            }

            return s.aiControlBoxIcon;
        }

        /// <summary>
        /// Early returns on a missing target or a target without an AI manager leave initialized
        /// false, so Update calls this again next frame.
        /// </summary>
        void Initialize()
        {
            m_Status = STATUS.Idle;

            // Re-arms a repeatable box each time it initialises.
            if (!onlyTriggerOnce)
            {
                triggered = false;
                HasBeenCancelled = false;
            }

            if (targetAIObject != null)
            {
                targetAI = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(targetAIObject, true);

                if (!targetAI)
                    return;

                if (!TrySetAIControl(targetAI))
                    return;
            }
            else
            {
                // The deprecation dialog is shown once per run, guarded by a flag on the app
                // singleton.
                if (AppManagerSomerville.IsGameAndMainPlayerReady)
                    if (!AppManagerSomerville.singleton.ShownAiControlBoxEditorWarning)
                    {
                        AppManagerSomerville.singleton.ShownAiControlBoxEditorWarning = true;
                        DebugManager.PostDebugMessageDialog("AIControlBox using targetAIRef", $"{name} is using a targetAIRef to locate entity - this is deprecated please use targetAIObject instead", "ok");
                    }

                // Uses EntityReference's conversion to EntityBase.
                targetAI = targetAIRef;

                if (!targetAI)
                    return;

                if (!TrySetAIControl(targetAI))
                    return;
            }

            // An OnEnable box fires as soon as initialisation succeeds, which happens from Update
            // once the gating allows it.
            if (trigger == TriggerType.OnEnable)
            {
                if (!triggered || !onlyTriggerOnce)
                    Execute();
            }

            initialized = true;
        }

        bool TargetIsPlayer { get { return trigger == TriggerType.OnPlayerEnter; } }
        
        /// <summary>
        /// Records where the cancel happened, marks the debug status and tells the manager.
        /// HasBeenCancelled then stops Update from triggering again.
        /// </summary>
        public void OnCancel(int commandExecutedIndex)
        {
            HasBeenCancelled = true;
            CancelledAtCommandExecutedIndex = commandExecutedIndex;
            
            SetDebugStatus(eDebugStatus.CancelledBeforeCompleted);
            
            if(m_AIManager)
                m_AIManager.OnAIControlBoxCancelled(this);
        }

        void Update()
        {
            if (!playerHasExistedAtSomePoint)
            {
                if (AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    playerHasExistedAtSomePoint = true;
                }
            }

            // With the wait on, only the player latch counts. With it off, IsGameReady alone is
            // enough even before any player exists.
            bool mayTrigger = playerHasExistedAtSomePoint || (!waitForPlayerToExistBeforeExecuting && AppManagerSomerville.IsGameReady);

            if (mayTrigger && HasBeenCancelled)
            {
                mayTrigger = false;
            }

            // Applies only to the first initialisation of a box that waits for the player: a busy
            // stream manager or a fully faded-out screen defers it to a later frame.
            if (mayTrigger && !initialized && waitForPlayerToExistBeforeExecuting)
            {
                if (AppManagerSomerville.singleton.streamManager.IsBusy() || AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut())
                {
                    mayTrigger = false;
                }
            }

            if (mayTrigger)
            {
                if (!newAISystem)
                {
                    DebugManager.PostErrorDialog(string.Format("Deprecated AI Control Box Found"), string.Format("Old Style AI Control Box In Use {0}", new object[] {name}), "ok", true);
                }

                if (!initialized)
                    Initialize();

                if (targetAI == null)
                    return;

                // A box without a zone always takes the else branch, where only the loop re-run
                // can fire it. Zone-less boxes otherwise run only via OnEnable initialisation or
                // Trigger.
                if (!TargetInside() && zone != null)
                {
                    // Example: onlyTriggerOnce false, loop true, stopOnExit false keeps triggered
                    // true on exit, so re-entry fires only through the loop check below.
                    if (triggered)
                    {
                        if (!onlyTriggerOnce)
                        {
                            if (!loop || stopOnExit)
                                triggered = false;
                        }

                        if (stopOnExit)
                            Stop();

                        // Deactivating the GameObject also stops its Update, so a once-only box
                        // ends for good here.
                        if (onlyTriggerOnce)
                            SelfDestroy();
                    }
                }
                else
                {
                    if (newAISystem)
                    {
                        // Re-executes a looping box once the manager has moved on to a different
                        // active box.
                        if (triggered && loop && m_AIManager != null && m_AIManager.ActiveControlBox != this)
                        {
                            Execute();
                        }
                    }

                    if (!triggered && (zone != null))
                            Execute();
                }
            }
        }

        /// <summary>
        /// The external entry point: clears any cancellation and executes regardless of trigger
        /// type or zone.
        /// </summary>
        public void Trigger()
        {
            if (HasBeenCancelled)
            {
                HasBeenCancelled = false;
            }
            Execute();
        }
        /// <summary>
        /// Only changes local state and does nothing unless triggered; removal from the manager is
        /// Stop's job.
        /// </summary>
        public void Cancel()
        {
            if (triggered)
            {
                if (onlyTriggerOnce)
                {
                    SelfDestroy();
                }
                else
                {
                    triggered = false;
                }
            }
        }

        /// <summary>
        /// False when there is no zone or no target transform, for example before the player is
        /// ready in OnPlayerEnter mode.
        /// </summary>
        bool TargetInside()
        {
            if (!zone)
                return false;

            return TargetTransform && zone.IsInside(TargetTransform.position);
        }

        /// <summary>
        /// Initialises lazily if no manager is known yet. The flags are set whether or not the
        /// manager was found, so Update treats the box as fired.
        /// </summary>
        void Execute()
        {
            if (newAISystem)
            {
                if(m_AIManager==null)
                    Initialize();
                
                if(m_AIManager)
                {
                    m_AIManager.RunAIControlBox(this);    
                }
            }

            hasBeenTriggeredOnce = true;
            triggered            = true;
        }

        void Stop()
        {
            if(m_AIManager)
                m_AIManager.RemoveAIControlBox(this);
        }

        /// <summary>
        /// Deactivates rather than destroys, so the component and its state remain.
        /// </summary>
        void SelfDestroy()
        {
            if (gameObject)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Caches the entity's AI manager; returns false when the entity has none.
        /// </summary>
        bool TrySetAIControl(EntityBase entity)
        {
            m_AIManager = entity.GetEntityComponent<EntityComponentAIManager>();
            return m_AIManager != null;
        }
    }
}
