/*
 * Every frame, in edit mode too, sets both the terrain's tree distance and its billboard distance
 * to distance.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TerrainExtender : MonoBehaviour
{
    public float distance;
    public Terrain terrain;

    void Update()
    {
        terrain.treeDistance = distance;
        terrain.treeBillboardDistance = distance;
    }
}
