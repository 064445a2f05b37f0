/*
 * Detects when an entity's hands touch a surface by casting short rays each late update and
 * raising an event on the first update of each new contact. OnOwnerInitialised must run first: it
 * allocates the per-hand state and, for exactly two hands with a biped skeleton assigned, creates
 * tracker transforms under the left and right hand bones. UpdateHandRaycasts refreshes each
 * tracked hand's contact state. FireHandEvents then reports hands whose contact began in that
 * update. A debug update path runs the raycasts without raising events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentHandDetector : EntityComponent
    {
        [ConditionalHide("handCount", 5,comparer = ConditionalHideAttribute.Comparer.SmallerThan)]
        [Tooltip("If the foot count is 4 or less, you can assign a biped skeleton runtime instance to make sure the correct feet transforms are used. Biped Skeleton Runtime Instances can also be used with quadrupeds")]
        public BipedSkeletonRuntimeInstance                 bipedSkeletonRuntimeInstance;
        [Tooltip("Which layers should be used when raycasting for footstep collisions.")]
        public LayerMask              layersToCheck;
        
        /// <summary>
        /// Per-hand contact state, overwritten in place by UpdateHandRaycasts and passed directly
        /// to event handlers.
        /// </summary>
        public class HandInfo
        {
            public bool                 		isOnSurface;
            public bool                			wasOnSurface;
            /// <summary>
            /// True only for the one update in which contact begins, because UpdateHandRaycasts
            /// copies isOnSurface into wasOnSurface before re-testing.
            /// </summary>
            public bool                			justHitSurface          => isOnSurface && !wasOnSurface;
            public Collider            			surfaceCollider;
            /// <summary>
            /// Impact point, hand position, normal and material are recorded only when contact
            /// begins and stay unchanged while contact holds.
            /// </summary>
            public Vector3              		impactPosition;
            public Vector3              		handPos;
            public Vector3              		surfaceNormal;
            /// <summary>
            /// Set to the hand's position in the current update, before that update's raycast.
            /// </summary>
            public Vector3              		previousPosition;
            public Vector3              		previousPositionEntityLocal;
            public SurfaceMaterialAsset 		surfaceMaterial;
        }

        [Header("Hand Setup")]
        [Min(2)] public int                                          handCount                       = 2;
        /// <summary>
        /// Sized to handCount in OnOwnerInitialised; null before then, so GeHandInfoAtIndex must
        /// not be called earlier.
        /// </summary>
        HandInfo[]                                                   hands;
        /// <summary>
        /// Entries stay null unless a skeleton is assigned and handCount is exactly 2.
        /// </summary>
        Transform[]                                                  handTransforms;
        Transform[]                                                  hipTransforms;
        Transform                                                    leftHand;
        Transform                                                    rightHand;
        
        [Header("Detection Config")]  
        [Tooltip("How far below the feet does the ground need to be to be registered as an impact")]
        public float                 raycastDistance                 = .2f;
        [Tooltip("A multiplier on the above value that makes the footstep detection less sensitive to the foot moving away from the surface. Larger values are less sensitive.")] 
        [Min(1.0f)] public float     raycastStayInContactMultiplier  = 1.5f;

        /// <summary>
        /// Returns null for an index outside the hand array.
        /// </summary>
        public HandInfo GeHandInfoAtIndex(int handIndex)
        {
            if (handIndex >= 0 && handIndex < hands.Length)
            {
                return hands[handIndex];
            }
            return null;
        }

        /// <summary>
        /// The tracker sits at the bone's origin, but its world rotation starts as the entity's
        /// rotation, so its down axis begins as the entity's down and afterwards turns with the
        /// bone.
        /// </summary>
        Transform AttachEntitySpaceTrackerTransform(Transform parent)
        {
            GameObject obj = new GameObject(parent.name + " footstep tracker");
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.rotation = transform.rotation;
            
            return obj.transform;
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
            hands = new HandInfo[handCount];

            handTransforms = new Transform[handCount];
            // The handCount <= 4 test adds nothing, since the condition already requires exactly
            // two hands.
            if (bipedSkeletonRuntimeInstance && handCount <= 4 && handCount == 2)
            {
                handTransforms[0] = AttachEntitySpaceTrackerTransform(bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.LeftHand,false).transform);
                handTransforms[1] = AttachEntitySpaceTrackerTransform(bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.RightHand,false).transform);
                leftHand = handTransforms[0];
                rightHand = handTransforms[1];
            }
            

            for (int i = 0; i < handCount; i++)
            {
                // fall back to the entity root if no hands have been detected
                Transform checkHand = (handTransforms[i]) ? handTransforms[i] : transform;
                hands[i] = new HandInfo
                {
                    previousPosition = checkHand.position,
                    previousPositionEntityLocal = transform.InverseTransformPoint(checkHand.position),
                    surfaceNormal = checkHand.up
                };
            }
        }

        public event Action<int, HandInfo> handDetectedEvent;

        void FireHandEvents()
        {
            // With no subscribers, the per-hand scan is skipped entirely.
            if (handDetectedEvent != null)
            {
                for (int handIndex = 0; handIndex < handCount; handIndex++)
                {
                    HandInfo hand = hands[handIndex];
                    if (hand.justHitSurface)
                    {
                        handDetectedEvent.Invoke(handIndex, hand);
                    }
                }
            }
        }

        void UpdateHandRaycasts(float elapsed)
        {
            for (int handIndex = 0; handIndex < handCount; handIndex++)
            {
                Transform bone = handTransforms[handIndex];
                // A hand with no tracker (no skeleton, or a hand count other than two) is not
                // tested.
                if (!bone)
                {
                    continue;
                }
                HandInfo hand = hands[handIndex];
                Vector3 handPos = bone.position;
                Vector3 handPosEntity = transform.InverseTransformPoint(handPos);
                hand.previousPosition = handPos;
                hand.previousPositionEntityLocal = handPosEntity;
                // Shifting the state before the new test is what lets justHitSurface detect the
                // start of contact.
                hand.wasOnSurface = hand.isOnSurface;
                hand.isOnSurface = false;
                hand.surfaceCollider = null;

                // Every test uses the same length, raycastDistance times the multiplier, for
                // example 0.2 × 1.5 = 0.3 units. On a miss, the hand stays off the surface with no
                // collider.
                if (Physics.Raycast(new Ray(bone.position,-bone.up), out var hit, raycastDistance * raycastStayInContactMultiplier, layersToCheck.value))
                {
                    // While contact continues, only the collider is refreshed, so the recorded
                    // contact details from first touch are kept.
                    if (hand.wasOnSurface)
                    {
                        hand.isOnSurface = true;
                        // keep updating the collider even if having been on the surface,
                        // in this instance so that we don't miss potential surface changes
                        hand.surfaceCollider = hit.collider;
                        continue;
                    }
                    
                    hand.isOnSurface = true;
                    hand.impactPosition = hit.point;
                    hand.handPos = handPos;
                    hand.surfaceNormal = hit.normal;
                    hand.surfaceCollider = hit.collider;
                    // Cleared first so a failed material query leaves null rather than the
                    // previous surface's material.
                    hand.surfaceMaterial = null;
                    if (SurfaceMaterialManager.QuerySurfaceMaterial(hit.collider, out var tmpSurfaceMaterial))
                    {
                        hand.surfaceMaterial = tmpSurfaceMaterial;
                    }
                }
            }
        }
        
        public override void OnDebugUpdate(float elapsed)
        {
            base.OnDebugUpdate(elapsed);
            // Contact state is refreshed only while the owner's entity update is disabled. No
            // events are raised here, so contacts that begin on this path go unreported.
            if (GetOwner().disableEntityUpdate)
            {
                UpdateHandRaycasts(elapsed);
            }
        }

        public override void OnLateUpdate(float elapsed)
        {
            base.OnLateUpdate(elapsed);
            
            // The raycasts must run before the events, since FireHandEvents reads the state they
            // produce in this update.
            UpdateHandRaycasts(elapsed);
            
            FireHandEvents();
        }
    }
}
