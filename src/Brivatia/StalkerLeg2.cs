/*
 * Drives one procedural leg from a ground raycast, moving its IK target between foot plants and
 * bobbing its hip. Each frame the parent StalkerLegs2 calls SetupStep to get a ray, runs every
 * leg's ray in one batch, then passes the hit back to DoStep. DoStep turns the hit into a ground
 * point and follows the mode shared by all legs. In rhythm mode it times lifts on the shared
 * cycleRaw counter. In distance mode it lifts once the planted foot trails too far behind the
 * ground point and no neighbour is stepping. Neighbours read each other's potential and
 * isStepping, and foot up and foot down events carry the ground contact.
 */
using System;
using System.Collections.Generic;
using brivatia;
using Unity.Mathematics;
using UnityEngine;


namespace Brivatia
{
    [DefaultExecutionOrder(120)]
    [RequireComponent(typeof(SmoothVelocity))]
    public class StalkerLeg2 : MonoBehaviour
    {
        /// <summary>
        /// Legs this one coordinates with in distance mode: it will not lift while any of them is
        /// stepping, and its potential must match or beat theirs.
        /// </summary>
        public List<StalkerLeg2> neighbours;
        private LayerMask raycastMask;

        public Transform rayDirection;
        public Transform ikTarget;
        /// <summary>
        /// A value above zero gets no side offset in the cycle; zero or below adds the cycle's
        /// offsetLeft.
        /// </summary>
        public int side;
        public float row; //spine t where this leg is attached
        public Transform hipParent;

        public TrigonometricIKStalker ik;
        public float stepHeight = 0.3f;
        public float rayLength = 4;
        private StalkerLegs2 stalkerLegs;

        /// <summary>
        /// Distance-mode urge to step: how far the planted foot lies from the fresh ground point
        /// beyond the stride length. Neighbours compare it to pick which leg lifts.
        /// </summary>
        public float potential;

        private Stalker3 stalker;
        private RaycastCommand raycastCommand;

        /// <summary>
        /// intersection is the latest ground sample from the ray, currentTarget is where the foot
        /// is now (it feeds the IK target), lastTarget is the lift-off point and nextTarget is the
        /// landing point.
        /// </summary>
        private Intersection intersection;
        private Intersection currentTarget;
        private Intersection lastTarget;
        private Intersection nextTarget;
        private bool isStepping;
        private float stepSpeed;
        /// <summary>
        /// The leg transform as it was on the previous frame, used to carry the lift-off point
        /// along with the body during a step.
        /// </summary>
        private Matrix4x4 lastLocalToWorld;

        /// <summary>
        /// hipAnim eases toward hipAnimTarget, which is -1 while a step is under way and 0 once the
        /// foot is planted.
        /// </summary>
        private float hipAnim;
        private float hipAnimTarget;
        /// <summary>
        /// Phase of the forward/back hip sway: 0 to 0.5 during a lift, 0.5 to 1 while planted.
        /// </summary>
        private float hipZCycle;

        /// <summary>
        /// In rhythm mode stepStart and stepEnd bound the current lift as positions on the shared
        /// cycleRaw counter, stepIndex counts whole cycles and lastStepEnd holds the previous
        /// landing.
        /// </summary>
        private float stepStart;
        private float stepEnd;
        private int stepIndex;
        private float lastStepEnd;

        private StalkerLegMode mode;

        public float movementScale = 1f;

        public event Action<StalkerFootInfo> footDownEvent;
        public event Action<StalkerFootInfo> footUpEvent;

        private float stepProgress;
        private SmoothVelocity smoothVelocity;
        private StalkerLegCycle currentCycle;
        private float speed;
        private Vector3 direction;
        /// <summary>
        /// rayOffsetRandom is a jitter direction chosen after each landing; rayOffsetSmooth is the
        /// eased lookahead that SetupStep adds to the ray origin.
        /// </summary>
        private Vector3 rayOffsetRandom;
        private Vector3 rayOffsetSmooth;
        /// <summary>
        /// Distance the body covers during the planted part of a cycle. It sets the ray lookahead
        /// and serves as the stride length in distance mode.
        /// </summary>
        private float downDistance;
        /// <summary>
        /// Depth the foot is pushed below the hit along its normal. The step arc is raised by the
        /// same amount, and it also scales the ray jitter.
        /// </summary>
        private const float sinkIntoGround = 0.1f;
        private Vector3 initialHipPosition;

