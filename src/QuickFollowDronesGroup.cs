/*
 * Holds inspector data for a group of player followers (prefab, zone, group, count and radius
 * range) and runs in edit mode too.
 */
using UnityEngine;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
[ExecuteInEditMode]
public class QuickFollowDronesGroup : MonoBehaviour
{
    [SerializeField]
    FollowPlayerWithOffset followerPrefab;
    [SerializeField]
    ZoneBase zone;

    [Space]
    public FollowPlayerWithOffset[] group;

    [SerializeField]
    int count = 1;
    [SerializeField]
    MinMax radius = new MinMax(1, 5);
}
