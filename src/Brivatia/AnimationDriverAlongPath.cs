/*
 * Each visual update, in edit mode too, puts target at a point on path and turns it to face the
 * path's direction there. AnimationValue goes through Utils.RangeToRange from 0..1 into
 * usePathSubRange to pick the path value.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class AnimationDriverAlongPath : AnimationDriverBase
    {
        public Transform target;
        public PathBase path;

        [Header("To only use a section of path set the path sub range here")]
        public Vector2 usePathSubRange = new Vector2(0f, 1f);

        protected override void UpdateVisuals(bool forced = false)
        {
            if(path && target)
            {
                float usePathValue = Utils.RangeToRange(AnimationValue, 0f, 1f, usePathSubRange.x, usePathSubRange.y);

                Vector3 position, direction;
                path.CalcPositionAndDirection(usePathValue, out position, out direction);

                target.position = position;
                target.rotation = MathUtils.CalcFacingRotation(direction);
            }
        }
    }
}
