using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AK.Wwise;
using Brivatia;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;

namespace brivatia
{
  /// <summary>
  /// Component attached to scene game objects to make them behave as audio spaces - environments made up of a number of containable audio emitters.
  /// All spots inside an environment are sent to a reverb aux bus set on the environment.
  /// After entering an environment all of the game syncs defined will be applied to the player.
  /// Game Syncs include entry events, RTPC values and states. 
  /// </summary>
  [ExecuteInEditMode]
  public class AudioEnvironment : MonoBehaviour, ISerializationCallbackReceiver, IPlayAudioInEditMode
  {
    public struct UpdateInfo
    {
      public Vector3 playerWorldPosition;
      public Vector3 listenerWorldPosition;
    }

    private enum StateSetBehaviour
    {
      SetOnlyOnce,
      SetEveryTime,
    }

    protected static readonly int MaxContainedObjects = 16;
    private static readonly int MaxAdjacentEnvironments = 16;

    [Min(0f)] public float rollOffDistance = 1f;
    [DecibelSlider] public float auxBusSendAmount = 1f;
    public bool hasRollOff => rollOffDistance > 0f;
    public string auxBusName => auxBus.Name;
    public uint auxBusId => auxBus.Id;
    public bool auxBusIsValid { get; private set; }
    /// <summary>
    /// Describes: If true, means the environment's own center AudioObject will send to the aux bus.
    /// Impact: If false, the aux bus will be set to an invalid value on the AudioObject so no reverb will be applied to events posted on it.
    /// Usage: In most cases you will want to leave this value set to true so the environments center point will act like a source. If your environment's own origin is far outside any emitters it won't contain you may want to set this value to false, so all audio generated within the environment uses the same aux send configuration, otherwise this will take priority when sending to the aux bus. Audio objects positioned in the environment (as children) will send to the aux bus regardless of this setting.
    /// </summary>
    public virtual bool sendOwnObjectToAuxBus => setAuxBusOnOwnObject;
    public virtual bool sendContainedObjectsToAuxBus => true;

    public void CopyFrom(AudioEnvironment other)
    {
      zone                 = other.zone;
      rollOffDistance      = other.rollOffDistance;
      auxBus               = other.auxBus;
      auxBusSendAmount     = other.auxBusSendAmount;
      setAuxBusOnOwnObject = other.setAuxBusOnOwnObject;
      ignorePriority       = other.ignorePriority;
      priority             = other.priority;

      playerEnterEvents = other.playerEnterEvents;
      rtpcsToSet        = other.rtpcsToSet;
      rtpcs             = other.rtpcs;
      playerEnterState  = other.playerEnterState;
      playerExitState   = other.playerExitState;
      stateSetBehaviour = other.stateSetBehaviour;
    }


    [Header("Spatial Information")]
    [AudioListenerSelection(leaveDefaultAsNull = false)]
    public AudioListenerAsset listener;

    public AudioObject ownAudioObject { get; private set; }

    public Bounds bounds => _bounds;


    /// <summary>
    /// Describes:The zone that will be used to define the spatial bounds for this environment. If left blank it will auto-detect a zone on the same GameObject as this script.<para />
    /// Usage: Leave this value null to use a zone attached to this gameObject.
    /// </summary>
    [Tooltip("The Zone that will be used to define the spatial bounds for this environment. If left blank it will auto-detect a zone on the same GameObject as this script.")]
    [SerializeField] protected ZoneBase zone;

    private bool hasZone;

    /// <summary>
    /// Returns true if the player's listener object is inside the environment and also inside the boundary. Inside the bound and inside the zone have one discrepancy - points inside the bounds will get distances relative to the boundary (if roll off distances are valid) but points inside the zone won't (because they're inside the zone!).
    /// </summary>
    public bool isListenerInsideZone { get; private set; }
    public bool isListenerInsideBounds { get; private set; }
    private bool wasListenerInsideZone;
    private bool wasListenerInsideBounds;
    public bool listenerJustEnteredZone => isListenerInsideZone && wasListenerInsideZone == false;
    public bool listenerJustLeftZone => isListenerInsideZone == false && wasListenerInsideZone;
    public bool listenerJustEnteredBounds => isListenerInsideBounds && wasListenerInsideBounds == false;
    public bool listenerJustLeftBounds => isListenerInsideBounds == false && wasListenerInsideBounds;
    /// <summary>
    /// Accessible only when isListenerInsideEnvironment or roll off distance are valid. Will give a nearby point outside the environment (where using spatial tests, thi will be the player's own position).
    /// </summary>
    public Vector3 listenerClosestPointOnZone { get; private set; }
    /// <summary>
    /// Value 0-1 where 0 is outside the environment and 1 is deep fully inside.
    /// </summary>
    public float listenerRollOffAmount { get; private set; }

