/*
 * Estimates how much of a charge light reaches colliders or points, for spot, point and
 * directional lights. SetData must run first: it stores range, intensity, cone half-angle, type
 * and power, and caches tanTheta. Collider queries dispatch by light type through _GetLightData.
 * Spot and point lights first try a direct ray to the collider's closest point; when that ray is
 * blocked or not taken, they fall back to a once-per-frame sweep of many rays whose hits fill the
 * shared hitData map. Directional lights probe the collider's face toward the light, and the
 * public GetLightValue methods scale the raw scalar by powerValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Unity.Mathematics;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace brivatia
{
    /// <summary>
    /// Reads the pivot's current position and axes at every query, so moving the light needs no new
    /// SetData call; range, angle, intensity and type change only through SetData.
    /// </summary>
    public class ChargeLightRaycaster
    {
        public LightType lightType { get; private set; }

        private Transform pivot;
        private ChargeLightValue powerValue;
        /// <summary>
        /// Best hit per collider from the latest ray sweep; TryAddingData keeps only the highest
        /// light value per key. Spot and point sweeps share this map, and it is cleared at the
        /// start of each sweep.
        /// </summary>
        public Dictionary<Collider, LightHitData> hitData = new Dictionary<Collider, LightHitData>();
        /// <summary>
        /// Time.frameCount of the last sweep. A sweep runs at most once per frame, so later queries
        /// in the same frame read hitData as it stands, even if SetData changed the light in
        /// between.
        /// </summary>
        private int hitCachedFrame = 0;

        /// <summary>
        /// Target spacing between ray rings: the ring count is the sampled radius divided by this,
        /// at least 1, so a radius of 1.5 gives 5 rings.
        /// </summary>
        const float minRayDistance = 0.3f;
        /// <summary>
        /// Cells in the innermost ring. Ring n holds (2n-1) times this many, so rings 1 to N hold
        /// 3N² cells in all; for N=3 that is 3, 9 and 15 cells, 27 in total.
        /// </summary>
        const int circularResolution = 3;
        /// <summary>
        /// 2π in radians, used to split a ring into equal angular steps.
        /// </summary>
        const float TAU = 6.2831855f;

        private EntityComponentChargePower.Power currentCharge;
        private float lightRange;
        private float lightIntensity;

        private float lightTheta; //source theta in degrees
                                  // lightPhi is assumed as 360 (meaning full cone swirl radially)
        private float tanTheta; //source theta tangent
        private Vector3 gridCenter;
        private float cellSize;

        public ChargeLightRaycaster(Transform pivot)
        {
            this.pivot = pivot;
        }

        /// <summary>
        /// Must be called before any query, because range, intensity, angle, type and powerValue
        /// are set only here. tanTheta is cached for the spot checks; lightTheta 30 gives about
        /// 0.577, so a range of 10 spans a cone radius of about 5.77 at its end.
        /// </summary>
        public void SetData(EntityComponentChargePower.Power currentCharge, ChargeLightValue powerValue,
            float lightRange, float lightIntensity, float lightTheta, LightType lightType)
        {
            this.currentCharge = currentCharge;
            this.lightRange = lightRange;
            this.lightIntensity = lightIntensity;
            this.lightTheta = lightTheta;
            this.lightType = lightType;
            this.powerValue = powerValue;

            gridCenter = pivot.position + pivot.forward * lightRange;
            tanTheta = Mathf.Tan(Mathf.Deg2Rad * lightTheta);
            float circleRadius = lightRange * tanTheta;
            int circularLayers = Mathf.Max(1, (int)(circleRadius / minRayDistance));
            float squareSize = circleRadius / circularLayers;
            cellSize = squareSize * 0.5f;

        }

        #region DoActivity
        /// <summary>
        /// Tests a spot light in stages, cheapest first: the range of the closest point, then a
        /// bounding sphere around the cone, then the angle from the cone axis. Inside the cone, one
        /// ray to the closest point returns at once if it lands on this collider. Otherwise, and
        /// for the band just outside the cone, the result comes from the cached ray sweep, or NULL
        /// if the sweep never hit this collider.
        /// </summary>
        private LightHitData SpotLightValue(Collider collider)
        {
            Vector3 position = pivot.position;
            Vector3 closestPoint = ClosestPointOnCollider(collider, position);
            Vector3 direction = closestPoint - position;
            float dist = direction.magnitude;

            // Distance check
            if (dist > lightRange)
                return LightHitData.NULL;
            // A closest point almost at the light's origin, such as when the pivot sits inside the
            // collider, counts as full intensity with no attenuation or angle test.
            if (dist < 0.001f)
                return new LightHitData(collider, closestPoint, lightIntensity);

            Vector3 lightDir = pivot.forward;
            float radius = lightRange * tanTheta;
            float circumRadius = math.sqrt(radius * radius + lightRange * lightRange); // hypotenuse between radius and height
            // sectionRatio serves as both the sphere's radius and the distance of its centre along
            // the forward axis, so the sphere passes through the light's origin. With lightTheta
            // 45 and range 10: radius 10, hypotenuse about 14.14 and sin 90 = 1, so about 7.07.
            float sectionRatio = radius * lightRange / circumRadius / Mathf.Sin(Mathf.Deg2Rad * lightTheta * 2); //section / radius
            Vector3 circumcenter = position + lightDir * sectionRatio; //circumcenter of cone vs sphere

            // Sphere (circumsribed) check
            if ((ClosestPointOnCollider(collider, circumcenter) - circumcenter).sqrMagnitude > sectionRatio * sectionRatio)
                return LightHitData.NULL;

            // Angle check
            float angle = Vector3.Angle(direction, lightDir) - lightTheta;
            // angle is how many degrees the closest point lies beyond the cone edge. Vector3.Angle
            // works in degrees, so the 90 cut-off below is in degrees too.
            if (angle > 0)
            {
                // If outside source cone (exceeding theta) but inside Light Range:
                // =================
                // | tangent circle radius from object angle and dist
                // | - is larger than tangent circle bounding?	
                // | - is larger than object bounding size?
                // - NO, main light must be blocked by something else
                // =================
                if (angle >= 90)
                    return LightHitData.NULL;
                // tanCircleRadius is squared after this line. The collider is dropped if dist²
                // plus that value exceeds range², or if its bounds' squared diagonal is smaller
                // than it. For dist 4 and 10 degrees past the edge the radius is about 0.705,
                // about 0.50 squared.
                float tanCircleRadius = dist * math.tan(Mathf.Deg2Rad * angle);
                tanCircleRadius *= tanCircleRadius;
                if (lightRange * lightRange < dist * dist + tanCircleRadius)
                    return LightHitData.NULL;
                Vector3 size = collider.bounds.size;
                if (size.sqrMagnitude < tanCircleRadius)
                    return LightHitData.NULL;
            }
            else
            {
                // If inside the main source cone:
                // - raycast just to verify we didn't hit something near the target collider entirely
                // - if yes, return this data (and not cast any later on)
                if (Physics.Raycast(position, direction, out RaycastHit hit, lightRange))
                {
                    // Only a hit on this very collider returns early; a hit on anything else falls
                    // through to the sweep, which may still reach the collider along another ray.
                    if (hit.collider == collider)
                        return new LightHitData(collider, hit.point, RawLightValue(hit.point - position, hit.distance));
                }
            }
            // The sweep fills hitData for every collider its rays strike, so the first query of a
            // frame pays for it and later queries for other colliders reuse it.
            if (hitCachedFrame != Time.frameCount)
            {
                hitData.Clear();
                CastRays_Spot_Isocell(circumcenter, sectionRatio);
                hitCachedFrame = Time.frameCount;
            }
            if (hitData.TryGetValue(collider, out LightHitData result))
                return result;
            return LightHitData.NULL;
        }
        /// <summary>
        /// Follows the spot flow without the cone checks: range, a direct ray to the closest point,
        /// then the cached spherical sweep.
        /// </summary>
        private LightHitData PointLightValue(Collider collider)
        {
            Vector3 position = pivot.position;
            Vector3 closestPoint = ClosestPointOnCollider(collider, position);
            Vector3 direction = closestPoint - position;
            float dist = math.length(direction);

            // Distance check
            if (dist > lightRange)
                return LightHitData.NULL;
            if (dist < 0.001f)
                return new LightHitData(collider, closestPoint, lightIntensity);

            if (Physics.Raycast(position, direction, out RaycastHit hit, lightRange))
            {
                if (hit.collider == collider)
                    return new LightHitData(collider, hit.point, RawLightValue(hit.point - position, hit.distance));
            }

            if (hitCachedFrame != Time.frameCount)
            {
                hitData.Clear();
                CastRays_Point_Fibonacci();
                hitCachedFrame = Time.frameCount;
            }
            if (hitData.TryGetValue(collider, out LightHitData result))
                return result;
            return LightHitData.NULL;
        }

        /// <summary>
        /// Casts rays from the pivot through points on concentric rings of a disc in front of the
        /// light, working outward ring by ring. A ray is cast only where it falls inside the cone
        /// around the spot's targets and, beyond ring 1, where its parent cell in the previous ring
        /// was marked; a ring that marks nothing ends the sweep. circumCenter and circumRadius only
        /// narrow the target list.
        /// </summary>
        private void CastRays_Spot_Isocell(float3 circumCenter, float circumRadius)
        {
            float3 center = pivot.position;
            float3 up = pivot.up;
            float3 right = up;
            float3 direction = pivot.forward;

            // bounds is a unit axis and boundAngle a half-angle in radians for a cone around every
            // target. With no targets the axis is zero, so no ray passes the dot test and nothing
            // is cast.
            GetAverageTargetDirWithinSpot(center, lightRange, circumCenter, circumRadius, out float3 bounds, out float boundAngle, out float boundSize);
            float boundAngleCos = math.cos(boundAngle);

            // The disc sits at the farthest target's reach rather than the full range. With range
            // 10, boundSize 3 and tanTheta 0.577, it lies 3 units out with a radius of about 1.73,
            // giving 5 rings.
            float largestDist = math.min(lightRange, boundSize);
            float3 grid_center = center + direction * largestDist;
            float circleRadius = largestDist * tanTheta;
            int circularLayers = math.max(1, (int)(circleRadius / minRayDistance));

            quaternion lightRotation = quaternion.AxisAngle(direction, TAU / circularResolution);
            float3 rayTarget;
            // Holds one flag per ray index, and ring n starts at index 3(n-1)², matching
            // GetParentRay. A flag means the ray reached open space or struck beyond the ring's
            // curTheta distance, so its children in the next ring are cast.
            bool[] parentHitInfo = new bool[circularResolution * circularLayers * circularLayers];
            bool isHitInfo = false;

            int maxRays = circularResolution * circularLayers * circularLayers;
            float squareSize = circleRadius / circularLayers;
            float cellSize = squareSize * 0.5f;
            float squareUnitSize = squareSize / tanTheta;
            int currentCircle = 1;
            int localCircleCell = 0;
            int localCircleResolution = circularResolution;
            // Ring radii sit at cell centres: ring n lies at (n - 0.5) × squareSize, so a square
            // size of 0.3 gives 0.15 and 0.45.
            float curRadius = currentCircle * squareSize - cellSize;
            float curTheta = 0;
            for (int i = 0; i < maxRays; i++)
            {
                if (localCircleCell >= localCircleResolution)
                {
                    currentCircle++;
                    localCircleCell = 0;
                    // On entering a new ring, the step angle is recomputed so its (2n-1)·3 cells
                    // spread evenly. right is then set to n steps from up, and that first cell
                    // uses it unrotated.
                    localCircleResolution = (2 * currentCircle - 1) * circularResolution;
                    float zAngle = TAU / localCircleResolution;
                    lightRotation = quaternion.AxisAngle(direction, zAngle);
                    right = math.mul(quaternion.AxisAngle(direction, currentCircle * zAngle), up);
                    curRadius = currentCircle * squareSize - cellSize;
                    // curTheta is a distance threshold for this ring: hits nearer than it leave
                    // the ray unmarked. In ring 1 it stays 0, so any hit at a positive distance
                    // marks the ray.
                    curTheta = math.sqrt(currentCircle * currentCircle * squareUnitSize * squareUnitSize + curRadius * curRadius);
                    // This check runs only once the previous ring is finished. If none of that
                    // ring's rays was marked, no cell here can have a marked parent, so the sweep
                    // stops.
                    if (!isHitInfo)
                        return;
                    isHitInfo = false;
                }
                else right = math.mul(lightRotation, right);

                rayTarget.x = grid_center.x + right.x * curRadius;
                rayTarget.y = grid_center.y + right.y * curRadius;
                rayTarget.z = grid_center.z + right.z * curRadius;
                // GetParentRay maps this cell to the nearest cell of the previous ring; ring 1 has
                // no parent and every cell in it is a candidate.
                if (currentCircle == 1 || parentHitInfo[GetParentRay(currentCircle, localCircleCell)])
                {
                    float3 dirRay = math.normalize(rayTarget - center);
                    // Skips rays outside the cone around the targets by comparing the cosine of
                    // the angle to bounds with cos(boundAngle).
                    if (math.dot(dirRay, bounds) > boundAngleCos)
                    {
                        // A ray that hits records its light value in hitData through CastRay. A
                        // ray that hits nothing still marks itself, since the light carried on
                        // past the disc.
                        if (CastRay(center, rayTarget, out float distance))
                        {
                            if (distance > curTheta)
                            {
                                parentHitInfo[i] = true;
                                isHitInfo = true;
                            }
                        }
                        else
                        {
                            parentHitInfo[i] = true;
                            isHitInfo = true;
                        }
                    }
                }

                localCircleCell++;
            }
        }

        /// <summary>
        /// Returns the global index of the parent ray in ring n-1 for a cell of ring n, where n ≥
        /// 2. The ring splits into three sectors of 2n-1 cells, and the cell's place in its sector
        /// is scaled onto the parent sector's 2n-3 cells and rounded. For n=2 and cell 4: sector 1,
        /// position 1, a parent sector of 1 cell, so 0 + 3·0² + 1·1 gives index 1.
        /// </summary>
        private int GetParentRay(int currentCircle, int localCell)
        {
            int localCircularResolution = 2 * currentCircle - 1;
            int ringCell = localCell / localCircularResolution;
            int localium = localCell % localCircularResolution;
            int parentCircularResolution = localCircularResolution - 2;
            int lowParentCell = (int)math.round((parentCircularResolution - 1) * (float)localium / (localCircularResolution - 1));
            return lowParentCell + circularResolution * (currentCircle - 2) * (currentCircle - 2) + ringCell * parentCircularResolution;
        }

        /// <summary>
        /// Casts rays in all directions from the pivot, spread over a sphere by a golden-angle
        /// spiral, and keeps only those inside the cone around the point light's targets. Hits go
        /// to hitData through CastRay, and ray length is the farthest target's reach, not the full
        /// range.
        /// </summary>
        private void CastRays_Point_Fibonacci()
        {
            float3 center = pivot.position;

            GetAverageTargetDirAroundPoint(center, lightRange, out float3 bounds, out float boundAngle, out float boundSize);
            float boundAngleCos = math.cos(boundAngle);

            float largestDist = math.min(lightRange, boundSize);
            // The sample count grows with that reach at 500 per unit, so 2 units gives 1000 rays.
            // A reach under 0.002, including the 0 that no targets give, yields no rays.
            int sampleCount = (int)(500 * largestDist);
            float inc = 2.0f / sampleCount;
            // Golden angle, about 2.4 radians, between consecutive spiral samples.
            float phi = Mathf.PI * (3 - math.sqrt(5));
            float3 rayDir = new float3();
            for (int k = 0; k < sampleCount; k++)
            {
                // y runs in equal steps of inc from just above -1 to just below 1, and r is the
                // circle radius at that height, so each direction has unit length; 1000 samples
                // start at y = -0.999.
                rayDir.y = k * inc - 1 + inc / 2;
                float r = math.sqrt(1 - rayDir.y * rayDir.y);
                float approxPhi = ((k + 1) % sampleCount) * phi;
                rayDir.x = math.cos(approxPhi) * r;
                rayDir.z = math.sin(approxPhi) * r;

                // Tested before scaling, while rayDir is still a unit vector.
                if (math.dot(rayDir, bounds) > boundAngleCos)
                {
                    rayDir.x *= largestDist;
                    rayDir.y *= largestDist;
                    rayDir.z *= largestDist;
                    CastRay(center, center + rayDir, out float distance);
                }
            }
        }

        /// <summary>
        /// Tests a directional light, whose rays all run along the pivot's forward axis. It first
        /// checks whether the collider's point on the light side has a clear line back toward the
        /// light. If not, it casts rays along forward from points on rings around that point
        /// against this collider only, and returns the first surface hit with a clear way back, at
        /// full intensity. NULL means every sampled point was shadowed.
        /// </summary>
        public LightHitData Directional_IsocellConeCast(Collider collider)
        {
            Vector3 direction = pivot.forward;
            Vector3 oppositeDir = -direction;

            // The origin is moved back toward the light by the squared length of the bounds'
            // diagonal, and the collider point closest to it is taken as the face point.
            Vector3 origin = collider.bounds.center + collider.bounds.size.sqrMagnitude * oppositeDir;
            Vector3 targetColliderPoint = ClosestPointOnCollider(collider, origin);
            // The test ray has no length limit, so any collider anywhere along -forward counts as
            // a shadow.
            if (!Physics.Raycast(targetColliderPoint, oppositeDir))
                return new LightHitData(collider, targetColliderPoint, lightIntensity);

            Vector3 up = pivot.up;
            Vector3 right = up;

            // Ring spacing follows the bounds' diagonal instead of the range; a diagonal of 1.25
            // gives 4 rings and at most 48 probe rays.
            float circumradius = collider.bounds.size.magnitude;
            int circularLayers = Mathf.Max(1, (int)(circumradius / minRayDistance));
            int maxRays = circularResolution * circularLayers * circularLayers;
            float squareSize = circumradius / circularLayers;
            float cellSize = squareSize * 0.5f;

            int currentCircle = 1;
            int localCircleCell = 0;
            int localCircleResolution = circularResolution;
            Quaternion zRotation = Quaternion.AngleAxis(360f / localCircleResolution, oppositeDir);
            Vector3 rayTarget = new Vector3(0, 0, 0);
            for (int i = 0; i < maxRays; i++)
            {
                if (localCircleCell >= localCircleResolution)
                {
                    currentCircle++;
                    localCircleCell = 0;
                    localCircleResolution = (2 * currentCircle - 1) * circularResolution;
                    zRotation = Quaternion.AngleAxis(360f / localCircleResolution, oppositeDir);
                }
                // Unlike in the spot sweep, right is rotated before every ray, including a ring's
                // first, and it carries over from the previous ring rather than being reset.
                right = zRotation * right;

                float curRadius = currentCircle * squareSize - cellSize;
                rayTarget.x = targetColliderPoint.x + right.x * curRadius;
                rayTarget.y = targetColliderPoint.y + right.y * curRadius;
                rayTarget.z = targetColliderPoint.z + right.z * curRadius;
                // collider.Raycast tests only this collider, so other objects cannot block the
                // probe; the probe's length is the bounds' diagonal.
                if (collider.Raycast(new Ray(rayTarget, direction), out RaycastHit hit, circumradius))
                {
                    // The return ray from the hit toward the light is unbounded, like the first
                    // check.
                    if (!Physics.Raycast(hit.point, oppositeDir))
                        return new LightHitData(collider, hit.point, lightIntensity);
                }
                localCircleCell++;
            }
            return LightHitData.NULL;
        }

        /// <summary>
        /// Keeps registered receivers whose Collider.ClosestPoint lies within range of center.
        /// </summary>
        private Collider[] GetTargetsInRange_Point(float3 center, float range)
        {
            List<Collider> allTargets = ChargeLightManager.GetAllRegisteredReceivers();
            List<Collider> targetsInRange = new List<Collider>();
            for (int width = allTargets.Count, i = 0; i < width; i++)
            {
                float3 dir = (float3)allTargets[i].ClosestPoint(center) - center;
                if (math.length(dir) > range) continue;
                targetsInRange.Add(allTargets[i]);
            }
            return targetsInRange.ToArray();
        }

        /// <summary>
        /// Applies the same range, sphere and beyond-the-edge tests as SpotLightValue to every
        /// registered receiver, but with angles in radians.
        /// </summary>
        private Collider[] GetTargetsInRange_Spot(float3 center, float range,
            float3 circumCenter, float circumRadius, float3 lightDir)
        {
            List<Collider> allTargets = ChargeLightManager.GetAllRegisteredReceivers();
            List<Collider> targetsInRange = new List<Collider>();
            for (int width = allTargets.Count, i = 0; i < width; i++)
            {
                float3 dir = (float3)allTargets[i].ClosestPoint(center) - center;
                float distance = math.length(dir);
                if (distance > range) continue;
                if (math.lengthsq((float3)allTargets[i].ClosestPoint(circumCenter) - circumCenter) > circumRadius * circumRadius) continue;

                dir /= distance;
                // acos of the dot product gives the angle to the axis in radians; subtracting
                // theta in radians leaves the amount past the cone edge.
                float angle = math.acos(math.dot(dir, lightDir)) - lightTheta * Mathf.Deg2Rad;
                // If outside source cone (exceeding theta) but inside Light Range:
                // =================
                // | tangent circle radius from object angle and dist
                // | - is larger than tangent circle bounding?	
                // | - is larger than object bounding size?
                // - NO, main light must be blocked by something else
                // =================
                if (angle > 0)
                {
                    if (angle >= 90f * Mathf.Deg2Rad)
                        continue;
                    float tanCircleRadius = distance * Mathf.Tan(angle);
                    tanCircleRadius *= tanCircleRadius;
                    if (range * range < distance * distance + tanCircleRadius)
                        continue;
                    Vector3 size = allTargets[i].bounds.size;
                    if (size.sqrMagnitude < tanCircleRadius)
                        continue;
                }
                targetsInRange.Add(allTargets[i]);
            }
            return targetsInRange.ToArray();
        }

        private void GetAverageTargetDirAroundPoint(float3 center, float range, out float3 boundDir, out float boundAngle, out float boundSize)
        {
            Collider[] targets = GetTargetsInRange_Point(center, range);
            GetAverageTargetDir(center, targets, out boundDir, out boundAngle, out boundSize);
        }

        private void GetAverageTargetDirWithinSpot(float3 center, float range,
            float3 circumCenter, float circumRadius, out float3 boundDir, out float boundAngle, out float boundSize)
        {
            Collider[] targets = GetTargetsInRange_Spot(center, range, circumCenter, circumRadius, pivot.forward);
            GetAverageTargetDir(center, targets, out boundDir, out boundAngle, out boundSize);
        }

        /// <summary>
        /// Merges every target into one cone seen from center: boundDir is its axis, boundAngle its
        /// half-angle in radians and boundSize the farthest reach, dist plus bounds diagonal capped
        /// at lightRange. A target almost at center sets a full sphere with lightRange reach. A
        /// merged cone reaching π stops the loop with boundSize as gathered so far, and the zero
        /// defaults stand when targets is empty.
        /// </summary>
        private void GetAverageTargetDir(float3 center, Collider[] targets, out float3 boundDir, out float boundAngle, out float boundSize)
        {
            int count = targets.Length;
            float3[] dirs = new float3[count];

            float rangeSq = lightRange * lightRange;
            boundDir = default;
            boundAngle = 0;
            boundSize = 0;
            for (int i = 0; i < count; i++)
            {
                float3 closestPoint = ClosestPointOnCollider(targets[i], center);
                dirs[i] = closestPoint - center;
                float distSq = math.lengthsq(dirs[i]);

                if (distSq < 0.001f)
                {
                    boundAngle = Mathf.PI;
                    boundSize = lightRange;
                    return;
                }

                float dist = math.sqrt(distSq);
                dirs[i] /= dist;
                // Each target covers a half-angle given by the smaller of its bounds' diagonal and
                // the room left in range, over its distance. Dist 3, diagonal 1 and range 5 give
                // atan2(1, 3) ≈ 0.32 rad and a reach of 4.
                float encompassAngle = math.atan2(math.min(targets[i].bounds.size.magnitude, math.sqrt(rangeSq - distSq)), dist);
                float maxSize = math.min(dist + targets[i].bounds.size.magnitude, lightRange);
                boundSize = math.max(boundSize, maxSize);

                // The first target seeds the cone, and later ones widen it.
                if (i == 0)
                { boundDir = dirs[i]; boundAngle = encompassAngle; continue; }

                GetEncapsulatingCone(dirs[i], encompassAngle, ref boundDir, ref boundAngle);
                if (boundAngle >= Mathf.PI)
                {
                    boundAngle = Mathf.PI;
                    return;
                }
            }
        }

        /// <summary>
        /// Widens the cone (to, toTheta) so it also holds (from, fromTheta), with all angles in
        /// radians. Both cones are cut by the plane through their axes, and each axis is rotated
        /// about the common normal v to its far edge. The merged half-angle is half the angle
        /// between those two edges.
        /// </summary>
        private void GetEncapsulatingCone(float3 from, float fromTheta, ref float3 to, ref float toTheta)
        {
            // v is the normalized cross product from × to; normalizesafe returns zero when the
            // axes are parallel.
            float3 v = math.normalizesafe(new float3((from.y * to.z - from.z * to.y), (from.z * to.x - from.x * to.z), (from.x * to.y - from.y * to.x)));
            if (math.all(v == 0))
            {
                // Parallel axes: same direction keeps the wider cone, opposite covers everything.
                if (math.dot(from, to) > 0) toTheta = math.max(toTheta, fromTheta);
                else toTheta = Mathf.PI;
                return;
            }
            float3 newFrom = math.mul(quaternion.AxisAngle(v, -fromTheta), from);
            float3 newTo = math.mul(quaternion.AxisAngle(v, +toTheta), to);

            float theta = math.acos(math.dot(newFrom, newTo));

            float3 cross = default;
            cross.x = newFrom.y * newTo.z - newFrom.z * newTo.y;
            cross.y = newFrom.z * newTo.x - newFrom.x * newTo.z;
            cross.z = newFrom.x * newTo.y - newFrom.y * newTo.x;
            // If the edges' cross product points against v, the angle between them is the reflex
            // one, so it becomes 2π minus the acos result.
            if ((v.x * cross.x + v.y * cross.y + v.z * cross.z) < 0)
            { theta = 2 * Mathf.PI - theta; }

            // When the edge angle is smaller than the angle between the axes, the result is the
            // full sphere, with half-angle π.
            if (theta < math.acos(math.dot(from, to)))
            {
                toTheta = Mathf.PI;
                return;
            }

            // Half the edge angle is the candidate half-angle. If the existing cone is already
            // that wide it is kept; if from is, from replaces it; otherwise the axis becomes
            // newFrom turned about v by that half-angle.
            theta *= 0.5f;
            if (theta <= toTheta)
                return;
            else if (theta <= fromTheta)
            {
                to = from;
                toTheta = fromTheta;
                return;
            }
            else { to = math.mul(quaternion.AxisAngle(v, theta), newFrom); toTheta = theta; }

        }

        /// <summary>
        /// Unity's Collider.ClosestPoint supports only box, sphere, capsule and convex mesh
        /// colliders. Terrain and non-convex meshes therefore use the nearest point on their
        /// axis-aligned bounds, which can lie off the surface.
        /// </summary>
        private Vector3 ClosestPointOnCollider(Collider collider, Vector3 position)
        {
            if (collider is TerrainCollider || (collider is MeshCollider && !((MeshCollider)collider).convex))
            { return collider.ClosestPointOnBounds(position); }
            else
                return collider.ClosestPoint(position);
        }

        /// <summary>
        /// Linecasts from origin to destination. A hit is scored with RawLightValue, merged into
        /// hitData, and its distance is returned; a miss returns false with distance -1.
        /// </summary>
        private bool CastRay(Vector3 origin, Vector3 destination, out float distance)
        {
            if (Physics.Linecast(origin, destination, out RaycastHit rayHitInfo))
            {
                float lightValue = RawLightValue(rayHitInfo.point - origin, rayHitInfo.distance);
                TryAddingData(new LightHitData(rayHitInfo.collider, rayHitInfo.point, lightValue));
                distance = rayHitInfo.distance;
                return true;
            }
            else
            {
                distance = -1;
                return false;
            }
        }

        /// <summary>
        /// Stores data when the collider has no entry yet or when data is brighter than the entry,
        /// so each collider keeps its best hit of the sweep; on equal values the earlier entry
        /// stays.
        /// </summary>
        private void TryAddingData(LightHitData data)
        {
            if (!hitData.TryGetValue(data.collider, out LightHitData cachedValue) || cachedValue.lightValue < data.lightValue)
                hitData[data.collider] = data;
        }

        /// <summary>
        /// These overloads scale the raw scalar light by powerValue; a Rigidbody or an array uses
        /// the brightest of its enabled colliders.
        /// </summary>
        public ChargeLightValue GetLightValue(Rigidbody rigidbody)
            => powerValue * _GetLightValue(rigidbody);
        public ChargeLightValue GetLightValue(Collider[] colliders)
            => powerValue * _GetLightValue(colliders);
        public ChargeLightValue GetLightValue(Collider collider)
            => powerValue * _GetLightData(collider).lightValue;
        public ChargeLightValue GetLightValue(Vector3 point)
            => powerValue * _GetLightValue(point);

        /// <summary>
        /// With no light, the collider's transform position stands in for the brightest spot.
        /// </summary>
        public void GetLightValueAndPosition(Collider collider, out ChargeLightValue lightValue, out Vector3 brightestSpot)
        {
            LightHitData data = _GetLightData(collider);
            lightValue = powerValue * data.lightValue;
            if (data.lightValue == 0)
            { brightestSpot = collider.transform.position; return; }
            brightestSpot = data.hitPoint;
        }
        /// <summary>
        /// Returns the brightest enabled collider's value and hit point. If the first collider is
        /// enabled but unlit, the spot starts at its transform position; if none is lit and the
        /// first is disabled, the spot stays at Vector3.zero.
        /// </summary>
        public void GetLightValueAndPosition(Collider[] colliders, out ChargeLightValue lightValue, out Vector3 brightestSpot)
        {
            int count = colliders.Length;
            float maxLightValue = 0;
            float sumLightValue = 0;
            brightestSpot = Vector3.zero;
            for (int i = 0; i < count; i++)
                if (colliders[i].enabled)
                {
                    LightHitData data = _GetLightData(colliders[i]);
                    if (data.lightValue > sumLightValue)
                    {
                        maxLightValue = sumLightValue = data.lightValue;
                        brightestSpot = data.hitPoint;
                    }
                    if (i == 0 && maxLightValue == 0)
                        brightestSpot = colliders[i].transform.position;
                }
            lightValue = powerValue * maxLightValue;
        }
        /// <summary>
        /// GetComponentsInChildren without arguments skips inactive GameObjects but still returns
        /// disabled Collider components, which the array overload filters out by enabled.
        /// </summary>
        public void GetLightValueAndPosition(Rigidbody rigidbody, out ChargeLightValue lightValue, out Vector3 brightestSpot)
        {
            Collider[] colliders = rigidbody.transform.GetComponentsInChildren<Collider>();
            GetLightValueAndPosition(colliders, out lightValue, out brightestSpot);
        }

        private float _GetLightValue(Rigidbody rigidbody)
        {
            Collider[] colliders = rigidbody.transform.GetComponentsInChildren<Collider>();
            return _GetLightValue(colliders);
        }
        private float _GetLightValue(Collider[] colliders)
        {
            float lightValue = 0;
            int count = colliders.Length;
            for (int i = 0; i < count; i++)
                if (colliders[i].enabled)
                    lightValue = math.max(lightValue, _GetLightData(colliders[i]).lightValue);
            return lightValue;
        }

        /// <summary>
        /// Dispatches on lightType; any other type gives LightHitData.NULL.
        /// </summary>
        private LightHitData _GetLightData(Collider collider)
        {
            switch (lightType)
            {
                case LightType.Spot:
                    return SpotLightValue(collider); //full cone colliding with target

                case LightType.Point:
                    return PointLightValue(collider);

                case LightType.Directional:
                    return Directional_IsocellConeCast(collider);

                default:
                    return LightHitData.NULL;
            }
        }
        /// <summary>
        /// For a directional light, a point gets full intensity unless something lies along
        /// -forward from it, with no length limit. For other types the point must be within range
        /// and have a clear line from the pivot before RawLightValue scores it.
        /// </summary>
        public float _GetLightValue(Vector3 point)
        {
            Vector3 position = pivot.position;
            Vector3 direction = point - position;

            if (lightType == LightType.Directional)
            {
                if (Physics.Raycast(point, -pivot.forward))
                    return 0;
                return lightIntensity;
            }

            float dist = direction.magnitude;

            // Distance check
            if (dist > lightRange)
                return 0;

            // We must check if there's something blocking
            if (Physics.Linecast(position, point))
                return 0;

            return RawLightValue(direction, dist);
        }

        /// <summary>
        /// Computes the light reaching a point from its offset to the pivot and its distance. For
        /// spot lights, the axial falloff from Attenuation is multiplied by a radial factor 1 -
        /// (r/h)³, where r is the distance from the axis and h the cone radius at that depth. Range
        /// 10, theta 30, and a point 5 along the axis and 1.44 off it give axial 0.138 and radial
        /// 0.875, about 0.12 of intensity. Point lights use distance over range, and directional
        /// lights give full intensity.
        /// </summary>
        public float RawLightValue(Vector3 toPoint, float distance)
        {
            switch (lightType)
            {
                case LightType.Spot:
                    float3 lightDir = pivot.forward;

                    // Angle check
                    if (Vector3.Angle(lightDir, toPoint) > lightTheta)
                        return 0;

                    // dot is toPoint projected onto the forward axis; multiplying by lightRange
                    // and then dividing by it leaves the value unchanged.
                    float dot = math.dot(toPoint, lightDir * lightRange) / lightRange;
                    float normalDist = dot / lightRange;
                    float aten = Attenuation(normalDist);
                    //horizontal angle
                    float dist = math.sqrt(math.max(0, distance * distance - dot * dot));
                    float height = dot * tanTheta;

                    normalDist = dist / height;
                    aten *= 1 - normalDist * normalDist * normalDist;
                    return lightIntensity * aten;

                case LightType.Point:
                    normalDist = distance / lightRange;
                    aten = Attenuation(normalDist);
                    return lightIntensity * aten;

                case LightType.Directional:
                    return lightIntensity;

                default:
                    Debug.Log("Unsupported Light Type.");
                    return 0;

            }
        }

        /// <summary>
        /// Falloff is 1/(1 + 25x²) for x = distance over range, times a fade that stays 1 up to x =
        /// 0.8 and drops linearly to 0 at x = 1. x = 0.9 gives about 0.047 × 0.5 ≈ 0.024, and
        /// anything at or past the range gives 0.
        /// </summary>
        float Attenuation(float normalDist)
        {
            return Mathf.Clamp01(1 / (1 + 25 * normalDist * normalDist)   //self-attenuating
                                    * Mathf.Clamp01((1 - normalDist) * 5));      //range-fading
        }
        #endregion
    }
}
