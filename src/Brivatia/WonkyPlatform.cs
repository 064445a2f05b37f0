/*
 * Tilts and lowers a platform pivot as the interactions holding it up report full release. Each
 * interaction whose transmitter data is at least 1 adds a tilt down toward its side, and the pivot
 * also sinks by the average of those values times centreDrop. Once every interaction is released,
 * the tilt is cancelled and the platform drops level. Rotation and position move toward these
 * goals at fixed rates per second.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class WonkyPlatform : MonoBehaviour
    {
        public Transform pivot;

        [HeaderAttribute("Add the interactions that are holding the platform up - as they get released platform will tilt")]
        public List<Object> interactionsHoldingPlatformUp;

        [HeaderAttribute("How much to drop side by on release")]
        public float sideDrop = 0.18f;

        [HeaderAttribute("How much whole platorm drops when everything released")]
        public float centreDrop = 0.1f;

        public float platformRotationSpeed = 16f;
        public float platformDropSpeed = 0.1f;
        private List<CharacterItemInteractionBase> _interactions;

        private void Update()
        {
            float dt = Time.deltaTime;
            
            if (interactionsHoldingPlatformUp.Count == 0)
                return;

            if (_interactions == null || _interactions.Count != interactionsHoldingPlatformUp.Count)
                _interactions = ReferencingUtils.ResolveListOfItems<CharacterItemInteractionBase>(interactionsHoldingPlatformUp);

            // Skips every frame until all listed entries resolve.
            if (_interactions.Count != interactionsHoldingPlatformUp.Count)
                return;

            
            // Removes the parent's yaw so that directions match the pivot's local rotation space.
            var parentInverseYRot = Quaternion.AngleAxis(-pivot.parent.rotation.eulerAngles.y, Vector3.up);

            var desired = Quaternion.identity;
            
            int numFullDrop = 0;
            float totalDropData = 0;
            
            for(int cc = 0; cc < _interactions.Count; cc++)
            {
                var cii = _interactions[cc];
                var dropData = 0f;
                if (cii)
                    dropData = cii.GetTransmitterData();

                // Values below 1 add neither tilt nor drop.
                if (dropData >= 1.0f)
                {
                    numFullDrop++;
                    totalDropData += dropData;
                    var dropDir = cii.OurPosition - pivot.position;

                    var yFlatDropDir = dropDir;
                    yFlatDropDir.y = 0.0f;

                    // The tilt angle depends on horizontal distance: data 1 at one unit from the
                    // pivot lowers that side by 0.18, about 10 degrees.
                    dropDir.y = dropData * -(sideDrop);

                    yFlatDropDir = parentInverseYRot * yFlatDropDir;
                    dropDir = parentInverseYRot * dropDir;
                    
                    desired = Quaternion.FromToRotation(yFlatDropDir, dropDir) * desired;
                }
            }

            
            // With four interactions and two released at 1, the average is 0.5 and the pivot heads
            // for y = -0.05.
            var avgDrop = totalDropData / _interactions.Count;
            
            // lalalalalala to go back to original orientation
            if(_interactions.Count == numFullDrop)
            {
                desired = Quaternion.identity;
            }

            pivot.localRotation = Quaternion.RotateTowards(pivot.localRotation, desired, dt * platformRotationSpeed);
            var lowPos = new Vector3(0f, avgDrop * -centreDrop, 0f);
            pivot.localPosition = Vector3.MoveTowards(pivot.localPosition, lowPos, dt * platformDropSpeed);
        }
    }
}
