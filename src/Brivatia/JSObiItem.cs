/*
 * Decides, per rope solver, when a rope is awake and switches its simulation on or off to match.
 * Each update JSObiItem polls up to eight watched transforms or interactions. Any movement or use
 * resets a timer, and isSleeping only becomes true after InteractionSleepPeriod seconds of
 * stillness. EnsureSetActive switches the solver, its ObiUpdater and the rope's dynamic
 * attachments together, and sets listed rigidbodies kinematic while off. JSObiItemShapeTriggered
 * works out each update whether the rope is wanted on from player range or a zone, then calls
 * EnsureSetActive. JSObiManager is the registry singleton: it forwards pause and next-scene events
 * to items and lets only one rope build run at a time through RequestRopeCreate and
 * FinishedRopeCreate.
 */
using System.Collections.Generic;
using Obi;
using UnityEngine;

namespace brivatia
{
	[AddComponentMenu("brivatia/Obi/JSObiItem")]
    public class JSObiItem : RegisteredObject
    {
        /// <summary>
        /// Every solver-side step checks this for null or a destroyed object first, and only
        /// actors[0] of the solver is ever inspected.
        /// </summary>
        public ObiSolver obiSolver;

        [Header("Any rigidbodies attached to rope that should be set to kinematic when rope disabled?")]
        public List<Rigidbody> rigidbodies;

        /// <summary>
        /// Both interactions feed sleep detection (indices 0 and 1) and decide which rigidbodies
        /// EnsureSetActive must leave alone; interaction takes precedence when both are in use or
        /// attached.
        /// </summary>
        [Header("If the attached rigid bodies are related to an interaction set that here - so we don't touch then if interaction in use")]
        public CharacterItemInteractionBase interaction;
        public CharacterItemInteractionBase interactionOnOtherEnd;

        /// <summary>
        /// These transforms wake the rope only by moving, using indices 2, 4 and 5; unlike
        /// interactions they have no in-use check.
        /// </summary>
        [Header("Should this rope wake up when something specific moves in the scene?")]

        public Transform wakeRopeOnMovement;
        public Transform wakeRopeOnMovementExtra;
        public Transform wakeRopeOnMovementExtra2;

        /// <summary>
        /// Each of these is resolved to a CharacterItemInteractionBase on every update (indices 3,
        /// 6 and 7); one that resolves to nothing is ignored rather than counted as moving.
        /// </summary>
        [Header("Should this rope wake up when another interaction is in use?")]

        public Object wakeOnExternalInteractionUse;
        public Object wakeOnExternalInteractionUseExtra;
        public Object wakeOnExternalInteractionUseExtra2;

        // The max distance a sleeping object can migrate in order to be considered still sleeping (Object might need be mouse-dragged to another location, or wind applied over time - so still sleeping but not in same spot)
        const float sleep_movement_threshold = 0.01f;

        // How long in seconds until we say that static item is really truely sleeping - provides a buffer between the idle/sleeping transition occuring which could just be a false-positive
        const float InteractionSleepPeriod = 2.0f;

        private SleepMonitor sleepMonitor;

        private bool isSleeping = false;

        /// <summary>
        /// Starts at the full period, so a rope with nothing moving counts as sleeping on its very
        /// first update instead of waiting two seconds.
        /// </summary>
        private float interactionSleepTimer = InteractionSleepPeriod;

        private float errorCheckTimer = 0;
        const float ErrorCheckPeriod = 1f;

        private ObiParticleRenderer particleRenderer;

        /// <summary>
        /// Stays null until the solver has at least one actor; once created, even empty, it is
        /// never rebuilt.
        /// </summary>
        private List<ObiParticleAttachment> dynamicAttachments;

        /// <summary>
        /// The base item always reports true; GetRopeInfo uses this to colour the name green or
        /// yellow.
        /// </summary>
        public virtual bool IsWantedOn()
        {
            return true;
        }

        public override bool DoRegister(bool register)
        {
            return RegisteredObjectManagerSingleton<JSObiItem>.Register(this, register);
        }

        /// <summary>
        /// Pausing turns the rope off and unpausing turns it on, subject to the
        /// DebugDisableAllRopes override inside EnsureSetActive.
        /// </summary>
        public virtual void UpdatePauseState(bool paused)
        {
            EnsureSetActive(!paused);
        }