        /// <summary>
        /// One ground sample; when isValid is false the position and normal are placeholders and
        /// are not used for the foot.
        /// </summary>
        struct Intersection
        {
            public Vector3 position;
            public Vector3 normal;
            public SurfaceMaterialAsset surfaceMaterial;
            public Collider groundCol;
            public bool isValid;
        }

        void Start()
        {
            // Start needs a StalkerLegs2 above this leg and an assigned hipParent. All targets
            // begin invalid, so the first valid hit takes the snap-to-ground path in distance
            // mode.
            stalker = GetComponentInParent<Stalker3>();
            stalkerLegs = GetComponentInParent<StalkerLegs2>();
            raycastMask = stalkerLegs.raycastMask;
            intersection = new Intersection
            {
                position = Vector3.zero,
                normal = Vector3.up,
                surfaceMaterial = null,
                isValid = false
            };
            currentTarget = intersection;
            nextTarget = intersection;
            lastTarget = intersection;

            potential = 0;
            lastLocalToWorld = transform.localToWorldMatrix;

            hipAnimTarget = 0;
            hipAnim = hipAnimTarget;
            hipZCycle = 0;
            stepStart = 0;
            stepEnd = 0;
            stepIndex = 0;
            lastStepEnd = 0;

            // The leg starts in distance mode, so the body's first switch to rhythm runs
            // TransitionToRhythm.
            mode = StalkerLegMode.Distance;
            stepProgress = 0;
            smoothVelocity = GetComponent<SmoothVelocity>();
            rayOffsetRandom = Vector3.zero;
            initialHipPosition = hipParent.transform.localPosition;
        }

        public RaycastCommand SetupStep()
        {
            // Rhythm mode takes cycle, speed and direction from the body so that every leg shares
            // them; distance mode uses this leg's own SmoothVelocity.
            if (stalkerLegs.mode == StalkerLegMode.Rhythm)
            {
                currentCycle = stalkerLegs.currentCycle;
                speed = stalkerLegs.speed;
                direction = stalkerLegs.direction;
            }
            else
            {
                currentCycle = stalkerLegs.LegCycleForSpeed(smoothVelocity.speed);
                speed = smoothVelocity.speed;
                direction = smoothVelocity.direction;
            }
            float blendSpeed = stalkerLegs.mode == StalkerLegMode.Rhythm ? speed : stalkerLegs.maxDistanceStepSpeed * 2f;
            // Example: liftPeriod 0.4, cycleDuration 1 and blendSpeed 2 give (1 - 0.4) * 1 * 2 =
            // 1.2 units covered while the foot is down.
            downDistance = (1f - currentCycle.liftPeriod) * currentCycle.cycleDuration * blendSpeed;
            // The ray is moved ahead along the motion by 60% of that distance (0.72 in the
            // example), and eased, so the foot lands ahead of the hip.
            var rayOffset = direction * downDistance * 0.6f;
            SmoothFollow(ref rayOffsetSmooth, rayOffset, 10);
            return GetIntersectionRay(rayOffsetSmooth);
        }

