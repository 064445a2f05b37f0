/*
 * Scene-wide holder for the default lighting assets and the environmental lighting manager,
 * exposed through a static instance. The instance is whichever copy last ran Awake or was made by
 * CreateAtGameRuntime.
 */
using UnityEngine;

public class WorldEnvironmentSystem : MonoBehaviour
{
    /// <summary>
    /// Both accessors return the same static field.
    /// </summary>
    public static WorldEnvironmentSystem EditorInstance => instance;
    public static WorldEnvironmentSystem Instance => instance;

    static WorldEnvironmentSystem instance;

    [Header("This is the default setting")]
    public EnvironmentalLightingAsset defaultLightingSetting;

    [Header("Default Scene Lighting Settings")]
    public SceneLightingSetup defaultLightSettingsPrefab;

    [Space]
    public GlobalEnvironmentalLightingManager environmentalLightingManager;

    public bool setDefaultAmbientColourOnEditModeExit = true;
    public Color defaultNoLightingAmbientColour = Color.white;
    
    public void DisableLighting()
    {
        environmentalLightingManager.DisableLighting();
    }
    
    void Awake()
    {
        instance = this;
    }

    public void OnStart()
    {
    }
    
    public void OnUpdate( float elapsed )
    {
    }

    static public WorldEnvironmentSystem CreateAtGameRuntime(WorldEnvironmentSystem prefab)
    {
        // Instantiating an active prefab runs the clone's Awake, which already stores it. This
        // assignment keeps the clone either way, and the rename marks it as the runtime copy.
        instance = Instantiate(prefab);
        instance.gameObject.name = $"WorldEnvironmentSystem_GAME_VERSION";
        return instance;
    }
}
