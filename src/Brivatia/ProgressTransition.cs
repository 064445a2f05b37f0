/*
 * A two-state machine that sets a progress marker when the player triggers it. While waiting, once
 * requiredProgress is met and the player is inside the zone (or no zone is required), it either
 * sets marker directly or asks for a fade-out transition that sets it. A successful request moves
 * it to Finished. From Finished it goes back to waiting only if onlyFireOnce is off. Nothing runs
 * until the game and main player are ready, and OnEnable resets the machine to waiting.
 */
using UnityEngine;

namespace brivatia
{
    public class ProgressTransition : MonoBehaviour
    {
        [Header("Is this only active with certain progress?")]
        public GameProgressionMarker requiredProgress;
        [Header("Trigger zone object or reference to a zone")]
        public bool requiredZone = true;
        public GameObject zone;

        [Header("Does this action only fire the first time?")]
        public bool onlyFireOnce = true;

        [Header("The progress we set")]
        public GameProgressionMarker marker;
        [Header("Define when the progress is set")]
        public eStyle style;

        [Header("If we fade in/out you can set parameters here")]
        public float optionalFadeOutTime = -1f;
        public float timeFadedAfterProgressChanged = 2f;
        public float optionalFadeInTime = -1f;

        /// <summary>
        /// The state persists across frames. Because OnEnable resets it, disabling and re-enabling
        /// a finished one-shot lets it fire again.
        /// </summary>
        eState state = eState.WaitingForPlayerToTrigger;
        /// <summary>
        /// Reset to 0 on each state change and otherwise increased by the frame time. It is not
        /// read anywhere else in this class.
        /// </summary>
        float stateTimer;

        void OnEnable()
        {
            state = eState.WaitingForPlayerToTrigger;
        }

        bool ResolveAndTestZone(GameObject zoneLink, Vector3 position)
        {
            // Resolves the link to a ZoneBase through ReferencingUtils. The test is false when
            // nothing resolves.
            var zoneBase = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<ZoneBase>(zoneLink);
            return zoneBase && zoneBase.IsInside(position);
        }


        void Update()
        {
            var dt = Time.deltaTime;

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            var nextState = eState.None;

            switch (state)
            {
                //this state waits for the player to trigger
                case eState.WaitingForPlayerToTrigger:

                    {
                        if (AppManagerSomerville.Helper_GameProgressMet(requiredProgress))
                        {
                            // When requiredZone is off, checkZone starts true, so progress alone
                            // triggers the transition.
                            var checkZone = !requiredZone;

                            if (requiredZone)
                            {
                                if (zone == null)
                                {
                                    // An empty zone falls back to this object and is written into
                                    // the field, so later frames reuse it.
                                    zone = gameObject;
                                }

                                // An inactive zone object never triggers.
                                if (zone && zone.gameObject.activeInHierarchy)
                                {
                                    var pos = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position;
                                    if (ResolveAndTestZone(zone, pos))
                                    {
                                        checkZone = true;
                                    }
                                }
                            }

                            if (checkZone)
                            {
                                //player has triggered us...
                                var nextProgress = marker;
                                if (nextProgress == null)
                                {
                                    // A missing marker posts an error and returns early, skipping
                                    // both the state change and the timer. The error repeats each
                                    // frame while the conditions hold.
                                    DebugManager.PostError("SetProgress - No next progress defined!", false);
                                    return;
                                }

                                if (style == eStyle.OnZoneEntrySetProgress)
                                {
                                    //set game progress
                                    AppManagerSomerville.singleton.gameStatus.SetGameProgress(nextProgress, true);

                                    nextState = eState.Finished;
                                }
                                else
                                {
                                    var list = new System.Collections.Generic.List<GameProgressionMarker>();
                                    list.Add(nextProgress);

                                    // If the request returns false, the state stays waiting and
                                    // the request is tried again next frame. The default fade
                                    // times of -1 are passed on unchanged.
                                    if (AppManagerSomerville.singleton.gameStatus.RequestBlackOutProgress(list, optionalFadeOutTime, timeFadedAfterProgressChanged, optionalFadeInTime))
                                    {
                                        nextState = eState.Finished;
                                    }
                                }
                            }
                        }

                        break;
                    }

                case eState.Finished:
                    // With onlyFireOnce off and the player still in the zone, it fires every other
                    // frame. Example: frame 1 fires, frame 2 returns to waiting, frame 3 fires
                    // again.
                    if (!onlyFireOnce)
                    {
                        nextState = eState.WaitingForPlayerToTrigger;
                    }
                    break;

            }

            // None means no transition this frame.
            if (nextState != eState.None)
            {
                state = nextState;
                stateTimer = 0;
            }
            else
            {
                stateTimer += dt;
            }
        }

        enum eState
        {
            None,
            WaitingForPlayerToTrigger,
            Finished
        }

        public enum eStyle
        {
            OnZoneEntrySetProgress,
            OnZoneEntryUseFadeTransitionToSetProgress
        }
    }
}