        /// <summary>
        /// Has to follow SetupStep in the same frame, because it relies on the currentCycle, speed
        /// and downDistance set there.
        /// </summary>
        public void DoStep(RaycastHit hit)
        {
            CreateIntersection(hit);
            float liftDistance = currentCycle.liftPeriod * currentCycle.cycleDuration * speed;
            // Step height grows with the distance covered during the lift. Example: a lift
            // distance of 2 gives 0.75 + 0.3 = 1.05, times movementScale.
            float verticalMovement = (0.75f + liftDistance * 0.15f) * movementScale;
            // Staggers legs within the cycle. Example: side -1, offsetLeft 0.5, row 0.5 and
            // offsetFront 0.2 give 0.5 + 0.1 = 0.6.
            float cycleOffset = side > 0 ? 0 : currentCycle.offsetLeft;
            cycleOffset += row * currentCycle.offsetFront;
            if (stalkerLegs.mode == StalkerLegMode.Rhythm)
            {
                // A change of mode runs the matching transition once, before that frame's step, so
                // step timing carries over.
                if (mode != stalkerLegs.mode)
                {
                    mode = stalkerLegs.mode;
                    TransitionToRhythm(cycleOffset);
                }
                RhythmStep(verticalMovement, cycleOffset);
            }

            if (stalkerLegs.mode == StalkerLegMode.Distance)
            {
                if (mode != stalkerLegs.mode)
                {
                    mode = stalkerLegs.mode;
                    TransitionToDistance(cycleOffset);
                }
                DistanceStep(verticalMovement, downDistance);
            }

            // The hip dips slowly (rate 1) during a step and recovers quickly (rate 15) on
            // landing.
            SmoothFollow(ref hipAnim, hipAnimTarget, isStepping ? 1 : 15);
            float hipBounceFactor = currentCycle.hipOffsetScale.y * (hipAnim + currentCycle.hipOffsetY);
            hipBounceFactor *= verticalMovement; //scale to step height
            // The sine is -1 at hipZCycle 0 and 1 and +1 at 0.5. The smoothstep fades the sway in
            // between maxDistanceStepSpeed and twice that body speed and is zero below.
            float zBounce = (Mathf.Sin((hipZCycle - 0.25f) * Mathf.PI * 2) * math.smoothstep(stalkerLegs.maxDistanceStepSpeed, stalkerLegs.maxDistanceStepSpeed * 2, stalkerLegs.speed) * verticalMovement * currentCycle.hipOffsetScale.x) * 0.5f;
            zBounce *= movementScale;
            hipParent.transform.localPosition = initialHipPosition + new Vector3(0f, hipBounceFactor, zBounce);
        }

        /// <summary>
        /// Frame-rate-dependent easing. The blend factor is clamped to 1, so a long frame snaps to
        /// the target. Example: speed 10 at 0.016 s blends 16% of the way.
        /// </summary>
        private void SmoothFollow(ref float current, float target, float speed)
        {
            float deltaSpeed = Mathf.Clamp(speed * Time.deltaTime, 0f, 1f);
            current = math.lerp(current, target, deltaSpeed);
        }

        private void SmoothFollow(ref Vector3 current, Vector3 target, float speed)
        {
            float deltaSpeed = Mathf.Clamp(speed * Time.deltaTime, 0f, 1f);
            current = math.lerp(current, target, deltaSpeed);
        }

        private void TransitionToRhythm(float cycleOffset)
        {
            // Finds the current cycle's lift window. Example: lastCycleRaw 3.2, cycleOffset 0.5
            // and liftPeriod 0.4 give stepIndex ceil(2.3) = 3, stepStart max(3.2, 3.5) = 3.5 and
            // stepEnd 3.9.
            stepIndex = (int)math.ceil(stalkerLegs.lastCycleRaw - (cycleOffset + currentCycle.liftPeriod));
            stepStart = math.max(stalkerLegs.lastCycleRaw, stepIndex + cycleOffset);
            stepEnd = stepIndex + cycleOffset + currentCycle.liftPeriod;
            if (isStepping)
            {
                // A step already under way solves for the stepStart at which unlerp(stepStart,
                // stepEnd, lastCycleRaw) equals the current stepProgress, so the foot keeps its
                // place in the arc.
                stepStart = (stepEnd * stepProgress - stalkerLegs.lastCycleRaw) / (stepProgress - 1);
            }
        }