        public virtual void OnNextSceneLoad()
        {}

        /// <summary>
        /// Returns the current sleeping state; subclasses use it to refuse switching on a rope
        /// whose surroundings have been still.
        /// </summary>
        protected bool CanSleep()
        {
            return isSleeping;
        }

        /// <summary>
        /// The timer is reset to zero rather than reduced by the period, so leftover time is
        /// dropped: with 0.3 s updates, checks run at 1.2 s, then 2.4 s.
        /// </summary>
        void UpdateErrorChecks(float elapsed)
        {
            errorCheckTimer += elapsed;
            if (errorCheckTimer >= ErrorCheckPeriod) // at most this often do another error check
            {
                errorCheckTimer = 0;
                DoErrorCheck();
            }
        }

        private ObiRope ropeActor;
        /// <summary>
        /// Only actors[0] is examined. If it isn't an ObiRope the list stays empty but non-null, so
        /// the search isn't repeated. With no actors yet, nothing is created and a later call tries
        /// again, which covers ropes inserted into the solver after this item starts. Returns true
        /// whenever the list exists.
        /// </summary>
        private bool EnsureAttachmentsFound()
        {
            if(dynamicAttachments == null && obiSolver.actors.Count>0) // more than once - sometimes ropes are created via code in air and then inserted into world later, so need to check again
            {
                dynamicAttachments = new List<ObiParticleAttachment>();
                
                var actor0 = obiSolver.actors[0];
                if(actor0 is ObiRope)
                {
                    var rope = actor0 as ObiRope;
                    ropeActor = rope;

                    var components = rope.gameObject.GetComponents<ObiParticleAttachment>();
                    for (int i = 0; i < components.Length; i++)
                    {
                        // Only Dynamic attachments are collected; these are the ones
                        // UpdateParticleAttachmentHack switches on and off.
                        if (components[i].attachmentType == ObiParticleAttachment.AttachmentType.Dynamic) // no point finding static ones as static has no motion to mess up
                        {
                            dynamicAttachments.Add(components[i]);
                        }
                    }

                }

                if (HelperEditorSettings.ShowObiRopeDebug)
                {
                    Debug.Log($"Rope {name} has x{dynamicAttachments.Count} dynamic attachments");
                }

            }

            return dynamicAttachments != null;
        }

        /// <summary>
        /// Each guard returns early, so the only effect is attachment discovery, and only while a
        /// solver is set and the rope is sleeping.
        /// </summary>
        private void DoErrorCheck()
        {
            if (obiSolver == null)
            {
                return;
            }

            if (!isSleeping)
            {
                return;
            }

            if (!EnsureAttachmentsFound())
            {
                return;
            }
        }

        /// <summary>
        /// Error checks run first, then the sleep state is recomputed from every watched source,
        /// then the debug particle renderer is added or removed to follow the debug flag.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            UpdateErrorChecks(elapsed);

            int countOfMovingItems = 0;

            if (sleepMonitor == null)
            {
                sleepMonitor = new SleepMonitor();
            }
            // A source counts as moving when MonitorItem returns false for it, or, for
            // interactions, when it is in use. Each source passes its own index to the same
            // SleepMonitor, so a new source needs an unused index.
            if (interaction)
            {
                if ( (!sleepMonitor.MonitorItem(0, interaction.transform, sleep_movement_threshold)) || interaction.IsInUse )
                {
                    countOfMovingItems++;
                }
            }
            if (interactionOnOtherEnd)
            {
                if ((!sleepMonitor.MonitorItem(1, interactionOnOtherEnd.transform, sleep_movement_threshold)) || interactionOnOtherEnd.IsInUse)
                {
                    countOfMovingItems++;
                }
            }

            if (wakeRopeOnMovement)
            {
                if ((!sleepMonitor.MonitorItem(2, wakeRopeOnMovement, sleep_movement_threshold)))
                {
                    countOfMovingItems++;
                }
            }
            if (wakeRopeOnMovementExtra)
            {
                if ((!sleepMonitor.MonitorItem(4, wakeRopeOnMovementExtra, sleep_movement_threshold)))
                {
                    countOfMovingItems++;
                }
            }
            if (wakeRopeOnMovementExtra2)
            {
                if ((!sleepMonitor.MonitorItem(5, wakeRopeOnMovementExtra2, sleep_movement_threshold)))
                {
                    countOfMovingItems++;
                }
            }

