/*
 * Registers itself with the app's game settings on Start. It advances the POI manager, and a
 * bubble manager when one exists, from the elapsed time passed in by its caller.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class WorldManager : MonoBehaviour
{
    public bool DisableLighting { get; set; } = false;

    public POIManager poiManager;

    public BubbleData waterBubbleData;

    BubbleManager bubbleManager;
    
    void Start()
    {
        AppManagerSomerville.singleton.gameSettings.worldManager = this;
    }

    public void OnStartGame()
    {
        if (waterBubbleData)
        {
            // A BubbleManager exists only when waterBubbleData is assigned at game start.
            bubbleManager = new BubbleManager();
            bubbleManager.OnInitialise(waterBubbleData);
        }
    }

    public void OnUpdate(float elapsed)
    {
        poiManager.OnUpdate(elapsed);

        // The null check covers both a missing waterBubbleData and calls made before OnStartGame.
        if (bubbleManager != null)
            bubbleManager.OnUpdate(elapsed);
    }
}
