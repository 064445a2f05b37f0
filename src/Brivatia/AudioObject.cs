/*
 * Wraps one pooled sound-engine object: its GameObject, cached transform, reference count, the
 * audio environments it sits in, its room stack and batched RTPC values. The environment list has
 * room for MaxEnvironments entries and is ordered by AudioEnvironmentComparer. When it is full, a
 * new environment gets in only by outranking the last, lowest-ranked entry, which is then evicted.
 * Each frame the owner calls Update, then the environment update and UpdateAuxSends when the dirty
 * flags ask for them, then CommitRtpcValues and ResetFlags, so flags set by one step are used by
 * the next. When RemoveRef brings the count to zero, Reset runs and the slot is free again.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using Bounds = UnityEngine.Bounds;
using Debug = UnityEngine.Debug;

namespace brivatia
{
    [System.Diagnostics.DebuggerDisplay("AudioObject ({_gameObject})")]
    public class AudioObject
    {
        /// <summary>
        /// Initial capacity of the environment lists; the add paths that compare Count against
        /// Capacity treat it as the limit.
        /// </summary>
        public static readonly int MaxEnvironments = 4;

        /// <summary>
        /// Number of registrations sharing this slot; zero means the slot is free in the pool.
        /// </summary>
        private uint _refCount;
        /// <summary>
        /// Passed to the RTPC accumulator as its size.
        /// </summary>
        private static readonly int MaxRTPCs = 16;

        private GameObject _gameObject;
        /// <summary>
        /// Set whenever the environments list changes and cleared at the start of Update, so it
        /// only lasts until the next Update.
        /// </summary>
        private bool environmentListChanged;
        /// <summary>
        /// Set by RequestAuxSendUpdate and cleared at the end of UpdateAuxSends.
        /// </summary>
        private bool auxSendUpdateRequested;
        /// <summary>
        /// Cleared both by TestAndUpdateEnvironments and by ResetFlags.
        /// </summary>
        private bool environmentUpdateRequested;
        /// <summary>
        /// Set by EnterRoom and LeaveRoom, and used and cleared by Update to push the room to the
        /// sound engine.
        /// </summary>
        private bool roomListChanged;

        /// <summary>
        /// Stays Invalid until SetFromAudioObjectHandle binds a handle; Reset invalidates it again.
        /// </summary>
        private Brivatia.AudioObjectHandle _handleId = Brivatia.AudioObjectHandle.Invalid;
        /// <summary>
        /// Sent to the sound engine together with position; Reset restores these defaults.
        /// </summary>
        private Vector3 _forward = Vector3.forward;
        private Vector3 _up = Vector3.up;

        //These need to be public.
        //By making them public, make it very clear these are changed, and are an input SOUND ENGINE.
        public readonly List<AudioEnvironment> environments = new List<AudioEnvironment>(MaxEnvironments);
        /// <summary>
        /// Environments forced in by TryAddEnvironmentWithoutSpatialTest; they skip the bounds test
        /// and count as inside their zone in UpdateAuxSends.
        /// </summary>
        public readonly List<AudioEnvironment> environmentsWithoutSpatialTest = new List<AudioEnvironment>(MaxEnvironments);

        /// <summary>
        /// Scratch list filled and cleared within each UpdateAuxSends call, holding one entry per
        /// distinct aux bus.
        /// </summary>
        private List<EnvironmentCrossfadeInfo> environmentCrossfadeInfos =
            new List<EnvironmentCrossfadeInfo>(MaxEnvironments);
        /// <summary>
        /// Rebuilt by UpdateAuxSends and handed to AkSoundEngine.SetGameObjectAuxSendValues.
        /// </summary>
        public AkAuxSendArray auxSends = new AkAuxSendArray();


        /// <summary>
        /// Shared comparer whose position and thisAudioObject must be set before each sort, as
        /// every path that sorts does first.
        /// </summary>
        private AudioEnvironmentComparer _comparer = new AudioEnvironmentComparer();
        /// <summary>
        /// Stack of entered room ids, so duplicates are possible; the last entry is the current
        /// room.
        /// </summary>
        private List<ulong> roomList = new List<ulong>( MaxEnvironments );
        private RTPCValueAccumulator rtpcValueAccumulator = new RTPCValueAccumulator(MaxRTPCs);

        public uint refCount => _refCount;

        /// <summary>
        /// Every assignment, including Reset's null, raises gameObjectChanged and caches the
        /// instance ID. The ID becomes 0 when the object is null or destroyed, following Unity's
        /// bool conversion.
        /// </summary>
        public GameObject gameObject
        {
            get => _gameObject;
            private set
            {
                _gameObject = value;
                gameObjectChanged = true;

                if (_gameObject)
                {
                    gameObjectInstanceID = _gameObject.GetInstanceID();
                }
                else
                {
                    gameObjectInstanceID = 0;
                }
            }
        }

        public int gameObjectInstanceID { get; private set; }
        public Vector3 position { get; private set; } = Vector3.zero;
        public bool gameObjectChanged { get; private set; }
        /// <summary>
        /// Starts true; Update clears it each frame, and UpdatePositionAndDirection sets it again
        /// when the transform has moved.
        /// </summary>
        public bool transformHasChanged { get; private set; } = true;
        public bool isInUse => _refCount != 0;
        public Brivatia.AudioObjectHandle handleId => _handleId;

        public AudioListener overrideListener { get; private set; }

        /// <summary>
        /// Does nothing for a free slot; negative factors are clamped, so -2 becomes 0.
        /// </summary>
        public void OverrideAttenuationScalingFactor(float scalingFactor)
        {
            if (isInUse)
            {
                AkSoundEngine.SetScalingFactor(gameObject, Mathf.Max(0,scalingFactor));
            }
        }

        /// <summary>
        /// AudioObjectManager skips environment updates for objects with this off; Reset restores
        /// true.
        /// </summary>
        public bool canBeContainedByEnvironments { get; set; } = true;

        /// <summary>
        /// True if the environment list changed since the last Update or someone asked for a
        /// resend.
        /// </summary>
        public bool auxSendsNeedUpdate => environmentListChanged || auxSendUpdateRequested;
        /// <summary>
        /// A new GameObject or a moved transform forces environment tests as well as an explicit
        /// request.
        /// </summary>
        public bool environmentsNeedUpdate => environmentUpdateRequested || gameObjectChanged || transformHasChanged;

        public void RequestAuxSendUpdate() => auxSendUpdateRequested = true;
        public void RequestEnvironmentUpdate() => environmentUpdateRequested = true;


        /// <summary>
        /// Adds an environment with no bounds check and records it in both lists; an environment
        /// already held is ignored.
        /// </summary>
        public void TryAddEnvironmentWithoutSpatialTest(AudioEnvironment environment)
        {
            // The comparer must see the current position before InsertionSort runs.
            _comparer.position = position;
            _comparer.thisAudioObject = this;

            if (environments.Contains(environment))
            {
                return;
            }

            // While there is room, the environment goes in at the end and a sort gives it its
            // rank.
            if (environments.Count < environments.Capacity)
            {
                environments.Add(environment);
                environmentsWithoutSpatialTest.Add(environment);
                environments.InsertionSort(_comparer);
                environmentListChanged = true;
            }
            else if (AudioEnvironmentComparer.CompareEnvironments(environments[environments.Count - 1], environment,
                         position,
                         this) ==
                     1) //if x precedes y
            {
                // The evicted environment is told to drop this object and is removed from the
                // forced list, keeping both lists and the environment's own set in step.
                AudioEnvironment evicted = environments[environments.Count - 1];
                evicted.RemoveAudioObject(this);
                environmentsWithoutSpatialTest.Remove(evicted);
                environments[environments.Count - 1] = environment;
                environmentsWithoutSpatialTest.Add(environment);
                environments.InsertionSort(_comparer);
                environmentListChanged = true;
            }
        }

        /// <summary>
        /// Drops the environment from both lists without calling RemoveAudioObject on it;
        /// AudioObjectManager.RemoveAudioEnvironment calls this for every pooled slot.
        /// </summary>
        public void RemoveEnvironment(AudioEnvironment audioEnvironment)
        {
            if (environments.Contains(audioEnvironment))
            {
                environments.Remove(audioEnvironment);
            }
            if (environmentsWithoutSpatialTest.Contains(audioEnvironment))
            {
                environmentsWithoutSpatialTest.Remove(audioEnvironment);
            }
        }

        /// <summary>
        /// Updates one environment against the current position. Environments with no valid aux bus
        /// are tracked by their containedObjects set, with no capacity check or sort. Ones with a
        /// valid bus go through the ranked, capped list.
        /// </summary>
        public void TestAndUpdateEnvironments(AudioEnvironment environmentToTest)
        {
            // Cleared first so the request counts as handled even on the early return below.
            environmentUpdateRequested = false;

            // Forced environments stay until they are evicted or removed; a bounds test must not
            // drop them.
            if (environmentsWithoutSpatialTest.Contains(environmentToTest))
            {
                return;
            }

            _comparer.position = position;
            _comparer.thisAudioObject = this;

            // Membership here is decided by the environment's own containedObjects, not by this
            // object's list.
            if (!environmentToTest.auxBusIsValid)
            {
                //add or remove object from environment based on whether it's in the environment

                bool insideBounds = environmentToTest.bounds.Contains(position);

                if (environmentToTest.containedObjects.Contains(this))
                {
                    if (!insideBounds)
                    {
                        environmentToTest.RemoveAudioObject(this);
                        environments.Remove(environmentToTest);
                        environmentListChanged = true;
                    }
                }
                else if (insideBounds)
                {
                    // The object is recorded only when the environment accepts it.
                    if (environmentToTest.AddAudioObject(this))
                    {
                        environments.Add(environmentToTest);
                        environmentListChanged = true;
                    }
                }
            }
            else
            {
                // Only environments with a valid bus compete for the ranked slots.
                if (environmentToTest.bounds.Contains(position))
                {
                    if (!environments.Contains(environmentToTest))
                    {
                        // Room left: the object joins if the environment accepts it, and the list
                        // is then re-sorted.
                        if (environments.Count < environments.Capacity)
                        {
                            if (environmentToTest.AddAudioObject(this))
                            {
                                environments.Add(environmentToTest);
                                environments.InsertionSort(_comparer);
                                environmentListChanged = true;
                            }
                        }
                        else if (AudioEnvironmentComparer.CompareEnvironments(
                                     environments[environments.Count - 1],
                                     environmentToTest, position,
                                     this) == 1)
                        {
                            // The environment's acceptance is checked before the old last entry is
                            // evicted, so a refusal leaves the list unchanged.
                            if (environmentToTest.AddAudioObject(this))
                            {
                                environments[environments.Count - 1].RemoveAudioObject(this);
                                environments[environments.Count - 1] = environmentToTest;

                                environments.InsertionSort(_comparer);
                                environmentListChanged = true;
                            }
                        }
                    }
                }
                else
                {
                    // Leaving the bounds removes the object from both sides of the link.
                    if (environments.Contains(environmentToTest))
                    {
                        environments.Remove(environmentToTest);
                        environmentToTest.RemoveAudioObject(this);
                        environmentListChanged = true;
                    }
                }
            }
        }

        //Since auxSendValues array needs to be set even when the object is not within any room,
        //this needs to be explicitly sorted at the end
        public void UpdateAuxSends()
        {
            // Skips the rebuild unless the transform moved, the environment list changed or a
            // resend was requested.
            if (!transformHasChanged && !auxSendsNeedUpdate)
            {
                return;
            }

            // Sends are rebuilt from scratch, so an environment that drops out simply gets no
            // entry.
            auxSends.Reset();

            for (var index = 0; index < environments.Count; index++)
            {
                AudioEnvironment environmentToTest = environments[index];
                // Null entries are reported in a dialog and skipped so the other environments
                // still get their sends.
                if (environmentToTest == null)
                {
                    DebugManager.PostErrorDialog("AudioEnvironment Error",
                        $"AudioEnvironment {index} is null");
                    continue;
                }

                if (!environmentToTest.sendContainedObjectsToAuxBus)
                {
                    //This is deliberate - setting the structure to default (0) so it doesn't get handled.
                    continue;
                }

                var info = new EnvironmentCrossfadeInfo(environmentToTest);
                // Forced environments count as inside even when ContainsPosition is false.
                info.isInsideZone = environmentToTest.ContainsPosition(position) ||
                                    environmentsWithoutSpatialTest.Contains(environmentToTest);

                // If the object is owned by an adjacent environment, the send is muted unless the
                // listener is inside, where it takes listenerRollOffAmount. Such entries also
                // survive beyond the roll-off distance below.
                bool ignoreInsideBounds = environmentToTest.IsObjectOwnedByAdjacentEnvironment(this);
                if (ignoreInsideBounds)
                {
                    info.sendValueMultiplier = 0.0f;

                    if (environmentToTest.isListenerInsideBounds)
                    {
                        info.sendValueMultiplier = environmentToTest.listenerRollOffAmount;
                    }
                }

                // Outside the zone the send fades linearly over rollOffDistance. For example, with
                // distance 4 and roll-off 10 the multiplier is 1 - 0.4 = 0.6; at distance 12 the
                // environment is skipped unless it is adjacent-owned.
                if (!info.isInsideZone)
                {
                    float dist = environmentToTest.DistanceToBoundary(position);
                    float rollOffDistance = environmentToTest.rollOffDistance;

                    if (dist <= rollOffDistance)
                    {
                        float value = 1.0f - Mathf.Clamp01(dist / rollOffDistance);

                        info.sendValueMultiplier = value;
                    }
                    else
                    {
                        if (!ignoreInsideBounds)
                        {
                            //This is deliberate - setting the structure to default (0) so it doesn't get handled.
                            continue;
                        }
                    }
                }

                // Only entries already collected are compared, so the result depends on the order
                // of environments. A higher-priority entry inside its zone mutes this one; one
                // outside leaves 1 minus its multiplier, so 0.6 becomes 0.4. When several qualify,
                // the last match in the list decides.
                if (environmentCrossfadeInfos.Count > 0)
                {
                    //For each other list item with higher prio that is inside bounds, set this multiplier to 0.0f
                    //or the 1-value of the inside bounds env.
                    //unless this thing is also ignorePriority.

                    for (var i = 0; i < environmentCrossfadeInfos.Count; i++)
                    {
                        EnvironmentCrossfadeInfo otherInfo = environmentCrossfadeInfos[i];

                        if (!otherInfo.ignorePriority && !info.ignorePriority && otherInfo.priority > info.priority)
                        {
                            if (otherInfo.isInsideZone)
                            {
                                info.sendValueMultiplier = 0.0f;
                            }
                            else
                            {
                                info.sendValueMultiplier = 1.0f - otherInfo.sendValueMultiplier;
                            }
                        }
                    }
                }


                //if there is already an element using this aux bus
                bool containsExistingElement = false;
                // Environments sharing an aux bus merge into one entry that keeps the larger
                // multiplier and the larger send amount.
                for (var j = 0; j < environmentCrossfadeInfos.Count; j++)
                {
                    EnvironmentCrossfadeInfo otherInfo = environmentCrossfadeInfos[j];

                    if (otherInfo.auxBusId == info.auxBusId)
                    {
                        otherInfo.sendValueMultiplier = Mathf.Max(otherInfo.sendValueMultiplier,
                            info.sendValueMultiplier);
                        otherInfo.sendAmount = Mathf.Max(otherInfo.sendAmount, info.sendAmount);
                        // The struct was copied out of the list, so it must be written back for
                        // the merge to stick.
                        environmentCrossfadeInfos[j] = otherInfo;
                        containsExistingElement = true;
                        break;
                    }
                }

                // Entries with a zero multiplier or bus id 0 are never added, so they also never
                // take part in later priority or merge checks.
                if (!containsExistingElement && info.sendValueMultiplier > 0f && info.auxBusId != 0)
                {
                    environmentCrossfadeInfos.Add(info);
                }
            }


            for (var i = 0; i < environmentCrossfadeInfos.Count; i++)
            {
                EnvironmentCrossfadeInfo info = environmentCrossfadeInfos[i];
                // The final send is multiplier times amount; for example, 0.6 × 0.5 gives 0.3.
                auxSends.Add(info.auxBusId, info.sendValueMultiplier * info.sendAmount);
            }

            environmentCrossfadeInfos.Clear();

            // The count is passed explicitly, so the engine receives the entries added during this
            // call.
            AkSoundEngine.SetGameObjectAuxSendValues(gameObject, auxSends, (uint)auxSends.Count());

            auxSendUpdateRequested = false;
        }

        /// <summary>
        /// Returns the most recently entered room still on the stack, or the outdoors id when none
        /// are left.
        /// </summary>
        public ulong currentRoomId
        {
            get
            {
                if (roomList.Count > 0)
                {
                    return roomList[roomList.Count - 1];
                }
                return AudioRoom.OutdoorsRoomId;
            }
        }

        public void EnterRoom(AudioRoom room)
        {
            roomList.Add(room.roomId);
            roomListChanged = true;
        }

        /// <summary>
        /// List.Remove drops the first matching id. Leaving without a portal only flags a change
        /// when no rooms remain: from [A, B], leaving A gives [B] with B still current and no push.
        /// </summary>
        public void LeaveRoom(AudioRoom room, bool viaPortal)
        {
            roomList.Remove(room.roomId);
            if (viaPortal || roomList.Count == 0)
            {
                roomListChanged = true;
            }

        }

        /// <summary>
        /// Values collect in the accumulator and reach the sound engine only through
        /// CommitRtpcValues.
        /// </summary>
        public void SetRtpcValue(uint rtpcId, float value)
        {
            rtpcValueAccumulator.SetRtpcValueMax(rtpcId, value);
        }

        public void SetRtpcValueWithPriority(uint rtpcId, float value, int priority)
        {
            rtpcValueAccumulator.SetRtpcValueWithPriority(rtpcId, value, priority, 1.0f);
        }

        public void CommitRtpcValues()
        {
            rtpcValueAccumulator.CommitRtpcValues();
        }

        /// <summary>
        /// Only the first binding of a free slot sets the GameObject and handle, forces a transform
        /// read and pushes the position. Later calls only add a reference.
        /// </summary>
        public void SetFromAudioObjectHandle(Brivatia.AudioObjectHandle audioObjectHandle)
        {
            var foundGameObject = Brivatia.AudioObjectManager.GetGameObject(audioObjectHandle);

            if (gameObject == null)
            {
                gameObject = foundGameObject;
                _handleId = audioObjectHandle;
                UpdatePositionAndDirection(true);
                Brivatia.AudioObjectManager.SetPositionAndRotation(_handleId, position, _forward, _up);


                // The accumulator needs the GameObject as its target before CommitRtpcValues runs.
                rtpcValueAccumulator.gameObject = gameObject;
            }

            AddRef();
        }

        public void AddRef()
        {
            ++_refCount;
        }

        public void RemoveRef()
        {
            // Reaching zero returns the slot to the pool through Reset.
            --_refCount;

            if (_refCount == 0)
            {
                Reset();
            }
        }

        /// <summary>
        /// Unlinks the object from every environment before clearing the lists, so no environment
        /// keeps a reference to a freed slot.
        /// </summary>
        public void Reset()
        {
            for (var index = 0; index < environments.Count; index++)
            {
                AudioEnvironment environment = environments[index];
                environment.RemoveAudioObject(this);
            }

            environments.Clear();
            environmentsWithoutSpatialTest.Clear();
            roomList.Clear();

            // This call uses the handle, so it must come before Invalidate.
            Brivatia.AudioPropagationManager.RemoveAudioObjectFromSceneTesting(_handleId);

            _handleId.Invalidate();
            // Goes through the property setter, so gameObjectChanged is raised and the cached
            // instance ID becomes 0.
            gameObject = null;
            position = Vector3.zero;
            _forward = Vector3.forward;
            _up = Vector3.up;

            overrideListener = null;

            canBeContainedByEnvironments = true;
        }

        public void Update()
        {
            // A missing or destroyed GameObject leaves the slot idle, with all flags as they were.
            if (!gameObject)
            {
                return;
            }

            // Both flags are cleared here so they describe only this frame's changes; the
            // environment and aux-send steps that follow in the manager set and read them.
            transformHasChanged = false;

            environmentListChanged = false;


            UpdatePositionAndDirection();
            if (transformHasChanged)
            {
                // The position is pushed to the lower manager only on frames where it moved.
                Brivatia.AudioObjectManager.SetPositionAndRotation(handleId, position, _forward, _up);
            }

            if (roomListChanged)
            {
                // The engine gets the top of the room stack, and only after an enter or a counted
                // leave.
                AudioVerifier.Check = AkSoundEngine.SetGameObjectInRoom(gameObject, currentRoomId);
                roomListChanged = false;
            }
        }

        /// <summary>
        /// Called last in the manager's per-object frame, after environments and sends have used
        /// these flags.
        /// </summary>
        public void ResetFlags()
        {
            gameObjectChanged = false;

            environmentUpdateRequested = false;
        }

        /// <summary>
        /// Relies on Transform.hasChanged and clears it, so other code reading that flag on the
        /// same transform will see false afterwards.
        /// </summary>
        public void UpdatePositionAndDirection(bool forceUpdate = false)
        {
            if (gameObject)
            {
                Transform t = gameObject.transform;
                if (t.hasChanged || forceUpdate)
                {
                    position = t.position;
                    _forward = t.forward;
                    _up = t.up;

                    transformHasChanged = true;
                    t.hasChanged = false;
                }
            }
        }

        /// <summary>
        /// Per-environment working values for UpdateAuxSends, copied from the environment at the
        /// start of each pass.
        /// </summary>
        private struct EnvironmentCrossfadeInfo
        {
            public uint auxBusId;
            public int priority;
            public bool ignorePriority;
            public float sendAmount;
            public float sendValueMultiplier;
            public bool isInsideZone;

            public EnvironmentCrossfadeInfo(AudioEnvironment environment)
            {
                auxBusId = environment.auxBusId;
                priority = environment.priority;
                ignorePriority = environment.ignorePriority;
                sendAmount = environment.auxBusSendAmount;
                // Full send by default; roll-off, adjacency and priority only lower or replace it.
                sendValueMultiplier = 1.0f;
                isInsideZone = false;
            }
        }

        /// <summary>
        /// Ranks the environments of one object, using the position and owner copied into the
        /// public fields.
        /// </summary>
        private class AudioEnvironmentComparer : IComparer<AudioEnvironment>
        {
            public Vector3 position;
            public AudioObject thisAudioObject;

            public int Compare(AudioEnvironment x, AudioEnvironment y)
            {
                return CompareEnvironments(x, y, position, thisAudioObject);
            }

            /// <summary>
            /// True when one of envToTest's adjacent environments has its own audio object on the
            /// GameObject with the given instance ID.
            /// </summary>
            private static bool IsAdjacentToEnvironment(AudioEnvironment envToTest, int environmentAudioObjectId)
            {
                int adjacentCount = envToTest.adjacentEnvironmentCount;
                for (var i = 0; i < adjacentCount; i++)
                {
                    AudioEnvironment adjacent = envToTest.GetAdjacentEnvironment(i);
                    if (adjacent.ownAudioObject.gameObject.GetInstanceID() == environmentAudioObjectId)
                    {
                        return true;
                    }
                }

                return false;
            }

            //Returns -1 if x should come before y, 1 if y should come before x
            public static int CompareEnvironments(AudioEnvironment x, AudioEnvironment y, Vector3 position,
                AudioObject thisAudioObject)
            {
                int thisObjectId = thisAudioObject.gameObject.GetInstanceID();

                if (x.GetInstanceID() == y.GetInstanceID())
                {
                    return 0;
                }

                int xObjectId = x.ownAudioObject.gameObject.GetInstanceID();
                int yObjectId = y.ownAudioObject.gameObject.GetInstanceID();

                //an environment owning this object always wins
                if (thisObjectId == xObjectId)
                {
                    return -1;
                }

                if (thisObjectId == yObjectId)
                {
                    return 1;
                }

                // Each environment is tested for adjacency to the environment owning this object.
                bool xIsAdjacent = IsAdjacentToEnvironment(x, thisObjectId);
                bool yIsAdjacent = IsAdjacentToEnvironment(y, thisObjectId);

                if (xIsAdjacent != yIsAdjacent)
                {
                    return xIsAdjacent ? -1 : 1;
                }

                // Two adjacent environments tie, with no bounds or priority check.
                if (xIsAdjacent)
                {
                    return 0;
                }

                bool xContainsPosition = x.bounds.Contains(position);
                bool yContainsPosition = y.bounds.Contains(position);

                if (xContainsPosition != yContainsPosition)
                {
                    return xContainsPosition ? -1 : 1;
                }

                // Two environments that both miss the position tie.
                if (!xContainsPosition)
                {
                    return 0;
                }

                if (x.ignorePriority && y.ignorePriority)
                {
                    return 0;
                }

                //higher priority comes first
                if (x.priority > y.priority)
                {
                    return -1;
                }

                if (x.priority < y.priority)
                {
                    return 1;
                }

                return 0;
            }
        }
    }
}
