/*
 * Runs a pull-cord interaction: a character reaches for the item, pulls it along a set direction,
 * lets it return, and repeats until enough full pulls set the transmitter value to 1. UpdateState
 * advances a per-frame state machine that sets the IK weight and a 0..1 pull progress
 * (currentDistance). UpdateAnimation turns that progress into slider movement and rotation.
 * OnUpdate then hands the pose, placed on the moving handle, to the character's IK manager.
 * Finishing restores the physics components and releases the client.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia {
    [ExecuteInEditMode]
    public class CharacterItemInteractionRipCord : CharacterItemInteractionBaseInputDevice {

        /// <summary>
        /// None is never stored as the current state; UpdateState uses it to mean no transition
        /// this frame.
        /// </summary>
        private enum eState {
            None,
            Idle,
            ReachingForItem,
            UsingItem,
            ReleasingItem,
            Finish,
        }

        [Header("IK Pose")]
        public IKPoseBase pickUpPose;
        [Header("For single handed carrying - you may want to use the other hand - define left handed use here")]
        public IKPoseBase pickUpPoseLeftHanded;
        public Vector3 pullDirection = Vector3.up;
        public float pullDistance = 0.4f;
        public float pullPeriod = 0.25f;
        public int requireThisManyPullsToActivate = 3;
        [Header("If you want something to move as player operates item set parent here")]
        public Transform sliderTransform;
        public bool usePullCurve = false;
        public AnimationCurve pullCurve;
        public Vector3 rotationAxis = Vector3.right;
        public Vector2 rotationRange = new Vector2(0, 110f);
        [Header("If you want something to rotate as player operates item set parent here")]
        public Transform rotationTransform;
        [Header("Once used do we stay that way")]
        public bool disableOnceUsed = true;
        [MinMaxAttribute(0f, 1f)]
        public Vector2 ikValidInSliderRange = new Vector2(0f, 1f);
        public float timeToReachOut = 0.05f;
        public float timeToPutDown = 0.5f;

        /// <summary>
        /// stateTimer counts the seconds spent in currentState and is reset to 0 on each
        /// transition. currentDistance is the normalized pull progress, from 0 at rest to 1 fully
        /// pulled.
        /// </summary>
        eState currentState = eState.Idle;
        int pulledCount = 0;
        float currentTransmitterValue = 0f;
        float stateTimer = 0;
        float currentIKWeight = 0f;
        float currentDistance = 0f;
        bool leftHandedIKPreferred = false;


        /// <summary>
        /// Maps a 0..1 pull progress onto rotationRange, so an input of 0 gives the rest angle
        /// rotationRange.x.
        /// </summary>
        float CalcCurrentAngle(float input) {
            return Utils.RangeToRange(input, 0f, 1f, rotationRange.x, rotationRange.y);
        }

        /// <summary>
        /// Registers the available poses for IK preview and puts the slider and rotation transforms
        /// back at their rest pose (progress 0) while editing.
        /// </summary>
        public override void DoValidate() {
            base.DoValidate();

            // IK PREVIEW
            {
                List<IKPoseBase> poses = new List<IKPoseBase>();
                IKToolPreviewable.HelperTryAddPose(poses, pickUpPose);
                IKToolPreviewable.HelperTryAddPose(poses, pickUpPoseLeftHanded);
                IKToolPreviewable.MakePreviewable(this.gameObject, poses.ToArray(), null);
            }

            // SLIDER
            if (sliderTransform) {
                sliderTransform.localPosition = Vector3.zero;
            }

            // ROTATION
            if (rotationTransform) {
                rotationTransform.localRotation = Quaternion.AngleAxis(CalcCurrentAngle(0f), rotationAxis);
            }
        }


        public override void OnStart() {
            base.OnStart();
            currentDistance = 0f;
            pulledCount = 0;
            currentTransmitterValue = 0f;
        }

        /// <summary>
        /// Only an idle item that has not been disabled by a completed activation can be picked up.
        /// </summary>
        public override bool IsAvailableForUse() {
            return (currentState == eState.Idle) && (!isDisabled);
        }

        public override bool IsInUse {
            get {
                return (currentState != eState.Idle) || (!!currentClient);
            }
        }

        EntityComponentIKManagerBiped IKManager() {
            if (!currentClient) {
                return null;
            }
            return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
        }

        /// <summary>
        /// Passing false switches colliders off and makes rigidbodies kinematic for the
        /// interaction; passing true restores them. Each part applies only when its matching flag
        /// is set.
        /// </summary>
        protected void SetPhysicsComponents(bool active) {
            // COLLIDERS
            if (disableCollidersDuringInteraction) {
                foreach (var collider in colliders) {
                    collider.enabled = active;
                }
            }

            // RIGIDBODIES
            if (disableRigidBodyDuringInteraction) {
                foreach (var rb in rigidbodies) {
                    rb.isKinematic = !active;
                }
            }
        }

        /// <summary>
        /// The left-handed pose is returned only when one is assigned and it was preferred when the
        /// interaction began.
        /// </summary>
        IKPoseBase CurrentPose {
            get {
                if ((!!pickUpPoseLeftHanded) && leftHandedIKPreferred) {
                    return pickUpPoseLeftHanded;
                }
                return pickUpPose;
            }
        }

        public override void OnUpdate(float elapsed) {
            base.OnUpdate(elapsed);
            // State is updated first so that the IK weight and the handle position sent to SetData
            // belong to this frame.
            UpdateState(elapsed);

            // SPECIFY IK POSE
            if ((!!entityComponentIKManager) && IsIKActive()) {
                var pose = CurrentPose;
                if (pose) {
                    // Anchoring the pose to the slider keeps the hand on the handle as it moves.
                    Transform useThisOne = (!!sliderTransform) ? sliderTransform : transform;
                    Quaternion itemRotation = useThisOne.rotation;
                    Vector3 itemPosition = useThisOne.position;
                    pose.SetData(entityComponentIKManager.bipedIKManager, itemPosition, itemRotation, currentIKWeight);
                }
            }
        }


        public override bool IsIKActive() {
            // IK applies only while the pull progress is inside ikValidInSliderRange. With the
            // default (0,1), it covers the whole pull.
            return (IsInUse) && ((currentDistance >= ikValidInSliderRange.x) && (currentDistance <= ikValidInSliderRange.y));
        }

        void UpdateState(float elapsed) {
            // Reset each frame, so the Idle and Finish states give the IK a weight of 0.
            currentIKWeight = 0f;
            eState newState = eState.None;
            var pose = CurrentPose;

            switch (currentState) {
                case eState.Idle:
                    if (currentClient != null) {
                        SetPhysicsComponents(false);
                        // Handedness is decided once, when the client takes the item, and is kept
                        // for the whole interaction.
                        leftHandedIKPreferred = !!pickUpPoseLeftHanded && interactionController.UseLeftHandedIKPose(transform.position);
                        newState = eState.ReachingForItem;
                    }
                    break;
                case eState.ReachingForItem:
                    pose.UpdateUserTransform(elapsed, currentClient.PositionTracker, transform);
                    // Ramps the hand in over timeToReachOut. For example, with 0.05 s and
                    // stateTimer at 0.025, the weight is 0.5.
                    currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0, 1);

                    // Losing input or the ability to interact ends the interaction at any point
                    // while reaching.
                    if (!HasRequiredInputAndAbleToInteract()) {
                        newState = eState.Finish;
                    } else if (stateTimer >= timeToReachOut) {
                        // Once the reach is complete, the pull starts only when the user pushes
                        // up. Otherwise the hand stays on the handle.
                        if (interactionController.GetUserInput(EntityComponentInteractionController.eSecondaryInputStyle.UserPushingUp)) {
                            newState = eState.UsingItem;
                        }
                    }
                    break;
                case eState.UsingItem:
                    pose.UpdateUserTransform(elapsed, currentClient.PositionTracker, transform);
                    currentIKWeight = 1f;
                    currentDistance = Utils.RangeToRange(stateTimer, 0f, pullPeriod, 0f, 1f);
                    // The exact comparison means a pull counts only when progress is exactly 1.
                    // The state then changes and the timer resets, so each pull is counted once.
                    if (currentDistance == 1f) {
                        pulledCount++;
                        // With the default of 3, the third full pull sets the transmitter value.
                        // pulledCount is reset only in OnStart.
                        if (pulledCount >= requireThisManyPullsToActivate) {
                            currentTransmitterValue = 1f;
                            if (disableOnceUsed) {
                                isDisabled = true;
                            }
                        }
                        newState = eState.ReleasingItem;
                    }
                    break;
                case eState.ReleasingItem:
                    {
                        float easeInOut = Mathf.Min(1f, stateTimer / timeToPutDown);
                        easeInOut = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, easeInOut);

                        currentIKWeight = 1f;
                        // Moves the handle back from 1 to 0 over timeToPutDown.
                        currentDistance = Utils.RangeToRange(stateTimer, 0f, timeToPutDown, 1f, 0f);

                        if (currentDistance == 0f) {
                            if (isDisabled) {
                                newState = eState.Finish;
                            } else {
                                // If the item is not yet disabled, the cycle goes back to reaching
                                // so the user can pull again without letting go.
                                newState = eState.ReachingForItem;
                            }
                        }
                    }
                    break;
                case eState.Finish:
                    SetPhysicsComponents(true);
                    currentClient = null;
                    newState = eState.Idle;
                    break;
            }


            //---
            if (newState != eState.None) {
                currentState = newState;
                stateTimer = 0f;
            } else {
                stateTimer += elapsed;
            }

            UpdateAnimation();
        }


        float GetTarget(float input) {
            return 1f;
        }


        /// <summary>
        /// Stays 0 until the required number of pulls is reached, then stays 1.
        /// </summary>
        public override float GetTransmitterData() {
            return currentTransmitterValue;
        }



        protected override void SetFromTransmitterData(float data, bool allowBroadcast) {
            base.SetFromTransmitterData(data, allowBroadcast);
            // Incoming data becomes the pull progress, which UpdateAnimation applies to the handle
            // on the next state update.
            currentDistance = data;
        }

        void UpdateAnimation() {
            // If usePullCurve is set, pullCurve reshapes the progress before it moves anything.
            var position = usePullCurve ? pullCurve.Evaluate(currentDistance) : currentDistance;

            // SLIDER
            if (sliderTransform) {
                // For example, with progress 0.5, pullDistance 0.4 and pullDirection up, the
                // slider sits at (0, 0.2, 0) locally.
                sliderTransform.localPosition = (pullDirection.normalized) * position * pullDistance;
            }

            // ROTATION
            if (rotationTransform) {
                rotationTransform.localRotation = Quaternion.AngleAxis(CalcCurrentAngle(position), rotationAxis);
            }
        }




        /// <summary>
        /// If a pose is available, it supplies the character root placement for the item's
        /// transform; otherwise the base placement is used.
        /// </summary>
        public override void GetIdealInteractionLocation(out Vector3 position, out Quaternion rotation) {
            if (CurrentPose) {
                CurrentPose.GetIdealCharacterRoot(transform.position, transform.rotation, out position, out rotation);
            } else {
                base.GetIdealInteractionLocation(out position, out rotation);
            }
        }
    }
}