    public float relevanceToPlayer { get; set; }

    [HeaderAttribute("Aux Bus Settings")]
    [SerializeField] private AuxBus auxBus;

    [Tooltip("If an audio object is in two environments with the same priority, the aux sends on that audio object to those environments will behave as if they were not overlapping. If they are different, the lower priority environment's send will fade out as the higher priority environment's send fades in (using the roll off distance).")]
    public int priority;
    [Tooltip("When ignore priority is set to true, this environment will always cause audio objects within or near it to send to the aux bus specified - it will not be prioritised against other environments.")]
    [Header("Priorities")]
    public bool ignorePriority = true;
    
    [Tooltip(
      "Should the environment set the aux bus specified on the audio object created for itself? This will allow events posted from this environment to get reverb sends from the aux bus.")]
    [SerializeField] private bool setAuxBusOnOwnObject = true;

    [InspectorNote("N.B. 3D positioned sounds won't work properly here. Use this for 2D ambiences and instead position spots inside this environment for full 3D behaviour.")]
    [Header("Play Events")]
    [SerializeField] private AK.Wwise.Event[] playerEnterEvents = null;
    [SerializeField, HideInInspector] private SetRTPC.Data[]  rtpcsToSet               = null;

    [Header("Game Syncs - RTPCs")]
    [SerializeField]              private SetRTPC.DataList    rtpcs;
    [Header("Game Syncs - States")]
    [SerializeField] private AK.Wwise.State playerEnterState;
    [SerializeField] private AK.Wwise.State playerExitState;
    [SerializeField] private StateSetBehaviour stateSetBehaviour;

    private Bounds _bounds;
    private bool playerEnterStateSet;
    private bool playerExitStateSet;

    public readonly List<AudioObject> containedObjects = new List<AudioObject>(AudioEnvironment.MaxContainedObjects);

    // contained object rtpcs will be the object's rtpc type (same as us); set of rtpcs at their raw calculated value which will be recalculated per listener update based on distance to boundary
    private SetRTPCArray       localSetRtpc;
    private readonly List<SetRTPCArray> containedObjectSetRtpcArrays = new List<SetRTPCArray>(AudioEnvironment.MaxContainedObjects);
    
    // handling adjacent environments sending tot the same aux bus
    private readonly List<AudioEnvironment> adjacentEnvironments = new List<AudioEnvironment>(AudioEnvironment.MaxAdjacentEnvironments);
    private readonly HashSet<int> adjacentEnvironmentsHashSet = new HashSet<int>(); // used for checking adjacene environment applications 

    // owned environment events controlling distances to self - provided for common sources inside environments so they can be positioned outside but communicate environment intensity
    private AudioEvent[]   ownedEvents;
    private Vector3[]                   ownedEventPositions;

    // spatial test data
    private TransformAccessArray        containedObjectTransforms;
    private NativeList<float3>          containedObjectPositions;
    private NativeList<float3>          containedObjectClosestPositionsOnShape;
    private NativeList<float>           containedObjectDistancesToSurface;
    private NativeArray<float3>         containedObjectPositionsArray;
    private NativeArray<float3>         containedObjectClosestPositionsOnShapeArray;
    private NativeArray<float>          containedObjectDistancesToSurfaceArray;

    private TransformsToPositionsJob                 transformsToPositionsJob;
    private List<CuboidSpatialTestPointsJob> cuboidJobs = new List<CuboidSpatialTestPointsJob>(1);
    private List<PolygonSpatialTestPointsJob> polygonJobs = new List<PolygonSpatialTestPointsJob>(1);

    public event Action<IPlayAudioInEditMode> dataChanged;
    public event Action<IPlayAudioInEditMode> deleted;
    
    public int adjacentEnvironmentCount => adjacentEnvironments.Count;

    public AudioEnvironment GetAdjacentEnvironment(int index) => adjacentEnvironments[index];

    public void AddAdjacentEnvironment(AudioEnvironment environmentToAdd)
    {
      adjacentEnvironments.Add(environmentToAdd);
      adjacentEnvironmentsHashSet.Add(environmentToAdd.ownAudioObject.gameObjectInstanceID);
    }

    public void RemoveAdjacentEnvironment(AudioEnvironment environmentToRemove)
    {
      if (adjacentEnvironments.Remove(environmentToRemove))
      {
        adjacentEnvironmentsHashSet.Remove(environmentToRemove.ownAudioObject.gameObjectInstanceID);
      }
    }

