/*
 * Groups markers so that setting one clears the others.
 * GameProgressionDefinitionMaster.OnProgressSetCheckExclusivity does the clearing. OnValidate logs
 * an error in the editor for each non-null member that is not flagged transient.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GameProgressionExclusiveGroup : MonoBehaviour
    {
        [Header ("Only one marker can be active from this group at one time - Enabling a marker within this group will remove other markers")]
        public List<GameProgressionMarker> group;

        void OnValidate ()
        {
            foreach (var g in group)
            {
                if (g && !g.isTransientProgress)
                {
                    Debug.LogError (string.Format ("ProgressMarker {0} need to be marked as TRANSIENT to be in a exclusive group.", g.name));
                }
            }
        }
    }
}
