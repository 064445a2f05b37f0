using System;
using UnityEngine.Events;
using UnityEngine.Timeline;
using UnityEngine;
using TMPro;
using System.Collections.Generic;

namespace brivatia
{
    /// Opts an entity into TimelineSequenceController. It allows gameplayer to manipulate the entities without
    /// them actually fully being in control of themselves (i.e. scripted sequences / boss fights).
    /// This class is fairly simple at the moment, but contains some logic around blending between
    /// transition in/out. It also stores client-side information about these custom track types.
    public class EntityComponentTimelineUser : EntityComponent
    {
        public struct ClipOffsetData
        {
            public double clipStart;
            public double clipEnd;
            public Vector3 position;
            public Quaternion rotation;
            public bool removeStartOffset;   // this is used by the simplemover so the clip offsets can all be calculated
        }

        /// external access for nodes, etc.
        public Vector3 startPosition { get;  protected set; }

        /// access to the list of offsets in global space per clip... used by simple mover for debug
        public List<ClipOffsetData> clipOffsets = new List<ClipOffsetData>();
        public Vector3 snapToPosition { get; set; } = Vector3.zero;
        public Quaternion snapToRotation { get; set; } = Quaternion.identity;

        /// returns the current timeline's active time.
        public double CurrentPlayableTime
        {
            get 
            {
                if (underControl != null)
                {
                    return underControl.GetTime();
                }
                return -1;
            }
        }

        /// what the f keeps activating this timeline? add the helper component
        private List<BrivatiaSequenceController> possibleActiveTimelines = new List<BrivatiaSequenceController>();

        // Private Members

        private bool setUnderControl = false;
        private string debugText = "";

        // the currently playing brivatia sequence
        private BrivatiaSequenceController underControl;

        // extra data used from this part... cached here from the brivatia sequence track bindings
        private BrivatiaSequenceController.TrackExtraData extraData;

        // for blending the local snap to transform we need this
        public float lerpInDuration;
        public float maxPositionLerp;
        public float maxRotationLerp;

        /// debug helper
        private bool ignoreTeleportCheck = false;

        // Debug UI for showing errors in game
        [Header("Debug UI for showing errors in game")]
        public GameObject debugUI; // = NULL;        // editor controlled

        /// gets the debug label from a child object walk
        private TextMeshProUGUI textMesh; // = NULL;      // Hook this up to the UI label from the text mesh - this might not be editor assigned, so it will "get" this too

        private int timelineChecker = 0;
        private const int timelineCheckerPeriod = 50;
        private bool showDebugErrorMessage = false;

        /// DEBUG
        public string GetDebugInfo()
        {
            return string.Format("{0}", underControl ? underControl.name : "n/a");
        }

        public bool WantsIKDisabled()
        {
            if (underControl)
            {
                switch (underControl.m_IKStyle)
                {
                    case BrivatiaSequenceController.eIKStyle.IKDisabledForAll:
                        return true;
                    case BrivatiaSequenceController.eIKStyle.IKDisabledForAIOnly:
                        return !WeAreTheActivePlayer;
                    case BrivatiaSequenceController.eIKStyle.IKDisabledForPlayerOnly:
                        return WeAreTheActivePlayer;
                    default:
                        break;
                }
            }
            return false;
        }

        // writes something to the ai command log on the ourpart menu closed by default.
        private void DoDebugReport(BrivatiaSequenceController sequence, string info, Color colour)
        {
            if (HelperEditorSettings.DebugShowEntityDebug)
            {
                string text = UnityUtils.AddRichTextColourTag(string.Format("Timeline {0} {1}", sequence ? sequence.name : "NULL", info), colour);
                owner.AddDebugAICommandLogging(text);
            }
        }

        // Use this to feed the timeline track into this function so we know where they start - we can use that to give them an offset!
        public void OnTimelineControlBegin(BrivatiaSequenceController sequence, TrackAsset timelineTrack, float delay = 0)
        {
            // A new sequence simply replaces the one in control; the old one is only reported, not
            // stopped.
            if (underControl) // if another one of our timelines has taken over then report the previous one as cancelled
            {
                // NOTE: cant remmeber why and under what circumstances you end up with the same player in 2 timelines but it would end up being overlapped after playing both...
                // so we need to make a note that the previous one is finished "falsely"
                DoDebugReport(underControl, string.Format("Cancelled by {0} starting !", sequence ? sequence.name : "NULL"), Color.red);
            }

            DoDebugReport(sequence, "Started", Color.green);

            // NOTE: This is a poly function because it could exist on an enemy type that is currenty in MeleBouts or something
            setUnderControl = true;
            underControl = sequence;
            extraData = null;

            clipOffsets.Clear();

            if (underControl)
            {
                startPosition = OwnerPositionTracker.position;

                // NOTE: Not always an animated
                if (owner is EntityAnimated)
                {
                    // Prefers the original animator instance and falls back to the spawned one
                    // when the original is missing.
                    extraData = sequence.GetTrackExtraData((owner as EntityAnimated).OriginalAnimatorInstance ? (owner as EntityAnimated).OriginalAnimatorInstance : (owner as EntityAnimated).SpawnedAnimatorInstance, true);
                }

                // Offsets are built before the lerp time is set and the rates are worked out,
                // since the rates read the snap position from the first clip.
                GetClipOffsets(timelineTrack);

                lerpInDuration = sequence.useDefaultTime ? sequence.defaultLerpTime : sequence.lerpSnapToStartTime;


                // A delayed start teleports later through a coroutine; with no extra data the
                // teleport is skipped on either path.
                if (delay > 0)
                    StartCoroutine(WaitToTeleportEntity(sequence, extraData, delay));
                else if (extraData != null)
                    TeleportEntityToTimelineStart(sequence, extraData);

                // inform simple movement
                EntityComponentSimpleMover simpleMoveComp = owner.GetEntityComponent<EntityComponentSimpleMover>();
                if (simpleMoveComp)
                {

                    if (delay > 0)
                    {
                        simpleMoveComp.OnTimelineSequenceBegin(sequence, delay);
                    } else
                    {
                        simpleMoveComp.OnTimelineSequenceBegin(sequence);
                    }
                }

                if (!possibleActiveTimelines.Contains(sequence))
                {
                    possibleActiveTimelines.Add(sequence);
                }
                
                CalculateLerpRates();
                
            }
        }

