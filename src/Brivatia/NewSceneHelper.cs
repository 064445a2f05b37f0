/*
 * Exposes the new-scene template scene name and folder taken from GlobalEditorSettings, plus a
 * private sceneTitle field.
 */
using UnityEngine;

namespace brivatia
{
    public class NewSceneHelper
    {
        public string templateSceneName => GlobalEditorSettings.NewSceneTemplateSceneName;
        public string templateFolder => GlobalEditorSettings.NewSceneTemplateFolder;

        string sceneTitle;
    }
}
