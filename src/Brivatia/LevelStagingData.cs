/*
 * Inspector data describing how a level's subscenes are staged: LevelStagingData ties a
 * SceneDefinition to a list of LevelStagingStageData entries. Each entry names a SubSceneGroup
 * plus the load style, zones and reload points that decide when that group is wanted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LevelStagingStageData : MonoBehaviour
    {
        // groups with subscenes
        public SubSceneGroup group;

        public enum eStyle
        {
            AlwaysLoadedWithMainScene,
            OnlyLoadedWhenPlayerInZone
        }

        public eStyle style;

        [Header( "Optionally specify a zone to use to control loading/unloading of this stage" )]
        public List<ZoneBase> optionalZones;
        [Header( "Once loaded you can specify an extra zone that the player must also not be in to unload the data" )]
        public ZoneBase keepLoadedZone;

        [Header( "Also specify which reload points should load this stage" )]
        public List<GameProgressionReloadPoint> loadedForReloadPoint;
    }

    public class LevelStagingData : MonoBehaviour
    {
        public enum eStyle
        {
            None,
            UseSceneGrouping    // uses subscene grouping
        }

        public SceneDefinition sceneDefinition;
        public List<LevelStagingStageData> levelStagingStageData;

        public bool enableStaging = true;
        public eStyle style = eStyle.UseSceneGrouping;

        /// <summary>
        /// When the reload point is in this list, the level after the list's last entry is
        /// preloaded as well.
        /// </summary>
        [Header("Sometimes a reload point will need the next level loaded too - specify those points here")]
        public List<GameProgressionReloadPoint> reloadPointsRequiringNextLevelPreLoaded;
    }
}
