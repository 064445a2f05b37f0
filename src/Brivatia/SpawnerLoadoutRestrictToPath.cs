/*
 * Loadout that, once its item has spawned, copies its path settings onto the first RestrictToPath
 * component found on that item or its children.
 */
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Restricts the movement of an entity to a path, required for spawning only
    /// </summary>
    public class SpawnerLoadoutRestrictToPath : SpawnerLoadout
    {
        /// <summary>
        /// Fractions of the path from 0 to 1; the default of 0.01 to 0.99 trims one percent from
        /// each end.
        /// </summary>
        [HeaderAttribute("To only use a section of path set the path sub range here")]
        [MinMax(0f, 1f)]
        public Vector2 usePathSubRange = new Vector2(0.01f, 0.99f);
        [HeaderAttribute("Specific path override")]
        public PathBase specificPath;

        public bool allowComeOffStart = false;
        public bool allowComeOffEnd = false;

        public override void OnSpawned(SpawnableItem owner)
        {
            base.OnSpawned(owner);

            RestrictToPath rtp = owner.GetComponentInChildren<RestrictToPath>();
            
            if (rtp)
            {
                // Without a specific path, the component keeps its own path and mode, while the
                // sub range and come-off flags are copied either way.
                if( specificPath )
                {
                    rtp.path = specificPath;
                    rtp.mode = RestrictToPath.eMode.RestrictToSpecificPath;
                }

                rtp.usePathSubRange = this.usePathSubRange;
                rtp.allowComeOffStart = allowComeOffStart;
                rtp.allowComeOffEnd = allowComeOffEnd;
            }
        }
    }
}