        private void RhythmStep(float verticalMovement, float cycleOffset)
        {
            // stepEnd is recomputed every frame because cycleOffset and liftPeriod follow the
            // blended cycle.
            stepEnd = stepIndex + cycleOffset + currentCycle.liftPeriod;
            // When the window left before the next landing is under half a lift period, or
            // inverted, the lift start moves to the current cycle position.
            if (!isStepping && (stepEnd - stepStart) / currentCycle.liftPeriod < 0.5f)
            {
                stepStart = stalkerLegs.cycleRaw;
            }
            // Progress is below 0 before the lift, between 0 and 1 during it and 1 or more after
            // it.
            stepProgress = math.unlerp(stepStart, stepEnd, stalkerLegs.cycleRaw);
            float stepT = stepProgress;
            bool isSteppingNow = stepT >= 0 && stepT < 1;
            if (isStepping != isSteppingNow)
            {
                isStepping = isSteppingNow;
                if (isStepping)
                {
                    // On lift-off the planted point becomes the start of the arc, and the frame
                    // matrix is reset so no earlier movement is applied to it.
                    lastTarget = currentTarget;
                    lastLocalToWorld = transform.localToWorldMatrix;
                    hipAnimTarget = -1;
                    if (lastTarget.isValid)
                    {
                        footUpEvent?.Invoke(new StalkerFootInfo
                        {
                            position = lastTarget.position,
                            normal = lastTarget.normal,
                            surfaceMaterial = lastTarget.surfaceMaterial,
                            groundCollider = lastTarget.groundCol
                        });
                    }
                }
                else
                {
                    // On landing the foot takes the latest ground sample, the next lift is
                    // scheduled one cycle later at stepIndex + cycleOffset, and a new ray jitter
                    // is chosen.
                    currentTarget = intersection;
                    nextTarget = currentTarget;
                    hipAnimTarget = 0;
                    stepIndex++;
                    stepStart = stepIndex + cycleOffset;
                    lastStepEnd = stepEnd;
                    ik.scale = 1f;
                    RandomiseRayOffset();
                    if (currentTarget.isValid)
                    {
                        footDownEvent?.Invoke(new StalkerFootInfo
                        {
                            position = currentTarget.position,
                            normal = currentTarget.normal,
                            surfaceMaterial = currentTarget.surfaceMaterial,
                            groundCollider = currentTarget.groundCol
                        });
                    }
                }
            }

            Matrix4x4 currentLocalToWorld = transform.localToWorldMatrix;
            // The change in the leg transform since the previous frame. Applying it to lastTarget
            // moves the lift-off point with the body.
            Matrix4x4 transformToTransform = currentLocalToWorld * lastLocalToWorld.inverse;
            lastLocalToWorld = currentLocalToWorld;

            if (isStepping)
            {
                nextTarget = intersection;
                // The step only animates when both the lift-off and landing points are real
                // ground.
                currentTarget.isValid = lastTarget.isValid && nextTarget.isValid;
                if (currentTarget.isValid)
                {
                    lastTarget.position = transformToTransform.MultiplyPoint(lastTarget.position);
                    // The arc is a half circle over squared progress. Example: stepT 0.5 gives x
                    // 0.25 and height 2 * sqrt(0.25 - 0.0625) ≈ 0.87; the peak comes at stepT ≈
                    // 0.71.
                    float height = Arc(Mathf.Pow(stepT, 2), 1f, 1f);
                    float amount = height * (stepHeight * verticalMovement + sinkIntoGround);
                    // shrinkAmount lowers the arc and shrinks the IK scale by the same
                    // height-weighted factor.
                    amount *= 1f - currentCycle.shrinkAmount;
                    currentTarget.position = Vector3.Lerp(lastTarget.position, nextTarget.position, stepT) + nextTarget.normal * amount;             
                    ik.scale = 1f - height * currentCycle.shrinkAmount;
                    
                    hipZCycle = stepProgress / 2;
                }
            }
            else
            {
                // While planted the sway phase runs from 0.5 to 1 across the gap between the last
                // landing and the next lift.
                hipZCycle = 0.5f + math.clamp(math.unlerp(lastStepEnd, stepStart, stalkerLegs.cycleRaw), 0, 1) / 2;
            }

            if (currentTarget.isValid)
            {
                ikTarget.position = currentTarget.position;
            }
            else
            {
                // With no ground the leg is hidden by an IK scale of 0, and its target is parked
                // one unit below the leg.
                ik.scale = 0;
                ikTarget.position = transform.position - transform.up;
            }
        }
        /// <summary>
        /// Only a step already in progress is affected: it continues under distance timing at the
        /// current speed, with a floor of 3 progress per second.
        /// </summary>
        private void TransitionToDistance(float liftDistance)
        {
            if (isStepping)
            {
                stepSpeed = math.max(speed, 3f);
            }
        }

