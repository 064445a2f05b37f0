/*
 * Tests whether a position lies in a zone around this object, either a sphere of radius or a box
 * sized by the transform's local scale, and draws that shape as a gizmo. IsTriggered runs the test
 * and reports the distance to the zone centre. A hit sets a counter that tints the next four gizmo
 * draws green, so a live trigger is visible in the scene view.
 */
using UnityEngine;

namespace brivatia
{
    public class POITriggerZone : MonoBehaviour
    {
        public enum eStyle
        {
            TriggerSphere,
            TriggerCubeIgnoreZDepth,
            TriggerCubeXYZ
        }

        [Header("When using TriggerSphere this is the radius of the sphere")]
        public float radius = 1.0f;

        public eStyle style;

        /// <summary>
        /// Counts down the gizmo draws still to be tinted after the latest hit.
        /// </summary>
        private int debugIsInside;

        /// <summary>
        /// Is the supplied position within the POI's trigger zone
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private bool IsWithinZone(Vector3 position)
        {
            Vector3 poiPos = transform.position;
            Vector3 direction = poiPos - position;

            // The box tests use world axes with half of localScale as half-extents, and no
            // rotation is applied. A scale of (2, 1, z) accepts |dx| up to 1 and |dy| up to 0.5.
            // This style ignores depth entirely.
            if (style == eStyle.TriggerCubeIgnoreZDepth)
            {

                if (Mathf.Abs(direction.y) <= transform.localScale.y * 0.5f && Mathf.Abs(direction.x) <= transform.localScale.x * 0.5f)
                {
                    return true;
                }
            }
            else if (style == eStyle.TriggerCubeXYZ)
            {
                if (Mathf.Abs(direction.y) <= transform.localScale.y * 0.5f
                    && Mathf.Abs(direction.x) <= transform.localScale.x * 0.5f
                    && Mathf.Abs(direction.z) <= transform.localScale.z * 0.5f)
                {
                    return true;
                }
            }
            else
            {
                // Squared values are compared to avoid a square root; radius 2 accepts a squared
                // distance up to 4.
                float distance2 = radius * radius;
                return direction.sqrMagnitude <= distance2;
            }

            return false;
        }

        public virtual bool IsTriggered(POIBase poi, Vector3 position, Vector3 lookDirection, out float distance)
        {
            if (IsWithinZone(position))
            {
                debugIsInside = 4;

                distance = (transform.position - position).magnitude;
                return true;
            }

            distance = 0.0f;
            return false;
        }

        public void GizmoDoDebugDraw(Color debugColour)
        {
            Color drawColour = debugColour;

            // The green channel is forced to full, and each draw uses up one count.
            if (debugIsInside > 0)
            {
                drawColour.g = 1.0f;
                debugIsInside--;
            }

            if (style == eStyle.TriggerCubeIgnoreZDepth)
            {
                Utils.PushGizmoColour(drawColour);
                // The depth-free box is drawn as a slab 0.1 deep, since its z extent is not
                // tested.
                Gizmos.DrawCube(transform.position,
                    new Vector3(transform.localScale.x, transform.localScale.y, 0.1f));
                Utils.PopGizmoColour();
            }
            else if (style == eStyle.TriggerCubeXYZ)
            {
                Utils.PushGizmoColour(drawColour);
                Gizmos.DrawCube(transform.position, transform.localScale);
                Utils.PopGizmoColour();
            }
            else if (style == eStyle.TriggerSphere)
            {
                Utils.PushGizmoColour(drawColour);
                Gizmos.DrawSphere(transform.position, radius);
                Utils.PopGizmoColour();
            }
        }
    }
};