    public void RemoveAllAdjacentEnvironments()
    {
      adjacentEnvironments.Clear();
      adjacentEnvironmentsHashSet.Clear();
    }

    public bool IsObjectOwnedByAdjacentEnvironment(AudioObject audioObject)
    {
      return adjacentEnvironmentsHashSet.Contains(audioObject.gameObjectInstanceID);
    }

    private void RequestAdjacentEnvironmentAuxSendUpdates()
    {
      var count = adjacentEnvironmentCount;
      for (int i = 0; i < count; i++)
      {
        adjacentEnvironments[i].ownAudioObject.RequestAuxSendUpdate();
      }
    }

    public bool AddAudioObject(AudioObject audioObject)
    {
      var haveAdded = false;
      // Contained objects can grow past MaxContainedObjects: a full list doubles its capacity (16
      // becomes 32), and ExpandMaxContainedObjectCount rounds that up to a power of two before it
      // resizes every parallel container.
      if (containedObjects.Count == containedObjects.Capacity)
      {
        ExpandMaxContainedObjectCount(containedObjects.Capacity * 2);
      }

      // The capacity check still matters after the expansion, because the expansion can throw.
      // Duplicates, the environment's own object and objects owned by adjacent environments are
      // refused, and the caller sees false.
      if (containedObjects.Count < containedObjects.Capacity &&
          !containedObjects.Contains(audioObject) && 
          audioObject != ownAudioObject && 
          IsObjectOwnedByAdjacentEnvironment(audioObject) == false)
      {
        haveAdded = true;
        // containedObjects, the transform array and the three native lists are parallel and must
        // keep the same index for each object. The jobs write results by index and
        // UpdateContainedAudioObjects reads them with IndexOf.
        containedObjects.Add(audioObject);
        containedObjectTransforms.Add(audioObject.gameObject.transform);
        containedObjectPositions.Add(audioObject.position);
        containedObjectClosestPositionsOnShape.Add(audioObject.position);
        // float.MaxValue stands in until the first job writes a real distance. A read before then
        // gives 1 - Clamp01(huge / rollOffDistance) = 0, so there is no local send.
        containedObjectDistancesToSurface.Add(float.MaxValue);

        // Adding to a NativeList can reallocate it, so the array views are taken again after every
        // add. CacheShapeJobs then rebuilds the jobs, which still hold the old views.
        containedObjectPositionsArray                = containedObjectPositions.AsArray();
        containedObjectClosestPositionsOnShapeArray  = containedObjectClosestPositionsOnShape.AsArray();
        containedObjectDistancesToSurfaceArray       = containedObjectDistancesToSurface.AsArray();

        // add an rtpc value to the list for this object
        var rtpcsForObject = containedObjectSetRtpcArrays.Find(rtpc => rtpc.audioObject == null);
        rtpcsForObject.audioObject = audioObject;

        // Without roll off there is no distance fade, so full values are set once here rather than
        // interpolated each update.
        if (!hasRollOff)
        {
          rtpcsForObject.SetValues();
        }

        OnAudioObjectAdded(audioObject);
        CacheShapeJobs();
      }

      return haveAdded;
    }

    public void RemoveAudioObject(AudioObject audioObject)
    {
      int removeIndex = containedObjects.IndexOf(audioObject);

      if (removeIndex > -1)
      {
        // This is a swap-back removal, the same as the native lists below it, so all the parallel
        // containers keep matching indices. The order of containedObjects is not kept.
        containedObjects.Swap(removeIndex, containedObjects.Count - 1);
        containedObjects.RemoveAt(containedObjects.Count - 1);
      
        containedObjectTransforms.RemoveAtSwapBack(removeIndex);
        containedObjectPositions.RemoveAtSwapBack(removeIndex);
        containedObjectClosestPositionsOnShape.RemoveAtSwapBack(removeIndex);
        containedObjectDistancesToSurface.RemoveAtSwapBack(removeIndex);
        // Removal changes the list length, so the array views are taken again. CacheShapeJobs is
        // not called here, because ScheduleContainmentJobs rebinds the arrays on every schedule.
        containedObjectPositionsArray               = containedObjectPositions.AsArray();
        containedObjectClosestPositionsOnShapeArray = containedObjectClosestPositionsOnShape.AsArray();
        containedObjectDistancesToSurfaceArray      = containedObjectDistancesToSurface.AsArray();

        // remove rtpc value for this object
        var rtpcsForObject = containedObjectSetRtpcArrays.Find(rtpc => rtpc.audioObject == audioObject);
        // The object's values are reverted before its slot is freed for reuse, so the object does
        // not keep this environment's RTPCs.
        rtpcsForObject.RevertValues();
        rtpcsForObject.audioObject = null;

        OnAudioObjectRemoved(audioObject);
      }
    }