            if (wakeOnExternalInteractionUse)
            {
                var interactionTest = wakeOnExternalInteractionUse.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>();
                if (interactionTest)
                {
                    if ((!sleepMonitor.MonitorItem(3, interactionTest.transform, sleep_movement_threshold)) || interactionTest.IsInUse)
                    {
                        countOfMovingItems++;
                    }
                }
            }
            if (wakeOnExternalInteractionUseExtra)
            {
                var interactionTest = wakeOnExternalInteractionUseExtra.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>();
                if (interactionTest)
                {
                    if ((!sleepMonitor.MonitorItem(6, interactionTest.transform, sleep_movement_threshold)) || interactionTest.IsInUse)
                    {
                        countOfMovingItems++;
                    }
                }
            }
            if (wakeOnExternalInteractionUseExtra2)
            {
                var interactionTest = wakeOnExternalInteractionUseExtra2.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>();
                if (interactionTest)
                {
                    if ((!sleepMonitor.MonitorItem(7, interactionTest.transform, sleep_movement_threshold)) || interactionTest.IsInUse)
                    {
                        countOfMovingItems++;
                    }
                }
            }

            // Example with 0.5 s updates: after movement the timer goes 0, 0.5, 1.0, 1.5, 2.0, and
            // isSleeping turns true on the fourth still update. Any single moving source restarts
            // the count.
            if (countOfMovingItems > 0)
            {
                interactionSleepTimer = 0;
                isSleeping = false;
            }
            else
            {
                interactionSleepTimer += elapsed;
                isSleeping = interactionSleepTimer >= InteractionSleepPeriod;
            }

            // When the debug flag is on, the rope's existing ObiParticleRenderer is reused or one
            // is added with the debug shader. When the flag is off, the cached renderer is
            // destroyed and cleared, so turning the flag on again looks it up afresh.
            if (obiSolver)
            {
                if (HelperEditorSettings.ShowObiRopeDebug)
                {
                    if (particleRenderer == null)
                    {
                        var rope = obiSolver.gameObject.GetComponentInChildren<ObiRope>();
                        if (rope)
                        {
                            particleRenderer = rope.GetComponent<ObiParticleRenderer>();
                            if (particleRenderer == null)
                            {
                                particleRenderer = rope.gameObject.AddComponent<ObiParticleRenderer>();
                                particleRenderer.shader = GlobalEditorSettings.ObiParticleDebugShader;
                                particleRenderer.radiusScale = 2.0f;
                            }

                        }
                    }
                }
                else
                {
                    if (particleRenderer)
                    {
                        Destroy(particleRenderer);
                        particleRenderer = null;
                    }
                }

            }

        }

        /// <summary>
        /// Entries destroyed since discovery fail Unity's null check and are skipped instead of
        /// throwing.
        /// </summary>
        void UpdateParticleAttachmentHack(bool wantOn)
        {

            if ( EnsureAttachmentsFound() )
            {
                for (int i = 0; i < dynamicAttachments.Count; i++)
                {
                    if(dynamicAttachments[i])
                    {
                        dynamicAttachments[i].enabled = wantOn;
                    }
                }

            }


        }

