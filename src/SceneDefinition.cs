/*
 * Asset describing one playable scene: its id, starting powers, environment, load behaviour and
 * the master StreamableScene whose subScenes make up the rest. The name and membership lookups
 * search mainSceneFile and its subScenes. subSceneGroups only sorts those subscenes into groups,
 * and FindScenesNotInAnyGroup reports the ones no group claims.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


[CreateAssetMenu(menuName = "_Somerville/SceneDefinition")]
public class SceneDefinition : ScriptableObject
{
    [Header("Unique Scene Id - used by game to reference this scene")]
    public string id = "";

    [Header("What Powers does the player have when starting from here?")]
    public bool bluePower = true;

    public bool redPower = true;

    [Header("Data for advanced streaming control")]
    public LevelStagingData stagingData;

    [Header("Master Scene File - which links all others")]
    public StreamableScene mainSceneFile;

    [Header("Environment")]
    public PlayerStatus.ePlayerEnvironment playerEnvironment = PlayerStatus.ePlayerEnvironment.Outside;

    [Header("If this scene is not physically connected to the preceding scene then set it to not reposition after loading")]
    public bool doNotRepositionThisScene;

    [Header("Editor Icon")]
    public Texture optionalEditorUseIcon;
    public bool purplePower;

    [Header("When loading to this scene should we have a bespoke fade in period?")]
    public bool useBespokeFadeInPeriod;
    public float bespokeFadeInPeriod = 2.0f;

    [Header("For neater editor organisaton you can split up subscenes into groups")]
    public List<SubSceneGroup> subSceneGroups = new List<SubSceneGroup>();
    
    /// <summary>
    /// Returns the first group in list order whose subScenes contains the scene, so a scene in two
    /// groups reports only the earlier one. Missing or destroyed entries fail Unity's object check
    /// and are skipped. Returns null for a null scene or when no group matches.
    /// </summary>
    public SubSceneGroup FindFirstGroupIBelongTo(StreamableScene scene)
    {
        if (scene != null)
        {
            for (int i = 0; i < subSceneGroups.Count; i++)
            {
                var group = subSceneGroups[i];
                if (group)
                {
                    if (group.subScenes.Contains(scene))
                        return group;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Example: subscenes A, B, C with one group holding B returns [A, C]. Each scene scans all
    /// groups, so the cost grows with scenes times groups.
    /// </summary>
    public List<StreamableScene> FindScenesNotInAnyGroup()
    {
        var matches = new List<StreamableScene>();
        var allScenes = mainSceneFile.subScenes;
        for (int i = 0; i < allScenes.Count; i++)
        {
            var scene = allScenes[i];
            if (FindFirstGroupIBelongTo(scene) == null)
            {
                matches.Add(scene);
            }
        }

        return matches;
    }

    /// <summary>
    /// Names are compared with string.Equals, which is exact and case-sensitive. With
    /// checkSubscenes false, only the master scene's name is tested.
    /// </summary>
    public bool ContainedNamedScene(string unitySceneName, bool checkSubscenes = true)
    {
        if (mainSceneFile.SceneName.Equals(unitySceneName))
            return true;
        if (checkSubscenes)
        {
            var subscenes = mainSceneFile.subScenes;
            for (int i = 0; i < subscenes.Count; i++)
            {
                if (subscenes[i].SceneName.Equals(unitySceneName))
                    return true;
            }
        }
        return false;
    }
    
    public void OnSceneFSMStart()
    {
    }

    public void OnSceneFSMFinished()
    {
    }
    
    /// <summary>
    /// Compares object references, not names, and always checks subscenes as well as the master.
    /// </summary>
    public bool IncludesScene(StreamableScene scene)
    {
        if (scene == mainSceneFile)
            return true;
        
        for (int i = 0; i < mainSceneFile.subScenes.Count; i++)
        {
            if (scene == mainSceneFile.subScenes[i])
                return true;
        }
        return false;
    }



}