        public void CalculateLerpRates()
        {
            // Calculate the maximum velocity our of our entities so we can move them forward based on the nav window time and distance to the end point
            if (extraData != null && lerpInDuration > 0)
            {
                // work out the start point based on the position already lerped
                float t01 = 1.0f - Mathf.Clamp01((float)underControl.GetTime() / lerpInDuration);

                // Dividing by at least 0.01 keeps the rate finite once the lerp time has passed.
                maxPositionLerp = (snapToPosition - OwnerPositionTracker.position).magnitude / Mathf.Max(t01, 0.01f);
                maxRotationLerp = Quaternion.Angle(OwnerPositionTracker.rotation, snapToRotation) / Mathf.Max(t01, 0.01f);

                // Floors of 1 metre and 180 degrees per second keep small gaps from crawling in.
                maxPositionLerp = Mathf.Max(1, maxPositionLerp);    // 1 metre per second
                maxRotationLerp = Mathf.Max(180, maxRotationLerp);  // 180 * per second
            }

        }

        public override void OnLateUpdate(float elapsed)
        {
            base.OnLateUpdate(elapsed);

            CheckTimelines();

            // Covers a sequence object that was destroyed while in control, since Unity's null
            // check on it then turns true.
            if (setUnderControl && underControl == null)
            {
                OnFinished();
            }

            if (underControl)
            {
                bool finished = false;

                if (!underControl.IsPlaying)
                {
                    finished = true;
                }
                else if (extraData != null && extraData.releaseAfterFrame != -1 && underControl.HasFrameBeenReached(extraData.releaseAfterFrame))
                {
                    finished = true;
                }

                if (finished)
                {
                    OnFinished();
                }
            }
        }

        // the built offsets based on the current tracks are saved in the brivatia sequence - according to evaluateTime setting
        public void GetClipOffsets(TrackAsset timelineTrack)
        {
            // get all the data we need and cache out the offsets for play time
            AnimationTrack animTrack = timelineTrack as AnimationTrack;
            if (animTrack && animTrack.hasClips)
            {
                // if loading an entity from an awake state, then we need to know where they are so we can create a valid offset list
                Vector3 currentEntityPosition = (extraData == null || (extraData.style == BrivatiaSequenceController.eEntityStyle.UseSceneLocation)) ? OwnerPositionTracker.position : extraData.startPosition;
                Quaternion currentEntityRotation = (extraData == null || (extraData.style == BrivatiaSequenceController.eEntityStyle.UseSceneLocation)) ? OwnerPositionTracker.rotation : extraData.startRotation;

                // build the list of offsets based on the clips played in this sequence
                foreach (TimelineClip clip in animTrack.GetClips())
                {
                    AnimationPlayableAsset animAsset = clip.asset as AnimationPlayableAsset;

                    ClipOffsetData newClipData = new ClipOffsetData
                    {
                        clipStart = clip.start,
                        clipEnd = clip.end,
                    };

                    // The clip's local offset is turned by the start rotation and then added,
                    // putting it in world space.
                    newClipData.position = currentEntityRotation * animAsset.position + currentEntityPosition;
                    newClipData.rotation = currentEntityRotation * animAsset.rotation;
                    newClipData.removeStartOffset = animAsset.removeStartOffset;


                    clipOffsets.Add(newClipData);
                }
            }

            // just position after the first entry because we assume they are all the same start positon
            if (clipOffsets.Count > 0)
            {
                snapToPosition = clipOffsets[0].position;
                snapToRotation = clipOffsets[0].rotation;
            }
        }

