/*
 * Eases a transform toward a target position, rotation and scale while an agent can interact, and
 * can ease it back to its starting values once none can. Each update, after the game and main
 * player are ready, it refreshes the interacting agents and captures the start and target values
 * once. It then checks interaction through the inherited helpers and calls either MoveObject or
 * ReturnToOriginalTransformValues. Targets come either from another transform or from offsets
 * added to the starting values.
 */
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    public class EntityComponentChangeTransform : EntityComponentMoveObject
    {
        [Header("Adjustment Params")]
        public float speed = 5f;

        [Header("If we aren't using another GameObject's specific transform values, manually define how we want this object's transform to change.")]
        [Tooltip("Do we want to match the transform values of a specific object, or just define Vector values here?")]
        public bool useSpecificTransformForValues = false;
        [Tooltip("Optional, for matching transform of a specific GameObject.")]
        public Transform targetTransform;
        /// <summary>
        /// Without a specific transform, these are offsets added to the starting values. After
        /// initialisation they hold the absolute targets, so editing them at runtime sets the
        /// target directly.
        /// </summary>
        public Vector3 targetPosition;
        public Vector3 targetEulerAngles;
        public Vector3 targetScale;

        [Header("What do we want this object's transform to do?")]
        public bool shouldMove;
        public bool shouldRotate;
        public bool shouldResize;

        [Header("When do we want this object's transform to change?")]
        public eTriggerEvent triggerEvent;
        public bool shouldReturnToOriginalTransformValuesIfAgentLeavesZone;

        // Keep track of this component's original transform values for each category.
        private Vector3 originalPosition;
        private Vector3 originalEulers;
        private Vector3 originalScale;

        // Determines whether or not the values for target transform positions have been initialized.
        private bool transformValuesInitialized = false;

        /// <summary>
        /// Initialisation waits for the first ready update, so it captures the pose at that moment.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                InitializeInteractingAgents();

                // If the target transform values have not been initialized, do that now.
                if (!transformValuesInitialized)
                    InitializeTransformValues();

                CheckIfBeingInteractedWith(elapsed);

                if (agentCanInteract)
                {
                    MoveObject(elapsed);
                }
                else
                {
                    if (shouldReturnToOriginalTransformValuesIfAgentLeavesZone)
                    {
                        ReturnToOriginalTransformValues(elapsed);
                    }
                }
            }
        }

        // Set the target transform values that this component will use for the adjustment.
        private void InitializeTransformValues()
        {
            originalPosition = transformToChange.position;
            originalEulers = transformToChange.eulerAngles;
            originalScale = transformToChange.localScale;

            if (useSpecificTransformForValues)
            {
                targetPosition = targetTransform.position;
                targetEulerAngles = targetTransform.eulerAngles;
                targetScale = targetTransform.localScale;
            }
            else
            {
                // Example: starting at (1, 0, 0) with targetPosition (0, 2, 0), the target becomes
                // (1, 2, 0). Scale adds the same way, so a (0, 0, 0) offset keeps the current
                // scale.
                targetPosition = transformToChange.position + targetPosition;
                targetEulerAngles = transformToChange.eulerAngles + targetEulerAngles;
                targetScale = transformToChange.localScale + targetScale;
            }

            // The flag makes this run only once, so the offsets are not added again on the next
            // frame.
            transformValuesInitialized = true;
        }

        public override void MoveObject(float elapsed)
        {
            switch (triggerEvent)
            {
                // Only OnAgentStaysInZone moves the object; OnAgentEntersZone does nothing here.
                case eTriggerEvent.OnAgentEntersZone:
                    break;
                case eTriggerEvent.OnAgentStaysInZone:
                    // Lerp with speed * elapsed closes a fixed share of the remaining gap each
                    // frame. With speed 5 and elapsed 0.02 it covers 10 percent, so the object
                    // approaches the target without ever reaching it exactly, while a share of 1
                    // or more snaps it there.
                    if (shouldMove)
                        transformToChange.position = Vector3.Lerp(transformToChange.position, targetPosition, speed * elapsed);

                    if (shouldRotate)
                    {
                        Vector3 newValueToChange = LerpAngle(transformToChange.eulerAngles, targetEulerAngles, speed * elapsed);
                        transformToChange.eulerAngles = newValueToChange;
                    }

                    if (shouldResize)
                        transformToChange.localScale = Vector3.Lerp(transformToChange.localScale, targetScale, speed * elapsed);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Eases all three channels back whatever shouldMove, shouldRotate, shouldResize and
        /// triggerEvent say.
        /// </summary>
        private void ReturnToOriginalTransformValues(float elapsed)
        {
            transformToChange.position = Vector3.Lerp(transformToChange.position, originalPosition, speed * elapsed);
            // LerpAngle wraps per axis, so a return from 10 to 350 degrees
            // turns the short way.
            transformToChange.eulerAngles = LerpAngle(transformToChange.eulerAngles, originalEulers, speed * elapsed);
            transformToChange.localScale = Vector3.Lerp(transformToChange.localScale, originalScale, speed * elapsed);
        }

        /// <summary>
        /// Each Euler axis goes through Mathf.LerpAngle, which clamps t to 0..1 and treats angles
        /// 360 degrees apart as equal.
        /// </summary>
        private Vector3 LerpAngle(Vector3 StartAngle, Vector3 FinishAngle, float t)
        {
            var X = Mathf.LerpAngle(StartAngle.x, FinishAngle.x, t);
            var Y = Mathf.LerpAngle(StartAngle.y, FinishAngle.y, t);
            var Z = Mathf.LerpAngle(StartAngle.z, FinishAngle.z, t);
            return new Vector3(X, Y, Z);
        }

        public enum eTriggerEvent { OnAgentEntersZone, OnAgentStaysInZone };
    }
}
