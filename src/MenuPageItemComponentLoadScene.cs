/*
 * When the trigger is pressed, asks the stream manager to load a main scene, preferring the
 * editor-launched scene when one is set. It returns false so other components still run.
 */
using UnityEngine;

public class MenuPageItemComponentLoadScene : MenuPageItemComponent
{
    public StreamableScene scene;

    public override bool OnInput(MenuPageItem owningItem, MenuInput input)
    {
        if(input.trigger)
        {
            StreamableScene sceneToLoad = AppManagerSomerville.singleton.EditorLaunchedScene;
            if(sceneToLoad)
            {
                // Overwrites the serialized field, so the editor scene stays chosen on later
                // presses.
                scene = sceneToLoad;
            }
            AppManagerSomerville.singleton.streamManager.RequestLoadMainScene(scene, true);
        }
        return false;
    }
}