    protected virtual void OnAudioObjectAdded(AudioObject audioObject)
    {
    }

    protected virtual void OnAudioObjectRemoved(AudioObject audioObject)
    {
    }

    protected virtual void ExpandMaxContainedObjectCount(int newCapacity)
    {
      var oldCapacity = containedObjects.Capacity;

      // A request to shrink or keep the same size throws. Native storage and the RTPC pool only
      // ever grow here.
      if (newCapacity <= oldCapacity)
      {
        throw new ArgumentException("newCapacity cannot be smaller than or equal to the old capacity when resizing max contained objects on an AudioEnvironment.");
      }

      // With an old capacity of 16 and a request for 20, the new capacity is 32, and 16 new RTPC
      // slots are added to the pool.
      newCapacity = Mathf.NextPowerOfTwo(newCapacity);
      var numAdditions = newCapacity - oldCapacity;

      containedObjects.Capacity                   = newCapacity;
      containedObjectTransforms.capacity          = newCapacity;
      containedObjectPositions.SetCapacity(newCapacity);
      containedObjectClosestPositionsOnShape.SetCapacity(newCapacity);
      containedObjectDistancesToSurface.SetCapacity(newCapacity);

      // The local copy keeps the field read out of the loop. Every new slot is built from the same
      // RTPC list.
      var rtpcs = this.rtpcs;

      for (int i = 0; i < numAdditions; i++)
      {
        containedObjectSetRtpcArrays.Add(new SetRTPCArray(rtpcs));
      }
    }

    /// <summary>
    /// One job is built per shape in the zone. Each job writes into the shared result arrays, so
    /// shapes scheduled later overwrite results from earlier ones. Any shape type other than cuboid
    /// or polygon is only logged, and it adds nothing to containment.
    /// </summary>
    private void CacheShapeJobs()
    {
      cuboidJobs.Clear();
      polygonJobs.Clear();

      if (zone)
      {
        foreach (var shape in zone.shapeCollection.shapes)
        {
          if (shape is ShapeCuboid)
          {
            var cuboid = shape as ShapeCuboid;
            var job = new CuboidSpatialTestPointsJob
            {
              positions          = containedObjectPositionsArray,
              closestPoints      = containedObjectClosestPositionsOnShapeArray,
              distancesToSurface = containedObjectDistancesToSurfaceArray
            };
            cuboid.FillOutSpatialTestJob(ref job);
            cuboidJobs.Add(job);
          }
          else if (shape is ShapePolygon)
          {
            var polygon = shape as ShapePolygon;
            var job = new PolygonSpatialTestPointsJob()
            {
              positions = containedObjectPositionsArray,
              closestPoints = containedObjectClosestPositionsOnShapeArray,
              distancesToSurface = containedObjectDistancesToSurfaceArray
            };
            polygon.FillOutSpatialTestJob(ref job);
            polygonJobs.Add(job);
          }
          else
          {
            Debug.LogError($"AudioEnvironment using Shape Type {shape.GetType().Name} that does not support burst jobified containment", this);
          }
        }
      }
    }

    /// <summary>
    /// Quick containment test to validate whether or not an arbitrary position is within the boundaries of this environment's zone.
    /// If overriding this function, you will need to handle parenting/ownerships yourself in ShouldSendToAuxBus to ensure child objects
    /// of the environment (e.g. spots) send to the reverb.
    /// </summary>
    /// <param name="position">Worldspace position to test</param>
    /// <returns>True if inside, False if outside</returns>
    public bool ContainsPosition(Vector3 position)
    {
      // With no zone, every position counts as inside.
      return !hasZone || zone.IsInside(position);
    }

    /// <summary>
    /// An expensive containment test to inspect how far an arbitrary point is from the edge of the environment.
    /// </summary>
    /// <param name="position">World position to test</param>
    /// <returns>Distance from this point to the edge of the zone</returns>
    public float DistanceToBoundary(Vector3 position)
    {
      // With no zone the distance is always 0, which gives full roll off (1 - 0 / d = 1).
      if (!hasZone)
      {
        return 0f;
      }

      var closestPoint = zone.GetClosestPoint(position);
      return Vector3.Distance(position, closestPoint);
    }

