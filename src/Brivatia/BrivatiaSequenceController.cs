/*
 * Drives a Timeline PlayableDirector through a per-frame state machine. Preview-only geometry is
 * hidden first. The controller then waits for a start or skip request, rebinds the timeline's
 * tracks to the live scene characters, plays, and returns to waiting once the director stops or a
 * stop is requested. Public request methods, other controllers and trigger components only set
 * flags; OnGameUpdate reads them in play mode, so each request takes effect on a later Update.
 * Tracks are matched to game entities by stream name, and helper methods map preview assets to
 * track indices and keep edit data per index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia
{
    [ExecuteAlways]
    public class BrivatiaSequenceController : MonoBehaviour, INotificationReceiver
    {
        public enum eEntityStyle
        {
            UseSceneLocation,
            SnapToStartPosition,

            Total
        }

        /// <summary>
        /// States walked by OnGameUpdate; None is only the "no transition this frame" value. No
        /// switch case handles SkipToEnd, so once entered the controller stays there and IsSkipped
        /// stays true.
        /// </summary>
        public enum eState
        {
            None,
            RemoveEditorOnlyGeometry,
            WaitingForTrigger,
            RunningSequence,
            SequenceFinished,
            SkipToEnd,
            TurnOff,
        }

        public enum eIKStyle
        {
            Default,
            IKDisabledForAll,
            IKEnabledForAll,
            IKDisabledForAIOnly,
            IKDisabledForPlayerOnly,
        }

        /// <summary>
        /// How should we spawn the character from the timeline?
        /// </summary>
        [System.Serializable]
        public class TrackExtraData
        {
            /// <summary>
            /// Object this entry belongs to. GetTrackExtraData matches it by name against an
            /// animator's GameObject, and PrepareAnimators resolves it to an entity whose animator
            /// then takes over the track.
            /// </summary>
            public Object binding;
            /// <summary>
            /// Properties, so Unity does not serialize them. PrepareAnimators fills them from the
            /// bound animator's transform while startPosition is still Vector3.zero, so a start
            /// exactly at the origin is captured again on every run.
            /// </summary>
            public Vector3 startPosition { get; set; }
            public Quaternion startRotation { get; set; }
            public eEntityStyle style = eEntityStyle.SnapToStartPosition;

            /// <summary>
            /// After how many frames from sequence start will this object be released - for characters this may prevent
            /// finish animation blocks by spawning a new instance part way through the sequence.
            /// </summary>
            public int releaseAfterFrame = -1;
        }

        [HeaderAttribute("Lerp the transform on Snap to Start Position")]
        public bool useDefaultTime = true;

        public readonly float defaultLerpTime = 0.2f;

        public float lerpSnapToStartTime;

        /// <summary>
        /// Seconds spent in the current state: grows on frames with no transition and goes back to
        /// 0 on each transition.
        /// </summary>
        float stateTimer;

        /// <summary>
        /// Cleared only when a start actually succeeds, so while PrepareAnimators returns false the
        /// start is retried every frame in WaitingForTrigger.
        /// </summary>
        bool requestStartSequence;
        /// <summary>
        /// There are multiple ways to disable the sequence so multiple flags for each button press type.
        /// </summary>
        bool requestStopSequence;
        /// <summary>
        /// Don't start but move to the end of the timeline instantly. This will be consistent with any looping
        /// expectations such that any timeline trigger following this one will still be called during the frame
        ///  the skip request is applied.
        /// </summary>
        bool requestSkipSequence;


        /// <summary>
        /// Starting here makes the first play-mode update hide preview duplicates before any
        /// trigger is handled.
        /// </summary>
        [HideInInspector]
        public eState currentState = eState.RemoveEditorOnlyGeometry;

        /// <summary>
        /// DoTriggerSequence calls RequestStopPlaying on each non-null entry, which only has an
        /// effect on a controller that is currently in RunningSequence.
        /// </summary>
        [HeaderAttribute("Should other sequences (e.g. looping ones) end when this one starts?")]
        public List<BrivatiaSequenceController> sequencesToStopWhenWeStart;

        /// <summary>
        /// Hidden by Start through UpdateEditorOnlyAssets(false); the editor helpers below also map
        /// each entry's Animator to a track index.
        /// </summary>
        [HeaderAttribute("Editor Assets only exist in Editor to enable previewing of entities (characters) from the game.")]
        public List<GameObject> editorAssets;

        /// <summary>
        /// Filled lazily by OurPlayableDirector or by SetPlayableDirector. GetAnimTime,
        /// GetAnimator, HasFrameBeenReached and GetTime read this field directly, so they see null
        /// until one of those has run.
        /// </summary>
        UnityEngine.Playables.PlayableDirector playableDirector;

        [NonReorderable]
        public List<TrackExtraData> trackExtraData;

        /// <summary>
        /// When true, the entity is told its control begins at its track's start time; otherwise at
        /// time 0.
        /// </summary>
        public bool m_WaitForTrackToTakeEntityControl;

        public bool m_AllowPOIDuringTimeline;

        public eIKStyle m_IKStyle;

        public bool m_DisableCharacterControl = true;

        public bool m_DisablePlayerFall = true;

        public bool ignoreWarningAboutMultipleTimelinesActiveOnCharacter;

        public void SetPlayableDirector(PlayableDirector director)
        {
            playableDirector = director;
        }

        public PlayableDirector OurPlayableDirector
        {
            // Looks up the PlayableDirector on the same GameObject the first time it is needed; if
            // none is found it returns null and looks again on the next access.
            get {
                if(playableDirector == null)
                {
                    SetPlayableDirector(GetComponent<PlayableDirector>());
                }
                return playableDirector;
            }
        }

        /// <summary>
        /// This actor use to can be told to go to end - causing the Timeline handle to be null.
        /// Once the startup happens this should ensure that Button presses won't trigger another play action.
        /// </summary>
        public bool HasBeenTriggeredOrSkipped
        {
            // Set to true on the first start or skip handled in WaitingForTrigger; this class
            // never sets it back to false.
            get; protected set;
        }


        public float GetAnimTime()
        {
            // Normalised progress: time 1.5 with duration 6 gives 0.25. It returns 0 when there is
            // no cached director or the duration is 0, which also avoids dividing by zero.
            if (playableDirector && playableDirector.duration > 0)
            {
                return (float)( playableDirector.time / playableDirector.duration );
            }
            return 0f;
        }

        bool isPlaying;

        public bool IsPlaying
        {
            get {
                // Also needs the component enabled and the GameObject active itself (activeSelf,
                // not activeInHierarchy), so a disabled controller reports false even while the
                // isPlaying flag is still set.
                return isPlaying && enabled && gameObject.activeSelf;
            }
        }

        public bool HasBeenTriggeredOrSkippedAndIsNoLongerPlaying
        {
            get {
                // After a skip this is true straight away, because isPlaying is only set when a
                // sequence really starts.
                return !isPlaying && HasBeenTriggeredOrSkipped;
            }
        }

        /// <summary>
        /// Useful when an untimed holding behaviour has been triggered - when we reach a hold that
        /// skips across dependent triggers - otherwise we won't have been told the sequence wants to do more in the timeline.
        /// </summary>
        public bool HasBeenTriggeredOrSkippedAndIsNoLongerPlaying_IgnoreHolding
        {
            get {
                // Compares raw time with duration whatever the state, so it is true after
                // DoSkipToEnd or once the director reaches its end. For example, time 6.0 with
                // duration 6.0 gives true.
                return OurPlayableDirector.time >= OurPlayableDirector.duration; 
            }
        }


        public bool IsSkipped
        {
            get {
                return currentState == eState.SkipToEnd;
            }
        }

        void DoSkipToEnd()
        {
            // Jump to the last moment of the timeline. Play builds and evaluates the graph there,
            // and SetSpeed(0) on root playable 0 then freezes it so the director holds the end
            // pose instead of running on.
            OurPlayableDirector.time = OurPlayableDirector.duration;
            OurPlayableDirector.Play();
            OurPlayableDirector.playableGraph.GetRootPlayable(0).SetSpeed(0);
        }


        /// <summary>
        /// Another way to implement this may have been to have another state
        /// but this keeps things simple but has a non trivial implication behaviour.
        /// </summary>
        public void RequestSkipSequence()
        {
            // The flags only matter in WaitingForTrigger, which moves to SkipToEnd. The director
            // jump below happens at once in any state, so a skip during RunningSequence moves the
            // director but leaves the state as it is.
            requestSkipSequence = true;
            requestStartSequence = false;
            requestStopSequence = false;

            if (OurPlayableDirector)
            {
                DoSkipToEnd();
            }
        }

        public void RequestStartPlaying()
        {
            // RunningSequence never reads this flag, so a start requested during a run stays
            // pending and replays the sequence once it has finished and returned to
            // WaitingForTrigger.
            requestStartSequence = true;
            requestSkipSequence = false;
        }

        public void RequestStopPlaying()
        {
            requestStartSequence = false;
            requestSkipSequence = false;
            // A stop is only recorded while running; in other states the call just drops any
            // pending start or skip.
            if (currentState == eState.RunningSequence)
            {
                requestStopSequence = true;
            }
        }


        /// <summary>
        /// UI to reset scene to hide editor-only items should be shown
        /// </summary>
        public bool IsEditorDataWantedActive => false;


        private void Start()
        {
            // With ExecuteAlways, Start also runs in edit mode, so preview assets are hidden there
            // as well; signal emitters are registered once here.
            UpdateEditorOnlyAssets(false);
            RegisterTimelineSignalEmitters();
        }



        /// <summary>
        /// Set by the director's stopped event and polled in RunningSequence, which moves the event
        /// into the state machine's own frame order.
        /// </summary>
        bool stoppedTriggered;

        void OnPlayableDirectorStopped(PlayableDirector aDirector)
        {
            stoppedTriggered = true;
        }


        public void UpdateEditorOnlyAssets(bool wanted)
        {
            // Append all from inspector.
            if (editorAssets is null)
            {
                return;
            }
            // Each preview asset is switched to the wanted active state; a null list means nothing
            // to do.
            for (int i = 0; i < editorAssets.Count; i++)
            {
                Utils.EnsureActive(editorAssets[i], wanted);
            }
        }

        private void Update()
        {
            float elapsed = Time.deltaTime;
            // Update runs in edit mode too, but the state machine only advances in play mode.
            if (Application.isPlaying)
            {
                OnGameUpdate(elapsed);
            }
            // Required for timeline render in prefab mode
            if (this.OurPlayableDirector.timeUpdateMode == DirectorUpdateMode.Manual)
            {
                // A Manual-mode director is not advanced by Unity, so its graph is evaluated here
                // with the frame delta. The IsValid check skips directors whose graph has not been
                // built yet.
                if (this.OurPlayableDirector.playableGraph.IsValid())
                {
                    this.OurPlayableDirector.playableGraph.Evaluate(elapsed);
                }
            }
        }


        void OnGameUpdate(float elapsed)
        {
            // Any value other than None at the end of the switch becomes the new state and resets
            // stateTimer.
            eState newState = eState.None;
            switch (currentState)
            {
                case eState.RemoveEditorOnlyGeometry:
                    {
                        // Runs once, on the first play-mode update, before the controller starts
                        // waiting.
                        RemoveEditorOnlyGeometry(OurPlayableDirector);
                        newState = eState.WaitingForTrigger;
                    }
                    break;
                case eState.WaitingForTrigger:
                    {
                        // Skip is tested before start. The two request methods clear each other's
                        // flag, so normally only one is pending.
                        if (requestSkipSequence)
                        {
                            HasBeenTriggeredOrSkipped = true;
                            newState = eState.SkipToEnd;
                        }

                        else if (requestStartSequence )
                        {
                            // Marked as triggered even if PrepareAnimators fails, so the flag can
                            // be true while the state is still WaitingForTrigger.
                            HasBeenTriggeredOrSkipped = true;
                            if (PrepareAnimators())
                            {
                                requestStartSequence = false;
                                isPlaying = true;
                                // Clearing the flag before subscribing and playing stops a stale
                                // stop from an earlier run from ending this one at once.
                                stoppedTriggered = false;
                                OurPlayableDirector.stopped += OnPlayableDirectorStopped;
                                DoTriggerSequence();
                                newState = eState.RunningSequence;
                            }
                        }
                    }
                    break;

                case eState.RunningSequence:
                    {
                        // A natural stop is tested before a requested one; both lead to
                        // SequenceFinished, and only the requested stop calls Stop on the
                        // director.
                        if (stoppedTriggered)
                        {
                            isPlaying = false;
                            newState = eState.SequenceFinished;
                        }
                        else if (requestStopSequence)
                        {
                            isPlaying = false;
                            OurPlayableDirector.Stop();
                            newState = eState.SequenceFinished;
                        }
                    }
                    break;

                case eState.SequenceFinished:
                    {
                        // The handler added when the run started is removed one frame after it
                        // ends. requestStopSequence is cleared so it cannot end the next run.
                        OurPlayableDirector.stopped -= OnPlayableDirectorStopped;
                        requestStopSequence = false;
                        newState = eState.WaitingForTrigger;
                    }
                    break;
                case eState.TurnOff:
                    // newState stays None, so the state remains TurnOff and the object is
                    // deactivated again whenever it runs.
                    Utils.EnsureActive(gameObject, false);
                    break;
            }

            // Enum for off, then waiting on action
            // Pool if we need to do something - if so set waiting state.
            if (newState == eState.None)
            {
                stateTimer += elapsed;
            }
            else
            {
                currentState = newState;
                stateTimer = 0;
            }
        }


        void DoTriggerSequence()
        {
            if (OurPlayableDirector)
            {
                // Every trigger restarts from initialTime and re-enables the director before
                // playing; the listed sequences are then asked to stop.
                OurPlayableDirector.time = OurPlayableDirector.initialTime;
                OurPlayableDirector.enabled = true;
                OurPlayableDirector.Play();
                for (int i = 0; i < sequencesToStopWhenWeStart.Count; i++)
                {
                    if (sequencesToStopWhenWeStart[i])
                    {
                        sequencesToStopWhenWeStart[i].RequestStopPlaying();
                    }
                }
            }
        }


        public bool ResolveSceneItem(string name, out Animator animator, out EntityBase sceneEntity)
        {
            // Looks the name up as an entity prefab in the master game definition, then finds the
            // live scene entity by the prefab's assetTagID and takes its first Animator in
            // children. It returns true whenever the prefab is found, even if no scene entity or
            // animator exists, so callers must test the out values. With no game definition or no
            // prefab it returns false.
            animator = null;
            sceneEntity = null;
            var gameDefinition = AppManagerSomerville.MasterGameDefinition;
            if (gameDefinition)
            {
                EntityBase entity = gameDefinition.versionedEntities.FindEntityPrefab(name);
                if (entity)
                {
                    sceneEntity = AppManagerSomerville.Helper_FindEntity(entity.assetTagID);
                    if (sceneEntity)
                    {
                        animator = sceneEntity.GetComponentInChildren<Animator>();
                    }
                    return true;
                }
            }
            return false;
        }


        public Animator GetAnimator(PlayableBinding playableAssetOutput)
        {
            // Returns what the track is bound to, or null when that is not an Animator.
            return playableDirector.GetGenericBinding(playableAssetOutput.sourceObject) as Animator;
        }

        /// <summary>
        /// A script that lists Animators that are in the scene, each with a list of child GameObjects to be enabled in the scene only (like bag guy), may be preferable.
        /// </summary>
        public void RemoveEditorOnlyGeometry(PlayableDirector playableDirector)
        {

            // is a track bound to anything
            if (playableDirector.playableAsset == null)
            {
                return;
            }
            foreach (PlayableBinding output in playableDirector.playableAsset.outputs)
            {
                if (ResolveSceneItem(output.streamName, out Animator sceneAnimator, out EntityBase sceneEntity))
                {
                    Object v = playableDirector.GetGenericBinding(output.sourceObject);
                    if (v && v != sceneAnimator)
                    {
                        Animator otherAnimator = v as Animator;
                        if (otherAnimator)
                        {
                             Utils.EnsureActive(otherAnimator.gameObject, false);
                         }
                    }
                }
            }

        }


        public bool FindTrack(string trackName, out PlayableBinding playableBinding)
        {
            // Exact, case-sensitive stream name match; the first matching output wins, and a miss
            // gives a default binding with false.
            foreach (PlayableBinding output in OurPlayableDirector.playableAsset.outputs)
            {
                if (output.streamName.Equals(trackName))
                {
                    playableBinding = output;
                    return true;
                }
            }
            playableBinding = default(PlayableBinding);
            return false;
        }

        bool TryGetAllSceneActors(out List<PlayableBinding> bindings, out List<Animator> sceneAnimators, out List<EntityBase> entities, out List<PlayableBinding> nonEntityBinding, out List<TrackAsset> entityTracks)
        {
            // Outputs that resolve to an entity with an animator go into four parallel lists at
            // the same index (binding, animator, entity, track); every other output goes to
            // nonEntityBinding. trackIndex advances for every output, so the track fetched is the
            // output track at the same position as the binding. It returns true in every path.
            bindings  = new List<PlayableBinding>();
            sceneAnimators = new List<Animator>();
            entities = new List<EntityBase>();
            nonEntityBinding = new List<PlayableBinding>();
            entityTracks = new List<TrackAsset>();

            TimelineAsset timeline = OurPlayableDirector.playableAsset as TimelineAsset;
            int trackIndex = 0;
            if (OurPlayableDirector.playableAsset)
            {
                foreach (PlayableBinding output in OurPlayableDirector.playableAsset.outputs)
                {
                    if (ResolveSceneItem(output.streamName, out Animator v, out EntityBase sceneEntity))
                    {
                        if (v)
                        {
                            bindings.Add(output);
                            sceneAnimators.Add(v);
                            entities.Add(sceneEntity);
                            entityTracks.Add(timeline.GetOutputTrack(trackIndex));
                        }
                        else
                        {
                            nonEntityBinding.Add(output);
                        }
                    }
                    else
                    {
                        nonEntityBinding.Add(output);
                    }
                    trackIndex++;
                }
            }
            return true;
        }


        public bool PrepareAnimators()
        {
            if (TryGetAllSceneActors( out List<PlayableBinding> bindings, out List<Animator> sceneAnimators, out List<EntityBase> entities, out List<PlayableBinding> nonEntityBinding, out List<TrackAsset> entityTracks))
            {
                // Bind geometry we want to keep
                for (int i =0; i < bindings.Count; i++)
                {
                    PlayableBinding output = bindings[i];
                    // Read before the rebinding on the next line, so the extra data below is
                    // looked up by the name of the previously bound (preview) animator rather than
                    // the live one.
                    Animator v = GetAnimator(output);
                    {
                        // Point the track at the live scene animator.
                        OurPlayableDirector.SetGenericBinding(output.sourceObject, sceneAnimators[i]);
                        if (entities[i])
                        {

                            TrackExtraData beingTimed = null;
                            if ( v)
                            {
                                beingTimed = GetTrackExtraData(v, true);
                                if (beingTimed != null)
                                {
                                    // Capture the start pose only when none is stored yet.
                                    if (beingTimed.startPosition == Vector3.zero)
                                    {
                                        beingTimed.startPosition = v.transform.position;
                                        beingTimed.startRotation = v.transform.rotation;
                                    }

                                    // Lets see if there is anything being added to this character
                                    EntityBase became = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(beingTimed.binding, false);
                                    // If the entry's binding resolves to an entity, that entity's
                                    // child animator takes over the track, replacing the binding
                                    // set above.
                                    if (became != null)
                                    {
                                        Animator forTracking = became.gameObject.GetComponentInChildren<Animator>();
                                        OurPlayableDirector.SetGenericBinding(output.sourceObject, forTracking);
                                    }
                                }
                            }

                            // The entity's timeline-user component is told that this sequence
                            // controls it, with its track and the time at which control begins.
                            EntityComponentTimelineUser helpShare = entities[i].GetEntityComponent<EntityComponentTimelineUser>();
                            if (helpShare)
                            {
                                if (m_WaitForTrackToTakeEntityControl)
                                {
                                    // Track start is in seconds and is narrowed from double to
                                    // float.
                                    helpShare.OnTimelineControlBegin(this, entityTracks[i], (float)entityTracks[i].start);
                                }
                                else
                                {
                                    helpShare.OnTimelineControlBegin(this, entityTracks[i], 0);
                                }
                            }
                        }
                        else if (sceneAnimators[i])
                        {
                            // Without an entity, the animator's own BrivatiaSequenceTimelineUser,
                            // if present, is told that this sequence controls it.
                            BrivatiaSequenceTimelineUser helpShare = sceneAnimators[i].GetComponent<BrivatiaSequenceTimelineUser>();
                            if (helpShare)
                            {
                                helpShare.OnTimelineControlBegin(this);
                            }
                        }
                    }

                }
                // Tracks not tied to an entity, for example animated props, notify any bound
                // animator's BrivatiaSequenceTimelineUser; bindings that are not Animators are
                // ignored.
                for (int i = 0; i < nonEntityBinding.Count; i++)
                {
                    PlayableBinding output = nonEntityBinding[i];
                    Animator v = GetAnimator(output);
                    
                    // The animation clip is probably animating an object.

                    if(v != null)
                    {
                        BrivatiaSequenceTimelineUser helpShare = v.GetComponent<BrivatiaSequenceTimelineUser>();
                        if (helpShare)
                        {
                            helpShare.OnTimelineControlBegin(this);
                        }
                    }

                }
                return true;
            }
            return false;
        }

        public bool PlayableBindingFromEditorAsset(Animator sceneItem, out PlayableBinding binding)
        {
            // Returns the first editable track whose bound object is the given Animator, or a
            // default binding with false.
            if (OurPlayableDirector)
            {
                List<PlayableBinding> outputs = UnityUtils.GetEditableTracksFromPlayableDirector(OurPlayableDirector);
                for (int i = 0; i < outputs.Count; i++)
                {
                    var output = outputs[i];
                    Object bound = OurPlayableDirector.GetGenericBinding(output.sourceObject);
                    if (bound)
                    {
                        Animator animator = bound as Animator;
                        if (animator == sceneItem)
                        {
                            binding = output;
                            return true;
                        }
                    }
                }
            }
            binding = default(PlayableBinding);
            return false;
        }

        public int TrackIndexOfEditorAsset(Animator sceneItem)
        {
            // Index into the editable track list, or -1 when no track is bound to the animator;
            // this index is the key used by editDictionary.
            if (OurPlayableDirector)
            {
                List<PlayableBinding> outputs = UnityUtils.GetEditableTracksFromPlayableDirector(OurPlayableDirector);
                for (int i = 0; i < outputs.Count; i++)
                {
                    var output = outputs[i];
                    Object bound = OurPlayableDirector.GetGenericBinding(output.sourceObject);
                    if (bound)
                    {
                        Animator animator = bound as Animator;
                        if (animator == sceneItem)
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }


        public bool IsEditing(int trackIndex)
        {
            // A track counts as being edited while it has an entry in editDictionary.
            return editDictionary.ContainsKey(trackIndex);
        }

        TrackEditData GetEditData(int trackIndex)
        {
            // Untracked indices, including -1, give null.
            if (editDictionary.ContainsKey(trackIndex))
            {
                return editDictionary[trackIndex];
            }
            return null;
        }



        /// <summary>
        /// Marks the track as being edited (or no longer edited) by adding or removing
        /// its entry in the edit dictionary.
        /// </summary>
        /// <param name="trackIndex"></param>
        /// <param name="allowEditing"></param>
        public void SetEditingEditorAsset(int trackIndex, bool allowEditing)
        {
            // Adding is idempotent and keeps any existing captured data; removing discards it.
            if (allowEditing)
            {
                // We are wanting editing, let's capture the track.
                if (!editDictionary.ContainsKey(trackIndex))
                {
                    editDictionary.Add(trackIndex, new TrackEditData());
                }
            }
            else
            {
                if (editDictionary.ContainsKey(trackIndex))
                {
                    editDictionary.Remove(trackIndex);
                }
            }
        }


        public bool AreTherePendingEdits(bool applyChanges)
        {
            int count = 0;
            // Counts preview assets whose local pose differs from the pose captured for their
            // track, considering only entries with hasData. With applyChanges, each such asset is
            // also reset to its captured pose. The result is true if at least one asset differed.
            if (editorAssets is null)
            {
                return false;
            }
            foreach(GameObject editButMightNotExist in editorAssets)
            {
                Animator resolvedAnimator = editButMightNotExist.GetComponent<Animator>();
                int trackIndex = TrackIndexOfEditorAsset(resolvedAnimator);
                TrackEditData data = GetEditData(trackIndex);
                if (data != null && data.hasData)
                {
                    // Unity's Vector3 and Quaternion equality operators are approximate, so tiny
                    // float drift does not count as an edit.
                    if (editButMightNotExist.transform.localPosition != data.startPosition || 
                        editButMightNotExist.transform.localRotation != data.startRotation)
                    {
                        count++;
                        if (applyChanges)
                        {
                            editButMightNotExist.transform.localPosition = data.startPosition;
                            editButMightNotExist.transform.localRotation = data.startRotation;
                        }
                    }
                }
            }
            return count > 0;
        }
        /// <summary>
        /// Local pose captured for one track; hasData decides whether AreTherePendingEdits uses it.
        /// </summary>
        public class TrackEditData
        {
            public bool hasData;
            public Vector3 startPosition = Vector3.zero;
            public Quaternion startRotation = Quaternion.identity;
        }

        public GameObject FindEditorAsset(int trackIndex)
        {
            // Reverse of TrackIndexOfEditorAsset: returns the first preview asset whose animator
            // maps to trackIndex. Passing -1 returns the first asset bound to no track.
            if (editorAssets is null)
            {
                return null;
            }
            foreach (GameObject editButMightNotExist in editorAssets)
            {
                Animator resolvedAnimator = editButMightNotExist.GetComponent<Animator>();
                int otherIndex = TrackIndexOfEditorAsset(resolvedAnimator);
                if (trackIndex == otherIndex)
                {
                    return editButMightNotExist;
                }
            }
            return null;
        }

        bool IsMatchingAnimator(Object binding, string name)
        {
            // A null binding never matches. Otherwise the names must be equal, or both must
            // contain the same one of a few fixed fragments, case-insensitively, so variant-named
            // instances of those rigs share one entry.
            if (binding)
            {
                if (binding.name == name)
                {
                    return true;
                }
                // some specialised rig names
                if (name.ToLower().Contains("john") && binding.name.ToLower().Contains("john"))
                {
                    return true;
                }
                if (name.ToLower().Contains("bento") && binding.name.ToLower().Contains("bento"))
                {
                    return true;
                }
                if (name.ToLower().Contains("erik") && binding.name.ToLower().Contains("erik"))
                {
                    return true;
                }
                if (name.ToLower().Contains("sarah") && binding.name.ToLower().Contains("sarah"))
                {
                    return true;
                }
                if (name.ToLower().Contains("stalker") && binding.name.ToLower().Contains("stalker"))
                {
                    return true;
                }
            }
            return false;
        }


        public TrackExtraData GetTrackExtraData(Animator target, bool addIfNotFound = true)
        {
            // A null animator gives null without creating an entry.
            if (target == null)
            {
                return null;
            }
            return GetTrackExtraData(target.gameObject, addIfNotFound);
        }

        public TrackExtraData GetTrackExtraData(GameObject target, bool addIfNotFound = true)
        {
            if (target == null)
            {
                return null;
            }
            // The list is only created when adding is allowed; otherwise a missing list just gives
            // null.
            if (trackExtraData == null && addIfNotFound)
            {
                trackExtraData = new List<TrackExtraData>();
            }
            if (trackExtraData != null)
            {
                for(int i = 0; i < trackExtraData.Count; i++)
                {
                    if (IsMatchingAnimator(trackExtraData[i].binding, target.name))
                    {
                        return trackExtraData[i];
                    }
                }
                // A new entry bound to the target is appended and returned, so later lookups find
                // it by name.
                if (addIfNotFound)
                {
                    TrackExtraData extra = new TrackExtraData();
                    extra.binding = target;
                    trackExtraData.Add(extra);
                    return extra;
                }
            }
            return null;
        }


        public string GetNiceEntityStyle(eEntityStyle style)
        {
            // Inspector label with a line break for the two real styles; any other value falls
            // back to its enum name.
            string toString = style.ToString();
            if (style == eEntityStyle.UseSceneLocation)
            {
                toString = "Use Existing\nScene Location";
            }
            else if (style == eEntityStyle.SnapToStartPosition)
            {
                toString = "Snap To Timeline\nLocation";
            }
            return toString;
        }




        /// <summary>
        /// Has the timeline reached the given frame (at 60 frames per second)?
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <returns></returns>
        public bool HasFrameBeenReached(int frameIndex)
        {
            // -1 is the releaseAfterFrame default and never counts as reached.
            if (frameIndex == -1 || playableDirector == null)
            {
                return false;
            }
            // Time is truncated to 60 fps frames: 1.26 s gives 75.6, so 75, which means frame 75
            // is reached and 76 is not.
            int frame = (int)(playableDirector.time * 60);
            return frame >= frameIndex;
        }

        public double GetTime()
        {
            if (playableDirector == null)
            {
                // -1 signals that no director has been cached yet.
                return -1;
            }
            return playableDirector.time;    
        }

        public const string c_SceneTimelineFormat = "JSSceneTimeline_";
        public const string c_PrefabTimelineFormat = "JSPrefabTimeline_";


        /// <summary>
        /// This is the only place in the code that should bind to "TimelineSignalManager"
        /// </summary>
        void RegisterTimelineSignalEmitters()
        {
            // Each SignalEmitter on each signal output track is registered with its asset, track
            // and this director; other marker types and tracks are skipped.
            if (OurPlayableDirector.playableAsset is TimelineAsset)
            {
                TimelineAsset timeline = OurPlayableDirector.playableAsset as TimelineAsset;
                for (int i = 0; i < timeline.outputTrackCount; i++)
                {
                    if (timeline.GetOutputTrack(i) is SignalTrack)
                    {
                        SignalTrack signalTrack = timeline.GetOutputTrack(i) as SignalTrack;
                        for (int sw = 0; sw < signalTrack.GetMarkerCount(); sw++)
                        {
                            UnityEngine.Timeline.IMarker marker = signalTrack.GetMarker(sw);
                            if (marker is SignalEmitter)
                            {
                                TimelineSignalManager.RegisterTimelineSignalTrack((marker as SignalEmitter).asset, signalTrack, this.OurPlayableDirector);
                            }
                        }
                    }
                }
            }
        }


        public void OnNotify(Playable origin, INotification notification, object context)
        {

            // The two checks are independent, so one notification can both run an audio action and
            // fire an event.
            AudioEventMarker wwiseMarker = notification as AudioEventMarker;
            if (wwiseMarker != null)
            {
                wwiseMarker.ExecuteAction();
            }
            if( notification.id.Equals( (PropertyName)"EVENT_DATA_ID" ) )
            {
                EventDataSignal ee = notification as EventDataSignal;
                // The event data is fired with this GameObject as its source.
                EventManager.FireEvent(this.gameObject,ee.m_EventData);
            }
        }


        /// <summary>
        /// Called if the Game is being restarted
        /// We walk the graph, call cleanup for the items stored in there
        /// and restore state, then clear out the cache
        /// </summary>
        public void DoSoftGameResetDuringFadedLevelTransition()
        {
            // RequestStopPlaying records the stop and drops any pending start or skip. The first
            // zero-time update then stops the director and moves to SequenceFinished, and the
            // second unsubscribes and returns to WaitingForTrigger.
            if (currentState == eState.RunningSequence)
            {
                Debug.Log($"Sequence {name} was still running - ending");
                RequestStopPlaying();
                OnGameUpdate(0);
                OnGameUpdate(0);
            }
        }


        /// <summary>
        /// Keyed by the index from TrackIndexOfEditorAsset; an entry exists only while that track
        /// is being edited.
        /// </summary>
        public Dictionary<int, TrackEditData> editDictionary = new Dictionary<int, TrackEditData>();
    }
}
