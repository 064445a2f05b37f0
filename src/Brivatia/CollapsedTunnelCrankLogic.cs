/*
 * While the tracked object is frozen into the minecart's puddle, its distance from a reference
 * point is remapped each frame into crank wheel progress. That progress is pushed to the crank
 * wheel, overriding it remotely; otherwise nothing happens.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class CollapsedTunnelCrankLogic : MonoBehaviour
    {
        [Header("Puzzle Pieces")]
        public RigidbodySedimentPuddleFreezer objectToBeFrozenIntoPuddleInMinecart;
        public CharacterItemInteractionCrankWheel crankWheelToBeOverridden;

        [Header("Distance to Crank Wheel Progress", order = 0)]
        [InspectorNote("When the object is frozen into the puddle in the minecart, its distance from this reference point is used to drive the crank wheel remotely", order = 1)]
        public Transform referencePoint;
        [MinMaxAttribute(0f, 15f)]
        public Vector2 objectDistanceFromReferencePointRange = new Vector2(5f, 10f);

        [MinMaxAttribute(0f, 1f)]
        public Vector2 crankWheelProgressRange = new Vector2(0.5f, 1f);

        void Update()
        {
            if (objectToBeFrozenIntoPuddleInMinecart.isFrozenIntoSedimentPuddle)
            {
                // The distance goes to Utils.RangeToRange with
                // objectDistanceFromReferencePointRange as the source range and
                // crankWheelProgressRange as the target range.
                var progress = Utils.RangeToRange(Vector3.Distance(objectToBeFrozenIntoPuddleInMinecart.transform.position, referencePoint.position),
                    objectDistanceFromReferencePointRange.x, objectDistanceFromReferencePointRange.y, crankWheelProgressRange.x, crankWheelProgressRange.y);
                // Clamped so the wheel never receives progress outside 0..1, whatever the remap
                // returns.
                crankWheelToBeOverridden.OnReceivedData(Mathf.Clamp01(progress), true, true);
            }
        }
    }
}
