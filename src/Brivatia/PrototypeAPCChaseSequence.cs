using Brivatia;
using UnityEngine;
using UnityEngine.Playables;


namespace brivatia {
    public class PrototypeAPCChaseSequence : MonoBehaviour {
        public PlayableDirector Timeline;

        [Header("How much distance can John get before the timeline speeds up?")]
        public Transform MeasureJohnDistanceFromThisPlane;

        [Header("How fast should the timeline go?")]
        public float TimelineMinSpeed = 1f;
        public float TimelineMaxSpeed = 2f;
        public float SlowTimelineWhenJohnIsThisFar = 1f;
        public float FastTimelineWhenJohnIsThisFar = 10f;

        Transform target;
        Plane JohnDetectionPlane;
        float timelineSpeed;

        void Update() {
            
            // WAIT til I have access to John's Position to and the plane position
            // THEN update the timeline's speed

            if (AppManagerSomerville.IsGameAndMainPlayerReady) {
                // The tracker is cached once found; a destroyed one tests false and is looked up
                // again.
                if (!target) {
                    target = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                }
                if (!target)
                    return;
            } else {
                return;
            }

            // Reading playableGraph needs a built graph, so speed is only set while the director
            // is playing.
            if (Application.isPlaying && Timeline.state == PlayState.Playing) {

                // This'll let me measure the distance between the plane and the John a smooth way

                JohnDetectionPlane.SetNormalAndPosition(MeasureJohnDistanceFromThisPlane.forward, MeasureJohnDistanceFromThisPlane.position);
                // Signed distance along the plane's forward, mapped onto 0..1 and clamped. With
                // the defaults, 5.5 units ahead gives alpha 0.5; behind the plane or under 1 unit
                // gives 0. Equal Slow and Fast distances divide by zero.
                var alpha = Mathf.Clamp01((JohnDetectionPlane.GetDistanceToPoint(target.position) - SlowTimelineWhenJohnIsThisFar) / (FastTimelineWhenJohnIsThisFar - SlowTimelineWhenJohnIsThisFar));
                // Defaults give speed 1 at alpha 0 and 2 at alpha 1, so 1.5 at 5.5 units.
                timelineSpeed = Mathf.Lerp(TimelineMinSpeed, TimelineMaxSpeed, alpha);

                // Set the rate to the timeline speed.
                Timeline.playableGraph.GetRootPlayable(0).SetSpeed(timelineSpeed);
            }
        }

    }
}