        // turns off the control on the character, but informs the simple mover of a similar event
        private void OnFinished()
        {
            BrivatiaSequenceController oldTimeline = underControl;

            DoDebugReport(oldTimeline, "Finished", Color.blue);

            setUnderControl = false;
            underControl = null;
            extraData = null;
            clipOffsets.Clear();


            // inform simple movement
            EntityComponentSimpleMover simpleMoveComp = owner.GetEntityComponent<EntityComponentSimpleMover>();
            if (simpleMoveComp)
            {
                simpleMoveComp.OnTimelineSequenceEnd(oldTimeline);
            }
        }



        private System.Collections.IEnumerator WaitToTeleportEntity(BrivatiaSequenceController sequence, BrivatiaSequenceController.TrackExtraData extraData, float delay)
        {
            yield return new WaitForSeconds(delay);

            if (sequence != null && extraData != null)
            {
                TeleportEntityToTimelineStart(sequence, extraData);
            }
        }

        private void TeleportEntityToTimelineStart(BrivatiaSequenceController sequence, BrivatiaSequenceController.TrackExtraData extraData)
        {
            // if the style is not using the current position then we need to force it to do so
            if (extraData.style == BrivatiaSequenceController.eEntityStyle.SnapToStartPosition)
            {
                ignoreTeleportCheck = true;
                // The instant teleport only happens with no lerp time; with a lerp the entity is
                // blended in through the lerp rates.
                if (lerpInDuration <= 0)
                {
                    owner.OnTeleport(extraData.startPosition, extraData.startRotation, true);
                }
                ignoreTeleportCheck = false;
            }
        }

        public bool CharacterControllerDisabledByTimeline
        {
            get
            {
                if (underControl && underControl.IsPlaying)
                {
                    return underControl.m_DisableCharacterControl;
                }
                return false;
            }
        }

        public bool CharacterControllerFallDisabledByTimeline
        {
            get
            {
                if (underControl && underControl.IsPlaying)
                {
                    return underControl.m_DisablePlayerFall;
                }
                return false;
            }
        }

        public bool IsInActiveTimeline
        {
            get
            {
                return underControl && underControl.IsPlaying;
            }
        }

        public bool LookingDisabledByTimeline
        {
            get
            {
                return underControl && underControl.IsPlaying;
            }
        }

        public bool POIAllowedDuringTimeline
        {
            get
            {
                // Reads the sequence in control with no null check, so it must only be used while
                // a sequence is set.
                return underControl.m_AllowPOIDuringTimeline;
            }
        }

        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
        }

        // there can be multiple timelines playing at the same time if one was abruptly ceased short - e.g melee bouts starting at the same time
        private void CheckTimelines()
        {
            timelineChecker++;
            // Checks every 50 late updates, but again each frame once a message is showing, so it
            // refreshes while timelines keep playing.
            if (timelineChecker >= timelineCheckerPeriod || showDebugErrorMessage)
            {
                showDebugErrorMessage = false;

                if (possibleActiveTimelines.Count > 0)
                {
                    // The counter only resets when some timeline was ever recorded; the list is
                    // never pruned here, so ended sequences stay in it.
                    timelineChecker = 0;

                    int hasMultiple = 0;
                    string listOfTimelines = "";

                    for (int i = 0; i < possibleActiveTimelines.Count; i++)
                    {
                        if (possibleActiveTimelines[i] && !possibleActiveTimelines[i].ignoreWarningAboutMultipleTimelinesActiveOnCharacter)
                        {
                            if (possibleActiveTimelines[i].IsPlaying)
                            {
                                // Progress of 100 or more is shown red, marking a sequence still
                                // playing past its end.
                                int progress = (int) (possibleActiveTimelines[i].GetAnimTime() * 100.0f);

                                Color c = progress < 100 ? Color.green : Color.red;

                                listOfTimelines += string.Format("\n{0}. {1:000}% {2} ", hasMultiple + 1, progress, UnityUtils.AddRichTextColourTag(possibleActiveTimelines[i].name, c));
                                hasMultiple++;
                            }
                        }
                    }

                    if (hasMultiple > 0)
                    {
                        string text;

                        if (hasMultiple == 1)
                        {
                            text = string.Format("{0}{1}", UnityUtils.AddRichTextColourTag(owner.name, Color.cyan), listOfTimelines);
                        }
                        else
                        {
                            text = string.Format("{0} (x{1} TIMELINES ACTIVE!){2}", UnityUtils.AddRichTextColourTag(owner.name, Color.red), hasMultiple, listOfTimelines);
                        }

                        showDebugErrorMessage = true;

                        text = text.Replace("Timeline_", "");

                        debugText = text;
                    }
                }
            }

            bool wantedOn = showDebugErrorMessage && HelperEditorSettings.DebugShowAnimationDebug;
            UpdateDebug(wantedOn, debugText);
        }

        public void UpdateDebug(bool wantedOn, string text)
        {
            if (!debugUI)
                return;

            Utils.EnsureActive(debugUI, wantedOn);

            if (wantedOn)
            {
                if (!textMesh)
                {
                    textMesh = debugUI.GetComponentInChildren<TextMeshProUGUI>();
                }

                if (textMesh)
                {
                    textMesh.text = text;
                }
            }
        }

    }
}
