/*
 * Runs a grab-and-hold interaction for one client through a per-frame state machine and drives an
 * IK pose on this object's transform with currentIKWeight. Idle waits for a client, switches
 * physics off and picks a hand. ReachingForItem ramps the weight up while input holds, and
 * UsingItem keeps the weight at 1 and counts held time until input is released. ReleasingItem
 * fades the weight out before Finish restores physics. GetTransmitterData turns the held time into
 * a 0 to 1 output, and GetIdealInteractionLocation asks the current pose where the character
 * should stand.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class CharacterItemInteractionGrabPoint : CharacterItemInteractionBaseInputDevice
    {
        /// <summary>
        /// None is never a live state; it only signals that no transition happens this frame.
        /// </summary>
        private enum eState
        {
            None,
            Idle,
            ReachingForItem,
            UsingItem,
            ReleasingItem,
            Finish
        }

        [HeaderAttribute("IK Pose")]
        public IKPoseBase pickUpPose;
        
        [HeaderAttribute("For single handed carrying - you may want to use the other hand - define left handed use here")]
        public IKPoseBase pickUpPoseLeftHanded;
        
        /// <summary>
        /// On release this sets isDisabled, which makes IsAvailableForUse false from then on.
        /// </summary>
        [HeaderAttribute("Once used do we stay that way")]
        public bool disableOnceUsed = true;
        
        public float timeToReachOut = 0.05f;
        public float timeToPutDown = 0.5f;
        
        [HeaderAttribute("We can transmit data depending on how long we have been held")]
        public float activatePeriodOnHeld = 1.0f;

        private eState currentState = eState.Idle;
        private float stateTimer = 0.0f;

        private float currentIKWeight = 0.0f;
        private bool leftHandedIKPreferred;

        /// <summary>
        /// Zeroed in OnStart and on every Idle frame, and grows only in UsingItem, so after release
        /// it keeps its value until the state returns to Idle.
        /// </summary>
        private float heldTimer = 0.0f;
        
        public override void DoValidate()
        {
            base.DoValidate();
            
            List<IKPoseBase> poseList = new List<IKPoseBase>();
            
            IKToolPreviewable.HelperTryAddPose(poseList, pickUpPose );
            IKToolPreviewable.HelperTryAddPose(poseList, pickUpPoseLeftHanded );
            
            IKToolPreviewable.MakePreviewable(gameObject, poseList.ToArray() );
        }

        public override void OnStart()
        {
            base.OnStart();
            heldTimer = 0.0f;
        }

        //Can we *transition* into this
        public override bool IsAvailableForUse()
        {
            return ( ( currentState == eState.Idle ) && !isDisabled );
        }

        //Are we currently do run
        public override bool IsInUse => ( currentState != eState.Idle ) || (currentClient);

        EntityComponentIKManagerBiped IKManager()
        {
            if ( !currentClient )
                return null;
            return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
        }
        
        protected void SetPhysicsComponents(bool active)
        {
            if (disableCollidersDuringInteraction)
            {
                foreach (var collider in colliders)
                    collider.enabled = active;
            }

            if (disableRigidBodyDuringInteraction)
            {
                foreach (var rigidBody in rigidbodies )
                    rigidBody.isKinematic = !active;
            }
        }
        
        /// <summary>
        /// Left-handed only when that slot is set and was chosen when the client arrived.
        /// </summary>
        IKPoseBase CurrentPose => pickUpPoseLeftHanded && leftHandedIKPreferred 
            ? pickUpPoseLeftHanded 
            : pickUpPose;
        
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            UpdateState(elapsed);

            if (entityComponentIKManager && IsIKActive() )
            {
                var pose = CurrentPose;

                if (pose)
                {
                    Transform localTransform = transform;
                    var poseRotation = localTransform.rotation;
                    var posePosition = localTransform.position;

                    pose.SetData(entityComponentIKManager.bipedIKManager, posePosition, poseRotation, currentIKWeight );
                }
            }
        }

        /// <summary>
        /// IK runs whenever the interaction is in use, including the Idle frame on which a client
        /// arrives.
        /// </summary>
        public override bool IsIKActive()
        {
            return IsInUse;
        }
        
        void UpdateState(float elapsed)
        {
            currentIKWeight = 0.0f;
            eState nextState = eState.None;

            var pose = CurrentPose;
            
            switch (currentState)
            {
                case eState.Idle:
                    heldTimer = 0.0f;
                    if (currentClient != null)
                    {
                        SetPhysicsComponents(false);
                    
                        leftHandedIKPreferred = pickUpPoseLeftHanded && interactionController.UseLeftHandedIKPose(transform.position);
                        nextState = eState.ReachingForItem;
                    }
                    break;
                case eState.ReachingForItem:
                    if ( pose )
                        pose.UpdateUserTransform(elapsed, currentClient.PositionTracker, transform );

                    currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0.0f, 1.0f);
                    
                    // Losing input or the ability to interact while reaching jumps straight to
                    // Finish, which skips the fade and leaves isDisabled unchanged.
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
                    if ( pose )
                        pose.UpdateUserTransform(elapsed, currentClient.PositionTracker, transform );
                    
                    if (!HasRequiredInput(currentClient))
                    {
                        if (disableOnceUsed)
                            isDisabled = true;
                        nextState = eState.ReleasingItem;
                    }
                    else
                    {
                        // Full weight is set only while input is still held.
                        currentIKWeight = 1.0f;
                        heldTimer += elapsed;
                    }
                    
                    break;
                case eState.ReleasingItem:
                    // The weight falls from 1 to 0 along the eased curve, and Finish follows once
                    // the eased value reaches 1.
                    var fT = Mathf.Min(1.0f, stateTimer / timeToPutDown);
                    fT = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, fT);
                    currentIKWeight = 1.0f - fT;

                    if (fT >= 1.0f)
                    {
                        nextState = eState.Finish;
                    }
                    break;
                case eState.Finish:
                    SetPhysicsComponents(true);
                    
                    // Dropping the client lets IsInUse turn false once the state is back in Idle.
                    currentClient = null;
                    nextState = eState.Idle;
                    break;
            }

            //handle transition
            if (nextState != eState.None)
            {
                // The same timing rule applies here: the timer resets on a transition, so each
                // state's first frame sees 0.
                currentState = nextState;
                stateTimer = 0.0f;
            }
            else
            {
                stateTimer += elapsed;
            }
        }

        float GetTarget(float input)
        {
            return 1.0f;
        }

        public override float GetTransmitterData()
        {
            float maxValueBeforeLocked = InteractionUpdateTemporarilyLocked ? 0.0f : InteractionLockedMaxValue;
            // The held time is mapped from the 0 to activatePeriodOnHeld range onto 0 to 1, then
            // capped by the lock value, or by 0 while the interaction is temporarily locked.
            return Mathf.Min( Utils.RangeToRange( heldTimer, 0.0f, activatePeriodOnHeld, 0.0f, 1.0f ), maxValueBeforeLocked );
        }

        public override void GetIdealInteractionLocation(out Vector3 position, out Quaternion rotation)
        {
            var pose = CurrentPose;
            //Magnetise / move user towards ideal position 
            if (pose)
            {
                // With no pose, the base class decides the location.
                pose.GetIdealCharacterRoot(transform.position, transform.rotation, out position, out rotation );
            }
            else
                base.GetIdealInteractionLocation(out position, out rotation);
        }
    }
}
