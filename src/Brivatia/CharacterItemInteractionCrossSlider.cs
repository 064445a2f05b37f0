/*
 * Runs a slider that a character pushes out along one arm of a cross, driven by the stronger axis
 * of the player's stick. OnUpdate steps a grab state machine like the crank's, which sets a target
 * distance for UpdateAnimation. UpdateAnimation moves currentDistance at a fixed speed and places
 * sliderTransform along currentDirection, scaled by crossRadius. When no input is valid and no
 * data arrives, the slider either holds its position or, with useAutoOpenThreshold, runs fully
 * open or closed depending on which side of autoOpenThreshold it is.
 */
using UnityEngine;

namespace brivatia
{
    public class CharacterItemInteractionCrossSlider : CharacterItemInteractionBaseInputDevice
    {
        private enum eState
        {
            None,
            Idle,
            ReachingForItem,
            UsingItem,
            ReleasingItem,
            Finish,
        }

        [Header("IK Pose")]
        public IKPoseBase pickUpPose;

        [Space]
        public Transform sliderTransform;

        public float timeToReachOut = 0.05f;
        public float timeToPutDown = 0.2f;

        /// <summary>
        /// Local distance of the slider at full extension.
        /// </summary>
        public float crossRadius = 0.5f;

        /// <summary>
        /// Fraction of the arm per second that currentDistance moves; with 1 and 0.1 s per update,
        /// it moves 0.1 each update.
        /// </summary>
        [Header("This gives a sense of weight and momentum to the slider")]
        public float sliderMaxSpeed = 1.0f;
        [Range(0, 1)]
        public float sliderAccelerationPeriod = 0.5f;

        /// <summary>
        /// Multiplies currentSliderSpeed when the distance is clamped at 0 or 1.
        /// </summary>
        [Header("Should the slider bounce at limits ?")]
        public float bounceScale = -0.1f;

        [Space]
        public bool useAutoOpenThreshold = true;
        [Range(0, 1)]
        public float autoOpenThreshold = 0.5f;

        [Space]
        private float currentSliderSpeed;

        eState currentState = eState.Idle;
        float stateTimer = 0.0f;
        float currentIKWeight = 0.0f;

        float _sliderVelocity = 0.5f;

        //Inputs
        float currentDistance = 0.0f;
        /// <summary>
        /// Distances are fractions of crossRadius, with 0 at the centre.
        /// </summary>
        float targetDistance = 0.0f;
        /// <summary>
        /// The arm the slider is on, kept when the stick is centred.
        /// </summary>
        Vector2 currentDirection;