        /// <summary>
        /// DebugDisableAllRopes can only force the rope off, never on. The solver, attachments and
        /// updater are touched only when the solver's enabled state actually changes, so repeated
        /// calls with the same value are cheap. The rigidbody loop still runs on every call.
        /// </summary>
        public void EnsureSetActive(bool wantOn)
        {
            if (wantOn && HelperEditorSettings.DebugDisableAllRopes)
            {
                wantOn = false;
            }

            if (obiSolver && obiSolver.enabled!=wantOn)
            {
                obiSolver.enabled = wantOn;

                UpdateParticleAttachmentHack(wantOn);

                // BEWARE: as the updater and solver ARE linked alrady by Obi, you cant easily set up a second one to update the solver - but we can actually just turn off the updater component but  still have the solver ticking off elsewhere
                var obiAutoUpdater = obiSolver.gameObject.GetComponent<ObiUpdater>();
                if (obiAutoUpdater)
                {
                    obiAutoUpdater.enabled = wantOn;
                }
            }

            // interactionOnOtherEnd is used only when interaction is absent or neither in use nor
            // attached to its placement goal.
            CharacterItemInteractionBase useInteraction = null;
            bool inUse=false, attached = false;
            if (interaction && (interaction.IsInUse||interaction.IsAttachedToPlacementGoal) )
            {
                useInteraction = interaction;
                inUse = interaction.IsInUse;
                attached = interaction.IsAttachedToPlacementGoal;
            }
            else if (interactionOnOtherEnd && (interactionOnOtherEnd.IsInUse || interactionOnOtherEnd.IsAttachedToPlacementGoal))
            {
                useInteraction = interactionOnOtherEnd;
                inUse = interactionOnOtherEnd.IsInUse;
                attached = interactionOnOtherEnd.IsAttachedToPlacementGoal;
            }


            // If interaction in use, then dont handle it - the Interactions class will do this for us (via flag IsRigidBodyVisualOnlyDueToNotBeingInUse)
            // This is because we need to preserve the velocity in the rigidbody when disabling it - Setting it to kinematic would mean we couldnt take a copy of its velocity and apply it to the one that replaces it
            if (rigidbodies != null)
            {
                for (int i = 0; i < rigidbodies.Count; i++)
                {
                    if (rigidbodies[i])
                    {
                        // useInteraction is non-null whenever inUse or attached is true, because
                        // both are only set alongside it, so the second test never runs against
                        // null. A rigidbody is skipped only when it belongs to that chosen
                        // interaction.
                        if ((!(inUse||attached)) || !useInteraction.ContainsRigidBody(rigidbodies[i]))
                        {
                            bool wantKinematic = !wantOn;
                            if (rigidbodies[i].isKinematic != wantKinematic)
                            {
                                rigidbodies[i].isKinematic = wantKinematic;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds a rich-text status line, for example "[x3 x2 40/50]:RopeName+Item:Hook": solver
        /// distance and collision iteration counts, active over total particles of actors[0], then
        /// the name and any interaction name, each green or yellow.
        /// </summary>
        public virtual string GetRopeInfo()
        {
            JSObiItem rope = this;

            string summaryForErrors = rope.name;
            // Names longer than 16 characters are shortened by the two substitutions; shorter
            // names are left untouched.
            if (rope.name.Length > 16)
            {
                summaryForErrors = summaryForErrors.Replace("RopeAttachPoint","Attach");
                summaryForErrors = summaryForErrors.Replace("[Spawner]", "[S]");
            }

            int distanceConstraints = 0;
            int collisionConstraints = 0;
            int particleTotal = 0;
            int particleActive = 0;
            if (rope && rope.obiSolver)
            {
                distanceConstraints = rope.obiSolver.distanceConstraintParameters.iterations;
                collisionConstraints = rope.obiSolver.collisionConstraintParameters.iterations;
                if (rope.obiSolver.actors.Count>0)
                {
                    var actor0 = rope.obiSolver.actors[0];
                    if (actor0 is ObiRope)
                    {
                        var theRope = actor0 as ObiRope;
                        particleTotal = theRope.particleCount;
                        particleActive = theRope.activeParticleCount;
                    }
                }
            }

            string constraintInfo = UnityUtils.AddRichTextColourTag($"[x{distanceConstraints} x{collisionConstraints} {particleActive}/{particleTotal}]", Color.cyan);

            summaryForErrors = $"{constraintInfo}:{UnityUtils.AddRichTextColourTag(summaryForErrors, (rope.IsWantedOn() ? Color.green : Color.yellow))}";

            if (rope.interaction)
            {
                summaryForErrors += string.Format("+Item:{0}", UnityUtils.AddRichTextColourTag(rope.interaction.name, (rope.interaction.IsInUse) ? Color.green : Color.yellow));

            }

            return summaryForErrors;
        }
    }

    [AddComponentMenu("brivatia/Obi/JSObiItemShapeTriggered")]
    public class JSObiItemShapeTriggered : JSObiItem
    {

        [Header("DEPRECATED")]
        public bool disableWhenNextSceneLoaded = true;

        /// <summary>
        /// Any value of zero or less, including the default -1, turns off the range test, and the
        /// zone rule decides instead.
        /// </summary>
        [Header("Optional Range")]
        public float activeRange = -1;

        [Header("Optional Trigger Zone")]
		public ZoneBase zone;

        /// <summary>
        /// Starts true so a pause before the first update doesn't force the rope off.
        /// </summary>
        private bool wantedOn = true;
        private bool streamedInOk = false;
        private bool nextSceneLoaded = false;
        private float obiReadyTimer = 0.0f;

        public override bool IsWantedOn()
        {
            return wantedOn;
        }

        public override void UpdatePauseState(bool paused)
        {
            EnsureSetActive(!paused && wantedOn);
        }

        /// <summary>
        /// A scene load that starts before streaming has once finished is not recorded.
        /// </summary>
        public override void OnNextSceneLoad()
        {
            if(streamedInOk)
                nextSceneLoaded = true;
        }

        /// <summary>
        /// The range, zone and sleep checks decide wantedOn from scratch on every update after the
        /// warm-up.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if(!obiSolver)
            {
                return;
            }

            // if obi rope created at next frame, we have to leave it a few more seconds
            if(obiReadyTimer < 1f)
            {
                // Counts only updates on which a solver exists. Until one second has built up,
                // EnsureSetActive isn't called, so the solver keeps whatever state it already had.
                obiReadyTimer += elapsed;
                return;
            }

            // Reset on every update, so if the game or main player isn't ready the rope is
            // switched off.
            wantedOn = false;

            // as some are critical as they can auto-sleep the ropes which we dont want if next scene is about to load (but not ready yet)
            if(! AppManagerSomerville.singleton.streamManager.IsBusy())
            {
                // Latches true once the stream manager is first idle and never goes back to false.
                streamedInOk = true;
            }

            if(AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                var playerPos = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                // With a positive range and at least one actor, the rope turns on only when the
                // player is within range and the rope isn't sleeping.
                if (activeRange > 0f  && obiSolver.actors.Count > 0 )
                {
                    // query the points (only first one) in world bounding box
                    if (ObiUtils.IsWithinRangeOfRope(obiSolver.actors[0], playerPos, activeRange, true) && !CanSleep())
                    {
                        wantedOn = true;
                    }

                }
                else
                {
                    // Without a usable range, the rope stays on when no zone is assigned and
                    // otherwise waits for the zone test below.
                    wantedOn = zone == null;
                }

                // Being inside the zone forces the rope on, overriding both the range result and
                // the sleeping state.
                if(zone && zone.IsInside(playerPos))
                {
                    wantedOn = true;
                }

            }


            EnsureSetActive ( wantedOn && ( !AppManagerSomerville.singleton.IsGamePlayPaused) );
        }

    }

    /// <summary>
    /// Registered items are kept in ActiveItems by the base class. Rope creation is gated by the
    /// build flags declared below.
    /// </summary>
    [AddComponentMenu("brivatia/Obi/JSObiManager")]
    public class JSObiManager : RegisteredObjectManagerSingleton<JSObiItem>
    {
        int checkCounter;
        private bool disableWarnings;
        private bool registered;

        float age;

        /// <summary>
        /// Returns null when no manager instance exists, so callers must handle a missing parent.
        /// </summary>
        public static Transform RuntimeObiParent()
        {
            return (instance) ? instance.transform : null;
        }

        public static JSObiManager Singleton
        {
            get
            {
                // ReSharper disable once RedundantCast
                return (instance) ? instance as JSObiManager : null;
            }
        }
        public static void UpdatePauseState(bool paused)
        {
            if (Singleton)
            {
                Singleton._UpdatePauseState(paused);
            }
        }

        /// <summary>
        /// Forwards the pause state to every registered item, so each item type applies its own
        /// rule.
        /// </summary>
        void _UpdatePauseState(bool paused)
        {
            for (int i = 0; i < instance.ActiveItems.Count; i++)
            {
                instance.ActiveItems[i].UpdatePauseState(paused);
            }
        }

        private void OnNextSceneLoad()
        {
            for (int i = 0; i < ActiveItems.Count; i++)
            {
                ActiveItems[i].OnNextSceneLoad();
            }
        }

        /// <summary>
        /// Unsubscribes only if OnUpdate subscribed. Removing a newly constructed delegate works
        /// because C# delegates compare equal by target and method.
        /// </summary>
        private void OnDestroy()
        {
            if(registered)
            {
                AppManagerSomerville.singleton.streamManager.onNextSceneLoadStarted -= new StreamManager.OnNextSceneLoadStarted(OnNextSceneLoad);
                registered = false;
            }
        }

        /// <summary>
        /// MinimumTimeBetweenRopeCreates is zero, so a request's frame flag is cleared on the
        /// manager's next update, allowing at most one request per update.
        /// </summary>
        bool ropeRequestedThisFrame;
        float delayer;
        const float MinimumTimeBetweenRopeCreates = 0.0f;

        volatile bool ropeBuildActive;
        volatile int ropeBuildCounter;
        volatile string currentRopeId;
        volatile float ropeStartTime;

        /// <summary>
        /// The scene-load subscription is made on the first update rather than at startup, and the
        /// registered flag keeps it to a single subscription.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            age += elapsed;

            if(!registered)
            {
                registered = true;
                AppManagerSomerville.singleton.streamManager.onNextSceneLoadStarted += new StreamManager.OnNextSceneLoadStarted(OnNextSceneLoad);
            }

            // delay rope creates every frame
            if (Singleton.ropeRequestedThisFrame)
            {
                delayer += elapsed;
                if (delayer >= MinimumTimeBetweenRopeCreates)
                {
                    delayer = 0;
                    Singleton.ropeRequestedThisFrame = false;
                }
            }
        }

        /// <summary>
        /// Returns the first registered item driving the given solver, or null if none does.
        /// </summary>
        JSObiItem FindManager(ObiSolver solver)
        {
            for (int i = 0; i < ActiveItems.Count; i++)
            {
                if (ActiveItems[i].obiSolver == solver)
                {
                    return ActiveItems[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Matching is a case-insensitive substring test, so an empty pattern returns every
        /// registered item.
        /// </summary>
        public List<JSObiItem> SearchForItems(string namePattern)
        {
            List<JSObiItem> items = new List<JSObiItem>();

            namePattern = namePattern.ToLower();
            for (int i = 0; i < ActiveItems.Count; i++)
            {
                if (ActiveItems[i].name.ToLower().Contains(namePattern))
                {
                    items.Add(ActiveItems[i]);
                }
            }

            return items;
        }

        /// <summary>
        /// Creation needs the game to be ready, no build still running, and no request already made
        /// this update.
        /// </summary>
        public static bool IsRopeCreationAvailable()
        {
            return AppManagerSomerville.IsGameReady && !Singleton.ropeBuildActive && !Singleton.ropeRequestedThisFrame;
        }

        /// <summary>
        /// On success the ids count up from 0 (first request 0, next 1). On refusal id is -1 and no
        /// state changes. Every successful request must be followed by FinishedRopeCreate, or
        /// ropeBuildActive blocks all later requests.
        /// </summary>
        public static bool RequestRopeCreate(string debugName, out int id)
        {
            if( IsRopeCreationAvailable() )
			{
                Singleton.ropeBuildActive = true;
                Singleton.ropeRequestedThisFrame = true;
                id = Singleton.ropeBuildCounter++;
                Singleton.currentRopeId = debugName;
                Singleton.ropeStartTime = Time.realtimeSinceStartup;
                return true;
            }
            id = -1;
            return false;
        }

        /// <summary>
        /// The id is used only in the debug log. Clearing ropeBuildActive is what allows the next
        /// request once the frame flag has also cleared.
        /// </summary>
        public static void FinishedRopeCreate(int id)
        {
            if (Singleton && Singleton.ropeBuildActive)
            {
                if (HelperEditorSettings.ShowObiRopeDebug)
                {
                    float timeElapsed = Time.realtimeSinceStartup - Singleton.ropeStartTime;
                    Debug.Log($"[Rope #{id}] {Singleton.currentRopeId} built in {timeElapsed}s");
                }


                Singleton.ropeBuildActive = false;
            }
        }

    }
}
