using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Pushes the target entity away from the other entity if they are too close. Use to prevent entities of significance from clipping through each other, or to keep actors from clipping into the player.
    /// </summary>
    public class EntityPusher : MonoBehaviour
    {
        public float pushApartRadius = 1;
        public Object target;
        public Object other;

        EntityBase targetEntity;
        EntityComponentTimelineUser targetTimeLineUser;
        EntityBase otherEntity;

        void Update()
        {
            var dt = Time.deltaTime;

            if (targetEntity == null && target != null)
            {
                // Resolution is retried every frame until it succeeds. A target that resolves late
                // is still picked up.
                targetEntity = target.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(false);
                if (targetEntity)
                {
                    targetTimeLineUser = targetEntity.GetEntityComponent<EntityComponentTimelineUser>();
                }
            }

            if (otherEntity == null && other != null)
            {
                otherEntity = other.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(false);
            }

            if (targetEntity && otherEntity)
            {
                // A target driven by an active timeline is left alone so the push does not fight
                // the animation.
                if (targetTimeLineUser && targetTimeLineUser.IsInActiveTimeline)
                    return;

                var towards = otherEntity.WorldPosition - targetEntity.WorldPosition;
                // Only horizontal separation counts, so height differences never trigger or cause
                // a push.
                towards.y = 0;
                if (towards.sqrMagnitude > (pushApartRadius * pushApartRadius))
                {
                    return;
                }

                var towardsNormalized = towards.normalized;
                // Inside the radius diff is negative, so the target moves away from the other
                // entity. Example: radius 1 and distance 0.4 give diff -0.6, a move of 0.6 away.
                // At zero distance the normalized vector is zero and nothing moves.
                var diff = towards.magnitude - pushApartRadius;
                targetEntity.MoveToNewPosition(towardsNormalized * diff + targetEntity.WorldPosition, false);
            }
        }
    }

}
