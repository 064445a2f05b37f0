using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Obi/RuntimeRopeCreator")]
    public class RuntimeRopeCreator : MonoBehaviour
    {
        public delegate void OnRopeCreatedDelegate(RuntimeRopeCreator creator);

        [Header("Use a specific update mode?")]
        public RuntimeRopeCreator.eRopeMode updateMode;
        public static Obi.ObiSolver.BackendType DefaultObiRopeBackEnd { get; set; } = Obi.ObiSolver.BackendType.Oni;

        public static RuntimeRopeCreator.eRopeMode ObiRopeMode = RuntimeRopeCreator.eRopeMode.UseFixedUpdate;

        /// <summary>
        /// Gets the js obi item shape triggered.
        /// </summary>
        /// <value>The js obi item shape triggered.</value>
        public JSObiItemShapeTriggered ObiItemShapeTriggered { get; set; }
        /// <summary>
        /// Delegate to notify us when the rope has been created
        /// </summary>
        public OnRopeCreatedDelegate ropeCreatedDelegate;
        /// <summary>
        /// The obi definition that will dictate the params for the rope.
        /// </summary>
        public JSObiDefinition definition;
        [Space]
        [Header("When do we spawn the rope")]
        public eSpawnStyle spawnStyle = eSpawnStyle.SpawnWhenPlayerWithRange;
        public float __spawnPlayerRange = 100f;

        [Space]
        [Header("Is there a specific region where the rope is active?")]
        /// <summary>
        /// The optional active zone - a region in the scene where this rope will be off when not in range
        /// </summary>
        public ZoneBase optionalActiveZone;
        [Header("Or if no zone then supply a distance from player when rope will be active")]
        public float activeRange = -1f;

        [Header("Should this rope wake up when something specific moves in the scene?")]
        /// <summary>
        /// The transform which we pay attention to for if we should wake the rope. If the transform moves the rope will come alive.
        /// </summary>
        public Transform wakeRopeOnMovement;
        /// <summary>
        /// An extra object we pay attention to if we should wake the rope because it has moved
        /// </summary>
        public Transform wakeRopeOnMovementExtra;
        /// <summary>
        /// An extra object we pay attention to if we should wake the rope because it has moved
        /// </summary>
        public Transform wakeRopeOnMovementExtra2;

        [Header("Should this rope wake up when another interaction is in use?")]
        /// <summary>
        /// If this item interaction is in use then this rope will come alive.
        /// </summary>
        public UnityEngine.Object wakeOnExternalInteractionUse;
        /// <summary>
        /// If this item interaction is in use then this rope will come alive.
        /// </summary>
        public UnityEngine.Object wakeOnExternalInteractionUseExtra;
        /// <summary>
        /// If this item interaction is in use then this rope will come alive.
        /// </summary>
        public UnityEngine.Object wakeOnExternalInteractionUseExtra2;

        [Space]
        [Header("Where do the ends of the rope attach?")]
        /// <summary>
        /// Where does the first end of the rope attach?
        /// </summary>
        public UnityEngine.Object JSObiAttachPointA;
        /// <summary>
        /// Where does the second end of the rope attach?
        /// </summary>
        public UnityEngine.Object JSObiAttachPointB;

        [Header("Are there rigidbodies in this that are disabled until rope has been created?")]
        public List<Rigidbody> enableAfterCreation;
        [Header("Are there rigidbodies that should wake/sleep with the rope?")]
        public List<Rigidbody> enableWithWake;

        [Header("Is there an interaction attached that should be informed too?")]
        public CharacterItemInteractionBase interactionControlled;

        [Header("Are there some tethers that would like to know about this rope?")]
        public TetherToObject tetherA;
        public TetherToObject tetherB;

        [Header("Does this need to pass through any specific points?")]
        /// <summary>
        /// An optional list of points that the rope will pass through - these points are added in order to shape the rope
        /// </summary>
        public List<Transform> optionalPathPoints;

        [Header("Optional parameters")]
        /// <summary>
        /// An optional transform to setup a hierarchy for debugging purposes - if this isn't defined everything is childed to 'me'
        /// </summary>
        public UnityEngine.Transform optionalRuntimeParent;
        /// <summary>
        /// Override the default shader used by the rope
        /// </summary>
        public Material overrideMaterial;

        public struct PointDef
        {
            public string name;
            public UnityEngine.Vector3 position;
            public UnityEngine.Vector3 directionIn;
            public UnityEngine.Vector3 directionOut;
            public UnityEngine.Vector3 normal;
            public int phase;
            public int groupIndex;

            public bool isAttached;
            public JSObiAttachPoint attachPoint;
            public NamedReference assignNamedReference;
            public JSObiNodeDetails nodeDetails;
        }

        Obi.ObiSolver obiSolver;
        Obi.ObiRope obiRope;
        Obi.ObiRopeExtrudedRenderer obiRopeRenderer;

        List<PointDef> point_defs = new List<PointDef>();

        Vector3[] originalLocations;
        Vector3[] newLocations;

        public enum eRopeMode
        {
            Default,
            UseFixedUpdate,
            UseLateUpdate
        }

        public enum eSpawnStyle
        {
            SpawnImmediately,
            SpawnWhenPlayerWithRange,
        }

        /// <summary>
        /// True from the moment DoCreate is started until a retry is re-armed. While it is set,
        /// Update starts no new coroutine.
        /// </summary>
        bool isBusy;
        string retryMessage = "no debug info";

        /// <summary>
        /// Set by DoCreate when an attempt ends without a rope. Update reads it on the next frame
        /// to decide whether to retry or give up.
        /// </summary>
        volatile bool attemptRetry;

        /// <summary>
        /// The slot id from JSObiManager, or -1 when no slot is held. It is kept across retries and
        /// reset to -1 only when creation fails for good.
        /// </summary>
        volatile int creationId = -1;

        public bool IsBusyTryingToGenerateRope
        {
            get { return isBusy || attemptRetry; }
        }

        private void OnValidate()
        {
        }

        /// <summary>
        /// Only a creator without a slot waits here. The creator that holds the slot keeps running
        /// even while the manager reports creation as unavailable.
        /// </summary>
        bool OtherRopeBeingCreated()
        {
            if (!JSObiManager.IsRopeCreationAvailable() && this.creationId == -1)
            {
                return true;
            }
            return false;
        }

        int retryCounter;

        bool failed;

        JSObiAttachPoint AttachPointUsedForDistanceCalc { get; set; }

        /// <summary>
        /// Uses horizontal distance only, because y is zeroed. The test compares squared values: a
        /// range of 100 means a squared distance above 10000 is too far. If attach point A cannot
        /// be resolved, there is no range check and the rope spawns.
        /// </summary>
        bool ShouldWeSpawnThisRopeNow()
        {
            if (spawnStyle == eSpawnStyle.SpawnWhenPlayerWithRange)
            {
                if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    return false;
                }

                if (AttachPointUsedForDistanceCalc == null)
                {
                    // The resolved point is cached, so the lookup repeats only while it resolves
                    // to null.
                    AttachPointUsedForDistanceCalc = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<JSObiAttachPoint>(this.JSObiAttachPointA, false);
                }

                if (this.AttachPointUsedForDistanceCalc)
                {
                    Vector3 pos = this.AttachPointUsedForDistanceCalc.transform.position;
                    Vector3 delta = AppManagerSomerville.Helper_PlayerEntity.WorldPosition - pos;
                    delta.y = 0;
                    if(delta.sqrMagnitude > this.__spawnPlayerRange * this.__spawnPlayerRange)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        void Update()
        {
            //don't run during edit time when we want to create the rope
            if (!Application.isPlaying || !this.definition)
            {
                return;
            }

            // Once set after the retry limit, this creator never tries again for the rest of its
            // life.
            if (failed)
            {
                return;
            }

            //if another rope creator is 'busy' then wait our turn
            if (OtherRopeBeingCreated())
            {
                return;
            }

            //have we not started the process yet - do so now
            if (!isBusy)
            {
                if(!ShouldWeSpawnThisRopeNow())
                {
                    return;
                }

                isBusy = true;
                StartCoroutine("DoCreate");
            }
            else
            {
                //is the result of the previous attempt that it failed? then we set this again so we can enter the process once and try again.
                if (attemptRetry)
                {
                    // A retry is re-armed whether or not a slot is held. Each one uses up one of 32
                    // attempts.
                    if (retryCounter < 32)// should be enough to try to spawn?
                    {
                        isBusy = false;
                        attemptRetry = false;
                        retryCounter++;
                    }
                    else
                    {
                        // Releases the slot so other creators waiting in OtherRopeBeingCreated can
                        // go on.
                        failed = true;
                        DebugManager.PostErrorDialog("Create Rope Failed", string.Format("Failed to create rope {0} - {1}", this.name, this.retryMessage), "ok");
                        if (this.creationId != -1)
                        {
                            JSObiManager.FinishedRopeCreate(this.creationId);
                        }
                        this.creationId = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the solver, blueprint, rope, attachments and shape trigger. The slot is released
        /// on success, or kept for the retry when the attach points are missing.
        /// </summary>
        private IEnumerator DoCreate()
        {
            var useCoroutine = false;
            //
            if (this.creationId == -1)
            {
                // A slot is requested only once. Retries reuse the id they already hold.
                JSObiManager.RequestRopeCreate(this.name, out int assignId);
                this.creationId = assignId;
            }

            //did we fail to get a slot? something has gone wrong - we failed to free the resource correctly from my other scene
            //try again
            if (this.creationId == -1)
            {
                attemptRetry = true;
                yield break;
            }

            JSObiAttachPoint js_attach_point_a = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<JSObiAttachPoint>(this.JSObiAttachPointA, false);
            JSObiAttachPoint js_attach_point_b = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<JSObiAttachPoint>(this.JSObiAttachPointB, false);

            // Children are a fallback only when neither reference resolves. The first two found,
            // in hierarchy order, become A and B.
            if(js_attach_point_a == null && js_attach_point_b == null )
            {
                //lets see if they are defined as children of 'me'
                JSObiAttachPoint[] found = this.GetComponentsInChildren<JSObiAttachPoint>();
                if (found.Length >= 1)
                {
                    js_attach_point_a = found[0];
                }
                if(found.Length >= 2)
                {
                    js_attach_point_b = found[1];
                }
            }

            {
                //we have both = lets make the rope!
                if (js_attach_point_a && js_attach_point_b)
                {
                    GameObject solverGo = null;

                    // A per-instance updateMode other than Default overrides the static
                    // ObiRopeMode.
                    eRopeMode rope_mode = RuntimeRopeCreator.ObiRopeMode;
                    if (this.updateMode != eRopeMode.Default)
                    {
                        rope_mode = this.updateMode;
                    }
                    if (rope_mode == eRopeMode.UseFixedUpdate)
                    {
                        solverGo = new GameObject("fixedUpdateSolver", typeof(Obi.ObiSolver), typeof(Obi.ObiFixedUpdater));
                    }
                    else
                    {
                        solverGo = new GameObject("lateUpdateSolver", typeof(Obi.ObiSolver), typeof(Obi.ObiLateUpdater));
                    }

                    // worldPositionStays is true, so the solver keeps its world placement under
                    // whichever parent is used.
                    solverGo.transform.SetParent((this.optionalRuntimeParent) ? this.optionalRuntimeParent : this.transform, true);
                    obiSolver = solverGo.GetComponent<Obi.ObiSolver>();

                    Obi.ObiUpdater obiUpdater = obiSolver.gameObject.GetComponent<Obi.ObiUpdater>();
                    //not sure on this - this might set hateful rigid bodies to spring around the scene .... sometimes
                    obiSolver.backendType = DefaultObiRopeBackEnd;

                    //set this up from the definition
                    this.definition.SetSolverParameters(obiSolver);
                    // The solver is configured from the definition before the updater starts
                    // stepping it.
                    obiUpdater.solvers.Add(obiSolver);

                    //create a blueprint for the 'necessaries' ....  - don't spawn the rope bad things happen?
                    var blueprint = ScriptableObject.CreateInstance<Obi.ObiRopeBlueprint>();

                    //number of intermediated points
                    int point_count = 2;
                    // Two ends plus every path point. For example, 3 path points give 5 control
                    // points.
                    if (this.optionalPathPoints != null && this.optionalPathPoints.Count > 0)
                    {
                        point_count += this.optionalPathPoints.Count;
                    }

                    //we go through the points twice; pass 1 collects positional data, pass 2 puts data into the right place
                    for (int j = 0; j < 2; j++)
                    {
                        for (int i = 0; i < point_count; i++)
                        {
                            PointDef point_def;
                            //pass 1
                            if (j == 0)
                            {
                                // PointDef is a struct, so the list holds copies. Every change
                                // must be written back through point_defs[i].
                                point_def = new PointDef();//creating a new one allows us to do the phase '1' trick
                                this.point_defs.Add(point_def);
                            }
                            else//pass 2
                            {
                                point_def = this.point_defs[i];
                            }

                            //first point - the starting attach point
                            if (i == 0)
                            {
                                //only do this on the first run
                                if (j == 0)
                                {
                                    point_def.name = "start";
                                    point_def.position = js_attach_point_a.transform.position;
                                    point_def.directionIn = js_attach_point_a.transform.forward;
                                    point_def.directionOut = -js_attach_point_a.transform.forward;
                                    point_def.normal = js_attach_point_a.transform.up;
                                    //important to support attachments etc - allows the system to create a rope that can stretch logically?
                                    point_def.phase = 1;
                                }
                            }
                            //last point - to end attach point
                            else if (i == point_count - 1)
                            {
                                //only do this on the first run
                                if (j == 0)
                                {
                                    point_def.name = "end";
                                    point_def.position = js_attach_point_b.transform.position;
                                    point_def.directionIn = js_attach_point_a.transform.forward;
                                    point_def.directionOut = -js_attach_point_b.transform.forward;
                                    point_def.normal = js_attach_point_b.transform.up;
                                    point_def.phase = 1;
                                }
                            }
                            else//some middle point
                            {
                                //only do this on the first run
                                if (j == 0)
                                {
                                    // Path point k sits at control point k+1, because index 0 is
                                    // the start.
                                    var point_index = i - 1;
                                    point_def.name = string.Format("path_node_{0}", point_index);
                                    point_def.position = this.optionalPathPoints[point_index].position;
                                    //note - the actual point may move (due to animation etc, this is helpful due then to creating an attachment to this point, e.g for a roundyroundy
                                    //we can fix it in place lightly
                                    point_def.phase = 1;

                                    //get the details
                                    point_def.nodeDetails = this.optionalPathPoints[point_index].GetComponent<JSObiNodeDetails>();

                                    // Only nodes with details that are locked in place become
                                    // attachments. Other path points just shape the curve.
                                    if (point_def.nodeDetails)
                                    {
                                        if (point_def.nodeDetails.IsLockedInPlace)
                                        {
                                            point_def.isAttached = true;
                                            point_def.assignNamedReference = point_def.nodeDetails.assignNamedReference;
                                            //attempt to resolve the attachment if it has been defined
                                            JSObiAttachPoint attachPoint = null;
                                            //is this a link?
                                            if (point_def.nodeDetails.attachToObject)
                                            {
                                                //try with teh resolver - we can reference rigid bodies etc
                                                attachPoint = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<JSObiAttachPoint>(point_def.nodeDetails.attachToObject, false);
                                                // If the resolver finds nothing and attachToObject
                                                // is a GameObject, the first JSObiAttachPoint in its
                                                // hierarchy is used instead.
                                                if (attachPoint == null)
                                                {
                                                    //nope? ok try with a game object - maybe a gameobject reference
                                                    var attachToGameObject = point_def.nodeDetails.attachToObject as GameObject;
                                                    if (attachToGameObject)
                                                    {
                                                        attachPoint = attachToGameObject.GetComponentInChildren<JSObiAttachPoint>();
                                                    }
                                                }
                                            }

                                            //have we found one use it; we will end up creating a ObiParticleAttachment for this point
                                            if (attachPoint)
                                            {
                                                point_def.attachPoint = attachPoint;
                                            }
                                        }
                                    }
                                }
                            }

                            //pass 2, fix up the direction data to make a smoother curve now point positions are known
                            if (j == 1)
                            {
                                Vector3 temp;
                                // The start keeps its pass-1 directionIn and the end keeps its
                                // pass-1 directionOut. Every other tangent points at the
                                // neighbouring position.
                                if (i > 0)
                                {
                                    temp = this.point_defs[i - 1].position - this.point_defs[i].position;
                                    point_def.directionIn = temp.normalized;
                                }
                                if (i < point_count - 1)
                                {
                                    temp = this.point_defs[i + 1].position - this.point_defs[i].position;
                                    point_def.directionOut = temp.normalized;
                                }
                                // Tangents are normalised and then scaled to length 0.1. A
                                // neighbour 5 m away still gives a 0.1 handle, which keeps the
                                // curve close to the straight segments.
                                point_def.directionIn *= 0.1f;
                                point_def.directionOut *= 0.1f;
                                point_def.normal = Vector3.Cross(point_def.directionIn, point_def.directionOut);
                            }

                            //same for both passes
                            point_def.groupIndex = i;
                            // groupIndex equals the point index. Blueprint group i must therefore
                            // come from control point i, which the loop below keeps by adding
                            // points in list order.
                            this.point_defs[i] = point_def;
                        }
                    }

                    //finally create the ... stuff .... 
                    blueprint.path.Clear();
                    blueprint.thickness = this.definition.ropeThickness;
                    blueprint.resolution = this.definition.resolution;
                    float mass = this.definition._mass;
                    float rotationalMass = this.definition._rotationalMass;

                    float phase_factor = 1f;

                    for (int i = 0; i < this.point_defs.Count; i++)
                    {
                        var point_def = this.point_defs[i];
                        Vector3 normal = Vector3.up;
                        // One control point per PointDef, in order. This is what makes
                        // blueprint.groups[i] match point_defs[i] for the attachments further
                        // down.
                        blueprint.path.AddControlPoint(point_def.position, point_def.directionIn, point_def.directionOut, normal, mass, rotationalMass, phase_factor, point_def.phase, Color.green, point_def.name);
                    }
                    blueprint.path.FlushEvents();

                    //save original locations - sometimes these move here - for some reason - maybe if they player character's proxy - 
                    //try this to reset them after we have generate the rope
                    this.originalLocations = new Vector3[2] { js_attach_point_a.transform.position, js_attach_point_b.transform.position };
                    // useCoroutine is never set to true in this method, so generation always runs
                    // immediately within this frame.
                    if (useCoroutine)
                    {
                        yield return blueprint.Generate();
                    }
                    else
                    {
                        blueprint.GenerateImmediate();
                    }

                    //see if the ends move
                    this.newLocations = new Vector3[2] { js_attach_point_a.transform.position, js_attach_point_b.transform.position };

                    //restore
                    js_attach_point_a.transform.position = this.originalLocations[0];
                    js_attach_point_b.transform.position = this.originalLocations[1];

                    //create the rope
                    GameObject obiable = new GameObject(string.Format("{0}-runtime", this.name), typeof(Obi.ObiRope), typeof(Obi.ObiRopeExtrudedRenderer));
                    var mat = obiable.GetComponent<MeshRenderer>();
                    if (mat)
                    {
                        mat.material = (this.overrideMaterial == true) ? this.overrideMaterial : this.definition.material;
                    }

                    //now get the components to set up the main rope params
                    obiRope = obiable.GetComponent<Obi.ObiRope>();
                    obiRopeRenderer = obiable.GetComponent<Obi.ObiRopeExtrudedRenderer>();

                    obiRopeRenderer.section = Resources.Load<Obi.ObiRopeSection>("DefaultRopeSection");
                    obiRopeRenderer.thicknessScale = this.definition.ropeVisualScale;
                    obiRopeRenderer.uvScale = this.definition.ropeUVScale;
                    //create a COPY for the centre rope - otherwise eggs 
                    obiRope.ropeBlueprint = ScriptableObject.Instantiate(blueprint);                    
                    if (this.definition.collisionMaterial)
                    {
                        obiRope.collisionMaterial = this.definition.collisionMaterial;
                    }
                    obiRope.transform.parent = obiSolver.transform;

                    //create the attachment to the first attach point
                    var attachA = obiRope.gameObject.AddComponent<Obi.ObiParticleAttachment>();
                    attachA.target = js_attach_point_a.transform;
                    // The start always uses group 0, and the end uses the last group, which
                    // matches the first and last control points.
                    js_attach_point_a.ObiGroupIndex = 0;
                    attachA.particleGroup = blueprint.groups[js_attach_point_a.ObiGroupIndex];
                    attachA.attachmentType = (js_attach_point_a.isDynamic == true) ? Obi.ObiParticleAttachment.AttachmentType.Dynamic : Obi.ObiParticleAttachment.AttachmentType.Static;

                    //create the ends of the 
                    js_attach_point_b.ObiGroupIndex = blueprint.groups.Count - 1;
                    Obi.ObiParticleAttachment attachB = obiRope.gameObject.AddComponent<Obi.ObiParticleAttachment>();
                    attachB.target = js_attach_point_b.transform;
                    attachB.particleGroup = blueprint.groups[js_attach_point_b.ObiGroupIndex];
                    attachB.attachmentType = (js_attach_point_b.isDynamic == true) ? Obi.ObiParticleAttachment.AttachmentType.Dynamic : Obi.ObiParticleAttachment.AttachmentType.Static;
                    // Only end B keeps a reference to its ParticleAttachment.
                    js_attach_point_b.ParticleAttachment = attachB;

                    //so we can ignore particles while we do the breaking animation
                    var attach_sphere_A = js_attach_point_a.GetComponentInChildren<Obi.ObiCollider>();
                    if (attach_sphere_A)
                    {
                        // Phase 1 is the same phase given to the rope's control points.
                        attach_sphere_A.Phase = 1;
                    }
                    var attach_sphere_B = js_attach_point_b.GetComponentInChildren<Obi.ObiCollider>();
                    if (attach_sphere_B)
                    {
                        attach_sphere_B.Phase = 1;
                    }

                    // Extra attachments are made only for path nodes marked as locked in place.
                    for (int i = 0; i < this.point_defs.Count; i++)
                    {
                        var point_def = this.point_defs[i];
                        if (point_def.isAttached)
                        {
                            CreateAttachment(this.obiRope, point_def);
                        }
                    }

                    //move the attach points back to where they were BEFORE obi modified it into moving the world to fit the shape
                    js_attach_point_a.transform.position = this.newLocations[0];
                    js_attach_point_b.transform.position = this.newLocations[1];

                    //success

                    //add in the shape trigger .... 
                    JSObiItem item_collection = this.GetComponent<JSObiItem>();
                    if (item_collection == null)
                    {
                        this.ObiItemShapeTriggered = this.gameObject.AddComponent<JSObiItemShapeTriggered>();
                        item_collection = this.ObiItemShapeTriggered;
                        this.ObiItemShapeTriggered.activeRange = this.activeRange;
                        this.ObiItemShapeTriggered.zone = this.optionalActiveZone;
                        this.ObiItemShapeTriggered.wakeRopeOnMovement = this.wakeRopeOnMovement;
                        this.ObiItemShapeTriggered.wakeRopeOnMovementExtra = this.wakeRopeOnMovementExtra;
                        this.ObiItemShapeTriggered.wakeRopeOnMovementExtra2 = this.wakeRopeOnMovementExtra2;
                        this.ObiItemShapeTriggered.wakeOnExternalInteractionUse = this.wakeOnExternalInteractionUse;
                        this.ObiItemShapeTriggered.wakeOnExternalInteractionUseExtra = this.wakeOnExternalInteractionUseExtra;
                        this.ObiItemShapeTriggered.wakeOnExternalInteractionUseExtra2 = this.wakeOnExternalInteractionUseExtra2;

                        if (this.interactionControlled)
                        {
                            this.ObiItemShapeTriggered.interaction = this.interactionControlled;
                            this.ObiItemShapeTriggered.rigidbodies = new List<Rigidbody>();
                            this.ObiItemShapeTriggered.rigidbodies.AddRange(this.interactionControlled.GetComponents<Rigidbody>());
                        }
                        if (this.enableWithWake != null && this.enableWithWake.Count > 0)
                        {
                            //use the provided list
                            this.ObiItemShapeTriggered.rigidbodies.AddRange(this.enableWithWake);
                        }
                    }

                    if (item_collection)
                    {
                        // An existing solver on the item is never replaced.
                        if (item_collection.obiSolver == null)
                        {
                            item_collection.obiSolver = obiSolver;
                        }
                    }

                    //enable any now
                    if (this.enableAfterCreation != null && this.enableAfterCreation.Count > 0)
                    {
                        for (int i = 0; i < this.enableAfterCreation.Count; i++)
                        {
                            if (this.enableAfterCreation[i])
                            {
                                // Listed bodies stay kinematic until the rope exists and are then
                                // made non-kinematic. Null entries are skipped.
                                this.enableAfterCreation[i].isKinematic = false;
                            }
                        }
                    }

                    if (this.tetherA)
                    {
                        // Tether A follows the near end of the rope and tether B follows the far
                        // end.
                        this.tetherA.useRopeTaughtnessToTetherObject = this.obiRope;
                        this.tetherA.shapeTrigger = this.ObiItemShapeTriggered;
                        this.tetherA.useRopeFarEnd = false;
                    }
                    if (this.tetherB)
                    {
                        this.tetherB.useRopeTaughtnessToTetherObject = this.obiRope;
                        this.tetherB.shapeTrigger = this.ObiItemShapeTriggered;
                        this.tetherB.useRopeFarEnd = true;
                    }

                    //we are done
                    JSObiManager.FinishedRopeCreate(this.creationId);

                    //tell anyone - if relevant
                    if (this.ropeCreatedDelegate != null)
                    {
                        this.ropeCreatedDelegate(this);
                    }

                    //disable myself - everything else is taken care of
                    this.enabled = false;
                }
                else //this generates an error - we didn't find the attach points needed
                {
                    // The last matching assignment wins. If both points are missing, the message
                    // stays "No attach points found".
                    if (js_attach_point_a == null || js_attach_point_b == null)
                    {
                        this.retryMessage = string.Format("No attach points found");
                        if (js_attach_point_a)
                        {
                            this.retryMessage = string.Format("Attach point B not found");
                        }
                        if (js_attach_point_b)
                        {
                            this.retryMessage = string.Format("Attach point A not found");
                        }
                        attemptRetry = true;
                    }
                }
            }
        }

        JSObiBreakableAttachPoint previousAttachPoint;

        /// <summary>
        /// Attaches the particle group at point.groupIndex, dynamic or static, to the node's attach
        /// point or, if there is none, to the rope's own transform.
        /// </summary>
        void CreateAttachment(Obi.ObiRope rope, PointDef point)
        {
            //create the attachment to the first attach point
            var attach = rope.gameObject.AddComponent<Obi.ObiParticleAttachment>();
            if (attach)
            {
                attach.particleGroup = rope.blueprint.groups[point.groupIndex];
                bool is_dynamic = false;
                if (point.attachPoint)
                {
                    // The attachment is dynamic if the point is flagged dynamic or carries an
                    // ObiCollider. Without an attach point it is always static.
                    if (point.attachPoint.isDynamic)
                    {
                        is_dynamic = true;
                    }
                    else
                    {
                        if (point.attachPoint.GetComponent<Obi.ObiCollider>() != null)
                        {
                            is_dynamic = true;
                        }
                    }
                }

                attach.attachmentType = (is_dynamic == true) ? Obi.ObiParticleAttachment.AttachmentType.Dynamic : Obi.ObiParticleAttachment.AttachmentType.Static;

                //use the specified point if we have one
                attach.target = (point.attachPoint) ? point.attachPoint.transform : rope.transform;

                if (point.assignNamedReference)
                {
                    attach.gameObject.AddComponent<NamedReferenceInstance>().namedReference = point.assignNamedReference;
                }

                //here - we have to setup a breakable attach point
                if (point.nodeDetails && point.nodeDetails.RequiresBreakableAttachPoint)
                {
                    // Breakable points form a chain in path order: each one cannot break until the
                    // previously created one has broken.
                    JSObiBreakableAttachPoint breakable_attach_point = this.gameObject.AddComponent<JSObiBreakableAttachPoint>();
                    breakable_attach_point.obiRope = rope;
                    breakable_attach_point.NodeDetails = point.nodeDetails;
                    breakable_attach_point.componentsToDisableOnBreak = new MonoBehaviour[1] { attach };
                    breakable_attach_point.preventBreakingUntilThisHasBrokenFirst = previousAttachPoint;
                    this.previousAttachPoint = breakable_attach_point;
                }
            }
        }

        /// <summary>
        /// In play mode this draws the generated control points. In edit mode it draws only the
        /// path points, alternating red and white.
        /// </summary>
        private void OnDrawGizmos()
        {
            //during playmode the points that we generated are 'better' (e.g because of thickness)
            if (Application.isPlaying)
            {
                if (this.point_defs != null)
                {
                    for (int i = 1; i < this.point_defs.Count; i++)
                    {
                        DebugManager.DrawArrow(point_defs[i - 1].position, point_defs[i].position, Color.blue);
                    }
                }
                return;
            }

            //during editmode this is all that works
            if (this.optionalPathPoints == null || this.optionalPathPoints.Count == 0)
            {
                return;
            }

            for (int i = 1; i < this.optionalPathPoints.Count; i++)
            {
                DebugManager.DrawArrow(optionalPathPoints[i - 1].position, optionalPathPoints[i].position, (i % 2 == 0) ? Color.red : Color.white);
            }
        }
    }
}
