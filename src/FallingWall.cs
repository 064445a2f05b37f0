/*
 * While the game and player are ready and the referenced pillar is outside fallZone, each stage-A
 * update moves mover toward target by elapsed × speed. It stops once mover is at or below target's
 * height.
 */
using UnityEngine;

namespace brivatia
{
    public class FallingWall_DW : EntityBase
    {
        public float speed = 500;
        public ZoneBase fallZone;
        public NamedReference pillar;
        public Transform mover;
        public Transform target;

        public override void OnUpdateStageA(float elapsed)
        {
            base.OnUpdateStageA(elapsed);
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
                if (!PillarIsUnderneath())
                    if (!HasReachedTarget())
                        Fall(elapsed);
        }

        bool PillarIsUnderneath() => fallZone.IsInside(pillar.GetComponentOnInstance<Transform>().position);

        /// <summary>
        /// Only height is compared, so movement stops at target's y even if x or z still differ.
        /// </summary>
        bool HasReachedTarget() => mover.position.y <= target.position.y;

        void Fall(float elapsed) => mover.position = Vector3.MoveTowards(mover.position, target.position, elapsed * speed);
    }
}
