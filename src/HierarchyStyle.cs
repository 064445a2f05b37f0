/*
 * Component placed through the Editor/Hierarchy Style menu, with static helpers taking an owner
 * GameObject and either another style or a colour.
 */
using UnityEngine;

[AddComponentMenu("Editor/Hierarchy Style")]
public class HierarchyStyle : MonoBehaviour
{
    public static void HelperCopyStyleInEditor(GameObject owner, HierarchyStyle other, bool overrideStyle=false)
	{
	}
    
    public static void HelperAddStyleInEditor(GameObject owner, Color colour, bool hideInInspector=true)
    {
    }
}
