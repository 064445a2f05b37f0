/*
 * Decides whether a character should be blocked from moving. The check applies only while the
 * position is inside `zone`. It compares the character's yaw with the flat compass bearing toward
 * `whereWeShouldBeHeadingTarget` and restricts movement when they differ by more than
 * `maxAngleAllowed`. A missing target posts an error dialog and allows movement.
 */
using System;
using System.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEditor;

namespace brivatia
{
    public class BackTrackingPreventionZone : MonoBehaviour
    {
        [Header("When in this zone the player will be restricted to moving in direction of target")]
        public ZoneBase zone;

        [Header("Max direction from target we can walk")]
        public float maxAngleAllowed = 45f;

        [Header("This should be a point to head for when playing game normally")]
        public Transform whereWeShouldBeHeadingTarget;

        public bool IsMovementRestricted(Vector3 characterPosition, float yaw)
        {
            if(!whereWeShouldBeHeadingTarget)
            {
                DebugManager.PostErrorDialog("BackTrackingPreventionZone error", string.Format("BackTrackingPreventionZone {0} has no target set", this.name), "ok", true);
                return false;
            }

            if (zone.IsInside(characterPosition))
            {
                Vector3 directionToPreferred = whereWeShouldBeHeadingTarget.position - characterPosition;
                // The height difference is dropped so only the horizontal bearing matters.
                directionToPreferred.y = 0;
                directionToPreferred = directionToPreferred.normalized;

                // The bearing is measured from +Z about +Y: a target due east (+X) gives 90. With
                // yaw 0 the delta is 90, which exceeds the default 45, so movement is restricted.
                // With yaw 170 and a bearing of -170, `DeltaAngle` gives 20, so movement is
                // allowed.
                float angleToIdeal = Vector3.SignedAngle(Vector3.forward, directionToPreferred, Vector3.up);
                float deltaAngle = Mathf.DeltaAngle(yaw, angleToIdeal); // heading is -180 to +180 degrees

                if(Mathf.Abs(deltaAngle) > maxAngleAllowed)
                {
                    return true; // restrict movement
                }
                return false;
            }
            return false; // don't restrict movement
        }
    }
}