        public override void DoValidate()
        {
            base.DoValidate();
            IKToolPreviewable.MakePreviewable(gameObject, pickUpPose, sliderTransform);
        }

        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
        {
            if (action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside ||
                action == PlayerStatus.ePlayerAction.RunWhenOutside ||
                action == PlayerStatus.ePlayerAction.MoveAround)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only an idle slider can be taken, and the base class is not consulted.
        /// </summary>
        public override bool IsAvailableForUse()
        {
            return (currentState == eState.Idle);
        }

        public override bool IsInUse
        {
            get
            {
                return (currentState != eState.Idle ||
                    currentClient != null);
            }
        }

        EntityComponentIKManagerBiped IKManager()
        {
            if (!currentClient)
            {
                return null;
            }
            return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
        }

        protected void SetPhysicsComponents(bool active)
        {
            if (disableCollidersDuringInteraction)
            {
                foreach (var col in colliders)
                {
                    col.enabled = active;
                }
            }
            if (disableRigidBodyDuringInteraction)
            {
                foreach (var rb in rigidbodies)
                {
                    rb.isKinematic = !active;
                }
            }
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            UpdateState(elapsed);

            if (entityComponentIKManager && IsIKActive())
            {
                if (pickUpPose)
                {
                    var ent = sliderTransform ? sliderTransform : transform;
                    Quaternion rotation = ent.rotation;
                    Vector3 position = ent.position;
                    pickUpPose.SetData(entityComponentIKManager.bipedIKManager, position, rotation);
                }
            }
        }

        /// <summary>
        /// IK stays on for the whole grab, including the idle frame after a client is assigned.
        /// </summary>
        public override bool IsIKActive()
        {
            return (IsInUse);
        }

        /// <summary>
        /// pickUpPose is used without a check in the reach and use states, so it must be assigned.
        /// </summary>
        void UpdateState(float elapsed)
        {
            currentIKWeight = 0;
            eState nextState = eState.None;
            bool userInputValid = false;
            switch (currentState)
            {
                case eState.Idle:
                    if (currentClient != null)
                    {
                        SetPhysicsComponents(false);
                        nextState = eState.ReachingForItem;
                    }
                    break;

                case eState.ReachingForItem:
                    pickUpPose.UpdateUserTransform(elapsed, currentClient.PositionTracker, transform);
                    // Weight ramps from 0 to 1 over timeToReachOut, as for the crank.
                    currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0.0f, 1.0f);

                    if (!HasRequiredInputAndAbleToInteract())
                    {
                        nextState = eState.Finish;
                    }
                    else if (stateTimer >= timeToReachOut)
                    {
                        nextState = eState.UsingItem;
                    }
                    break;
                case eState.UsingItem:
                    pickUpPose.UpdateUserTransform(elapsed, currentClient.PositionTracker, transform);
                    currentIKWeight = 1.0f;
                    
                    if (!HasRequiredInputAndAbleToInteract())
                    {
                        nextState = eState.ReleasingItem;
                    }
                    else
                    {
                        Vector2 direction;
                        GetUserInput(out direction);

                        // A centred stick keeps the last arm, so the slider runs back along it.
                        if (direction != Vector2.zero)
                            currentDirection = direction;
                        // The target is the squared stick length, so a half push of 0.5 asks for
                        // 0.25 of the arm and small pushes move the slider little.
                        targetDistance = direction.sqrMagnitude;
                        userInputValid = true;
                    }
                    break;
                case eState.ReleasingItem:
                {
                    var t = Mathf.Min(1.0f, stateTimer / timeToPutDown);
                    t = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, t);
                    targetDistance = 0;
                    currentIKWeight = 1.0f;
                    
                    if (stateTimer >= timeToPutDown)
                    {
                        nextState = eState.Finish;
                    }
                    break;
                }
                case eState.Finish:
                    SetPhysicsComponents(true);
                    currentClient = null;

                    nextState = eState.Idle;
                    break;
            }

            if (nextState != eState.None)
            {
                currentState = nextState;
                stateTimer = 0;
            }
            else
            {
                stateTimer += elapsed;
            }

            UpdateAnimation(elapsed, userInputValid);
        }

        /// <summary>
        /// Speed is always plus or minus sliderMaxSpeed towards the target, so currentDistance
        /// steps by sliderMaxSpeed × elapsed each update.
        /// </summary>
        void UpdateAnimation(float elapsed, bool userInputValid)
        {
            if (!userInputValid && !isReceivingData)
            {
                if (useAutoOpenThreshold)
                {
                  
                    // Snaps a released slider to an end: below autoOpenThreshold it closes,
                    // otherwise it opens.
                    targetDistance = (currentDistance < autoOpenThreshold) ? 0 : 1;
                }
                else
                {
                    targetDistance = currentDistance;
                }
            }
            float acceleration = 0;
            if (targetDistance > currentDistance)
                acceleration = sliderMaxSpeed;
            else if (targetDistance < currentDistance)
                acceleration = -sliderMaxSpeed;

            currentSliderSpeed = acceleration;
            currentDistance += currentSliderSpeed * elapsed;

            if (currentDistance < 0 || currentDistance > 1)
            {
                currentDistance = Mathf.Clamp(currentDistance, 0, 1);
                currentSliderSpeed *= bounceScale;
            }

            if (sliderTransform)
            {
                sliderTransform.localPosition = currentDirection * (currentDistance * crossRadius);
            }
        }

        /// <summary>
        /// Reads the newest stored input from the player character and keeps only the stronger
        /// axis, so the slider moves along one arm. (0.6, 0.8) becomes (0, 0.8), and equal
        /// magnitudes keep y. Returns false with a zero direction when there is no player.
        /// </summary>
        bool GetUserInput(out Vector2 direction)
        {
            StateDrivenCharacterBase player = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            if (player)
            {
                PlayerCharacterInputState playerInput = player.GetHistoricInput(0);
                direction.x = playerInput.primaryX;
                direction.y = playerInput.primaryY;

                // If both x and y are filled, only return the higher one, with the other zeroed.
                if (direction.x != 0.0f &&
                    direction.y != 0.0f)
                {
                    if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                    {
                        direction.y = 0.0f;
                    }
                    else
                    {
                        direction.x = 0.0f;
                    }
                }

                return true;
            }

            direction = default(Vector2);
            return false;
        }
    }
}