    private void Awake()
    {
      // if a zone hasn't been assigned, find one on this object
      if (!zone)
      {
        zone = GetComponent<ZoneBase>();
      }
      // hasZone caches this null check so the per-frame paths skip Unity's overloaded null
      // comparison. It is only refreshed in Awake.
      hasZone = zone != null;

      auxBusIsValid = auxBus != null && auxBus.IsValid();

      ownedEvents = GetComponentsInChildren<AudioEvent>();
      ownedEventPositions = new Vector3[ownedEvents.Length];
      for (int i = 0; i < ownedEvents.Length; i++)
      {
        ownedEventPositions[i] = ownedEvents[i].transform.position;
      }

      // Native containers left over from an earlier Awake, such as an edit-mode re-enable, are
      // disposed before they are allocated again, so Persistent memory is not leaked.
      containedObjectTransforms = new TransformAccessArray(MaxContainedObjects);
      if (containedObjectPositions.IsCreated)
      {
        containedObjectPositions.Dispose();
      }

      containedObjectPositions = new NativeList<float3>(MaxContainedObjects, Allocator.Persistent);
      containedObjectPositionsArray = containedObjectPositions.AsArray();
      if (containedObjectClosestPositionsOnShape.IsCreated)
      {
        containedObjectClosestPositionsOnShape.Dispose();
      }

      containedObjectClosestPositionsOnShape = new NativeList<float3>(MaxContainedObjects, Allocator.Persistent);
      containedObjectClosestPositionsOnShapeArray = containedObjectClosestPositionsOnShape.AsArray();
      if (containedObjectDistancesToSurface.IsCreated)
      {
        containedObjectDistancesToSurface.Dispose();
      }

      containedObjectDistancesToSurface = new NativeList<float>(MaxContainedObjects, Allocator.Persistent);
      containedObjectDistancesToSurfaceArray = containedObjectDistancesToSurface.AsArray();
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnBoundsUpdated()
    {
    }
 
    private void UpdateBounds()
    {
      // With no zone, the bounds are a cube centred on the transform with sides of
      // rollOffDistance.
      _bounds = new Bounds(transform.position, Vector3.one * rollOffDistance);
      if (hasZone)
      {
        // The bounds start at the zone centre with zero size, so the result is exactly the union
        // of the shapes' bounds. Expand adds rollOffDistance on each side; for example, a roll off
        // of 3 grows each axis by 6.
        _bounds = new Bounds(zone.Center(), Vector3.zero);
        for (int i = 0; i < zone.shapeCollection.shapes.Count; i++)
        {
          var shape = zone.shapeCollection.shapes[i];
          _bounds.Encapsulate(shape.GetWorldSpaceBounds());
        }

        _bounds.Expand(rollOffDistance * 2f);
      }

      OnBoundsUpdated();
    }

    private void UpdateRtpcSetters()
    {
      if (ownAudioObject != null)
      {
        // Values from the old setter are reverted before it is replaced, so they are not left
        // applied on the Wwise object.
        if (localSetRtpc != null && localSetRtpc.hasGameObject)
        {
          localSetRtpc.RevertValues();
        }

        localSetRtpc = new SetRTPCArray(this.rtpcs);
        localSetRtpc.audioObject = ownAudioObject;

        for (int i = 0; i < containedObjectSetRtpcArrays.Count; i++)
        {
          if (containedObjectSetRtpcArrays[i].hasGameObject)
          {
            containedObjectSetRtpcArrays[i].RevertValues();
          }
        }

        containedObjectSetRtpcArrays.Clear();

        var rtpcs = this.rtpcs;
        // The pool is refilled to the list's capacity, not its count, so every possible contained
        // object has a slot ready for AddAudioObject.
        for (int i = 0; i < containedObjectSetRtpcArrays.Capacity; i++)
        {
          var newRtpcArray = new SetRTPCArray(rtpcs);
          containedObjectSetRtpcArrays.Add(newRtpcArray);
        }
      }
    }

    private void Initialise()
    {
      // Both OnEnable and Start call this method. Because of this guard, only the first call
      // registers the environment.
      if (ownAudioObject != null)
      {
        return;
      }

      // Bounds are set before registration, so the managers never see an environment whose bounds
      // are still default.
      UpdateBounds();

      ownAudioObject = AudioObjectManager.Register(gameObject);

      UpdateRtpcSetters();
      AudioEnvironmentManager.Register(this);
      if (sendOwnObjectToAuxBus)
      {
        ownAudioObject.TryAddEnvironmentWithoutSpatialTest(this);
      }

      CacheShapeJobs();
    }

    private void OnEnable()
    {
      Initialise();
    }

    private void Start()
    {
      Initialise();
      OnStart();
    }

    protected virtual void OnUpdateSpatialTests(UpdateInfo updateInfo)
    {

    }

    /// <summary>
    /// Tests the zonal containment for the player listener; these values are then used by <see cref="UpdateGameSyncs"/>.
    /// </summary>
    public void UpdateSpatialTests(UpdateInfo updateInfo)
    {
      // update spatial containment properties
      if (hasZone)
      {
        var listenerWorldPosition = updateInfo.listenerWorldPosition;

        // The previous state is copied before the new test, so the "just entered" and "just left"
        // properties compare against the last update.
        wasListenerInsideBounds = isListenerInsideBounds;
        wasListenerInsideZone   = isListenerInsideZone;
        // The cheap AABB test runs first. The exact zone test runs only inside the bounds.
        isListenerInsideBounds = bounds.Contains(listenerWorldPosition);

        isListenerInsideZone    = false;
        listenerRollOffAmount   = 0f;
        if (isListenerInsideBounds)
        {
          isListenerInsideZone = zone.IsInside(listenerWorldPosition);
          listenerClosestPointOnZone = listenerWorldPosition;

          // Inside the zone the amount is full. Inside the bounds but outside the zone with no
          // roll off, it stays 0.
          listenerRollOffAmount = isListenerInsideZone ? 1f : 0f;
          if (isListenerInsideZone == false && hasRollOff)
          {
            // find the closest point outside the environment, for contained objects to find a spot just outside the environment
            listenerClosestPointOnZone = zone.GetClosestPoint(listenerWorldPosition);

            var distanceBetweenPlayerAndBoundary = DistanceToBoundary(listenerWorldPosition);
            // With a roll off of 4 and the listener 1 from the boundary, the amount is 1 - 0.25 =
            // 0.75. At 4 or more it is 0.
            listenerRollOffAmount = 1f - Mathf.Clamp01(distanceBetweenPlayerAndBoundary / rollOffDistance);
          }
        }

        relevanceToPlayer = 1f;
      }

      OnUpdateSpatialTests(updateInfo);
    }



    /// <summary>
    /// This function, along with <see cref="UpdateSpatialTests"/>, runs once per PostEventTrackerJob. 
    /// It can also be invoked independently of job state, as it only deals with posting events, RPTCs and States to the game engine directly. 
    /// </summary>
    public void UpdateGameSyncs()
    {
      // The order matters. Entry events fire before the RTPC updates, and the exit handling below
      // reverts values before the global values are set or reverted at the end.
      if (listenerJustEnteredBounds)
      {
        // post entry events
        for (int i = 0; i < playerEnterEvents.Length; i++)
        {
          AudioEventInterface.PostEvent(playerEnterEvents[i], ownAudioObject, AudioEventInterface.DebugFlags.Persist);
        }
      }

      // This is the fade band between the zone and the expanded bounds. Aux sends are re-requested
      // so that they follow the interpolated values.
      if (isListenerInsideBounds && !isListenerInsideZone && hasRollOff)
      {
        // environment protrudes into zone, apply rtpcs
        if (ignorePriority)
        {
          localSetRtpc.InterpolateValues(listenerRollOffAmount);
        }
        else
        {
          localSetRtpc.InterpolateValuesWithPriority(listenerRollOffAmount*relevanceToPlayer, priority, listenerRollOffAmount);
        }
        ownAudioObject.RequestAuxSendUpdate();
        RequestAdjacentEnvironmentAuxSendUpdates();
      }

      if (listenerJustEnteredZone)
      {
        if (ignorePriority)
        {
          localSetRtpc.SetValues();
        }
        else
        {
          localSetRtpc.SetValuesWithPriority(priority, listenerRollOffAmount);
        }
        ownAudioObject.RequestAuxSendUpdate();
        RequestAdjacentEnvironmentAuxSendUpdates();

        // With SetOnlyOnce, the flag stops later entries from setting the state again.
        // Deinitialise clears it.
        if (stateSetBehaviour == StateSetBehaviour.SetEveryTime || playerEnterStateSet == false)
        {
          playerEnterState.SetValue();
          playerEnterStateSet = true;
        }
      }

      // Inside the zone with priority in use, values are reaffirmed every update so that
      // environments of lower priority cannot override them.
      if (isListenerInsideZone && !ignorePriority)
      {
        // While we're inside the boundary, reaffirm our RTPCs to ensure no objects outside the environment affect them
        // within our environments,
        // local reaffirm takes care of contained objects affecting our environment.
        localSetRtpc.InterpolateLocalValues(relevanceToPlayer * listenerRollOffAmount); 
        // global reaffirm takes care of other environments affecting our relevance level.
        localSetRtpc.InterpolateGlobalValuesWithPriority(listenerRollOffAmount, priority, listenerRollOffAmount);
      }

      if (listenerJustLeftZone)
      {
        localSetRtpc.RevertValues();

        ownAudioObject.RequestAuxSendUpdate();
        RequestAdjacentEnvironmentAuxSendUpdates();

        if (!isListenerInsideZone && wasListenerInsideZone)
        {
          if (stateSetBehaviour == StateSetBehaviour.SetEveryTime || playerExitStateSet == false)
          {
            playerExitState.SetValue();
            playerExitStateSet = true;
          }
        }

      }

      // Entry events are stopped only when the listener leaves the bounds, not the zone, so they
      // keep playing through the roll off band.
      if (listenerJustLeftBounds)
      {
        if (hasRollOff)
        {
          localSetRtpc.RevertValues();
          ownAudioObject.RequestAuxSendUpdate();
          RequestAdjacentEnvironmentAuxSendUpdates();
        }
        for (int i = 0; i < playerEnterEvents.Length; i++)
        {
          AudioEventInterface.StopEvent(playerEnterEvents[i], ownAudioObject, 0);
        }
      }

      // Global values are handled on every path: held inside the zone, faded in the band, and
      // reverted outside.
      if (isListenerInsideZone)
      {
        // reaffirm that you're inside the boundary by keeping global values up when other objects try and according to priority
        if (ignorePriority)
        {
          localSetRtpc.SetGlobalValues();
        }
        else
        {
          localSetRtpc.SetGlobalValuesWithPriority(priority, relevanceToPlayer);
        }
      }
      else if(isListenerInsideBounds)
      {
        localSetRtpc.InterpolateGlobalValues(listenerRollOffAmount);
      }
      else
      {
        localSetRtpc.RevertGlobalValues();
      }
    }

    public JobHandle ScheduleContainmentJobs(JobHandle dependency = new JobHandle())
    {
      transformsToPositionsJob.positions = containedObjectPositionsArray;
      // Positions are read from the transforms first. Each shape job then chains on the previous
      // handle, because they all write the same arrays.
      var handle = transformsToPositionsJob.ScheduleReadOnly(containedObjectTransforms, 32, dependency);

      for (int i = 0; i < cuboidJobs.Count; i++)
      {
        var job = cuboidJobs[i];
        // The arrays are rebound on each schedule, because add and remove calls take new views of
        // lists that may have been reallocated.
        job.positions          = containedObjectPositionsArray;
        job.closestPoints      = containedObjectClosestPositionsOnShapeArray;
        job.distancesToSurface = containedObjectDistancesToSurfaceArray;

        handle = job.Schedule(containedObjectTransforms.length, 32, handle);
      }

      for (int i = 0; i < polygonJobs.Count; i++)
      {
        var job = polygonJobs[i];
        job.positions          = containedObjectPositionsArray;
        job.closestPoints      = containedObjectClosestPositionsOnShapeArray;
        job.distancesToSurface = containedObjectDistancesToSurfaceArray;

        handle = job.Schedule(containedObjectTransforms.length, 32, handle);
      }

      return handle;
    }

    public void UpdateContainedAudioObjects()
    {
      // update containment rtpcs

      if (hasRollOff)
      {
        var count = containedObjectSetRtpcArrays.Count;
        for (int i = 0; i < count; i++)
        {
          var rtpc = containedObjectSetRtpcArrays[i];
          if (rtpc.hasGameObject && IsObjectOwnedByAdjacentEnvironment(rtpc.audioObject) == false)
          {
            // A destroyed object aborts the whole pass, so the remaining objects are skipped for
            // this update.
            if (UnityUtils.GameObjectHasBeenDestroyed(rtpc.audioObject.gameObject))
            {
              DebugManager.PostErrorDialog("Audio Error - On Reload?", "UpdateContainedAudioObjects is accessing deleted object.", "ok");
              return;
            }

            float distanceToEnvironmentSurface;

            // fetch immediately produced spatial test result from job;
            int index = containedObjects.IndexOf(rtpc.audioObject);

            if (index >= 0 && index < containedObjectDistancesToSurface.Length)
            {
              distanceToEnvironmentSurface = containedObjectDistancesToSurface[index];
            }
            else
            {
              // if array accessor is invalid, do on the fly distance calculation
              distanceToEnvironmentSurface = DistanceToBoundary(rtpc.audioObject.gameObject.transform.position);
            }

            var rolloff = 1f - Mathf.Clamp01(distanceToEnvironmentSurface / rollOffDistance);
            rtpc.InterpolateLocalValues(rolloff);
          }
        }
      }
    }

    public void UpdateOwnedEvents()
    {
      if (listenerJustEnteredBounds)
      {
        for (int i = 0; i < ownedEvents.Length; i++)
        {
          ownedEvents[i].PostStartEvent();
        }
      }

      if (listenerJustLeftBounds)
      {
        for (int i = 0; i < ownedEvents.Length; i++)
        {
          ownedEvents[i].PostStopEvent();
        }
      }

      if (isListenerInsideBounds && !isListenerInsideZone)
      {
        for (int i = 0; i < ownedEvents.Length; i++)
        {
          // Owned events move from the closest zone point toward their authored position as roll
          // off rises. At 0 they sit on the zone edge, and at 1 they are at their original spot.
          ownedEvents[i].transform.position = Vector3.Lerp(listenerClosestPointOnZone, ownedEventPositions[i], listenerRollOffAmount);
        }
      }
    }

    private void Deinitialise()
    {
      // if an environment is created-disabled this can get called twice
      if (ownAudioObject == null)
      {
        return;
      }

      if (isListenerInsideBounds)
      {
        // exiting environment
        for (int i = 0; i < playerEnterEvents.Length; i++)
        {
          AudioEventInterface.StopEvent(playerEnterEvents[i], ownAudioObject, 0);
        }

        for (int i = 0; i < ownedEvents.Length; i++)
        {
          ownedEvents[i].PostStopEvent();
        }
      }

      if (wasListenerInsideZone)
      {
        localSetRtpc.RevertValues();
      }

      AudioEnvironmentManager.Unregister(this);
      AudioObjectManager.Unregister(gameObject);
      ownAudioObject = null;
      for (int i = 0; i < containedObjectSetRtpcArrays.Count; i++)
      {
        if (containedObjectSetRtpcArrays[i].hasGameObject)
        {
          containedObjectSetRtpcArrays[i].RevertValues();
        }
      }
      // The RTPC slot pool is emptied here. The next Initialise rebuilds it in UpdateRtpcSetters.
      containedObjectSetRtpcArrays.Clear();
      containedObjects.Clear();
      if (containedObjectTransforms.isCreated)
      {
        containedObjectTransforms.SetTransforms(new Transform[0]);
      }

      if (containedObjectPositions.IsCreated)
      {
        containedObjectPositions.Clear();
        containedObjectPositionsArray = containedObjectPositions.AsArray();
      }

      if (containedObjectClosestPositionsOnShape.IsCreated)
      {
        containedObjectClosestPositionsOnShape.Clear();
        containedObjectClosestPositionsOnShapeArray = containedObjectClosestPositionsOnShape.AsArray();
      }

      if (containedObjectDistancesToSurface.IsCreated)
      {
        containedObjectDistancesToSurface.Clear();
        containedObjectDistancesToSurfaceArray = containedObjectDistancesToSurface.AsArray();
      }

      playerEnterStateSet = false;
      playerExitStateSet  = false;

      isListenerInsideBounds  = false;
      isListenerInsideZone    = false;
      wasListenerInsideBounds = false;
      wasListenerInsideZone   = false;
    }

    private void OnDisable()
    {
      Deinitialise();
    }

    protected virtual void OnDestroyed()
    {
    }

    private void OnDestroy()
    {
      OnDestroyed();
      Deinitialise();
      if (containedObjectTransforms.isCreated)
      {
        containedObjectTransforms.Dispose();
      }

      if (containedObjectPositions.IsCreated)
      {
        containedObjectPositions.Dispose();
      }

      if (containedObjectClosestPositionsOnShape.IsCreated)
      {
        containedObjectClosestPositionsOnShape.Dispose();
      }

      if (containedObjectDistancesToSurface.IsCreated)
      {
        containedObjectDistancesToSurface.Dispose();
      }
    }

    public void OnBeforeSerialize()
    {
      // While the new list has data, the legacy array is dropped, so it is not serialized again.
      if (rtpcs != null && rtpcs.Count > 0)
        rtpcsToSet = null;
    }

    public void OnAfterDeserialize()
    {
      // Legacy data is moved into the new list only when that list is empty, so existing entries
      // are never duplicated.
      if (rtpcs.Count == 0 && rtpcsToSet.Length != 0)
      {
        foreach (var dataToMove in rtpcsToSet)
          rtpcs.Add(dataToMove);
        
      }
    }

    private bool playingInEditMode;

    void IPlayAudioInEditMode.Enable()
    {
      playingInEditMode = true;
      // Edit mode runs the full Unity lifecycle by hand, so Awake and Start are called directly.
      Awake();
      if (!zone.shapeCollection)
      {
        zone.InitShapeCollection();
      }
      Start();
    }

    void IPlayAudioInEditMode.Disable()
    {
      // OnDestroy disposes the native containers, so a later Enable must run Awake again before
      // the jobs are used.
      OnDestroy();
      playingInEditMode = false;
    }
  }
}
