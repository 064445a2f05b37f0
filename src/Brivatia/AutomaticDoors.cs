/*
 * Slides two door hinges apart while the main player's tracked position is inside the zone, and
 * back together when it is not. The hinge positions captured at spawn are the closed pose. Each
 * frame, openness moves toward 1 or 0 at speed per second and is shaped by the curve.
 */
using UnityEngine;

namespace brivatia
{
    public class AutomaticDoors : SpawnableItem
    {
        [SerializeField] private ZoneBase zone;
        [SerializeField] private float speed = 1;
        [SerializeField] private Vector3 slidingMovementRight = Vector3.forward * 2;
        [SerializeField] private AnimationCurve animCurve;
        [SerializeField] private Transform doorHingeLeft;
        [SerializeField] private Transform doorHingeRight;
        private Vector3 startPosLeft;
        private Vector3 startPosRight;
        private float openness;
        private bool isInside;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            startPosLeft = doorHingeLeft.localPosition;
            startPosRight = doorHingeRight.localPosition;
        }

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady) {
                Transform playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
                // At speed 1 the doors take one second to open fully. Clamping keeps openness from
                // building up past 0 or 1 while the player stays inside or outside.
                if (zone.IsInside(playerTransform.position)) openness += Time.deltaTime * speed;
                else openness -= Time.deltaTime * speed;
                openness = Mathf.Clamp01(openness);

                // The left hinge uses the negated offset, so the two leaves slide in opposite
                // directions along one axis.
                doorHingeLeft.localPosition = startPosLeft - slidingMovementRight * animCurve.Evaluate(openness);
                doorHingeRight.localPosition = startPosRight + slidingMovementRight * animCurve.Evaluate(openness);
            }
        }
    }
}