        /// <summary>
        /// Lifts are decided by distance, not by timing. A lift runs for a fixed time and retargets
        /// to the latest ground sample every frame.
        /// </summary>
        private void DistanceStep(float verticalMovement, float strideLength)
        {
            if (!isStepping)
            {
                if (currentTarget.isValid && intersection.isValid)
                {
                    // Example: the planted foot is 1.5 from the new ground point with a stride of
                    // 1.2, giving a potential of 0.3.
                    potential = Vector3.Distance(currentTarget.position, intersection.position) - strideLength;
                }
                else if (!intersection.isValid)
                {
                    // No ground gives a positive potential, so the leg still tries to step; the
                    // foot then ends invalid and hidden.
                    potential = 1;
                }
                else
                {
                    potential = 0;
                }
                // A leg lifts only when its potential is positive, no neighbour is stepping and no
                // neighbour has a higher potential. Legs updated later in the same frame then see
                // this one stepping.
                if (potential > 0 && !NeighboursAreStepping() && potential >= MaxNeighbourPotential())
                {
                    isStepping = true;
                    lastTarget = currentTarget;
                    nextTarget = intersection;
                    stepProgress = 0;
                    // A base rate of 3 per second makes a normal lift last about a third of a
                    // second.
                    stepSpeed = 3f;
                    hipAnimTarget = -1;
                    if (lastTarget.isValid)
                    {
                        footUpEvent?.Invoke(new StalkerFootInfo
                        {
                            position = lastTarget.position,
                            normal = lastTarget.normal,
                            surfaceMaterial = lastTarget.surfaceMaterial,
                            groundCollider = lastTarget.groundCol
                        });
                    }
                }
            }
            // A foot with no planted point but ground below starts a step already complete, so the
            // landing block below snaps it straight onto the ground.
            if (!isStepping && !currentTarget.isValid && intersection.isValid)
            {
                isStepping = true;
                stepProgress = 1;
            }

            Matrix4x4 currentLocalToWorld = transform.localToWorldMatrix;
            Matrix4x4 transformToTransform = currentLocalToWorld * lastLocalToWorld.inverse;
            lastLocalToWorld = currentLocalToWorld;

            if (isStepping)
            {
                stepProgress = math.min(stepProgress + Time.deltaTime * stepSpeed, 1);
                // The step ends when progress reaches 1. It also ends when progress stays at 0,
                // which only happens with a zero frame time.
                bool isSteppingNow = stepProgress < 1 && stepProgress > 0;
                nextTarget = intersection;
                currentTarget.isValid = lastTarget.isValid && nextTarget.isValid;
                if (currentTarget.isValid)
                {
                    // Keeps the lift-off point fixed relative to the moving body, as in rhythm
                    // mode.
                    lastTarget.position = transformToTransform.MultiplyPoint(lastTarget.position);
                    if (isSteppingNow)
                    {
                        float height = Arc(Mathf.Pow(stepProgress, 2), 1f, 1f);
                        float amount = height * (stepHeight * verticalMovement + sinkIntoGround);
                        amount *= 1f - currentCycle.shrinkAmount;
                        currentTarget.position = Vector3.Lerp(lastTarget.position, nextTarget.position, stepProgress) + nextTarget.normal * amount;             
                        ik.scale = 1f - height * currentCycle.shrinkAmount;
                    }
                }
                if (!isSteppingNow)
                {
                    hipAnimTarget = 0;
                    // On landing the landing point becomes both the planted point and the start of
                    // the next step.
                    currentTarget = nextTarget;
                    lastTarget = currentTarget;
                    isStepping = false;
                    ik.scale = 1f;
                    RandomiseRayOffset();
                    if (currentTarget.isValid)
                    {
                        footDownEvent?.Invoke(new StalkerFootInfo
                        {
                            position = lastTarget.position,
                            normal = lastTarget.normal,
                            surfaceMaterial = lastTarget.surfaceMaterial,
                            groundCollider = lastTarget.groundCol
                        });
                    }
                }
            }
            
            if (currentTarget.isValid)
            {
                ikTarget.position = currentTarget.position;
            }
            else
            {
                ik.scale = 0;
                ikTarget.position = transform.position - transform.up;
            }

            // Distance mode holds the sway at its mid-phase, where the sine term is +1.
            hipZCycle = 0.5f;

        }
        
