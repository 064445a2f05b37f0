/*
 * Runs one scripted step of automated play: it moves the main player toward targets, teleports it,
 * sets HelperEditorSettings force flags or waits on game state until a per-action condition is
 * met. AutoPlayContent calls SetOwner and later ExternallyTrigger, which resets per-run state and
 * arms the step. Once the game is ready and the screen is fully faded in, Update starts the step
 * through CheckForTrigger and OnActionStart, then runs the switch on action each frame.
 * OnActionComplete starts a pause of delayAfterActionComplete seconds, after which
 * owner.TriggerNext arms the following step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



namespace brivatia
{
    [AddComponentMenu("brivatia/Core/AutoPlayCommand")]
    public class AutoPlayCommand : MonoBehaviour
    {

        public enum eAction { Goto, UseInteraction, StartUsingInteraction, Teleport, Delay, WaitForInteractionInUse, WaitForAIControlBoxTriggered, 
            UseContextActionA, UseBlueCharge, UseRedCharge, UsePurpleCharge, StopUsingInteraction, WaitForNextLevelLoad, 
            TeleportToReloadPoint, WaitForPlayerToBeAboveTarget, ToggleBlueCharge, ReloadGame};

        public eAction action;

        public GameProgressionReloadPoint reloadPoint;

        /// <summary>
        /// Seconds to wait after any action completes before the owner triggers the next step; zero
        /// advances on the next Update.
        /// </summary>
        public float delayAfterActionComplete;

        /// <summary>
        /// findClosestTarget and useNthTargetFound only affect the name search in FindTarget, which
        /// runs only when optionalTargetName is set.
        /// </summary>
        [Header("When multiple targets exist use closest")]
        public bool findClosestTarget;

        [Header("OR use Nth target found")] 
        public int useNthTargetFound;

        [Header("Or object")]
        public GameObject target;

        PathBase path;
        /// <summary>
        /// Per-run values cleared by Reset: pathDistance and atEndTimer drive the fixed-speed path
        /// walk, and interactionHasBeenUsed records that the interaction was seen in use.
        /// </summary>
        float pathDistance;
        /// <summary>
        /// actionCompleted stays true after completion, and actionInProgress stays true as well, so
        /// the step neither reruns nor restarts until ExternallyTrigger resets both.
        /// </summary>
        bool actionInProgress;
        bool actionCompleted;
        CharacterItemInteractionBase intendedInteraction;
        bool interactionHasBeenUsed;
        bool wasExternallyTriggered;
        float atEndTimer;

        float delayTimer;

        AutoPlayContent owner;
        AIControlBox controlBox;

        bool doingFinalDelay;
        float finalDelayTimer;
        bool hasStartedLoading;

        public float delayPeriod = 2f;

        [Header("Find an item in the scene based on name?")]
        public string optionalTargetName = "";

        /// <summary>
        /// Horizontal arrival radius used by GetCurrentTarget when no path is set, so Teleport
        /// relies on it as well as Goto.
        /// </summary>
        [ConditionalHide("action", ConditionalHideAttribute.Comparer.Equals, (int)eAction.Goto)]
        public float getWithinRange = 0.1f;
        [Space]
        public bool headForNearestPointOnPath = true;
        [Header("If headForNearestPointOnPath we use this")]
        public float _pathAheadTarget = 2f;
        [Header("If not headForNearestPointOnPath we traverse whole path at this speed")]
        public float _pathTraversalSpeed = 1f;

        /// <summary>
        /// Resolved at each start from target, or by name when target is unset; GetCurrentTarget
        /// and WaitForPlayerToBeAboveTarget read it.
        /// </summary>
        public GameObject internalLiveTarget;

        /// <summary>
        /// Renames the object to AutoPlay_ plus the action when its name is empty, is GameObject or
        /// lacks the action name; an object named AutoPlay_TeleportToReloadPoint with action
        /// Teleport is kept, since its name contains Teleport.
        /// </summary>
        void OnValidate()
        {
            if (!UnityUtils.CanValidateObjectNow(gameObject))
                return;

            string target = string.Format("AutoPlay_{0}", action.ToString());
            if (string.IsNullOrEmpty(gameObject.name) || gameObject.name == "GameObject" ||  !gameObject.name.Contains(action.ToString()))
                gameObject.name = target;
        }

        bool IsActionInProgress()
        {
            return actionInProgress && !actionCompleted;
        }

        /// <summary>
        /// Clears per-run state so OnActionStart resolves targets afresh; Unity also calls Reset in
        /// the editor when the component is added or reset.
        /// </summary>
        void Reset()
        {
            internalLiveTarget = null;
            pathDistance = 0f;
            actionInProgress = false;
            actionCompleted = false;
            intendedInteraction = null;
            interactionHasBeenUsed = false;
            wasExternallyTriggered = false;
            atEndTimer = 0f;
            delayTimer = 0f;
            doingFinalDelay = false;
            finalDelayTimer = 0f;
            hasStartedLoading = false;
        }


        public void SetOwner(AutoPlayContent _owner)
        {
            owner = _owner;
        }


        /// <summary>
        /// Called by AutoPlayContent to start this step: wipes state left from an earlier run so
        /// that CheckForTrigger can call OnActionStart again.
        /// </summary>
        public void ExternallyTrigger()
        {
            Reset();
            wasExternallyTriggered = true;
        }


        void Update()
        {
            // Nothing advances until the game and main player are ready, a pending final delay
            // included.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if(doingFinalDelay)
            {
                finalDelayTimer += Time.deltaTime;
                if (finalDelayTimer >= delayAfterActionComplete)
                {
                    doingFinalDelay = false;
                    if (owner)
                        owner.TriggerNext(this);
                }
                return;
            }
            float elapsed = Time.deltaTime;

            // Only starting waits for a full fade-in; an action already in progress keeps running
            // below regardless.
            if(AppManagerSomerville.IsGameReady && AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn())
                CheckForTrigger(elapsed);

            if (IsActionInProgress())
            {
                switch (action)
                {
                    default:
                        break;

                    case eAction.Goto:
                        Vector3 target;
                        Quaternion targetRotation;
                        // GetCurrentTarget returns false on arrival, at the path end or with no
                        // target, which ends NPC mode and completes the step.
                        if (GetCurrentTarget(elapsed, out target, out targetRotation))
                            AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCTarget(target);
                        else
                        {
                            AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCMode(false);
                            OnActionComplete();
                        }
                        break;


                    case eAction.Teleport:
                        // Teleports to the target every frame until GetCurrentTarget reports
                        // arrival; the target's rotation is passed only when no path is set,
                        // otherwise identity.
                        if (GetCurrentTarget(elapsed, out target, out targetRotation))
                            AppManagerSomerville.Helper_PlayerEntity.OnTeleport(target, targetRotation, true, false);
                        else
                        {
                            AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCMode(false);
                            OnActionComplete();
                        }
                        break;

                    case eAction.UseInteraction:
                    case eAction.StartUsingInteraction:

                        // With no interaction resolved this case does nothing each frame and the
                        // step stays in progress.
                        if(intendedInteraction)
                        {
                            if(!intendedInteraction.IsInUse)
                            {
                                // Before the interaction is first seen in use, the player is
                                // walked toward its ideal location; once it has been in use and is
                                // free again, UseInteraction completes.
                                if (!interactionHasBeenUsed)
                                {
                                    Vector3 targetPos;
                                    Quaternion rotation;

                                    intendedInteraction.GetIdealInteractionLocation(AppManagerSomerville.Helper_PlayerEntity.WorldPosition, out targetPos, out rotation);
                                    AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCTarget(targetPos);
                                }
                                else
                                {
                                    AutoPlayManager.SetDebugText(string.Format("{0} interactionHasBeenUsed", intendedInteraction.name));
                                    OnActionComplete();
                                }
                            }
                            else
                            {
                                interactionHasBeenUsed = true;

                                // StartUsingInteraction completes as soon as use begins and leaves
                                // the intent set, since OnActionComplete stops it only for
                                // UseInteraction and StopUsingInteraction.
                                if(action == eAction.StartUsingInteraction)
                                {
                                    AutoPlayManager.SetDebugText(string.Format("{0} StartUsingInteraction", intendedInteraction.name));
                                    OnActionComplete();
                                }
                            }
                        }
                        break;


                    case eAction.WaitForInteractionInUse:

                        if(intendedInteraction && intendedInteraction.IsInUse)
                            OnActionComplete();
                        break;

                    case eAction.Delay:
                        delayTimer += elapsed;
                        if (delayTimer >= delayPeriod)
                            OnActionComplete();
                        break;

                    case eAction.WaitForAIControlBoxTriggered:
                        // The control box is looked up by optionalTargetName, retried every frame
                        // while not found.
                        if(controlBox == null)
                        {
                            controlBox = SomervilleUtils.FindNamedObjectInScenes<AIControlBox>(true, optionalTargetName, 0);
                        }

                        // Completes once the box is not idle or has finished; an idle, unfinished
                        // box keeps the step waiting.
                        if (controlBox && !(controlBox.IsAIControlBoxIdle() && !controlBox.IsAIControlBoxFinished()))
                            OnActionComplete();
                        break;

                    case eAction.UseContextActionA:
                    case eAction.UseBlueCharge:
                    case eAction.UseRedCharge:
                    case eAction.UsePurpleCharge:
                        {
                            // The flag stays true while delayTimer is below delayPeriod and is
                            // written false on the completing frame; with the default of 2 it is
                            // held about two seconds, and UsePurpleCharge holds blue and red
                            // together.
                            bool onGoing = true;
                            delayTimer += elapsed;
                            if (delayTimer >= delayPeriod)
                                onGoing = false;

                            if (action == eAction.UseContextActionA)
                                HelperEditorSettings.forceContextActionA = onGoing;
                            else if(action == eAction.UseBlueCharge)
                                HelperEditorSettings.forceContextActionBlue = onGoing;
                            else if(action == eAction.UseRedCharge)
                                HelperEditorSettings.forceContextActionRed = onGoing;
                            else
                            {
                                HelperEditorSettings.forceContextActionBlue = onGoing;
                                HelperEditorSettings.forceContextActionRed = onGoing;
                            }

                            if (!onGoing)
                                OnActionComplete();
                        }
                        break;
                    case eAction.StopUsingInteraction:
                        // The intent is stopped in OnActionComplete on the interaction this step
                        // resolved.
                        OnActionComplete();
                        break;

                    case eAction.WaitForNextLevelLoad:
                        {
                            bool stillBusy = AppManagerSomerville.singleton.streamManager.IsBusy();
                            // Needs a busy frame followed by an idle one; since completion is
                            // tested before the flag is set, a load that ends before this step
                            // starts is not seen.
                            if (hasStartedLoading && !stillBusy)
                                OnActionComplete();

                            if (!hasStartedLoading && stillBusy)
                                hasStartedLoading = true;
                        }
                        break;

                    case eAction.TeleportToReloadPoint:
                        {
                            // A missing reload point or spawner leaves the step in progress and
                            // retries next frame.
                            if (!reloadPoint)
                                break;

                            var spawner = RuntimeDebugScriptDoGameCommand.FindPlayerSpawner(reloadPoint);
                            if (!spawner)
                                break;

                            AppManagerSomerville.Helper_PlayerEntity.OnTeleport(spawner.spawnLocation.position, spawner.spawnLocation.rotation, true, false);
                            OnActionComplete();
                        }
                        break;

                    case eAction.WaitForPlayerToBeAboveTarget:
                        if (AppManagerSomerville.Helper_PlayerEntity.WorldPosition.y > internalLiveTarget.transform.position.y)
                            OnActionComplete();
                        break;

                    case eAction.ToggleBlueCharge:
                        // Flips the flag once and completes, so a pair of ToggleBlueCharge steps
                        // turns it on and then off.
                        HelperEditorSettings.forceContextActionBlue = !HelperEditorSettings.forceContextActionBlue;
                        OnActionComplete();
                        break;

                    case eAction.ReloadGame:
                        AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint(reloadPoint.developerName, false);
                        OnActionComplete();
                        break;

                }
            }
        }

        /// <summary>
        /// Starts the action once per arming: ExternallyTrigger clears actionInProgress and sets
        /// wasExternallyTriggered.
        /// </summary>
        void CheckForTrigger(float elapsed)
        {
            if (!actionInProgress)
            {
                if(wasExternallyTriggered)
                    OnActionStart();
            }
        }

        /// <summary>
        /// With findClosestTarget and a player present, searches by optionalTargetName relative to
        /// the player position; otherwise asks for the useNthTargetFound match. Each search runs
        /// with the flag false, then again with it true if nothing is found.
        /// </summary>
        T FindTarget<T>() where T : Component
        {
            T retVal = default(T); 
            
            if (findClosestTarget && AppManagerSomerville.Helper_PlayerEntity)
            {
                Vector3 targetPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                retVal = SomervilleUtils.FindNamedObjectInScenes<T>(false, optionalTargetName, targetPosition);
                if (!retVal)
                    retVal = SomervilleUtils.FindNamedObjectInScenes<T>(true, optionalTargetName, targetPosition);
            }
            else
            {
                retVal = SomervilleUtils.FindNamedObjectInScenes<T>(false, optionalTargetName, useNthTargetFound);
                if (retVal == null)
                    retVal = SomervilleUtils.FindNamedObjectInScenes<T>(true, optionalTargetName, useNthTargetFound);
            }

            return retVal;
        }

        /// <summary>
        /// Components on target take priority; the name search fills only what target left empty: a
        /// Transform for internalLiveTarget when target is unset, and the interaction when none was
        /// found.
        /// </summary>
        void OnActionStart()
        {
            actionInProgress = true;
            atEndTimer = 0f;
            pathDistance = 0f;

            internalLiveTarget = target;

            if (target)
            {
                path = target.GetComponent<PathBase> ();
                // The interaction is looked up on the target object.
                intendedInteraction = target.GetComponent<CharacterItemInteractionBase>();
            }

            if (!string.IsNullOrEmpty(optionalTargetName))
            {
                if (target == null)
                {
                    var transform = FindTarget<Transform>();
                    if (transform)
                        internalLiveTarget = transform.gameObject;
                }

                if(intendedInteraction == null)
                    intendedInteraction = FindTarget<CharacterItemInteractionBase>();
            }

            // Only these actions set the intent; others may still resolve an interaction, which
            // WaitForInteractionInUse and StopUsingInteraction read.
            if(action == eAction.UseInteraction || action == eAction.StartUsingInteraction)
            {
                if(intendedInteraction)
                {
                    // set the intent
                    AppManagerSomerville.Helper_PlayerInteractionController.SetIntent(intendedInteraction);
                    AppManagerSomerville.Helper_PlayerInteractionController.SetInteractionTargetValue(1f); // yep - we can at full value
                }
            }
        }

        /// <summary>
        /// Leaves actionInProgress true; Update then runs only the final delay until TriggerNext.
        /// </summary>
        void OnActionComplete()
        {
            actionCompleted = true;

            doingFinalDelay = true;

            if (action == eAction.UseInteraction || action == eAction.StopUsingInteraction)
            {
                if (intendedInteraction)
                {
                    AppManagerSomerville.Helper_PlayerInteractionController.StopIntent(intendedInteraction);
                }
            }

        }

        /// <summary>
        /// Gives the point to head for and whether the action should continue, in one of three
        /// modes: following a path ahead of the player, walking a path at a fixed speed, or heading
        /// to internalLiveTarget.
        /// </summary>
        bool GetCurrentTarget(float elapsed, out Vector3 targetPosition, out Quaternion targetRotation)
        {
            Vector3 playerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            targetRotation = Quaternion.identity;

            if (path)
            {
                if(headForNearestPointOnPath)
                {
                    Vector3 nearestPos;
                    float linearDistanceAlongPath;
                    int nextVertIndex;
                    path.Optimised_FindPositionAlong(playerPosition, _pathAheadTarget, out nearestPos, out targetPosition, out linearDistanceAlongPath, out nextVertIndex);

                    // Continues while the reported distance along the path does not exceed
                    // Optimised_LinearPathDistance; past it the position is zeroed and false ends
                    // the move.
                    if (linearDistanceAlongPath <= path.Optimised_LinearPathDistance())
                        return true;
                    else
                    {
                        targetPosition = Vector3.zero;
                        return false;
                    }
                }
                else
                {
                    // Example: _pathTraversalSpeed 1 on a path of LinearDistance 10 reaches the
                    // end after 10 seconds and returns false 2 seconds later; Mathf.Min yields
                    // exactly LinearDistance, so the equality test holds.
                    pathDistance = Mathf.Min(path.LinearDistance, pathDistance + _pathTraversalSpeed * elapsed);
                    path.Optimised_FindPointAtLinearDistance(pathDistance, out targetPosition);

                    if (pathDistance == path.LinearDistance)
                        atEndTimer += elapsed;

                    return atEndTimer < 2f;
                }
            }
            else
            {
                // A missing target ends the action at once, with a debug line.
                if(internalLiveTarget == null)
                {
                    AutoPlayManager.SetDebugText(string.Format("AutoPlay {0} has null target", name));
                    targetPosition = Vector3.zero;
                    return false;
                }

                targetPosition = internalLiveTarget.transform.position;

                // we offer rotation in this case
                targetRotation = internalLiveTarget.transform.rotation;

                // Height is dropped so only horizontal distance counts. Example: range 0.1 and
                // offset (0.05, 3, 0.05) give 0.005 against 0.01, so the player has arrived and
                // false is returned.
                Vector3 dif = playerPosition - targetPosition;
                dif.y = 0f;

                return dif.sqrMagnitude >= getWithinRange * getWithinRange;
            }
        }

    }
}
