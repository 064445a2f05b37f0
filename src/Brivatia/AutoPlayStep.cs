/*
 * Runs one step of a simpler scripted chain in which each step arms nextStep itself when done,
 * with no owner and no pause between steps. A step starts when autoTrigger is set, when the player
 * is inside zone, or after ExternallyTrigger. Update then walks the player to a target or along a
 * path, or into an interaction, until OnActionComplete. After completing, actionInProgress stays
 * true, so no trigger restarts the step until ExternallyTrigger resets it.
 */
using UnityEngine;


namespace brivatia
{
    [AddComponentMenu("brivatia/Core/AutoPlayStep")]
    public class AutoPlayStep : MonoBehaviour
    {
        public enum eAction { Goto, UseInteraction, StartUsingInteraction };

        public eAction action;

        [Header("Find an item in the scene based on name?")]
        public string optionalTargetName = "";

        [Header("Once completed do we do something else ...")]
        public AutoPlayStep nextStep;

        [Header("How are we triggered - on enable or by zone etc?")]
        public bool autoTrigger;
        public ZoneBase zone;

        public bool headForNearestPointOnPath = true;
        [Header("If headForNearestPointOnPath we use this")]
        public float _pathAheadTarget = 2f;
        [Header("If not headForNearestPointOnPath we traverse whole path at this speed")]
        public float _pathTraversalSpeed = 1f;

        [Header("Or object")]
        public GameObject target;

        PathBase path;
        float pathDistance;
        bool actionInProgress;
        bool actionCompleted;
        CharacterItemInteractionBase intendedInteraction;
        bool interactionHasBeenUsed;
        bool wasExternallyTriggered;
        float atEndTimer;

        bool IsActionInProgress()
        {
            return actionInProgress && !actionCompleted;
        }

        /// <summary>
        /// Clears per-run state so OnActionStart can run again; Unity also calls Reset in the
        /// editor when the component is added or reset.
        /// </summary>
        void Reset()
        {
            pathDistance = 0f;
            actionInProgress = false;
            actionCompleted = false;
            intendedInteraction = null;
            interactionHasBeenUsed = false;
            wasExternallyTriggered = false;
            atEndTimer = 0f;
        }

        public void ExternallyTrigger()
        {
            Reset();
            wasExternallyTriggered = true;
        }


        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            float elapsed = Time.deltaTime;
            CheckForTrigger(elapsed);

            if (IsActionInProgress())
            {
                switch (action)
                {
                    default:
                        break;

                    case eAction.Goto:
                        {
                            Vector3 target;
                            if (GetCurrentTarget(elapsed, out target))
                                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCTarget(target);
                            else
                            {
                                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCMode(false);
                                OnActionComplete();
                            }
                            break;
                        }

                    case eAction.UseInteraction:
                    case eAction.StartUsingInteraction:

                        // With no interaction resolved this case does nothing and the step stays
                        // in progress.
                        if(intendedInteraction)
                        {
                            if(!intendedInteraction.IsInUse)
                            {
                                // Walks toward the ideal location until the interaction is first
                                // seen in use; UseInteraction completes once it is free again
                                // after that, StartUsingInteraction as soon as use begins.
                                if (!interactionHasBeenUsed)
                                {
                                    Vector3 targetPos;
                                    Quaternion rotation;

                                    intendedInteraction.GetIdealInteractionLocation(AppManagerSomerville.Helper_PlayerEntity.WorldPosition, out targetPos, out rotation);
                                    AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetNPCTarget(targetPos);
                                }
                                else
                                    OnActionComplete();
                            }
                            else
                            {
                                interactionHasBeenUsed = true;

                                if(action == eAction.StartUsingInteraction)
                                    OnActionComplete();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// zone is checked every frame while the step has not started; autoTrigger starts it on the
        /// first ready frame.
        /// </summary>
        void CheckForTrigger(float elapsed)
        {
            var playerPos = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;

            if (!actionInProgress)
            {
                if (autoTrigger || wasExternallyTriggered || (zone && zone.IsInside(playerPos)))
                    OnActionStart();
            }
        }

        /// <summary>
        /// Unlike AutoPlayCommand, any action that resolves an interaction sets the intent, Goto
        /// included, and the name search finds only an interaction, never a Goto target.
        /// </summary>
        void OnActionStart()
        {
            actionInProgress = true;
            atEndTimer = 0f;
            pathDistance = 0f;

            if (target)
            {
                path = target.GetComponent<PathBase> ();
                intendedInteraction = target.GetComponent<CharacterItemInteractionBase>();
            }

            // The name search is used only when no interaction was found on the target.
            if (intendedInteraction == null && !string.IsNullOrEmpty(optionalTargetName))
                intendedInteraction = SomervilleUtils.FindNamedObjectInScenes<CharacterItemInteractionBase>(true, optionalTargetName, 0);

            if(intendedInteraction)
            {
                // set the intent
                AppManagerSomerville.Helper_PlayerInteractionController.SetIntent(intendedInteraction);
                AppManagerSomerville.Helper_PlayerInteractionController.SetInteractionTargetValue(1f); // yep - we can at full value
            }
        }

        void OnActionComplete()
        {
            actionCompleted = true;

            // Only UseInteraction stops the intent, so StartUsingInteraction, or a Goto whose
            // target carries an interaction, leaves it set.
            if (action == eAction.UseInteraction)
            {
                if (intendedInteraction)
                {
                    AppManagerSomerville.Helper_PlayerInteractionController.StopIntent(intendedInteraction);
                }
            }

            // nextStep is armed at once; there is no pause like AutoPlayCommand's
            // delayAfterActionComplete.
            if(nextStep)
                nextStep.ExternallyTrigger();
        }

        /// <summary>
        /// Same path handling as AutoPlayCommand.GetCurrentTarget, but without a path it heads
        /// straight to target with a fixed horizontal radius of 0.1 and gives no rotation.
        /// </summary>
        bool GetCurrentTarget(float elapsed, out Vector3 targetPosition)
        {
            Vector3 playerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;

            if (path)
            {
                if(headForNearestPointOnPath)
                {
                    Vector3 nearestPos;
                    float linearDistanceAlongPath;
                    int nextVertIndex;
                    path.Optimised_FindPositionAlong(playerPosition, _pathAheadTarget, out nearestPos, out targetPosition, out linearDistanceAlongPath, out nextVertIndex);

                    // Continues while the reported distance along does not exceed
                    // Optimised_LinearPathDistance; beyond it false ends the Goto.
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
                    // Clamped to LinearDistance, so the equality below becomes exact at the end,
                    // and the move ends 2 seconds after reaching it; for example, speed 1 on a
                    // path 5 long ends after 7 seconds.
                    pathDistance = Mathf.Min(path.LinearDistance, pathDistance + _pathTraversalSpeed * elapsed);
                    path.Optimised_FindPointAtLinearDistance(pathDistance, out targetPosition);

                    if (pathDistance == path.LinearDistance)
                        atEndTimer += elapsed;

                    return atEndTimer < 2f;
                }
            }
            else
            {
                targetPosition = target.transform.position;

                // Height is ignored; arrival means a horizontal offset of 0.1 or less. Example:
                // offset (0.05, 2, 0.05) has squared length 0.005, not above 0.01, so false ends
                // the Goto.
                Vector3 dif = playerPosition - targetPosition;
                dif.y = 0f;
                return dif.sqrMagnitude > 0.1f * 0.1f;
            }
        }
    }
}
