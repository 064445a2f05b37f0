/*
 * Gives the player's speed multiplier inside a zone, relative to the player's run target speed,
 * blending from the enter speed at the zone edge to the exit speed deeper in. Awake looks for a
 * cuboid shape among its children first and looks for a sphere only if none is found, caching the
 * shape's centre once. GetZoneSpeedOverride blends by depth into that shape, while
 * GetExitZoneSpeedOverride picks a multiplier by the side the player leaves from.
 */
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(ZoneBase))]
    public class SpeedOverrideZone : MonoBehaviour
    {
        ZoneBase owningZone;

        ShapeCuboid localCuboid;
        ShapeSphere localSphere;

        Vector3 shapeCentre = Vector3.zero;
        Vector3 boundaryPosition;
        
        float blend;

        [Header("Player speed to blend from on entering zone")]
        [Range(0f, 1.25f)]
        public float enterTargetSpeed = 0.7f;
        [Header("Player speed to blend to on exit(cuboid)/centre(sphere) zone")]
        [Range(0f, 1.25f)]
        public float exitTargetSpeed = 0.7f;

        public bool resetSpeedWhenLeavingZone = false;

        private void Awake()
        {
            owningZone = GetComponent<ZoneBase>();

            localCuboid = GetComponentInChildren<ShapeCuboid>();
            if (localCuboid)
            {
                shapeCentre = localCuboid.transform.position;
            }
            else
            {
                localSphere = GetComponentInChildren<ShapeSphere>();
                if (localSphere)
                {
                    shapeCentre = localSphere.transform.position;
                }
            }
        }

        public void GetZoneSpeedOverride(Transform playerTransform, out float targetMultiplier)
        {
            if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null)
            {
                // Snapping rewrites the serialized speeds themselves, so later calls, including
                // GetExitZoneSpeedOverride, use the snapped values; a speed of zero stays zero.
                enterTargetSpeed = enterTargetSpeed > 0f ? AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetClosestValidSpeed(enterTargetSpeed) : 0f;
                exitTargetSpeed = exitTargetSpeed > 0f ? AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetClosestValidSpeed(exitTargetSpeed) : 0f;
            }
            float terminalSpeed, maxDistance, distanceInsideShape, enterMultiplier, exitMultiplier;
            targetMultiplier = 1f;
            if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase == null)
            {
                return;
            }

            terminalSpeed = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase._runTargetSpeed;
            // Speeds become fractions of run speed: a run speed of 1.0 with enter 0.7 and exit
            // 0.35 gives 0.7 and 0.35; a zero run speed gives 0 rather than dividing by zero.
            enterMultiplier = (terminalSpeed == 0) ? 0 : (enterTargetSpeed / terminalSpeed);
            exitMultiplier = (terminalSpeed == 0) ? 0 : (exitTargetSpeed / terminalSpeed);
            // With no shape found, the enter multiplier is returned unblended.
            targetMultiplier = enterMultiplier;

            if (localCuboid || localSphere)
            {
                Vector3 playerPosition = playerTransform.position;

                if (localSphere)
                {
                    Vector3 directionToCentre = shapeCentre - playerPosition;
                    // The sphere's radius is taken from its X scale, and depth is the radius minus
                    // the distance to the centre; boundaryPosition is the edge point on the
                    // player's side.
                    distanceInsideShape = localSphere.transform.localScale.x - directionToCentre.magnitude;

                    maxDistance = localSphere.transform.localScale.x;
                    boundaryPosition = shapeCentre + (-directionToCentre.normalized * maxDistance);
                }
                else
                {
                    Vector3 lower = Vector3.zero;
                    Vector3 left = Vector3.zero;
                    Vector3 upper = Vector3.zero;
                    Vector3 right = Vector3.zero;
                    localCuboid.GetBoundryWorldPositions(ref lower, ref left, ref upper, ref right);

                    Vector3 directionBoundaryAcross = (lower - right);
                    maxDistance = (lower - left).magnitude;
                    
                    Vector3 playerFromBoundary = playerPosition - left;
                    // Depth is the length of the player's offset from the left point once its
                    // component along the lower-to-right direction is removed, measured against
                    // the lower-to-left distance.
                    Vector3 projOnBounds = Vector3.ProjectOnPlane(playerFromBoundary, directionBoundaryAcross.normalized);
                    

                    distanceInsideShape = projOnBounds.magnitude;
                    boundaryPosition = left + projOnBounds;
                }

                blend = 0f;
                if (maxDistance > 0f)
                {
                    if (distanceInsideShape < maxDistance)
                    {
                        // Blend is 1 at the edge and falls toward 0 with depth: a radius of 4 and
                        // a depth of 3 give 0.25, so Lerp(0.35, 0.7, 0.25) = 0.4375. Outside the
                        // shape the depth is negative, but Mathf.Lerp clamps the blend, giving the
                        // enter multiplier.
                        blend = (maxDistance - distanceInsideShape) / maxDistance;
                        targetMultiplier = Mathf.Lerp(exitMultiplier, enterMultiplier, blend);
                    }
                    else
                    {
                        targetMultiplier = exitMultiplier;
                    }
                }
            }
        }

        public void GetExitZoneSpeedOverride(Transform playerTransform, out float targetMultiplier)
        {
            targetMultiplier = 1f;
            if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase == null)
            {
                return;
            }

            float terminalSpeed = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase._runTargetSpeed;
            float enterMultiplier = (terminalSpeed == 0) ? 0 : (enterTargetSpeed / terminalSpeed);
            float exitMultiplier = (terminalSpeed == 0) ? 0 : (exitTargetSpeed / terminalSpeed);

            // Unlike GetZoneSpeedOverride, this method does not re-snap the speeds. A sphere
            // always yields the enter multiplier.
            if (localSphere)
            {
                targetMultiplier = enterMultiplier;
            }
            else if (localCuboid)
            {
                targetMultiplier = 1f;

                Vector3 closestPoint = localCuboid.GetClosestPoint(playerTransform.position);
                closestPoint.y = playerTransform.position.y;

                Vector3 normal = Vector3.zero;
                Vector3 middle = Vector3.zero;
                float distance = 0f;
                // The nearest side is found from the closest cuboid point at the player's height:
                // UPPER gives the exit multiplier, LOWER gives the enter multiplier, and any other
                // side leaves 1.
                ShapeCuboid.CUBOID_BOUNDRY boundaryUsed = localCuboid.GetClosestBoundry(closestPoint, ref middle, ref normal, ref distance, false);

                if (boundaryUsed == ShapeCuboid.CUBOID_BOUNDRY.UPPER)
                {                    
                    targetMultiplier = exitMultiplier;
                }
                else if (boundaryUsed == ShapeCuboid.CUBOID_BOUNDRY.LOWER)
                {
                    targetMultiplier = enterMultiplier;
                }
            }
        }
    }
}
