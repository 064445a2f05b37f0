/*
 * Describes a point the game can restart from: which scenes to load, and which progress markers
 * count as already set. Other components pass developerName to the app manager or compare it with
 * the active reload point name, and the master gathers markersAlreadySet into EntireProgress.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class GameProgressionReloadPoint : MonoBehaviour
    {
        /// <summary>
        /// This string, not the object reference, is what gets passed to AppManagerSomerville and
        /// compared for equality in the exact-match mode of the reload point checks.
        /// </summary>
        public string developerName;

        public bool IsEditorGeneratedReloadPoint
        {
            get;
            set;
        }

        [Header ("When running automated game tests, load and instrument this level/reload point")]
        public bool IncludeInAutomatedTestSequence;

        [Header ("This scene is loaded last")]
        public StreamableScene mainScene;

        [Header ("Scenes listed here will be loaded first - but their progress fsms will be ignored")]
        public List<StreamableScene> otherScenesRequired;

        [Header ("Add extra progress markers here - note all previous stage markers will also be set")]
        public List<GameProgressionMarker> markersAlreadySet;

        void Update ()
        {
        }
    }
}
