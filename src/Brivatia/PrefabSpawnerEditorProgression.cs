using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Used to spawn a prefab directly into the scene, they are not restored and can't save/load any data.
    /// </summary>
    public class PrefabSpawnerEditorProgression : PrefabSpawner
    {
        [System.Serializable]
        public class EditorProgressVisualisation
        {
            /// <summary>
            /// Each entry pairs a progress marker with a prefab to draw in place of the normal one
            /// while editing. It has no effect in play.
            /// </summary>
            public GameProgressionMarker whenEditorProgress;
            public GameObject prefabToRender;
        }

        public List<EditorProgressVisualisation> editorVisualisations;
    }
}
