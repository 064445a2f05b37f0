/*
 * Maintains a point that orbits the player at a preferred yaw offset and distance in the player's
 * frame, and shows it with optional debug visuals. Each frame while active, DoUpdate measures the
 * point's current yaw and distance from the player and eases each toward the ideal value with
 * SmoothDamp, faster when outside the allowed band. It then rebuilds the point from those values
 * and draws debug arcs for the band. A second, position-level smoothing gives smoothedPosition,
 * which LateUpdate applies to the visuals.
 */
using UnityEngine;

namespace brivatia
{
    public class HandHoldPartnerControl : MonoBehaviour
    {
        public bool isActive = false;
        public float _idealPartnerYaw = 90;
        /// <summary>
        /// The allowed yaw deviation in degrees either side of _idealPartnerYaw; leaving it, or the
        /// min/max distance band, shortens smoothing from 1 s to 0.2 s.
        /// </summary>
        public Vector2 _idealPartnerYawRange = new Vector2(-45, 45);
        public float _idealMinDistance = 0.4f;
        public float _idealMidDistance = 0.6f;
        public float _idealMaxDistance = 1f;

        public GameObject debugVisuals;

        /// <summary>
        /// Seeds the point at the ideal position on the first active update.
        /// </summary>
        bool initialise = true;

        Vector3 smoothedPosition;
        private void Update()
        {
            float deltaTime = Time.deltaTime; 

            // The visuals are toggled by isActive even when no update runs.
            Utils.EnsureActive(debugVisuals, isActive);

            if (isActive)
            {
                DoUpdate(deltaTime);
            }
        }

        /// <summary>
        /// Rotates the offset from the leader into the leader's local frame, so yaw is measured
        /// from the leader's forward about up; an offset straight to the leader's right gives 90
        /// degrees.
        /// </summary>
        private void CalcYawDistance(Vector3 position, out float yaw, out float distance)
        {
            Vector3 centeredTargetPositionOnPlane = position - LeaderCentre;
            centeredTargetPositionOnPlane = LeaderInvRotation * centeredTargetPositionOnPlane;
            distance = centeredTargetPositionOnPlane.magnitude;
            yaw = Vector3.SignedAngle(Vector3.forward, centeredTargetPositionOnPlane.normalized, Vector3.up);
        }
        private void DoUpdate(float elapsed)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            EntityBase player = AppManagerSomerville.Helper_PlayerEntity;

            LeaderCentre = player.WorldPosition;
            LeaderYaw = player.WorldRotation.eulerAngles.y;
            LeaderInvRotation = Quaternion.Inverse(player.WorldRotation);

            // Example: a leader yaw of 0, an ideal yaw of 90 and a mid distance of 0.6 place the
            // point 0.6 units to the leader's right.
            Vector3 idealPosition = Quaternion.AngleAxis(LeaderYaw + _idealPartnerYaw, Vector3.up) * new Vector3(0, 0, _idealMidDistance) + LeaderCentre;

            if (initialise)
            {
                initialise = false;
                OurCentre = idealPosition;
                CurrentDistance = _idealMidDistance;
                CurrentYaw = _idealPartnerYaw;
                smoothedPosition = idealPosition;
            }

            // OurCentre carries last frame's point, so the yaw and distance measured from it feed
            // back into this frame's smoothing.
            CalcYawDistance(OurCentre, out var yaw, out var distance);

            var centreToPointDistanceXZ = distance;
            var angleBetweenOurCentreAndLeader = yaw;

            bool outsideYawLimit = false;
            // Example: a measured yaw of 150 against an ideal of 90 gives a difference of 60,
            // above the default limit of 45, so yaw smooths over 0.2 s.
            float yawDiff = Mathf.DeltaAngle(_idealPartnerYaw, angleBetweenOurCentreAndLeader);
            if (yawDiff< _idealPartnerYawRange.x)
            {
                outsideYawLimit = true;
            }
            else if (yawDiff > _idealPartnerYawRange.y)
            {
                outsideYawLimit = true;
            }

            bool outsideDistanceLimit = false;
            if (centreToPointDistanceXZ < _idealMinDistance)
            {
                outsideDistanceLimit = true;
            }
            else if (centreToPointDistanceXZ > _idealMaxDistance)
            {
                outsideDistanceLimit = true;
            }

            float smoothTime = outsideDistanceLimit ? 0.2f : 1f;
            // Each call starts from the measured value and moves toward the ideal; the velocity
            // fields hold SmoothDamp state between frames.
            CurrentDistance = Mathf.SmoothDamp(centreToPointDistanceXZ, _idealMidDistance, ref _CurrentDistanceVelocity, smoothTime);

            smoothTime = outsideYawLimit ? 0.2f : 1f;
            CurrentYaw = Mathf.SmoothDamp(angleBetweenOurCentreAndLeader, _idealPartnerYaw, ref _CurrentYawVelocity, smoothTime);

            Vector3 centreToPointDirXZ = Quaternion.AngleAxis(LeaderYaw + CurrentYaw, Vector3.up) * new Vector3(0, 0, CurrentDistance);
            Vector3 point = centreToPointDirXZ + LeaderCentre;

            DebugManager.DrawArrow(LeaderCentre, point, Color.red);
            OurCentre = point;

            // Arcs at the min, mid and max distances span the allowed yaw band, starting at its
            // lower edge.
            float displayRange = _idealPartnerYawRange.y - _idealPartnerYawRange.x;
            DebugManager.DrawArc(Vector3.up,
                LeaderCentre,
                _idealMinDistance,
                12,
                Color.blue,
                LeaderYaw + _idealPartnerYaw + _idealPartnerYawRange.x,
                displayRange
               );

            DebugManager.DrawArc(Vector3.up,
                LeaderCentre,
                _idealMidDistance,
                12,
                Color.blue,
                LeaderYaw + _idealPartnerYaw + _idealPartnerYawRange.x,
                displayRange
               );

            DebugManager.DrawArc(Vector3.up,
                LeaderCentre,
                _idealMaxDistance,
                12,
                Color.blue,
                LeaderYaw + _idealPartnerYaw + _idealPartnerYawRange.x,
                displayRange
               );

            // The displayed position follows the band-limited point computed above, which also
            // feeds the yaw and distance tracking.
            UpdateSmoothedPosition(elapsed, point);
        }

        private void LateUpdate()
        {
            if (debugVisuals)
                debugVisuals.transform.position = smoothedPosition;
        }

        /// <summary>
        /// The leader pose fields are refreshed from the player at the start of each DoUpdate.
        /// </summary>
        Quaternion LeaderInvRotation;
        Vector3 LeaderCentre;
        float LeaderYaw;

        Vector3 OurCentre;
        float CurrentDistance;
        float _CurrentDistanceVelocity;

        float CurrentYaw;
        float _CurrentYawVelocity;

        Vector3 _smoothPositionVelocity = Vector3.zero;


        /// <summary>
        /// Eases the displayed position toward the point over about 0.2 s, stepped by the default
        /// Time.deltaTime of Vector3.SmoothDamp.
        /// </summary>
        void UpdateSmoothedPosition(float elapsed, Vector3 target)
        {
            // Calculate the smooth damped position
            smoothedPosition = Vector3.SmoothDamp(
                smoothedPosition,
                target,
                ref _smoothPositionVelocity,
                0.2f);
        }
    }
}
