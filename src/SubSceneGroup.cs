/*
 * Named list of sub-scenes, referenced from SceneDefinition.subSceneGroups for grouping.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubSceneGroup : MonoBehaviour
{
    [Header("Sub-scenes to include in this group")]
    public List<StreamableScene> subScenes;

}
