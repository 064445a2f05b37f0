/*
 * Base MonoBehaviour for spawnable game entities. It gathers the EntityComponent children when the
 * entity spawns and passes the externally driven update stages on to them: stage A, stage B, fixed
 * update, pre-late update, late update and camera pre-render. It chooses between
 * CharacterController and Rigidbody movement and keeps the rigidbody's kinematic and gravity state
 * in line with visibility and requests. It tracks speed, stationary time and a two-slot transform
 * history for interpolated movement. positionLastFrame is shared across stages: stage A compares
 * the current position with it and stage B overwrites it, so A must run before B each frame.
 * OnSpawned must run before any update stage, since it creates the helper, the history array and
 * the component list.
 */
using Unity.Profiling;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace brivatia
{
    /// <summary>
    /// Places this component under the given path in the editor's Add Component menu.
    /// </summary>
    [AddComponentMenu("brivatia/Entity/EntityBase")]

    public class EntityBase : SpawnableItem
    {
        [Header("Do we have a unique ID?")]
        public AssetTagID assetTagID;

        /// <summary>
        /// Assigned in the inspector or by SetupCharacterControllerMode when it creates or finds
        /// one; its kinematic and gravity flags are then managed by UpdateRigidBodyStatus.
        /// </summary>
        [Header("List items requiring update when hide/unhide")]
        public Rigidbody rigidBody;
        /// <summary>
        /// UpdateVisibilty sets each object's active state to match IsVisible().
        /// </summary>
        public List<GameObject> disableWhenHidden = new List<GameObject>();

        [Header("Temporary way of disabling colliders that we dont want when using CC")]
        public List<GameObject> disableWhenCharacterController = new List<GameObject>();   // e.g. now rigidbody based enemies pick up their colleciton volume when enbaled.
        /// <summary>
        /// Added to the tracker position to give CentreOfMass; the default lifts it half a unit.
        /// </summary>
        public Vector3 centreOfMassOffset = new Vector3(0f, 0.5f, 0f);

        /// <summary>
        /// When set, position, rotation and camera look all read from this transform instead of the
        /// entity's own.
        /// </summary>
        [Header("Is our position governed by a sub transform?")]
        public Transform positionTracker;

        [Header("Debug Options")]
        public bool disableEntityUpdate;
        /// <summary>
        /// A dialog is spawned in OnSpawned only if this is set and a DebugManager singleton
        /// exists.
        /// </summary>
        public bool useDebugDialog = true;
        public Vector3 debugDialogWorldOffset;
        protected DebugDialog debugDialogInstance;

        // store all attachetd entity components that exist
        List<EntityComponent> entityComponents = new List<EntityComponent>();
        /// <summary>
        /// Rolling log capped at maxLastCommandsStored entries; the oldest entry is dropped first.
        /// </summary>
        List<string> debugLastCommandsIssued = new List<string>();

        /// <summary>
        /// Set after the first OnDestroyed so base.OnDestroyed runs once; the update stages return
        /// early while it is set.
        /// </summary>
        protected bool isPendingDestruction;

        /// <summary>
        /// Assigning this directly skips UpdateVisibilty; SetHidden is the path that applies the
        /// change.
        /// </summary>
        public bool isHidden { get; set; }
        public bool DisabledRotationSetting { get; set; }

        /// <summary>
        /// Accumulated only in stage B, so it does not grow while updates are disabled or the game
        /// is not ready.
        /// </summary>
        protected float age;

        /// <summary>
        /// Recomputed in stage A by comparing the current tracker position with positionLastFrame.
        /// </summary>
        public bool isStationary { get; protected set; }
        public float currentStationaryTimer { get; protected set; }

        /// <summary>
        /// Gathered once in OnSpawned and includes colliders on inactive children.
        /// </summary>
        public Collider[] allColliders { get; private set; } = null;


        #region Unity Character Controller Support

        // this class represents a character controllered entity

        public CharacterController unityCharacterController { get; protected set; } = null;
        /// <summary>
        /// Created on the first SetupCharacterControllerMode call and reused afterwards.
        /// </summary>
        public CharacterControllerHelper characterControllerHelper { get; private set; } = null;

        /// <summary>
        /// Changed only through SetGravityWanted, which also adjusts the helper's gravity-disabled
        /// counter.
        /// </summary>
        public bool IsGravityInUse { get; private set; } = true;


        #endregion

        /// <summary>
        /// When set, it is told about every position change that passes through
        /// DoPositionUpdatedHouseKeeping.
        /// </summary>
        public NavMeshUser NavMeshUser {  get; set; }
        public bool EditorOnly_ShowAIDebug { get; set; }
        public bool EditorOnly_ShowNavDebug { get; set; }


        #region AI plus commands

        /// <summary>
        /// Returns the live list, so later additions show through it.
        /// </summary>
        private List<string> DebugLastCommandsIssued()
        {
            return debugLastCommandsIssued;
        }

        /// <summary>
        /// With 16 entries stored, a 17th call removes index 0 first. The counter is
        /// pre-incremented, so the first entry reads "#1.text".
        /// </summary>
        public void AddDebugAICommandLogging(string text)
        {
            if (debugLastCommandsIssued.Count >= maxLastCommandsStored)
            {
                debugLastCommandsIssued.RemoveAt(0);
            }

            debugLastCommandsIssued.Add(string.Format("#{0}.{1}", ++commandsRunCounter, text));
        }

        /// <summary>
        /// Builds a header, then one indented line per entry wrapped in a yellow rich-text tag.
        /// With no entries it returns false and an empty string.
        /// </summary>
        public bool GetDebugAICommandLogging(out string text)
        {
            if (debugLastCommandsIssued.Count > 0)
            {
                text = string.Format("Last Commands Executed:");

                for (int i = 0; i < debugLastCommandsIssued.Count; i++)
                {
                    text += string.Format("\n     {0}", UnityUtils.AddRichTextColourTag(debugLastCommandsIssued[i], Color.yellow));
                }

                return true;
            }

            text = "";
            return false;
        }

        #endregion

        /// <summary>
        /// Needs both the flag and a live controller; Unity object truthiness treats a destroyed
        /// controller as missing.
        /// </summary>
        public virtual bool IsUsingCharacterControllerComponent => isUsingCharacterControllerComponent && unityCharacterController;
        /// <summary>
        /// Holds the requested mode, but SetupCharacterControllerMode forces it to false when no
        /// controller is found.
        /// </summary>
        bool isUsingCharacterControllerComponent = false;
        /// <summary>
        /// When true, fixed steps record transform snapshots and stage A blends between the two
        /// most recent.
        /// </summary>
        public bool InterpolatedMovement { get; set; } = false;
        /// <summary>
        /// Resolved through the singleton chain on every access; nothing is cached.
        /// </summary>
        protected EntityManager manager => AppManagerSomerville.singleton.gameStatus.entityManager;


        //====================
        #region Profiling
        ProfilerMarker updateProfileMarker;
        ProfilerMarker fixedUpdateProfileMarker;
        ProfilerMarker preLateUpdateProfileMarker;
        ProfilerMarker lateUpdateProfileMarker;
        #endregion

        //=================================
        #region Protected and Private members

        Vector3 positionLastFrame = Vector3.zero;
        float _lastRecordedVerticalSpeed = 0;
        float _lastRecordedSpeed = 0;
        /// <summary>
        /// Position at the last housekeeping call, not at the last frame; stage A compares against
        /// it.
        /// </summary>
        Vector3 lastMonitoredPosition;
        /// <summary>
        /// Reset at the start of stage A and incremented by each MoveToNewPosition call.
        /// </summary>
        int timesPositionSetThisFrame;
        Quaternion lastMonitoredRotation;

        // This is a hack for the Perk Charge Component... at some point in the near future it should be replaced by a utility function for the animator hook
        // and the perk function called through the entity for consistency in code
        public EntityComponentInteractionController cached_EntityComponentInteractionController { get; set; }
        public EntityComponentIKManagerBiped cached_EntityComponentIKManager { get; set; }


        public EntityComponentChargePower cached_EntityComponentChargePower { get; set; } = null;

        #endregion

        //===============================
        #region History Tracking
        int commandsRunCounter = 0;
        const int maxLastCommandsStored = 16;

        /// <summary>
        /// Local-space snapshot of position, rotation and scale, used for fixed-step interpolation.
        /// </summary>
        struct TransformData
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;

            public TransformData(Vector3 position, Quaternion rotation, Vector3 scale)
            {
                this.position = position;
                this.rotation = rotation;
                this.scale = scale;
            }
        }

        /// <summary>
        /// Two-slot history. m_newTransformIndex marks the newest slot, and OldTransformIndex() is
        /// always the other one.
        /// </summary>
        TransformData[] m_lastTransforms = null;
        int m_newTransformIndex;
        #endregion

        //=========================================
        #region Debug Slide Teleport
        bool editorChecksDone = false;
        protected bool debugSlideTeleportInUse = false;
        protected Vector3 debugSlideTeleportStart;
        protected Vector3 debugSlideTeleportEnd;
        protected Quaternion debugSlideTeleportStartRotation;
        protected Quaternion debugSlideTeleportEndRotation;
        protected float debugSlideTeleportTimer;
        protected float debugSlideTeleportPeriod;
        /// <summary>
        /// Horizontal slide speed in units per second; it sets how long a debug slide lasts.
        /// </summary>
        protected const float debugSlideTeleportSpeed = 4.0f;
        #endregion

        #region Components System
        /// <summary>
        /// Subset of entityComponents whose EnableOnFixedUpate flag was set at the last rebuild in
        /// OnComponentsChanged.
        /// </summary>
        List<EntityComponent> componentsWithOnFixedUpdate = new List<EntityComponent>();
        #endregion

        /// <summary>
        /// Combined with visibility in UpdateRigidBodyStatus: the body is non-kinematic only when
        /// visible and physics is wanted.
        /// </summary>
        protected bool physicsWanted = true;

        #region Properties

        public virtual Vector3 WorldPosition => PositionTracker.position;

        public virtual Vector3 CentreOfMass => PositionTracker.position + centreOfMassOffset;
        public virtual Quaternion WorldRotation => positionTracker ? positionTracker.rotation : transform.rotation;

        /// <summary>
        /// Falls back to the entity's own transform when no tracker is assigned.
        /// </summary>
        public virtual Transform PositionTracker => positionTracker ? positionTracker : transform;
        public virtual Transform CameraLookTransform => positionTracker ? positionTracker : transform;

        public float Speed => _lastRecordedSpeed;


        /// <summary>
        /// Horizontal distance between positionLastFrame and the current tracker position, not
        /// divided by time. From last (0,5,0) to now (3,0,4), the heights are dropped and it
        /// returns 5.
        /// </summary>
        public float HorizantalSpeed
        {
            get
            {
                Vector3 lastFlat = positionLastFrame;
                lastFlat.y = 0f;
                Vector3 currentFlat = PositionTracker.position;
                currentFlat.y = 0f;
                return Vector3.Distance(lastFlat, currentFlat);
            }
        }

        /// <summary>
        /// Units per second, from stage B's height change over elapsed.
        /// </summary>
        public virtual float VerticalSpeed => _lastRecordedVerticalSpeed;
        #endregion


        /// <summary>
        /// Zeroes only the linear velocity, then puts the body to sleep.
        /// </summary>
        public virtual void KillVelocity()
        {
            if (rigidBody)
            {
                rigidBody.velocity = Vector3.zero;
                rigidBody.Sleep();
            }
        }

        public void OnDebugToggleMovementMode()
        {
            // Flips the current flag and allows a rigidbody to be added when switching out of
            // character controller mode.
            SetupCharacterControllerMode(!isUsingCharacterControllerComponent, true);
        }

        /// <summary>
        /// Sets up the  flags tied to the movement and rigidbody actions. If we are using a character controller then the rigidbody is treated as kinematic. Otherswise it is made non-kinematic.
        /// </summary>
        /// <param name="ccModeWanted"></param>
        protected virtual void SetupCharacterControllerMode(bool ccModeWanted, bool addRigidBody = false)
        {
            // Stored first, then overridden at the missing-controller check when no controller
            // exists.
            isUsingCharacterControllerComponent = ccModeWanted;

            // Takes the first CharacterController on this object or its children.
            unityCharacterController = GetComponentInChildren<CharacterController>();

            if (characterControllerHelper == null)
            {
                // cache the helper object if we didnt have one
                characterControllerHelper = new CharacterControllerHelper();
            }

            // check if its still null... could be if no CC was needed and one didnt exist
            if (!unityCharacterController)
            {
                isUsingCharacterControllerComponent = false;
            }

            if (unityCharacterController)
            {
                // The controller stays attached but is enabled only while character controller
                // mode is in effect.
                unityCharacterController.enabled = isUsingCharacterControllerComponent;
            }

            // Re-initialised on every call with the current tracker and controller, which may be
            // null.
            characterControllerHelper.Initialise(PositionTracker, unityCharacterController);

            for (int i = 0; i < disableWhenCharacterController.Count; i++)
            {
                Utils.EnsureActive(disableWhenCharacterController[i], !ccModeWanted);
            }


            // A body is only supplied when asked for and character controller mode is not in
            // effect. An existing Rigidbody on this object is reused before a new one is added.
            if (addRigidBody && !isUsingCharacterControllerComponent)
            {
                if (rigidBody == null)
                {
                    Rigidbody rb = GetComponent<Rigidbody>();
                    if (rb == null)
                    {
                        rb = gameObject.AddComponent<Rigidbody>();
                        // New bodies get a mass of 75 with rotation frozen, and a debug dialog
                        // reports the addition.
                        rb.mass = 75;
                        rb.freezeRotation = true;
                        DebugManager.PostDebugMessageDialog("Rigidbody added", string.Format("Adding rigidbody to {0} to use non character controller mode.", name), "ok");
                        
                    }

                    // remember to set it for general update
                    this.rigidBody = rb;
                }
            }

            // Applies the kinematic and gravity state that matches the mode just chosen.
            UpdateRigidBodyStatus();
        }

        public override void OnSpawned(bool wantHidden)
        {
            base.OnSpawned(wantHidden);

            // check we have a character controller
            bool hasCharacterController = (GetComponentInChildren<CharacterController>() != null);
            // addRigidBody is false, so spawning never creates a rigidbody.
            SetupCharacterControllerMode(hasCharacterController, false);
            
            if ((useDebugDialog) && DebugManager.singleton)
            {
                debugDialogInstance = DebugDialog.Spawn(DebugManager.singleton.debugDialogPrefab);
            }

            // Seeded so that the first stage B speed measures movement from the spawn point.
            positionLastFrame = PositionTracker.position;

            isStationary = true;
            _lastRecordedVerticalSpeed = 0;
            _lastRecordedSpeed = 0;

            // Both history slots hold the current transform, so interpolation starts with nothing
            // to blend.
            ForgetPreviousTransforms();

            // Components must be collected before InitialiseEntityComponents walks the list.
            AddEntityComponents();
            InitialiseEntityComponents();

            allColliders = GetComponentsInChildren<Collider>(true);


            // Markers are rebuilt on each spawn, using the current object name.
            updateProfileMarker = new ProfilerMarker(this.name + ".Update");
            fixedUpdateProfileMarker = new ProfilerMarker(this.name + ".FixedUpdate");
            preLateUpdateProfileMarker = new ProfilerMarker(this.name + ".PreLateUpdate");
            lateUpdateProfileMarker = new ProfilerMarker(this.name + ".LateUpdate");
        }
   

        public override void ResetToSpawnedState()
        {
            // Only the rigidbody's velocities are cleared here; the transform history and
            // component list are kept.
            base.ResetToSpawnedState();

            if (rigidBody)
            {
                rigidBody.velocity = Vector3.zero;
                rigidBody.angularVelocity = Vector3.zero;
            }

            positionLastFrame = PositionTracker.position;
            _lastRecordedSpeed = 0.0f;
            isStationary = true;

            DisabledRotationSetting = false;

            // Components get OnReset again and the fixed-update subset is rebuilt.
            ResetEntityComponents();
        }

        public override void OnDestroyed()
        {
            // Deregister this entity from the manager - called only if spawned/pending destruction
            if (AppManagerSomerville.IsGameReady && AppManagerSomerville.singleton.gameStatus.entityManager)
            {
                // Lets the manager check that this entity was removed correctly; skipped when the
                // game or manager is not available.
                AppManagerSomerville.singleton.gameStatus.entityManager.OnEntityDeathCheckRemovedCorrectly(this);
            }


            // Call on each component we have attached... it's then up to whether that component has other stuff to kill ( e.g. the beacon instance )
            int numComponents = entityComponents.Count;
            for (int ec = 0; ec < numComponents; ec++)
            {
                EntityComponent component = entityComponents[ec];
                if ( component )
                {
                    component.OnOwnerDestroyed();
                }
            }
            // Clearing the list means later update stages iterate nothing for this entity.
            entityComponents.Clear();


            if (debugDialogInstance)
            {
                DebugDialog.Destroy(debugDialogInstance);
                debugDialogInstance = null;
            }

            // Guards against running base.OnDestroyed a second time when destruction is requested
            // again.
            if (!isPendingDestruction)
            {
                base.OnDestroyed();
                isPendingDestruction = true;
            }
        }

        #region Components

        private void AddEntityComponents()
        {
            entityComponents.Clear();
            // Default GetComponentsInChildren skips components on inactive GameObjects.
            EntityComponent[] components = GetComponentsInChildren<EntityComponent>();

            foreach (EntityComponent component in components)
            {
                entityComponents.Add(component);
            }
        }

        /// <summary>
        /// Two passes: each component gets OnOwnerInitialised then OnReset; after the list rebuild,
        /// each gets OnOwnerComponentsInitialised, so that last call can rely on every peer having
        /// been set up.
        /// </summary>
        private void InitialiseEntityComponents()
        {
            // Helper caches are filled before components are initialised, so their initialise
            // calls can read them.
            UpdateHelperComponents();
            foreach (EntityComponent component in entityComponents)
            {
                if(component)
                { 
                    component.OnOwnerInitialised(this);
                    component.OnReset();
                }
            }

            OnComponentsChanged();

            foreach (EntityComponent component in entityComponents)
            {
                if (component)
                {
                    component.OnOwnerComponentsInitialised();
                }
            }

        }

        private void ResetEntityComponents()
        {
            foreach (EntityComponent component in entityComponents)
            {
                if (component)
                {
                    component.OnReset();
                }
            }

            OnComponentsChanged();
        }

        /// <summary>
        /// Rebuilds the fixed-update subset and the helper caches from the current component list.
        /// </summary>
        private void OnComponentsChanged()
        {
            componentsWithOnFixedUpdate.Clear();

            int numComponents = entityComponents.Count;
            for (int c=0;c<numComponents;c++)
            {
                EntityComponent component = entityComponents[c];
                if(component)
                { 
                    // The flag is read only at rebuild time, so a later change takes effect after
                    // the next reset or component addition.
                    if(component.EnableOnFixedUpate)
                    {
                        componentsWithOnFixedUpdate.Add(component);
                    }
                }
            }

            // update our helper access components
            UpdateHelperComponents();
        }

        /// <summary>
        /// Linear search returning the first component assignable to T, subclasses included, or
        /// null when none matches.
        /// </summary>
        public T GetEntityComponent<T>() where T : EntityComponent
        {
            int numComponents = entityComponents.Count;
            for (int c = 0; c < numComponents; c++)
            {
                EntityComponent component = entityComponents[c];
                if (component is T)
                {
                    return component as T;
                }
            }

            return default(T);
        }

        private void UpdateHelperComponents()
        {
            // Each cache holds the first match or null, refreshed on every component list change.
            cached_EntityComponentInteractionController = GetEntityComponent<EntityComponentInteractionController>();
            cached_EntityComponentIKManager = GetEntityComponent<EntityComponentIKManagerBiped>();
            cached_EntityComponentChargePower = GetEntityComponent<EntityComponentChargePower>();

        }
        public T AddNewEntityComponent<T>() where T : EntityComponent
        {
            // Creates a child GameObject named after the type and parented to this entity to host
            // the new component.
            GameObject componentGameObject = new GameObject() { transform = { parent = transform }, name = typeof(T).ToString() };
            T newComponent = componentGameObject.AddComponent<T>();


            // Registered, initialised and reset in that order, then the fixed-update list and
            // caches are rebuilt.
            entityComponents.Add(newComponent);
            newComponent.OnOwnerInitialised(this);
            newComponent.OnReset();
            OnComponentsChanged();

            return newComponent;
        }

        #endregion

        #region Type Accessors
        /// <summary>
        /// Exact type match only, unlike the generic overload, which also accepts subclasses.
        /// </summary>
        public EntityComponent GetEntityComponent(Type type)
        {
            int numComponents = entityComponents.Count;
            for (int c = 0; c < numComponents; c++)
            {
                EntityComponent component = entityComponents[c];
                if (component.GetType() == type)
                {
                    return component;
                }
            }

            return null;
        }


        public EntityComponent AddNewEntityComponent(Type type)
        {
            // IsSubclassOf is false for EntityComponent itself, so that type also yields null.
            if(!type.IsSubclassOf(typeof(EntityComponent)))
            {
                return null;
            }
            GameObject componentGameObject = new GameObject() { transform = { parent = transform }, name = type.ToString() };
            EntityComponent newComponent = componentGameObject.AddComponent(type) as EntityComponent;

            entityComponents.Add(newComponent);
            newComponent.OnOwnerInitialised(this);
            newComponent.OnReset();
            OnComponentsChanged();

            return newComponent;
        }
        #endregion


        /// <summary>
        /// Runs each frame until the game is ready, then once. An entity the manager does not know
        /// about is reported as non-spawned.
        /// </summary>
        protected virtual void RunEditorChecks(float elapsed)
        {
            if (editorChecksDone)
            {
                return;
            }

            if (AppManagerSomerville.IsGameReady)
            {
                editorChecksDone = true;

                AppManagerSomerville appManager = AppManagerSomerville.singleton;
                EntityManager entityManager = appManager.gameStatus.entityManager;

                if(!entityManager.IsEntityKnown(this))
                {
                    entityManager.OnNonSpawnedEntity(this);
                }
            }
        }

        private void Update()
        {
            // Unity's own per-frame callback only performs the editor check; the main work arrives
            // through the staged calls.
            RunEditorChecks(Time.deltaTime);
        }
        /// <summary>
        /// Forwards the new position and reparent state to the nav mesh user, then records it as
        /// the last monitored position.
        /// </summary>
        public virtual void DoPositionUpdatedHouseKeeping(Vector3 newPosition)
        {
            if (NavMeshUser != null)
            {
                NavMeshUser.DoPositionUpdatedHouseKeeping(newPosition, HasBeenReparented);
            }

            lastMonitoredPosition = newPosition;

        }


        protected virtual void DoRotationUpdatedHouseKeeping()
        {
            lastMonitoredRotation = PositionTracker.rotation;
        }

        // this function is called externally from the world object and will allow me to be able to control updates and frame sequencing... will allow better mangement of funcionality... e.g. NPC animation that needs to run  before post-anim stuff
        public virtual void OnUpdateStageA(float elapsed)
        {
            // Cleared before the early returns, so the count always starts fresh each frame.
            timesPositionSetThisFrame = 0;


            if (IsPendingDestruction())
            {
                return;
            }

            // check if our position has changed and if so, notify it and also validate localNavMeshPlane within World
            if (!Utils.CheckAllAxisWithinRange(lastMonitoredPosition, PositionTracker.position, 0.1f)) // lets say 10cm
            {
                DoPositionUpdatedHouseKeeping(PositionTracker.position);
            }

            // The count is captured once, so components added during these loops are not visited
            // this frame.
            int numComponents = entityComponents.Count;
  
            // debug updates must run even when entity update is disabled... this is useful for some debug navigation
            for (int c=0;c<numComponents;c++)
            {
                EntityComponent component = entityComponents[c];
                if (component && component.isActiveAndEnabled)
                {
                    component.OnDebugUpdate(elapsed);
                }
            }

            if (disableEntityUpdate)
            {
                return;
            }

            if (AppManagerSomerville.IsGameReady == false)
            {
                return;
            }

            // The slide teleport runs before component updates, so components see the slid
            // position this frame.
            UpdateDebugSlideTeleport(elapsed);

            for (int c = 0; c < numComponents; c++)
            {
                EntityComponent component = entityComponents[c];
                if (component && component.isActiveAndEnabled)
                {
                    component.OnUpdate(elapsed);
                }
            }

            if (HelperEditorSettings.DebugShowPhysics && rigidBody && !IsUsingCharacterControllerComponent)
            {
                DebugManager.DrawArrow(rigidBody.position, rigidBody.velocity + rigidBody.position, Color.red);
            }

            // positionLastFrame was written by stage B last frame, so this measures movement over
            // one frame against a 0.001 tolerance.
            isStationary = MathUtils.VectorDifferenceCompare(positionLastFrame, PositionTracker.position, 0.001f);

            if(isStationary)
            {
                currentStationaryTimer += elapsed;
            }
            else
            {
                // reset the timer if we are moving now
                currentStationaryTimer = 0.0f;
            }


            // Blends the local transform from the older snapshot to the newer one by the global
            // factor; a factor of 0.5 places the entity midway.
            if(InterpolatedMovement)
            {
                TransformData newTransform  = m_lastTransforms[m_newTransformIndex];
                TransformData oldTransform = m_lastTransforms[OldTransformIndex()];

                transform.localPosition = Vector3.Lerp(oldTransform.position, newTransform.position, AppManager.InterpolationFactor);
                transform.localRotation = Quaternion.Slerp(oldTransform.rotation, newTransform.rotation, AppManager.InterpolationFactor);
                transform.localScale = Vector3.Lerp(oldTransform.scale, newTransform.scale, AppManager.InterpolationFactor);

            }
        }

        public virtual void OnUpdateStageB(float elapsed)
        {
            if(disableEntityUpdate)
            {
                return;
            }

            if (IsPendingDestruction())
            {
                return;
            }

            if (AppManagerSomerville.IsGameReady == false)
            {
                return;
            }
            age += elapsed;

            // Skipped when elapsed is zero, which avoids dividing by zero and keeps the previous
            // speeds.
            if (elapsed > 0)
            {
                // Example: height going from 2.0 to 2.5 over 0.1 seconds records 5 units per
                // second.
                _lastRecordedVerticalSpeed = (WorldPosition.y - positionLastFrame.y) / elapsed;
                _lastRecordedSpeed = (WorldPosition - positionLastFrame).magnitude / elapsed;
            }

            // Written after the speed calculation, so the next stage A stationary check compares
            // against this frame's end position.
            positionLastFrame = WorldPosition;
        }


        public virtual void OnFixedUpdate(float elapsed)
        {
            // Restores the newest snapshot before components run, so the fixed step works from the
            // unblended transform.
            if(InterpolatedMovement)
            {
                TransformData newTransform = m_lastTransforms[m_newTransformIndex];

                transform.localPosition = newTransform.position;
                transform.localRotation = newTransform.rotation;
                transform.localScale = newTransform.scale;
            }

            int numComponents = componentsWithOnFixedUpdate.Count;
            for (int c = 0; c < numComponents; c++)
            {
                EntityComponent component = componentsWithOnFixedUpdate[c];
                if (component && component.isActiveAndEnabled)
                {
                    component.OnFixedUpdate(elapsed);
                }
            }

            // Collision tracking in the helper starts fresh each fixed step.
            characterControllerHelper.ResetCollisionCheck();

            // Stores the transform reached this step as the newest, so the previous newest becomes
            // the old one to blend from.
            if (InterpolatedMovement)
            {
                m_newTransformIndex = OldTransformIndex();
                m_lastTransforms[m_newTransformIndex] = new TransformData(transform.localPosition, transform.localRotation, transform.localScale);
            }
        }

        public virtual void OnPreLateUpdate(float elapsed)
        {
            // this function is generally used before late update to prepare things that might otherwise follow animation iK/proc anim
            int numComponents = entityComponents.Count;
            for (int c = 0; c < numComponents; c++)
            {
                EntityComponent component = entityComponents[c];
                if (component && component.isActiveAndEnabled)
                {
                    component.OnPreLateUpdate(elapsed);
                }
            }
        }

        public virtual void OnLateUpdate(float elapsed)
        {
            // Goes over all components, not just the fixed-update subset.
            int numComponents = entityComponents.Count;
            for (int c = 0; c < numComponents; c++)
            {
                EntityComponent component = entityComponents[c];
                if (component && component.isActiveAndEnabled)
                {
                    component.OnLateUpdate(elapsed);
                }
            }
         }


        public virtual void OnCameraPreRender()
        {
            int numComponents = entityComponents.Count;
            for (int c = 0; c < numComponents; c++)
            {
                EntityComponent component = entityComponents[c];
                if (component && component.isActiveAndEnabled)
                {
                    component.OnCameraPreRender();
                }
            }
        }
        public bool IsVisible()
        {
            return (isHidden == false);
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so UpdateVisibilty runs only on a real change.
        /// </summary>
        public override void SetHidden(bool hidden)
        {
            if (isHidden == hidden)
            {
                return;
            }

            isHidden = hidden;
            UpdateVisibilty();
        }

        /// <summary>
        /// Called when it is (or should be) helpful to reset the visibility of objects that depend on unhiding. Base implementation deals with disabling rigidbody/colliders.
        /// Can span multiple entities so visible is not guaranteed as a state.
        /// </summary>
        public virtual void UpdateVisibilty()
        {
            bool visible = IsVisible();

            foreach (GameObject go in disableWhenHidden)
            {
                // Only toggles objects whose active state differs, which avoids redundant
                // SetActive calls.
                if (go.activeSelf != visible)
                {
                    go.SetActive(visible);
                }
            }

            UpdateRigidBodyStatus();
        }

        public void SetPhysicsWanted(bool wanted)
        {
            // Reapplies the rigidbody state only when the value actually changes.
            if (physicsWanted != wanted)
            {
                physicsWanted = wanted;
                UpdateRigidBodyStatus();
            }
        }

        public void SetGravityWanted(bool wanted)
        {
            if (IsGravityInUse != wanted)
            {
                // The guard means this entity adds at most one to the helper's counter. Disabling
                // gravity adds 1 and re-enabling removes it.
                characterControllerHelper.GravityDisabledCounter += wanted ? -1 : 1;
                IsGravityInUse = wanted;
                UpdateRigidBodyStatus();
            }
        }
        public void UpdateRigidBodyStatus()
        {
            if (rigidBody == null)
            {
                return;
            }

            // In character controller mode the body is forced kinematic, and the method returns
            // before gravity is synced.
            if (IsUsingCharacterControllerComponent)
            {
                if (!rigidBody.isKinematic)
                {
                    rigidBody.isKinematic = true;
                }

                return;
            }

            // Example: a hidden entity, or one with physics not wanted, becomes kinematic.
            bool kinematic = !(IsVisible() && physicsWanted);
            if (rigidBody.isKinematic != kinematic)
            {
                rigidBody.isKinematic = kinematic;
            }

            if (rigidBody.useGravity != IsGravityInUse)
            {
                rigidBody.useGravity = IsGravityInUse;
            }
        }
 
        public bool IsPendingDestruction()
        {
            return (isPendingDestruction);
        }

        public bool IsPendingDestructionOrHidden()
        {
            return (isPendingDestruction || isHidden);
        }

        public void SetAssetTagID(AssetTagID tag)
        {
            this.assetTagID = tag;
        }

        /// <summary>
        /// Encspulates the move to position so that any custom actions needed to happen at the point of moving can be inmplemented, but you still request who is gettig moved
        /// </summary>
        /// <param name="newPosition"></param>
        public virtual void MoveToNewPosition(Vector3 newPosition, bool ignoreCharacterController = false)
        {
            // Counted per frame and reset in stage A.
            timesPositionSetThisFrame++;

            if (unityCharacterController && (unityCharacterController.enabled) && !ignoreCharacterController)
            {
                // Move takes a delta from the controller's transform and is subject to collisions,
                // so the reached position can differ from newPosition, which housekeeping still
                // receives.
                unityCharacterController.Move((newPosition - unityCharacterController.transform.position));
            }
            else
            {
                PositionTracker.position = newPosition;
            }

            // housekeeping
            DoPositionUpdatedHouseKeeping(newPosition);
        }


        public virtual void MoveToNewRotation(Quaternion newRotation)
        {
            // A present rigidbody takes the rotation through MoveRotation whatever the movement
            // mode.
            if (rigidBody)
            {
                rigidBody.MoveRotation(newRotation);
            }
            else
            {
                PositionTracker.rotation = newRotation;
            }

            // housekeeping
            DoRotationUpdatedHouseKeeping();
        }

        public virtual void OnTeleport(Vector3 position, Quaternion rotation, bool updateRotation = true, bool isNavLinkTeleport = false)
        {
            // Setting positionLastFrame to the target keeps stage B from recording the jump as
            // speed.
            positionLastFrame = position;

            if (rigidBody)
            {
                rigidBody.velocity = Vector3.zero;
            }

            PositionTracker.position = position;

            if (updateRotation)
            {
                PositionTracker.rotation = rotation;
            }

            foreach (EntityComponent component in entityComponents)
            {
                if (component)
                {
                    component.OnOwnerTeleported(isNavLinkTeleport);
                }
            }
        }


        /// <summary>
        /// Only the horizontal distance sets the duration: 8 units at 4 units per second gives a
        /// 2-second slide. With no horizontal distance, no slide starts even if the height differs.
        /// </summary>
        public virtual void OnDebugSlideTeleport(Transform target, bool updateRotation = true)
        {
            // kick off the  slide operation
            debugSlideTeleportStart = WorldPosition;
            debugSlideTeleportStartRotation = WorldRotation;
            debugSlideTeleportEnd = target.position;
            debugSlideTeleportEndRotation = updateRotation ? target.rotation : debugSlideTeleportStartRotation;

            // figure out the distance and timing
            Vector3 difference = debugSlideTeleportEnd - debugSlideTeleportStart;
            difference.y = 0f;

            float magnitude = difference.magnitude;
            if(magnitude > 0.0f)
            {
                debugSlideTeleportInUse = true;
                debugSlideTeleportPeriod = magnitude / debugSlideTeleportSpeed;
                debugSlideTeleportTimer = 0.0f;
            }
        }

        protected void UpdateDebugSlideTeleport(float elapsed)
        {
            // keep updating the  slide operation... overriding other system
            if(debugSlideTeleportInUse)
            {
                debugSlideTeleportTimer += elapsed;
                float proportion = debugSlideTeleportTimer / debugSlideTeleportPeriod;
                // Clamped at 1 on the last step, which also ends the slide.
                if(proportion >= 1.0f)
                {
                    proportion = 1.0f;
                    debugSlideTeleportInUse = false;
                }

                // Straight-line interpolation that includes height, applied through OnTeleport
                // each frame.
                Vector3 newPosition = ((debugSlideTeleportEnd - debugSlideTeleportStart) * proportion) + debugSlideTeleportStart;
                Quaternion newRotation = Quaternion.Slerp(debugSlideTeleportStartRotation, debugSlideTeleportEndRotation, proportion);

                OnTeleport(newPosition, newRotation, true, false);
            }

        }

        public virtual void OnTeleport(Transform target, bool updateRotation = true)
        {
            // isNavLinkTeleport keeps its default of false on this path.
            OnTeleport(target.position, target.rotation, updateRotation);
        }

        #region Debug
        public virtual string GetCharacterDebugString()
        {
            // Returns the quoted object name followed by a newline.
            string positionString = string.Format(" \"{0}\"", name);

            string fullString = string.Format("{0}\n", positionString);

            return fullString;
        }

    
        /// <summary>
        /// Joins the command log with the debug text of each active component that reports some,
        /// using newlines between components.
        /// </summary>
        public string GetAllEntityDebug()
        {
            string fullDebug = "";

            string commandsDebug;
            if (GetDebugAICommandLogging(out commandsDebug))
            {
                fullDebug += string.Format("{0}\n\n", commandsDebug);
            }
   
            int numComponents = entityComponents.Count;

            // add our core logic systems that require just passing in the owner object
            int gatherCounter = 0;
            for (int ec = 0; ec < numComponents; ec++)
            {
                EntityComponent component = entityComponents[ec];

                if (component && component.isActiveAndEnabled)
                {
                    string newDebug;
                    if (component.GetDebug(out newDebug))
                    {
                        if (gatherCounter > 0)
                        {
                            fullDebug += string.Format("\n");
                        }
                        fullDebug += string.Format("{0}", newDebug);
                        gatherCounter++;
                    }
                }
            }

            return fullDebug;
        }

        #region Editor - Debug Only functions
        /// <summary>
        /// Returns an empty list here; derived types add their renderers.
        /// </summary>
        public virtual List<SkinnedMeshRenderer> GetRuntimeSkinnedMeshesForEditorVisualisation()
        {
            // derived classes to add content to gather in the editor-only sense the available renderers we would like to extracrt renderers from.
            return new List<SkinnedMeshRenderer>();
        }

        public virtual void SetNextDebugMode()
        {
            // derived classes to implement
        }

        public virtual void DoEditorOnlyDebugRender()
        {
            // dervived classes to implement
        }

        /// <summary>
        /// Derived types override this to report a 2D mode.
        /// </summary>
        public virtual bool IsIn2dMode()
        {
            return (false);
        }
        #endregion

        #endregion


        /// <summary>
        /// Seeds both slots with the current local transform and marks slot 0 as newest.
        /// </summary>
        public void ForgetPreviousTransforms()
        {
            // array of two transforms
            m_lastTransforms = new TransformData[2];

            TransformData data = new TransformData(transform.localPosition, transform.localRotation, transform.localScale);

            m_lastTransforms[0] = data;
            m_lastTransforms[1] = data;
            m_newTransformIndex = 0;
        }

        private int OldTransformIndex()
        {
            // Toggles between 0 and 1, giving the slot that is not the newest.
            return (m_newTransformIndex == 0) ? 1 : 0;
        }

        #region Utility functions
        /// <summary>
        /// Utility to check if there is something infront of  us using a colision sphere
        /// </summary>
        public bool Helper_CheckForCollisionInFront(LayerMask collisionLayerMask, float checkDistance, float checkRadius, out RaycastHit hit, bool showDebug = false)
        {
            bool foundCollision = false;

            // The sphere's centre is raised by radius plus 0.1, so its bottom starts 0.1 above
            // WorldPosition; a radius of 0.5 raises it 0.6.
            Vector3 raiseThemUp = new Vector3(0, checkRadius + 0.1f, 0);
            Ray ray = new Ray(WorldPosition + raiseThemUp, PositionTracker.forward);

            if (Physics.SphereCast(ray.origin, checkRadius, ray.direction, out hit, checkDistance, collisionLayerMask.value))
            {
                foundCollision = true;
            }

            if (showDebug)
            {
                // Green with no hit and red on a hit; hit.point is passed either way.
                DebugManager.DrawSphereCast(ray.origin, ray.direction, checkRadius, checkDistance, foundCollision ? Color.red : Color.green, hit.point, foundCollision);
            }

            return foundCollision;
        }

        public float Helper_FlatFacingAngle(Vector3 target)
        {
            // Signed angle around world up from the tracker's forward to the target: a level
            // target directly right gives +90, and one directly left gives -90.
            return Vector3.SignedAngle(PositionTracker.forward, target - WorldPosition, Vector3.up);
        }

        #endregion

        #region CharacterController integration

        /// <summary>
        /// Unity sends this while a CharacterController moves; it is forwarded only once the helper
        /// exists.
        /// </summary>
        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            if (characterControllerHelper == null)
            {
                return;
            }

            characterControllerHelper.OnControllerColliderHit(hit);
        }

        #endregion


        #region Parenting
        /// <summary>
        /// Passed to the nav mesh user during position housekeeping; derived types override it.
        /// </summary>
        public virtual bool HasBeenReparented => false;
        public virtual Transform GetOriginalParent => PositionTracker.parent;

        /// <summary>
        /// Empty hook that derived types override to react to attach and detach.
        /// </summary>
        public virtual void OnEntityAttached(bool attach, EntityBase child)
        {

        }
        #endregion
    }
}
