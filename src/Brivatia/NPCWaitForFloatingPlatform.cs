/*
 * Scripted platform crossing: hides the entity and drives a dummy through four states. Waiting
 * raycasts up to 5 units ahead on walkable layers, and on a hit it snaps the dummy to startEdge
 * and records the hit object as the platform. Traversing walks the dummy to edge while keeping the
 * platform from rising above its recorded height. Hanging waits hangTime, and Arriving lerps to
 * destination while blending poses, then ends the interaction and moves the real entity to the
 * dummy's spot.
 */
using UnityEngine;

namespace brivatia
{
    public class NPCWaitForFloatingPlatform : NPCInteraction
    {
        [SerializeField]
        private Transform startEdge;
        [SerializeField]
        private Transform edge;
        [SerializeField]
        private Transform edgeHangingPos;
        [SerializeField]
        private Transform destination;
        [SerializeField]
        private DummyAnimator dummy;
        [SerializeField]
        private float moveSpeed = 1f;
        [SerializeField]
        private float hangTime = 1f;
        [SerializeField]
        private float climbSpeed = 1f;
        [SerializeField]
        private LayerMask walkable;

        private State state; 
        private float progress;
        private Transform platform;
        /// <summary>
        /// The platform's position when first hit; the clamp during Traversing uses it as a height
        /// ceiling.
        /// </summary>
        private Vector3 platformPos;

        public override void StartInteraction(EntityBase entity)
        {
            base.StartInteraction(entity);
            
            entity.SetHidden(true);
            dummy.gameObject.SetActive(true);
            dummy.Initialize();
            state = State.Waiting;
            progress = 0;
        }

        public override void UpdateInteraction(float deltaTime)
        {
            switch (state)
            {
                case State.Waiting:
                    dummy.SetPose(0);
                    // The ray starts from the dummy's current position, before the snap to
                    // startEdge.
                    if (Physics.Raycast(dummy.transform.position, dummy.transform.forward, out RaycastHit hit, 5, walkable))
                    {
                        state = State.Traversing;
                        dummy.transform.position = startEdge.position;
                        platform = hit.transform;
                        platformPos = platform.position;
                    }
                    break;
                
                case State.Traversing:
                    dummy.SetPose(2);
                    dummy.transform.position = Vector3.MoveTowards(dummy.transform.position, edge.position, moveSpeed * deltaTime);
                    // Only upward drift is undone; a platform below its recorded height is left
                    // where it is.
                    if (platform.position.y > platformPos.y)
                    {
                        platform.position = platformPos;
                    }
                    // Exact equality works because MoveTowards returns the target itself once it
                    // is within one step.
                    if (dummy.transform.position == edge.position)
                    {
                        state = State.Hanging;
                        progress = 0;
                        dummy.SetPose(1);
                        dummy.transform.position = edgeHangingPos.position;
                    }
                    break;
                
                case State.Hanging:
                    progress += deltaTime;
                    if (progress >= hangTime)
                    {
                        state = State.Arriving;
                        progress = 0;
                    }
                    break;
                
                case State.Arriving:
                    // With climbSpeed 2, progress reaches 1 after half a second.
                    progress += deltaTime * climbSpeed;
                    dummy.transform.position = Vector3.Lerp(edgeHangingPos.position, destination.position, progress);
                    dummy.LerpPose(1, 2, progress);
                    if (progress >= 1)
                    {
                        EndInteraction();
                    }
                    break;
            }
        }

        public override void EndInteraction()
        {
            base.EndInteraction();
            // The dummy's position is copied to the entity before the dummy is deactivated.
            interactingEntity.transform.position = dummy.transform.position;
            dummy.gameObject.SetActive(false);
            interactingEntity.SetHidden(false);
        }

        private enum State
        {
            Waiting, Traversing, Hanging, Arriving
        }
    }
}