        /// <summary>
        /// Chooses a new jitter direction in the ray's local X/Y plane after each landing.
        /// </summary>
        private void RandomiseRayOffset()
        {
            rayOffsetRandom = new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), 0f).normalized;
        }
            
        RaycastCommand GetIntersectionRay(Vector3 rayOffset)
        {
            Quaternion offsetRotation = rayDirection != null ? rayDirection.rotation : transform.rotation;
            // The jitter is scaled by sinkIntoGround and by the lookahead length, so it vanishes
            // when the lookahead is zero.
            var dirOffset = rayOffset + offsetRotation * rayOffsetRandom * sinkIntoGround * rayOffset.magnitude;
            // The ray is cast along rayDirection's forward axis when one is set; otherwise it is
            // cast straight down from the leg's own transform.
            if (rayDirection != null)
            {
                raycastCommand = new RaycastCommand(
                    rayDirection.position + dirOffset,
                    rayDirection.forward, rayLength, raycastMask, 1);
            }
            else
            {
                raycastCommand = new RaycastCommand(
                    transform.position + dirOffset,
                    transform.rotation * Vector3.down, rayLength, raycastMask, 1);
            }
            // The command is also kept for the gizmo drawing.
            return raycastCommand;
        }

        void CreateIntersection(RaycastHit hit)
        {
            Vector3 normal = hit.normal;
            // A zero normal is treated as a miss and clears the intersection.
            if (normal.sqrMagnitude > 0)
            {
                SurfaceMaterialManager.QuerySurfaceMaterial(hit.collider, out SurfaceMaterialAsset surfaceMaterial);
                // The contact point is pushed below the surface by sinkIntoGround along the hit
                // normal.
                intersection = new Intersection
                {
                    position = hit.point - hit.normal * sinkIntoGround,
                    normal = hit.normal,
                    surfaceMaterial = surfaceMaterial,
                    isValid = true,
                    groundCol = hit.collider
                };
            }
            else
            {
                intersection = new Intersection
                {
                    position = Vector3.zero,
                    normal = Vector3.up,
                    surfaceMaterial = null,
                    isValid = false
                };
            }
        }

        /// <summary>
        /// Returns false when the list is null or empty.
        /// </summary>
        bool NeighboursAreStepping()
        {
            if (neighbours != null)
            {
                if (neighbours.Count > 0)
                {
                    for (int i = 0; i < neighbours.Count; i++)
                    {
                        if (neighbours[i].isStepping)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        float MaxNeighbourPotential()
        {
            if (neighbours != null)
            {
                if (neighbours.Count > 0)
                {
                    float max = 0;
                    for (int i = 0; i < neighbours.Count; i++)
                    {
                        max = math.max(max, neighbours[i].potential);
                    }
                    return max;
                }
            }
            // Returns -1 with no neighbours, so any positive potential passes the comparison.
            return -1;
        }
        
        /// <summary>
        /// Returns the height of a half circle over [0, width], scaled by 2 * height. With width 1
        /// and height 1 it is 0 at both ends and 1 in the middle; input is clamped to 0..1.
        /// </summary>
        float Arc(float x, float width, float height)
        {
            x = math.clamp(x, 0f, 1f);
            float xdw = width / 2;
            float d = x - xdw;
            float yhat = height * 2 * math.sqrt((xdw * xdw) - (d * d));
            return yhat;
        }

        /// <summary>
        /// Blue shows the ray and the latest ground sample, green the landing point and red the
        /// lift-off point.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(raycastCommand.from, raycastCommand.from + raycastCommand.direction * rayLength);
            Gizmos.DrawSphere(intersection.position, 0.05f);
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(nextTarget.position, 0.05f);
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(lastTarget.position, 0.05f);
        }
    }
}
