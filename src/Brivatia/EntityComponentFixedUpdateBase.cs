using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// When an entity has a component that wants to be updated during FixedUpdate then attrach the behaviour.
    /// Then teh entity component can use the correct moving function to move and rotate the entity. This will also be updated on a fixed frame
    /// </summary>
    public class EntityComponentFixedUpdateBase : EntityComponent
    {
        // we want entity to be update within the FixedUpdate framerate
        public bool updateDuringFixed = true;

        public override bool EnableOnFixedUpate
        {
            get { return updateDuringFixed; }
        }

        [Header("If we have a rigidbosy then we need to move this in a special way")]
        public Rigidbody rigidbody;
        [Header("or is this using a character controller?")]
        public CharacterController characterController;

        List<Vector3> debugTrail = new List<Vector3>();
        public bool showDebugTrail;
        List<Color> debugColours = new List<Color>();

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            debugColours = new List<Color>();

            if (updateDuringFixed)
            {
                debugColours.Add(Color.white);
                debugColours.Add(Color.red);
            }
            else
            {
                debugColours.Add(Color.white);
                debugColours.Add(Color.blue);
            }
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            // if we dont want to be updated we we still need to get the data here
            if (!updateDuringFixed)
            {
                // Without fixed updates the same movement step runs here with the frame's elapsed
                // time, so each step runs exactly once per loop.
                OnDeltaUpdate(elapsed);
            }

            if (showDebugTrail)
            {
                for (int i = 1; i < debugTrail.Count; i++)
                {
                    Color c = debugColours[i % debugColours.Count];

                    DebugManager.DrawLine(debugTrail[i - 1], debugTrail[i], c, false);
                }
            }
        }

        public override void OnFixedUpdate(float elapsed)
        {
            if (updateDuringFixed)
            {
                OnDeltaUpdate(elapsed);
            }
        }

        // sugar around parts of movement system for fixed objects/physics
        public void MovePosition(Vector3 newPosition)
        {
            // movement helpers
            if (characterController && characterController.enabled)
            {
                // The controller takes a delta, so the target is turned into an offset from its
                // current position.
                characterController.Move(newPosition - characterController.transform.position);
            }
            else if (rigidbody)
            {
                rigidbody.MovePosition(newPosition);
            }
            else
            {
                OwnerPositionTracker.position = newPosition;
            }
        }
        public void MoveRotation(Quaternion newRotation)
        {
            if (rigidbody)
            {
                rigidbody.MoveRotation(newRotation);
            }
            else
            {
                OwnerPositionTracker.rotation = newRotation;
            }
        }


        /// generic override for moving during the delta time post update so its called early
        protected virtual void OnDeltaUpdate(float elapsed)
        {
            UpdateDebugTrail();
        }

        // NOTE: this is all we need to set in APit of it says show debug trail
        public void UpdateDebugTrail()
        {
            // Turning the trail off clears it, so points are not kept while hidden.
            if (!showDebugTrail)
            {
                debugTrail.Clear();
                return;
            }

            debugTrail.Add(OwnerPositionTracker.position);

            // Trail is capped at 800 points; each pass drops as many points as there are colours,
            // so the colour order along the line stays in step.
            while (debugTrail.Count > 800)
            {
                for (int i = 0; i < debugColours.Count; i++)
                {
                    debugTrail.RemoveAt(0);
                }
            }
        }
    }
}
